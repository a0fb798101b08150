using UnityEngine;

/// <summary>
/// How bright each light level (0..15) is drawn: a curve from the dark areas' brightness up to 1.
/// </summary>
public static class LightComputer
{
    static LightComputer()
    {
        SetLightCoef(0.1f);
    }

    /// <summary>
    /// Brightness of each light level, 0..1.
    /// </summary>
    public static float[] LightCoef { get; private set; }

    public static void SetLightCoef(float darkAreaBrightness)
    {
        var coef = new float[16];
        for (int i = 0; i < coef.Length; i++)
        {
            float darkness = 1f - i / 15f;
            coef[i] = (1f - darkness) / (darkness * 3f + 1f) * (1f - darkAreaBrightness) + darkAreaBrightness;
        }
        LightCoef = coef;
    }

    public static Color LightLevelToColor(byte lightLevel)
    {
        float brightness = LightCoef[Mathf.Min(lightLevel, (byte)15)];
        return new Color(brightness, brightness, brightness, 1f);
    }
}
