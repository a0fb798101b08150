/*
 * Builds outbound request events for the client to send. Each builder creates a ClientGameEvent
 * with the request type, sets the player id when it has one, and attaches a payload encoded by
 * ObjectCodec or as UTF-8 text. Like, Dislike and Ping carry no payload. Move and GraphicsInited
 * share one camera encoder and differ only in event type.
 */
using System.Text;
using UnityEngine;

public class EventFactory
{
	/// <summary>
	/// Action
	/// </summary>
	public static ClientGameEvent Action(int playerId, byte action)
	{
		var ev = new ClientGameEvent(EventType.PLAYER_ACTION_REQUEST);
		ev.SetPlayerId(playerId);
		ev.setData(ObjectCodec.EncodePlayerAction(playerId, action));
		return ev;
	}

	/// <summary>
	/// Player set block
	/// </summary>
	public static ClientGameEvent BlockType(int playerId, int x, int y, int z, int chunkX, int chunkZ, byte blockType, byte prevBlockType, byte blockData, byte prevBlockData)
	{
		var ev = new ClientGameEvent(EventType.BLOCK_TYPE_REQUEST);
		ev.SetPlayerId(playerId);
		// Each int is cast to short before encoding, so values outside -32768..32767 wrap. For
		// example, x = 40000 is sent as -25536.
		ev.setData(ObjectCodec.EncodeBlockInfo((short)x, (short)y, (short)z, (short)chunkX, (short)chunkZ, blockType, prevBlockType, blockData, prevBlockData));
		return ev;
	}

	/// <summary>
	/// Send chat message to room
	/// </summary>
	public static ClientGameEvent Chat(int playerId, string msg)
	{
		var ev = new ClientGameEvent(EventType.CHAT);
		ev.SetPlayerId(playerId);
		// The chat text goes out as UTF-8 bytes, unlike the one-byte-per-char strings written by
		// BufferUtils.writeStr.
		var bytes = new UTF8Encoding().GetBytes(msg);
		ev.setData(bytes);
		return ev;
	}

	/// <summary>
	/// Check client version
	/// </summary>
	public static ClientGameEvent CheckVersion(string marketName, int clientBuildVersion)
	{
		// Version checks and logins are sent before a player id exists, so neither sets one.
		var ev = new ClientGameEvent(EventType.CHECK_VERSION_REQUEST);
		ev.setData(ObjectCodec.encodeCheckVersion(marketName, clientBuildVersion));
		return ev;
	}

	/// <summary>
	/// Create room
	/// </summary>
	public static ClientGameEvent CreateRoom(int playerId, string roomName, string password, bool isReadOnly)
	{
		var ev = new ClientGameEvent(EventType.CREATE_ROOM_REQUEST);
		ev.SetPlayerId(playerId);
		ev.setData(ObjectCodec.encodeRoom(roomName, password, isReadOnly));
		return ev;
	}

	/// <summary>
	/// Dislike room
	/// </summary>
	public static ClientGameEvent Dislike(int playerId)
	{
		// A request with only a type and player id; setData is not called.
		var ev = new ClientGameEvent(EventType.DISLIKE_REQUEST);
		ev.SetPlayerId(playerId);
		return ev;
	}

	/// <summary>
	/// Graphics handshake
	/// </summary>
	public static ClientGameEvent GraphicsInited(int playerId, Vector3 at, Vector3 eye, Vector3 up)
	{
		// The same camera payload as Move, sent under the graphics-initialized request type.
		return EventFactory.Pmove(EventType.GRAPHICS_INITED_REQUEST, playerId, at, eye, up);
	}

	/// <summary>
	/// Join room
	/// </summary>
	public static ClientGameEvent JoinRoom(int playerId, string roomName, string password)
	{
		// The room name is also given to the constructor, and the encoded room is always marked as
		// not read-only.
		var ev = new ClientGameEvent(EventType.JOIN_ROOM_REQUEST, roomName);
		ev.SetPlayerId(playerId);
		ev.setData(ObjectCodec.encodeRoom(roomName, password, false));
		return ev;
	}

	/// <summary>
	/// Like room
	/// </summary>
	public static ClientGameEvent Like(int playerId)
	{
		var ev = new ClientGameEvent(EventType.LIKE_REQUEST);
		ev.SetPlayerId(playerId);
		return ev;
	}

	/// <summary>
	/// Login to server
	/// </summary>
	public static ClientGameEvent Login(string playerName, short skinType, string clientVersion, string deviceId, string deviceName, string osVersion, string extra)
	{
		var ev = new ClientGameEvent(EventType.LOGIN_REQUEST);
		ev.setData(ObjectCodec.encodeLoginRequest(playerName, skinType, clientVersion, deviceId, deviceName, osVersion, extra));
		return ev;
	}

	/// <summary>
	/// Send camera-settings to server
	/// </summary>
	public static ClientGameEvent Move(int playerId, Vector3 at, Vector3 eye, Vector3 up)
	{
		return EventFactory.Pmove(EventType.PLAYER_MOVE_REQUEST, playerId, at, eye, up);
	}

	/// <summary>
	/// Ping
	/// </summary>
	public static ClientGameEvent Ping(int playerId)
	{
		var ev = new ClientGameEvent(EventType.PING_REQUEST);
		ev.SetPlayerId(playerId);
		return ev;
	}

	/// <summary>
	/// Shared by Move and GraphicsInited. The payload is a MultiplayerCamera built from the player
	/// id, eye and at.
	/// </summary>
	private static ClientGameEvent Pmove(byte eventType, int playerId, Vector3 at, Vector3 eye, Vector3 up)
	{
		var ev = new ClientGameEvent(eventType);
		ev.SetPlayerId(playerId);
		ev.setData(ObjectCodec.encode(new MultiplayerCamera { playerId = playerId, eye = eye, at = at }));
		return ev;
	}

	/// <summary>
	/// Report abuse
	/// </summary>
	public static ClientGameEvent ReportAbuse(int playerId, int enemyId, string abuseText)
	{
		// Text longer than 300 characters is cut to its first 300; for example, a 450-character
		// report keeps characters 0 to 299. Null passes through unchanged.
		if (abuseText != null && abuseText.Length > 300)
		{
			abuseText = abuseText.Substring(0, 300);
		}

		var ev = new ClientGameEvent(EventType.REPORT_ABUSE_REQUEST);
		ev.SetPlayerId(playerId);
		ev.setData(ObjectCodec.encodeReportAbuse(enemyId, abuseText));
		return ev;
	}

	public static ClientGameEvent RoomList(int playerId, byte roomlistType, int fromIndex)
	{
		var ev = new ClientGameEvent(EventType.ROOMLIST_REQUEST);
		ev.SetPlayerId(playerId);
		// roomlistType and fromIndex are passed straight to the encoder without checks.
		ev.setData(ObjectCodec.encodeRoomlistRequest(roomlistType, fromIndex));
		return ev;
	}

	public static ClientGameEvent RoomSearch(int playerId, string searchString, int fromIndex)
	{
		var ev = new ClientGameEvent(EventType.ROOMS_SEARCH_REQUEST);
		ev.SetPlayerId(playerId);
		ev.setData(ObjectCodec.EncodeRoomSearchRequest(searchString, fromIndex));
		return ev;
	}
}
