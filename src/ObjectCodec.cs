/*
 * Turns network messages into byte arrays and back with BEBinaryWriter and BEBinaryReader. Each
 * encoder fills a new MemoryStream from PreparePackBuffer and returns just the written bytes
 * through byteBufferToArray. Each decoder reads fields in the order its encoder writes them, so
 * both sides must change together. Strings go through BufferUtils.writeStr and
 * BufferUtils.ReadStr, or IOUtils.getStr for room lists. Several byte[] decoders wrap the array
 * with PrepareUnpackBuffer and pass it to an overload that takes a reader, and most decoders
 * return null for null input. Player, block and room records are read back to back until PeekChar
 * reports the end of the stream.
 */
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Multiplayer;
using UnityEngine;

public class ObjectCodec
{
    /// <summary>
    /// 5000 is only the starting capacity; the MemoryStream grows if more is written.
    /// </summary>
    private static BEBinaryWriter PreparePackBuffer()
    {
        var byteBuffer = new BEBinaryWriter(new MemoryStream(5000));
        return byteBuffer;
    }

    private static BEBinaryReader PrepareUnpackBuffer(byte[] data)
    {
        var byteBuffer = new BEBinaryReader(new MemoryStream(data));
        return byteBuffer;
    }

    /// <summary>
    /// Cuts the stream at the write position, rewinds and copies everything out, so the result
    /// holds only what was written; a single Write(int) yields 4 bytes. The position must still be
    /// at the end of the written data.
    /// </summary>
    private static byte[] byteBufferToArray(BEBinaryWriter byteBuffer)
    {
        byteBuffer.BaseStream.SetLength(byteBuffer.BaseStream.Position);
        byteBuffer.BaseStream.Position = 0;
        byte[] result = new byte[(int)(byteBuffer.BaseStream.Length - byteBuffer.BaseStream.Position)];
        byteBuffer.BaseStream.Read(result, 0, result.Length);
        return result;
    }

    /// <summary>
    /// Writes the player id, the look-at point and the eye, three floats each, in the order decode
    /// reads them.
    /// </summary>
    private static void encode(BEBinaryWriter byteBuffer, MultiplayerCamera camera)
    {
        byteBuffer.Write(camera.playerId);
        byteBuffer.Write(camera.at.x);
        byteBuffer.Write(camera.at.y);
        byteBuffer.Write(camera.at.z);
        byteBuffer.Write(camera.eye.x);
        byteBuffer.Write(camera.eye.y);
        byteBuffer.Write(camera.eye.z);
        // These three int zeros fill slots that decode reads back as three floats and discards.
        byteBuffer.Write(0);
        byteBuffer.Write(0);
        byteBuffer.Write(0);
    }

    public static void decode(BEBinaryReader byteBuffer, MultiplayerCamera camera)
    {
        camera.playerId = byteBuffer.ReadInt32();
        // The look-at point is read as encode writes it (the sender's position).
        float x1 = byteBuffer.ReadSingle();
        float y1 = byteBuffer.ReadSingle();
        float z1 = byteBuffer.ReadSingle();
        camera.at = new Vector3(x1, y1, z1);
        float x2 = byteBuffer.ReadSingle();
        float y2 = byteBuffer.ReadSingle();
        float z2 = byteBuffer.ReadSingle();
        camera.eye = new Vector3(x2, y2, z2);
        // These discarded reads move past the padding; without them, every record after this one
        // in DecodePlayers would start at the wrong offset.
        byteBuffer.ReadSingle();
        byteBuffer.ReadSingle();
        byteBuffer.ReadSingle();
    }

