/*
 * Reads another player's action into a reused PlayerAction instance.
 */
using Object = UnityEngine.Object;

public class PlayerActionEvent : ClientGameEvent
{
	private readonly PlayerAction playerAction;

	public PlayerActionEvent()
	{
		EventType = global::EventType.PLAYER_ACTION;
		playerAction = new PlayerAction();
	}

	public PlayerAction getPlayerAction()
	{
		return playerAction;
	}

	public override void Parse(BEBinaryParser dis)
	{
		// The payload is five bytes: a four-byte big-endian player id and then one action byte.
		playerAction.playerId = dis.ReadInt32();
		playerAction.action = dis.ReadByte();
	}
}
