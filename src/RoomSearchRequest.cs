/// <summary>
/// A packet, which is used to search the room by name
/// The search result can be fetched from server by using it
/// </summary>
public class RoomSearchRequest
{
    public string searchString;
    /// <summary>
    /// Zero-based start position within the results.
    /// </summary>
    public int fromIndex;
}
