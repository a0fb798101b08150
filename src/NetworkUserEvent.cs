/// <summary>
/// Names of the incoming events Multiplayer handles, on the ids of EventType.
/// </summary>
public static class NetworkUserEvent
{
    /// <summary>
    /// Each name copies an EventType id as a compile-time constant, so a switch on these names
    /// matches exactly the byte EventType defines, and a changed id takes effect once this code is
    /// compiled again.
    /// </summary>
    public const byte CheckVersionResponse = EventType.CHECK_VERSION_RESPONSE;
    public const byte LoginResponse = EventType.LOGIN_RESPONSE;
    public const byte RoomListResponse = EventType.ROOMLIST;
    public const byte JoinRoomResponse = EventType.JOIN_ROOM_RESPONSE;
    public const byte ChatEvent = EventType.CHAT;
    public const byte PlayersListResponse = EventType.PLAYERS_INFO;
    /// <summary>
    /// PlayerMoved is bound to PLAYER_MOVE, while PlayerMovedResponse below is bound to
    /// MOVE_RESPONSE, a different EventType member.
    /// </summary>
    public const byte PlayerMoved = EventType.PLAYER_MOVE;
    public const byte PlayerAction = EventType.PLAYER_ACTION;
    public const byte PlayerJoinedRoom = EventType.PLAYER_JOINED_ROOM;
    public const byte PlayerDisconnected = EventType.PLAYER_DISCONNECTED;
    public const byte CreateRoomResponse = EventType.CREATE_ROOM_RESPONSE;
    public const byte ModifiedBlocksResponse = EventType.MODIFIED_BLOCKS;
    public const byte SetBlockTypeResponse = EventType.BLOCK_TYPE;
    public const byte PlayerMovedResponse = EventType.MOVE_RESPONSE;
    public const byte ServerPopupMessage = EventType.POPUP_MESSAGE;
    public const byte GraphicsInitializedResponse = EventType.GRAPHICS_INITED_RESPONSE;
}