    /// <summary>
    /// Reads one player record: id, name, skin as a short, then the embedded camera, which carries
    /// its own playerId read separately from player.Id.
    /// </summary>
    public static void decode(BEBinaryReader byteBuffer, PlayerInfo player)
    {
        player.Id = byteBuffer.ReadInt32();
        player.Name = BufferUtils.ReadStr(byteBuffer);
        player.SkinId = byteBuffer.ReadInt16();
        MultiplayerCamera camera = new MultiplayerCamera();
        decode(byteBuffer, camera);
        player.Camera = camera;
    }
    /// <summary>
    /// Expects two ints, this packet's index and the packet count, then back-to-back 12-byte block
    /// records until the stream ends; a null reader gives null.
    /// </summary>
    public static ModifiedBlockPack DecodeBlocks(BEBinaryReader data)
    {
        if (data == null) return null;
        int curPacket = data.ReadInt32();
        int packetCount = data.ReadInt32();
        List<BlockInfo> blocks = new List<BlockInfo>();
        while (data.PeekChar() != -1)
        {
            blocks.Add(DecodeBlockInfo(data));
        }
        return new ModifiedBlockPack(blocks, curPacket, packetCount);
    }

    public static RoomsPacket DecodeRoomsPacket(BEBinaryReader dis, int length)
    {
        int curPacket = dis.ReadInt32();
        int packetCount = dis.ReadInt32();
        short initRoomlistSize = dis.ReadInt16();
        byte sortType = dis.ReadByte();
        List<RoomPack> rooms = new List<RoomPack>();
        // The header just read is 4+4+2+1 = 11 bytes, so the running size starts at 11.
        int currLength = 11;
        // Stops at the end of the stream, when length is 0, or once the counted size reaches
        // length; for example, length 11 reads no rooms.
        while (dis.PeekChar() != -1 && length != 0 && currLength < length)
        {
            // Object initializers run in the order written, so these reads follow the wire order;
            // any flag byte other than 1 gives false.
            var pack = new RoomPack()
            {
                Id = dis.ReadInt32(),
                Name = IOUtils.getStr(dis),
                HasPassword = dis.ReadByte() == 1,
                UserCount = dis.ReadInt16(),
                MaxUserCount = dis.ReadInt16(),
                EntrancesNumber = dis.ReadInt32(),
                Rating = dis.ReadInt32(),
                IsReadOnly = dis.ReadByte() == 1
            };
            // Adds 20 plus the name's character count, or 20 for a null name; e.g. the name "abc"
            // takes currLength from 11 to 34.
            currLength += 20 + (pack.Name == null ? 0 : pack.Name.Length);
            rooms.Add(pack);
        }
        return new RoomsPacket(rooms, curPacket, packetCount, sortType, initRoomlistSize);
    }

    /// <summary>
    /// A null player writes nothing. The skin sent depends on clientVersion: above 2.4 it goes
    /// whole, above 2.1 as SkinId % 10, otherwise as SkinId % 3, so SkinId 12 goes out as 12, 2 or
    /// 0.
    /// </summary>
    public static void encode(BEBinaryWriter byteBuffer, PlayerInfo player, string clientVersion)
    {
        if (player == null) return;
        byteBuffer.Write(player.Id);
        BufferUtils.writeStr(byteBuffer, player.Name, true);
        if(ClientVersionUtil.isVersionGreaterThan(clientVersion, "2.4"))
        {
            byteBuffer.Write((short)player.SkinId);
        } else if(ClientVersionUtil.isVersionGreaterThan(clientVersion, "2.1"))
        {
            byteBuffer.Write((short)(player.SkinId % 10));
        } else
        {
            byteBuffer.Write((short)(player.SkinId % 3));
        }
        encode(byteBuffer, player.Camera);
    }

    /// <summary>
    /// Reads player records back to back until PeekChar reports the end; an empty array gives an
    /// empty list and a null array gives null.
    /// </summary>
    public static List<PlayerInfo> DecodePlayers(byte[] data)
    {
        if (data == null) return null;
        var byteBuffer = PrepareUnpackBuffer(data);
        var resPlayers = new List<PlayerInfo>();
        while (byteBuffer.PeekChar() != -1)
        {
            var player = new PlayerInfo();
            decode(byteBuffer, player);
            resPlayers.Add(player);
        }

        return resPlayers;
    }

