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
}
