/// <summary>
/// Parses a chat packet into display text. It reads a message-type byte, a short-prefixed player
/// name and a short-prefixed message, then picks either the raw message or a localized template by
/// type.
/// </summary>
public class ChatEvent : ClientGameEvent
{
	private string chatMessage;

	public ChatEvent()
	{
		EventType = global::EventType.CHAT;
	}

	public string getChatMessage()
	{
		return chatMessage;
	}

	/// <summary>
	/// Both strings are read before the switch, whatever the type. This keeps the parser's byte
	/// count aligned even when a string goes unused.
	/// </summary>
	public override void Parse(BEBinaryParser dis)
	{
		var messageType = dis.ReadByte();
		var playerNameBytes = dis.ReadInt16();
		var playerName = IOUtils.getString(dis, playerNameBytes);

		var chatMsgBytes = dis.ReadInt16();
		var message = IOUtils.getString(dis, chatMsgBytes);

		// For an unrecognized type byte, chatMessage stays null.
		switch (messageType)
		{
			case (byte)ChatMessageType.CUSTOM:
				chatMessage = message;
				break;
			case (byte)ChatMessageType.PLAYER_JOINED_ROOM:
				chatMessage = string.Format(Language.Get("ChatMessageType.PLAYER_JOINED_ROOM"), playerName);
				break;
			case (byte)ChatMessageType.PLAYER_LEFT_ROOM_MESSAGE:
				chatMessage = string.Format(Language.Get("ChatMessageType.PLAYER_LEFT_ROOM_MESSAGE"), playerName);
				break;
			case (byte)ChatMessageType.PLAYER_GETS_A_WARNING:
				chatMessage = string.Format(Language.Get("ChatMessageType.PLAYER_GETS_A_WARNING"), playerName);
				break;
			case (byte)ChatMessageType.PERMISSION_FOR_AREA:
				chatMessage = Language.Get("ChatMessageType.PERMISSION_FOR_AREA");
				break;
		}
	}

	/// <summary>
	/// These values must match the type bytes sent by the server. Their order differs from the
	/// order of the switch cases.
	/// </summary>
	private enum ChatMessageType : byte
	{
		CUSTOM = 0,
		PLAYER_JOINED_ROOM = 1,
		PLAYER_GETS_A_WARNING = 2,
		PLAYER_LEFT_ROOM_MESSAGE = 3,
		PERMISSION_FOR_AREA = 4,
	}
}
