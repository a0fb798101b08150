/// <summary>
/// Reads the create-room reply, taking its whole payload as one upload-token string.
/// </summary>
public class CreateRoomResponseEvent : ClientGameEvent
{
	private string uploadToken;

	public CreateRoomResponseEvent()
	{
		EventType = global::EventType.CREATE_ROOM_RESPONSE;
	}

	public string getUploadToken()
	{
		return uploadToken;
	}

	public override void Parse(BEBinaryParser dis)
	{
		uploadToken = IOUtils.getString(dis, ByteArrayLength);
	}
}
