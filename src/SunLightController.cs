/// <summary>
/// The sun's part in the light: an offset added to every block's sky light (0 by day).
/// </summary>
public class SunLightController
{
    public static int CurrentLightLevelOffset { get; set; }
}
