/*
 * Marks an incoming event as a move response; adds no fields or parsing.
 */
using Object = UnityEngine.Object;

public class MoveResponseEvent : ClientGameEvent
{
	public MoveResponseEvent()
	{
		EventType = global::EventType.MOVE_RESPONSE;
	}
}
