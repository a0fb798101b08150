/*
 * Carries the blocks decoded from one packet with that packet's index and the total packet count;
 * the values are set only through the constructor.
 */
using System.Collections.Generic;

public class ModifiedBlockPack
{
    public ModifiedBlockPack(List<BlockInfo> blocks, int curPacket, int packetCount)
    {
        Blocks = blocks;
        CurPacket = curPacket;
        PacketCount = packetCount;
    }


    public List<BlockInfo> Blocks { get; private set; }
    public int CurPacket { get; private set; }
    public int PacketCount { get; private set; }
}
