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
}
