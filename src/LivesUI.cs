/// <summary>
/// Lives row of the poisonable stat bar, drawing sprites prefixed 'life'.
/// </summary>
public class LivesUI : PoisonableStatsUIBase
{
    protected override void AwakeInternal()
    {
        SpritePrefix = "life";
        base.AwakeInternal();
    }
}
