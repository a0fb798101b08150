/*
 * Reads another player's camera position into a MultiplayerCamera that is created once per event
 * and filled in by ObjectCodec.
 */
using Object = UnityEngine.Object;

public class PlayerMoveEvent : ClientGameEvent
{
	private readonly MultiplayerCamera camera;

	public PlayerMoveEvent()
	{
		EventType = global::EventType.PLAYER_MOVE;
		camera = new MultiplayerCamera();
	}

	public MultiplayerCamera getCamera()
	{
		return camera;
	}

	public override void Parse(BEBinaryParser dis)
	{
		ObjectCodec.decode(dis, camera);
	}
}
