/// <summary>
/// Reads the join-room reply: two flag bytes on success, or the whole payload as a message on
/// error.
/// </summary>
public class JoinRoomResponseEvent : ClientGameEvent
{
	public JoinRoomResponseEvent()
	{
		EventType = global::EventType.JOIN_ROOM_RESPONSE;
	}

	public bool IsOwner { get; set; }

	public bool IsReadOnly { get; set; }

	public string Message { get; set; }

	public override void Parse(BEBinaryParser dis)
	{
		// A flag byte of exactly 1 means true; any other value means false.
		if (GetError() == 0)
		{
			IsOwner = dis.ReadByte() == 1;
			IsReadOnly = dis.ReadByte() == 1;
		}
		else
		{
			Message = IOUtils.getString(dis, ByteArrayLength);
		}
	}
}
