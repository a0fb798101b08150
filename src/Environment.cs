using UnityEngine;

/// <summary>
/// The sky and the clouds. In survival the sky darkens with the time of day; in creative it is
/// always day.
/// </summary>
public class Environment : MonoBehaviour
{
    public GameObject Clouds;
    public Color SkyColor = new Color(0.5f, 0.72f, 1f, 1f);

    private bool _followsTime;

    public void Init(bool isSurvival)
    {
        _followsTime = isSurvival;
        SetLightLevel(LightComputer.MaxLight + SunLightController.CurrentLightLevelOffset);
    }

    /// <summary>
    /// Sky colour for a sky light level 0..15.
    /// </summary>
    public void SetLightLevel(int lightLevel)
    {
        Camera camera = Camera.main;
        if (camera == null)
            return;
        float coef = LightComputer.LightCoef[_followsTime ? lightLevel : LightComputer.MaxLight];
        camera.backgroundColor = new Color(SkyColor.r * coef, SkyColor.g * coef, SkyColor.b * coef, 1f);
    }
}
