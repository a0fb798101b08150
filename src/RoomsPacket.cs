using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A packet that holds the list of rooms from the server
/// Sends the packet count, which holds the information about how many packets are to be received.
/// </summary>
public class RoomsPacket
{
    public List<RoomPack> rooms;
    public int curPacket;
    public int packetCount;
    public byte sortType;
    /// <summary>
    /// Taken from the first packet header; the other fields describe this packet only.
    /// </summary>
    public short initRoomlistSize;

    public RoomsPacket(List<RoomPack> rooms, int curPacket, int packetCount, byte sortType, short initRoomlistSize)
    {
        this.rooms = rooms;
        this.curPacket = curPacket;
        this.packetCount = packetCount;
        this.sortType = sortType;
        this.initRoomlistSize = initRoomlistSize;
    }

    public override string ToString()
    {
        // Throws if rooms is null.
        return new StringBuilder("RoomsPacket(").Append(" rooms: ").Append(rooms.Count).Append(" curpack: ")
            .Append(curPacket).Append(" packcount: ").Append(packetCount).Append(" sorttype: ").Append(sortType)
            .Append(" initsize: ").Append(initRoomlistSize).Append(" )").ToString();
    }
}
