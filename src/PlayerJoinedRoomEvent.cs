/// <summary>
/// Carries the joining player's info. ObjectCodec fills in the PlayerInfo that the constructor
/// creates, straight from the bounded parser.
/// </summary>
public class PlayerJoinedRoomEvent : ClientGameEvent
{
	#region CONSTRUCTORS
	public PlayerJoinedRoomEvent()
	{
		EventType = global::EventType.PLAYER_JOINED_ROOM;
		this.Player = new PlayerInfo();
	}

	public PlayerInfo Player { get; private set; }
	#endregion

	public override void Parse(BEBinaryParser dis)
	{
		ObjectCodec.decode(dis, this.Player);
	}
}
