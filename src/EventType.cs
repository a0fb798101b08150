/// <summary>
/// Event ids of the game protocol, both directions. Chat uses one id both ways. The ids of the
/// requests a playing user makes are the ones UsefullGameEvents lists.
/// </summary>
public static class EventType
{
    /// <summary>
    /// Each id is the one byte kept in GameEvent.EventType, so it must fit 0 to 255 and differ from
    /// every other; renumbering one changes what is sent.
    /// </summary>
    public const byte LOGIN_REQUEST = 1;
    /// <summary>
    /// Most responses take the id right after their request: 1 and 2 here, then 3 and 4, 8 and 9,
    /// 12 and 13, 14 and 15, 18 and 19.
    /// </summary>
    public const byte LOGIN_RESPONSE = 2;
    public const byte CHECK_VERSION_REQUEST = 3;
    public const byte CHECK_VERSION_RESPONSE = 4;
    public const byte ROOMLIST_REQUEST = 5;
    public const byte ROOMLIST = 6;
    public const byte ROOMS_SEARCH_REQUEST = 7;
    public const byte PING_REQUEST = 8;
    public const byte PING_RESPONSE = 9;
    public const byte CHAT = 10;
    public const byte CREATE_ROOM_REQUEST = 12;
    public const byte CREATE_ROOM_RESPONSE = 13;
    public const byte JOIN_ROOM_REQUEST = 14;
    public const byte JOIN_ROOM_RESPONSE = 15;
    public const byte PLAYERS_INFO = 16;
    public const byte MODIFIED_BLOCKS = 17;
    public const byte GRAPHICS_INITED_REQUEST = 18;
    public const byte GRAPHICS_INITED_RESPONSE = 19;
    public const byte PLAYER_JOINED_ROOM = 20;
    public const byte PLAYER_DISCONNECTED = 21;
    /// <summary>
    /// Moves, actions and block types come in threes: request, response, then an id without Request
    /// in its name (24 to 26, 27 to 29, 30 to 32).
    /// </summary>
    public const byte PLAYER_MOVE_REQUEST = 24;
    public const byte MOVE_RESPONSE = 25;
    public const byte PLAYER_MOVE = 26;
    public const byte PLAYER_ACTION_REQUEST = 27;
    public const byte ACTION_RESPONSE = 28;
    public const byte PLAYER_ACTION = 29;
    public const byte BLOCK_TYPE_REQUEST = 30;
    public const byte BLOCK_TYPE_RESPONSE = 31;
    public const byte BLOCK_TYPE = 32;
    public const byte LIKE_REQUEST = 34;
    public const byte DISLIKE_REQUEST = 37;
    public const byte REPORT_ABUSE_REQUEST = 51;
    public const byte POPUP_MESSAGE = 52;
}
