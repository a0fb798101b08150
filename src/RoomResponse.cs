/// <summary>
/// Class which contains information about the current room
/// </summary>
public class RoomResponse
{
    /// <summary>
    /// Both flags default to false.
    /// </summary>
    public RoomResponse()
    {

    }

    public RoomResponse(bool isOwner, bool isReadOnly) : this()
    {
        this.IsOwner = isOwner;
        this.IsReadOnly = isReadOnly;
    }

    public bool IsOwner { get; set; }
    public bool IsReadOnly { get; set; }
}