    /// <summary>
    /// Payload is the market name string followed by the build number as an int.
    /// </summary>
    public static byte[] encodeCheckVersion(string marketName, int clientBuildNumber)
    {
        var byteBuffer = PreparePackBuffer();
        BufferUtils.writeStr(byteBuffer, marketName, true);
        byteBuffer.Write(clientBuildNumber);
        return byteBufferToArray(byteBuffer);
    }

    /// <summary>
    /// A null playerName returns null and writes nothing. The decoder reads deviceName, osVersion
    /// and androidApiLevel only when clientVersion is above 2.1.
    /// </summary>
    public static byte[] encodeLoginRequest(string playerName, short skinType, string clientVersion, string deviceId,
        string deviceName, string osVersion, string androidApiLevel)
    {
        if (playerName == null) return null;
        var byteBuffer = PreparePackBuffer();
        BufferUtils.writeStr(byteBuffer, playerName, true);
        byteBuffer.Write(skinType);
        BufferUtils.writeStr(byteBuffer, clientVersion, true);
        BufferUtils.writeStr(byteBuffer, deviceId, true);
        BufferUtils.writeStr(byteBuffer, deviceName, true);
        BufferUtils.writeStr(byteBuffer, osVersion, true);
        BufferUtils.writeStr(byteBuffer, androidApiLevel, true);
        return byteBufferToArray(byteBuffer);
    }

    /// <summary>
    /// A null name gives null. A payload that ends right after the skin short is taken as version
    /// "2.0" with no device fields. Otherwise the version and deviceId follow, and the last three
    /// strings are read only above 2.1, so they stay null below it.
    /// </summary>
    public static Login decodeLoginRequest(BEBinaryReader byteBuffer)
    {
        if (byteBuffer == null) return null;
        var request = new Login();
        request.playerName = BufferUtils.ReadStr(byteBuffer);
        if (request.playerName == null) return null;
        request.skin = byteBuffer.ReadInt16();

        if (byteBuffer.BaseStream.Position == byteBuffer.BaseStream.Length)
        {
            request.clientVersion = "2.0";
        }
        else
        {
            request.clientVersion = BufferUtils.ReadStr(byteBuffer);
            request.deviceId = BufferUtils.ReadStr(byteBuffer);
            if(ClientVersionUtil.isVersionGreaterThan(request.clientVersion, "2.1"))
            {
                request.deviceName = BufferUtils.ReadStr(byteBuffer);
                request.osVersion = BufferUtils.ReadStr(byteBuffer);
                request.androidApiLevel = BufferUtils.ReadStr(byteBuffer);
            }
        }

        return request;
    }

    /// <summary>
    /// Repeats the reader overload's steps on a reader made from data, so any change to the field
    /// order must be made in both.
    /// </summary>
    public static Login decodeLoginRequest(byte[] data)
    {
        if (data == null) return null;
        var byteBuffer = PrepareUnpackBuffer(data);
        var request = new Login();
        request.playerName = BufferUtils.ReadStr(byteBuffer);
        if (request.playerName == null) return null;
        request.skin = byteBuffer.ReadInt16();

        if (byteBuffer.BaseStream.Position == byteBuffer.BaseStream.Length)
        {
            request.clientVersion = "2.0";
        }
        else
        {
            request.clientVersion = BufferUtils.ReadStr(byteBuffer);
            request.deviceId = BufferUtils.ReadStr(byteBuffer);
            if (ClientVersionUtil.isVersionGreaterThan(request.clientVersion, "2.1"))
            {
                request.deviceName = BufferUtils.ReadStr(byteBuffer);
                request.osVersion = BufferUtils.ReadStr(byteBuffer);
                request.androidApiLevel = BufferUtils.ReadStr(byteBuffer);
            }
        }

        return request;
    }

