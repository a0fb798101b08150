/*
 * Turns the next event on the wire into a typed object. It reads one type byte, creates the
 * matching subclass, reads its header, and then parses the payload through a BEBinaryParser
 * limited to the header's ByteArrayLength. If the payload was under-read, the leftover bytes are
 * skipped so the next event starts at the right place. Unknown types fall back to a generic event
 * that reads itself.
 */
using UnityEngine;

public class EventParser
{
	/// <summary>
	/// Returns null for any type byte not listed. Parse treats null as an unknown event.
	/// </summary>
	private static ClientGameEvent CreateEvent(byte eventType)
	{
		switch (eventType)
		{
			case EventType.PLAYER_MOVE: return new PlayerMoveEvent();
			case EventType.PLAYER_ACTION: return new PlayerActionEvent();
			case EventType.BLOCK_TYPE: return new SetBlockTypeEvent();
			case EventType.CHAT: return new ChatEvent();
			case EventType.MOVE_RESPONSE: return new MoveResponseEvent();
			case EventType.PLAYER_JOINED_ROOM: return new PlayerJoinedRoomEvent();
			case EventType.PLAYER_DISCONNECTED: return new PlayerDisconnectedEvent();
			case EventType.PING_RESPONSE: return new PingResponseEvent();
			case EventType.LOGIN_RESPONSE: return new LoginResponseEvent();
			case EventType.CHECK_VERSION_RESPONSE: return new CheckVersionResponseEvent();
			case EventType.JOIN_ROOM_RESPONSE: return new JoinRoomResponseEvent();
			case EventType.ROOMLIST: return new RoomlistEvent();
			case EventType.MODIFIED_BLOCKS: return new ModifiedBlocksEvent();
			case EventType.CREATE_ROOM_RESPONSE: return new CreateRoomResponseEvent();
			case EventType.PLAYERS_INFO: return new PlayersInfoEvent();
			case EventType.GRAPHICS_INITED_RESPONSE: return new GraphicsInitedResponseEvent();
			case EventType.BLOCK_TYPE_RESPONSE: return new BlockTypeResponseEvent();
			case EventType.ACTION_RESPONSE: return new ActionResponseEvent();
			case EventType.POPUP_MESSAGE: return new PopupMessageEvent();
		}
		return null;
	}

	public static ClientGameEvent Parse(BEBinaryReader channel)
	{
		var eventType = channel.ReadByte();
		var ev = CreateEvent(eventType);
		if (ev != null)
		{
			ev.ReadHeader(channel);
			// The parser shares the channel's base stream, so bytes it consumes also advance the
			// channel. Its budget starts at zero for each event.
			var dis = new BEBinaryParser(channel.BaseStream) { PackageLength = ev.ByteArrayLength, CurrentIndex = 0 };
			ev.Parse(dis);
			if (!dis.Check())
			{
				// When the event read too little, the rest is skipped. For example, with
				// PackageLength 10 and 7 bytes read, 3 bytes are consumed. An over-read is only
				// logged.
				if (dis.CurrentIndex < dis.PackageLength)
				{
					dis.ReadBytes(dis.PackageLength - dis.CurrentIndex);
				}
				Logger.LogError(string.Format("Don't pass binary parser Check! Event ID={0}. {1}!={2}", ev.EventType, dis.PackageLength, dis.CurrentIndex));
			}
		}
		else
		{
			Logger.LogWarning("UNPARSED EVENT: ", eventType.ToString());
			// The generic event reads the rest of the packet from the channel itself.
			ev = new ClientGameEvent();
			ev.read(channel);
		}

		return ev;
	}
}
