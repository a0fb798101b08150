/// <summary>
/// A packet which holds basic event information - the player's id and the action
/// </summary>
public class PlayerAction
{
    public int playerId;
    /// <summary>
    /// Stored as int but sent as a single byte.
    /// </summary>
    public int action;
}
