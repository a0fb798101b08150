/*
 * Decodes the room-list payload into a RoomsPacket, giving the decoder the parser and the declared
 * payload length.
 */
using Object = UnityEngine.Object;

public class RoomlistEvent : ClientGameEvent
{
	private RoomsPacket roomsPacket;

	public RoomlistEvent()
	{
		EventType = global::EventType.ROOMLIST;
	}

	public RoomsPacket GetRoomsPacket()
	{
		return roomsPacket;
	}

	public override void Parse(BEBinaryParser dis)
	{
		roomsPacket = ObjectCodec.DecodeRoomsPacket(dis, ByteArrayLength);
	}
}
