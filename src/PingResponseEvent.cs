/*
 * Marks an incoming event as a ping response; adds no fields or parsing.
 */
using Object = UnityEngine.Object;

public class PingResponseEvent : ClientGameEvent
{
	public PingResponseEvent()
	{
		EventType = global::EventType.PING_RESPONSE;
	}
}
