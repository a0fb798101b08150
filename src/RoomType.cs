/// <summary>
/// Room list kinds; the values are the list types on the wire (see RoomlistRequest).
/// </summary>
public enum RoomType : byte
{
    RoomsSearch = RoomlistRequest.ROOMLIST_SEARCH_RESULT,
    RoomsByPlayerNumber = RoomlistRequest.ROOMLIST_TYPE_ACTIVE_PLAYERS,
    RoomsByRating = RoomlistRequest.ROOMLIST_TYPE_RATING,
    RoomsReadOnly = RoomlistRequest.ROOMLIST_TYPE_READONLY,
}
