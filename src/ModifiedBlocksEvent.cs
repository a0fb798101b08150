/*
 * Copies the whole payload into a memory stream and decodes the modified-block pack from it with a
 * plain big-endian reader, outside the parser's byte counting.
 */
using System.IO;
using UnityEngine;

public class ModifiedBlocksEvent : ClientGameEvent
{
	public ModifiedBlocksEvent()
	{
		EventType = global::EventType.MODIFIED_BLOCKS;
	}

	public ModifiedBlockPack Blocks { get; private set; }


	public override void Parse(BEBinaryParser dis)
	{
		Blocks = ObjectCodec.DecodeBlocks(new BEBinaryReader(new MemoryStream(dis.ReadBytes(ByteArrayLength))));
	}
}
