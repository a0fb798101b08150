/*
 * Marks an incoming event as a block-type response; adds no fields or parsing.
 */
using Object = UnityEngine.Object;

public class BlockTypeResponseEvent : ClientGameEvent
{
	public BlockTypeResponseEvent()
	{
		EventType = global::EventType.BLOCK_TYPE_RESPONSE;
	}
}
