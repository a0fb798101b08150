/*
 * Marks an incoming event as the graphics-initialized response; adds no fields or parsing.
 */
using Object = UnityEngine.Object;

public class GraphicsInitedResponseEvent : ClientGameEvent
{
	public GraphicsInitedResponseEvent()
	{
		EventType = global::EventType.GRAPHICS_INITED_RESPONSE;
	}
}
