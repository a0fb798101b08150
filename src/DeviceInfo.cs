using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// What kind of device the game runs on.
/// </summary>
public static class DeviceInfo
{
    /// <summary>
    /// The Android API level ("... API-15 ..." in the system name); 0 elsewhere.
    /// </summary>
    public static int ApiLevel
    {
        get
        {
            Match api = Regex.Match(SystemInfo.operatingSystem, @"API-(\d+)");
            return Application.platform == RuntimePlatform.Android && api.Success ? int.Parse(api.Groups[1].Value) : 0;
        }
    }

    public static bool IsDesktop
    {
        get { return Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer; }
    }

    /// <summary>
    /// A handheld whose screen is no narrower than 16:10; phones are 16:9 or narrower.
    /// </summary>
    public static bool IsTablet
    {
        get { return !IsDesktop && ShortToLongSide >= 0.6f; }
    }

    /// <summary>
    /// A screen at least as square as 4:3.
    /// </summary>
    public static bool Is3To4RatioOrBigger
    {
        get { return ShortToLongSide >= 0.75f; }
    }

    private static float ShortToLongSide
    {
        get { return (float)Mathf.Min(Screen.width, Screen.height) / Mathf.Max(Screen.width, Screen.height); }
    }
}
