using UnityEngine;

/// <summary>
/// Player settings, kept in PlayerPrefs.
/// </summary>
public static class OptionsStorage
{
    private const string PlayerNameKey = "PlayerName";

    public static string PlayerName
    {
        get { return PlayerPrefs.GetString(PlayerNameKey, string.Empty); }
        set { PlayerPrefs.SetString(PlayerNameKey, value); }
    }

    /// <summary>
    /// Sets the name and saves the settings at once (the server may rename the player at login).
    /// </summary>
    public static void SetPlayerName(string name)
    {
        PlayerName = name;
        PlayerPrefs.Save();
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
    /// Brightness (0..1) of places no light reaches.
    /// </summary>
    public static float DarkAreaBrightness
    {
        get { return PlayerPrefs.GetFloat("DarkAreaBrightness", 0.15f); }
        set { PlayerPrefs.SetFloat("DarkAreaBrightness", value); }
    }
}
