using Assets.Scripts.Tools.FileProcessing;

/// <summary>
/// Game-wide state flags.
/// </summary>
public static class Globals
{
    /// <summary>
    /// True while a world is being played (the game scene), false in the menus.
    /// </summary>
    public static bool IsGameMode;

    /// <summary>
    /// True in a room of the game server, false in a world of this device.
    /// </summary>
    public static bool IsMultiplayerMode;

    public static GameType GameType;
    public static MapType MapType;
    public static string WorldName;
    public static SavedGame SavedGame;

    /// <summary>
    /// A world the generator makes (flat or random), not one copied from a saved world.
    /// </summary>
    public static bool IsGenerated
    {
        get { return MapType != MapType.Saved; }
    }

    public static bool IsSurvival
    {
        get { return GameType == GameType.Survival; }
    }

    /// <summary>
    /// How far, in blocks, the player reaches blocks and creatures.
    /// </summary>
    public const float InteractionDistance = 5f;
}
