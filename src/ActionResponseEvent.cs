/*
 * Marks an incoming event as an action response; adds no fields or parsing of its own.
 */
using Object = UnityEngine.Object;

public class ActionResponseEvent : ClientGameEvent
{
	public ActionResponseEvent()
	{
		EventType = global::EventType.ACTION_RESPONSE;
	}
}