    /// <summary>
    /// The payload holds only the id, which decodeInt reads back.
    /// </summary>
    public static byte[] encode(int id)
    {
        var byteBuffer = PreparePackBuffer();
        byteBuffer.Write(id);
        return byteBufferToArray(byteBuffer);
    }

    /// <summary>
    /// Returns null only for a null array; otherwise it reads the first int and ignores any bytes
    /// after it.
    /// </summary>
    public static int? decodeInt(byte[] data)
    {
        if (data == null) return null;
        var byteBuffer = PrepareUnpackBuffer(data);
        return byteBuffer.ReadInt32();
    }

    /// <summary>
    /// Puts the player id in front of byteArray.
    /// </summary>
    public static byte[] encodeMove(int playerId, byte[] byteArray)
    {
        var byteBuffer = PreparePackBuffer();
        byteBuffer.Write(playerId);
        byteBuffer.Write(byteArray);
        return byteBufferToArray(byteBuffer);
    }

    /// <summary>
    /// A standalone camera message, which decodeCamera(byte[]) reads back.
    /// </summary>
    public static byte[] encode(MultiplayerCamera camera)
    {
        var byteBuffer = PreparePackBuffer();
        encode(byteBuffer, camera);
        return byteBufferToArray(byteBuffer);
    }

    public static MultiplayerCamera decodeCamera(byte[] data)
    {
        if (data == null) return null;
        return decodeCamera(PrepareUnpackBuffer(data));
    }

    public static MultiplayerCamera decodeCamera(BEBinaryReader byteBuffer)
    {
        if (byteBuffer == null) return null;
        var camera = new MultiplayerCamera();
        decode(byteBuffer, camera);
        return camera;
    }

    /// <summary>
    /// Writes five shorts, then blockType, blockData, prevBlockType and prevBlockData as single
    /// bytes.
    /// </summary>
    public static byte[] EncodeBlockInfo(short x, short y, short z, short chunkX, short chunkZ, byte blockType,
        byte prevBlockType, byte blockData, byte prevBlockData)
    {
        var byteBuffer = PreparePackBuffer();
        byteBuffer.Write(x);
        byteBuffer.Write(y);
        byteBuffer.Write(z);
        byteBuffer.Write(chunkX);
        byteBuffer.Write(chunkZ);
        ((BinaryWriter)byteBuffer).Write(blockType);
        ((BinaryWriter)byteBuffer).Write(blockData);
        ((BinaryWriter)byteBuffer).Write(prevBlockType);
        ((BinaryWriter)byteBuffer).Write(prevBlockData);
        return byteBufferToArray(byteBuffer);
    }

    /// <summary>
    /// Reads the five shorts, blockType and BlockData; prevBlockType keeps its 0xFF default and
    /// PrevBlockData stays 0.
    /// </summary>
    public static BlockInfo DecodeBlockInfo(BEBinaryReader byteBuffer)
    {
        if (byteBuffer == null) return null;
        var resBlock = new BlockInfo
        {
            x = byteBuffer.ReadInt16(),
            y = byteBuffer.ReadInt16(),
            z = byteBuffer.ReadInt16(),
            chunkX = byteBuffer.ReadInt16(),
            chunkZ = byteBuffer.ReadInt16(),
            blockType = byteBuffer.ReadByte(),
            BlockData = byteBuffer.ReadByte()
        };

        return resBlock;
    }

    /// <summary>
    /// Payload is the player id followed by one action byte.
    /// </summary>
    public static byte[] EncodePlayerAction(int playerId, byte action)
    {
        var byteBuffer = PreparePackBuffer();
        byteBuffer.Write(playerId);
        ((BinaryWriter)byteBuffer).Write(action);
        return byteBufferToArray(byteBuffer);
    }

