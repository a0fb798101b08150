/*
 * Reads one block change. The decoded BlockInfo replaces the empty instance made in the
 * constructor.
 */
using Object = UnityEngine.Object;

public class SetBlockTypeEvent : ClientGameEvent
{
	#region CONSTRUCTORS
	public SetBlockTypeEvent()
	{
		EventType = global::EventType.BLOCK_TYPE;
		this.BlockInfo = new BlockInfo();
	}

	public BlockInfo BlockInfo { get; private set; }
	#endregion

	public override void Parse(BEBinaryParser dis)
	{
		this.BlockInfo = ObjectCodec.DecodeBlockInfo(dis);
	}
}
