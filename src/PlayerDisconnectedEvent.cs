/*
 * Reads a disconnect notice whose payload is the departing player's four-byte id.
 */
using Object = UnityEngine.Object;

public class PlayerDisconnectedEvent : ClientGameEvent
{
	private int enemyId;

	public PlayerDisconnectedEvent()
	{
		EventType = global::EventType.PLAYER_DISCONNECTED;
	}

	public int getEnemyId()
	{
		return enemyId;
	}

	public override void Parse(BEBinaryParser dis)
	{
		enemyId = dis.ReadInt32();
	}
}