    /// <summary>
    /// Reads the id, then one more value with Read(); a null array gives null.
    /// </summary>
    public static PlayerAction decodePlayerAction(byte[] data)
    {
        if (data == null) return null;
        var byteBuffer = PrepareUnpackBuffer(data);
        return new PlayerAction()
        {
            playerId = byteBuffer.ReadInt32(),
            action = byteBuffer.Read()
        };
    }

    /// <summary>
    /// Writes the name, the password, then the read-only flag as one byte, 1 for true and 0 for
    /// false.
    /// </summary>
    public static byte[] encodeRoom(string roomName, string password, bool isReadOnly = false)
    {
        var byteBuffer = PreparePackBuffer();
        BufferUtils.writeStr(byteBuffer, roomName, true);
        BufferUtils.writeStr(byteBuffer, password, true);
        ((BinaryWriter)byteBuffer).Write((byte)(isReadOnly ? 1 : 0));
        return byteBufferToArray(byteBuffer);
    }

    public static RoomPack DecodeRoom(byte[] data)
    {
        if (data == null) return null;
        return DecodeRoom(PrepareUnpackBuffer(data));
    }

    /// <summary>
    /// Reads only the name and password; a trailing read-only byte is left unread, so IsReadOnly
    /// stays false.
    /// </summary>
    public static RoomPack DecodeRoom(BEBinaryReader byteBuffer)
    {
        if (byteBuffer == null) return null;
        var pack = new RoomPack
        {
            Name = BufferUtils.ReadStr(byteBuffer),
            Password = BufferUtils.ReadStr(byteBuffer),
        };
        
        return pack;
    }

    /// <summary>
    /// Writes the list type byte (RoomlistRequest's constants are 0, 1, 3 and 4), then the start
    /// index, in the order decodeRoomlistRequest reads them.
    /// </summary>
    public static byte[] encodeRoomlistRequest(byte roomlistType, int fromIndex)
    {
        var byteBuffer = PreparePackBuffer();
        ((BinaryWriter)byteBuffer).Write(roomlistType);
        byteBuffer.Write(fromIndex);
        return byteBufferToArray(byteBuffer);
    }

    public static RoomlistRequest decodeRoomlistRequest(byte[] data)
    {
        if (data == null) return null;
        return decodeRoomlistRequest(PrepareUnpackBuffer(data));
    }

    public static RoomlistRequest decodeRoomlistRequest(BEBinaryReader byteBuffer)
    {
        if (byteBuffer == null) return null;
        return new RoomlistRequest()
        {
            roomlistType = byteBuffer.ReadByte(),
            fromIndex = byteBuffer.ReadInt32()
        };
    }

    /// <summary>
    /// Search text, then start index, matching decodeRoomSearchRequest.
    /// </summary>
    public static byte[] EncodeRoomSearchRequest(string searchString, int fromIndex)
    {
        var byteBuffer = PreparePackBuffer();
        BufferUtils.writeStr(byteBuffer, searchString, true);
        byteBuffer.Write(fromIndex);
        return byteBufferToArray(byteBuffer);
    }

    public static RoomSearchRequest decodeRoomSearchRequest(byte[] data)
    {
        if (data == null) return null;
        return decodeRoomSearchRequest(PrepareUnpackBuffer(data));
    }

    public static RoomSearchRequest decodeRoomSearchRequest(BEBinaryReader byteBuffer)
    {
        if (byteBuffer == null) return null;
        return new RoomSearchRequest()
        {
            searchString = BufferUtils.ReadStr(byteBuffer),
            fromIndex = byteBuffer.ReadInt32()
        };
    }

    /// <summary>
    /// The reported player's id comes first, then the text.
    /// </summary>
    public static byte[] encodeReportAbuse(int enemyId, string abuseText)
    {
        var byteBuffer = PreparePackBuffer();
        byteBuffer.Write(enemyId);
        BufferUtils.writeStr(byteBuffer, abuseText, true);
        return byteBufferToArray(byteBuffer);
    }
}
