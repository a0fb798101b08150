using UnityEngine;

/// <summary>
/// Player settings, kept in PlayerPrefs.
/// </summary>
public static class OptionsStorage
{
    private const string PlayerNameKey = "PlayerName";

    private static string _playerName;

    /// <summary>
    /// The name chosen by the player; setting it keeps it.
    /// </summary>
    public static string PlayerName
    {
        get
        {
            if (_playerName == null)
                LoadPlayerName();
            return _playerName;
        }
        set
        {
            _playerName = value;
            PlayerPrefs.SetString(PlayerNameKey, value);
        }
    }

    /// <summary>
    /// The name the server gave the player at login (it may rename a taken name); it holds for this
    /// session only, until LoadPlayerName brings back the chosen one.
    /// </summary>
    public static void SetPlayerName(string name)
    {
        _playerName = name;
    }

    public static void LoadPlayerName()
    {
        _playerName = PlayerPrefs.GetString(PlayerNameKey, string.Empty);
    }

    /// <summary>
    /// Chunks loaded and shown around the player in each direction (1..4).
    /// </summary>
    public static int ChunkletLookRadius
    {
        get { return PlayerPrefs.GetInt("ChunkletLookRadius", 2); }
        set { PlayerPrefs.SetInt("ChunkletLookRadius", value); }
    }

    private const string CreativeGamesMovedKey = "CreativeGamesMoved";

    /// <summary>
    /// The folder of the saved, uploaded and downloaded worlds.
    /// </summary>
    public static string PersistentDataPath
    {
        get { return Application.persistentDataPath; }
    }

    /// <summary>
    /// Set once the worlds of the old layout (straight under Saved) have been moved into Saved/Creative.
    /// </summary>
    public static bool CreativeGamesMoved
    {
        get { return PlayerPrefs.GetInt(CreativeGamesMovedKey, 0) == 1; }
        set
        {
            PlayerPrefs.SetInt(CreativeGamesMovedKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The skin id sent at login (a Skin value).
    /// </summary>
    public static short Skin
    {
        get { return (short)PlayerPrefs.GetInt("Skin", 0); }
        set { PlayerPrefs.SetInt("Skin", value); }
    }

    public static bool IsRated
    {
        get { return GetBool("IsRated", false); }
        set { SetBool("IsRated", value); }
    }

    /// <summary>
    /// Menu entries into a game mode since the rating prompt was last shown.
    /// </summary>
    public static int GamesStarted
    {
        get { return PlayerPrefs.GetInt("GamesStarted", 0); }
        set { PlayerPrefs.SetInt("GamesStarted", value); }
    }

    /// <summary>
    /// Entries between two rating prompts.
    /// </summary>
    public static int RateUsPeriod
    {
        get { return PlayerPrefs.GetInt("RateUsPeriod", 10); }
        set { PlayerPrefs.SetInt("RateUsPeriod", value); }
    }

    /// <summary>
    /// Brightness (0..1) of places no light reaches.
    /// </summary>
    public static float DarkAreaBrightness
    {
        get { return PlayerPrefs.GetFloat("DarkAreaBrightness", 0.15f); }
        set { PlayerPrefs.SetFloat("DarkAreaBrightness", value); }
    }

    public static bool EnableClouds
    {
        get { return GetBool("EnableClouds", true); }
        set { SetBool("EnableClouds", value); }
    }

    /// <summary>
    /// Distance where the fog hides everything.
    /// </summary>
    public static float FogDistance
    {
        get { return PlayerPrefs.GetFloat("FogDistance", 40f); }
        set { PlayerPrefs.SetFloat("FogDistance", value); }
    }

    public static float MainCameraFarClip
    {
        get { return PlayerPrefs.GetFloat("MainCameraFarClip", 64f); }
        set { PlayerPrefs.SetFloat("MainCameraFarClip", value); }
    }

    public static bool Autojump
    {
        get { return GetBool("Autojump", true); }
        set { SetBool("Autojump", value); }
    }

    public static bool HideMovePad
    {
        get { return GetBool("HideMovePad", false); }
        set { SetBool("HideMovePad", value); }
    }

    /// <summary>
    /// Look and aim with separate hands: a cross in the middle of the screen marks the target.
    /// </summary>
    public static bool IsSplitControlMode
    {
        get { return GetBool("IsSplitControlMode", false); }
        set { SetBool("IsSplitControlMode", value); }
    }

    public static bool Sound
    {
        get { return GetBool("Sound", true); }
        set { SetBool("Sound", value); }
    }

    private static bool GetBool(string key, bool defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    private static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
