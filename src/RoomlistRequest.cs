/// <summary>
/// A packet that holds a list of rooms, that are sent from a [begin] to an [end]
/// It is responsible for sending a room list, which holds rooms from the [begin] to the [end] position
/// </summary>
public class RoomlistRequest
{
    /// <summary>
    /// Value 2 is not defined here.
    /// </summary>
    public const byte ROOMLIST_SEARCH_RESULT = 0;
    public const byte ROOMLIST_TYPE_ACTIVE_PLAYERS = 1;
    public const byte ROOMLIST_TYPE_RATING = 3;
    public const byte ROOMLIST_TYPE_READONLY = 4;
    public byte roomlistType;
    public int fromIndex;
}
