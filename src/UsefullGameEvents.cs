/*
 * Keeps a fixed list of event type codes and answers whether a given game event's type is among
 * them.
 */
using System.Collections.Generic;

public class UsefullGameEvents
{
    public static readonly List<byte> Events = new List<byte>()
    {
        EventType.LOGIN_REQUEST,
        EventType.CHAT,
        EventType.CREATE_ROOM_REQUEST,
        EventType.JOIN_ROOM_REQUEST,
        EventType.GRAPHICS_INITED_REQUEST,
        EventType.PLAYER_MOVE_REQUEST,
        EventType.PLAYER_ACTION_REQUEST,
        EventType.BLOCK_TYPE_REQUEST,
        EventType.LIKE_REQUEST,
        EventType.DISLIKE_REQUEST,
        EventType.REPORT_ABUSE_REQUEST
    };

    /// <summary>
    /// Searches the eleven codes one by one for gameEvent.EventType; a null gameEvent throws.
    /// </summary>
    public static bool Contains(GameEvent gameEvent)
    {
        return Events.Contains(gameEvent.EventType);
    }
}
