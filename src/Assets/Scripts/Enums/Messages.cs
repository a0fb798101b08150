namespace Assets.Scripts.Enums
{
    /// <summary>
    /// The incoming events NetworkWorker keeps while the map loads, on the ids of EventType.
    /// </summary>
    public enum Messages : byte
    {
        ADD_PLAYER_IN_MAP = EventType.PLAYER_JOINED_ROOM,
        PLAYER_DISCONNECTED = EventType.PLAYER_DISCONNECTED,
        MODIFIED_BLOCK = EventType.BLOCK_TYPE,
        ALL_PLAYERS_INFO = EventType.PLAYERS_INFO,
    }
}
