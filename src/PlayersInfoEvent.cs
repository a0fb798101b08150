/*
 * Holds the list of players in the room. The list is either decoded from the payload or handed in
 * directly, as Client does when it replays cached player infos.
 */
using System.Collections.Generic;

public class PlayersInfoEvent : ClientGameEvent
{
	public PlayersInfoEvent()
	{
		EventType = global::EventType.PLAYERS_INFO;
		PlayersInfo = new List<PlayerInfo>();
	}

	public PlayersInfoEvent(List<PlayerInfo> playerInfos) : this()
	{
		PlayersInfo = playerInfos;
	}

	public List<PlayerInfo> PlayersInfo { get; private set; }

	public override void Parse(BEBinaryParser dis)
	{
		// An empty payload keeps the empty list from the constructor instead of calling the
		// decoder.
		if (ByteArrayLength > 0)
		{
			PlayersInfo = ObjectCodec.DecodePlayers(dis.ReadBytes(ByteArrayLength));
		}
	}
}
