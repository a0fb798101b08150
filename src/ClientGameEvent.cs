/// <summary>
/// The event envelope on the wire: type byte, header (sbyte error, int32 player id, int32 body
/// length), then the body. Incoming events read the body in Parse; outgoing ones carry it as data.
/// </summary>
public class ClientGameEvent : GameEvent
{
    private sbyte _error;
    private int _playerId;
    private byte[] _data;

    public ClientGameEvent()
    {
    }

    public ClientGameEvent(byte eventType)
    {
        EventType = eventType;
    }

    public ClientGameEvent(byte eventType, string roomName) : this(eventType)
    {
        RoomName = roomName;
    }

    public string RoomName { get; private set; }

    public int ByteArrayLength { get; private set; }

    public sbyte Error
    {
        get { return _error; }
    }

    public bool HasError
    {
        get { return _error < 0; }
    }

    public sbyte GetError()
    {
        return _error;
    }

    public void SetError(sbyte error)
    {
        _error = error;
    }

    public void SetPlayerId(int playerId)
    {
        _playerId = playerId;
    }

    public byte[] getData()
    {
        return _data;
    }

    public void setData(byte[] data)
    {
        _data = data;
        ByteArrayLength = data == null ? 0 : data.Length;
    }

    /// <summary>
    /// Writes type, header and data; returns the number of bytes written.
    /// </summary>
    public int Write(BEBinaryWriter writer)
    {
        long start = writer.BaseStream.Position;
        writer.Write(EventType);
        writer.Write(_error);
        writer.Write(_playerId);
        BufferUtils.writeByteArray(writer, _data);
        return (int)(writer.BaseStream.Position - start);
    }

    /// <summary>
    /// Reads the header that follows the type byte; the body is left for Parse.
    /// </summary>
    public void ReadHeader(BEBinaryReader reader)
    {
        _error = reader.ReadSByte();
        _playerId = reader.ReadInt32();
        ByteArrayLength = reader.ReadInt32();
    }

    /// <summary>
    /// Reads header and body of an event whose type byte was already read, keeping the body as data.
    /// </summary>
    public void read(BEBinaryReader reader)
    {
        ReadHeader(reader);
        _data = reader.ReadBytes(ByteArrayLength);
    }

    public virtual void Parse(BEBinaryParser dis)
    {
    }
}
