/*
 * Checks the byte format of events by framing them as the game's client does and parsing them back
 * with EventParser. Bodies are written by hand through big-endian writers, or taken from
 * EventFactory and the server's own Room and ObjectCodec writers. RoundTrip reads every frame from
 * one stream and checks that the parser stopped exactly at each frame's end, so a field read too
 * far or too short fails the test even when the values look right. Event, Body and Text are the
 * helpers for building bodies.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Scripts.Enums;
using GameServer;
using UnityEngine;
using Xunit;

public class ProtocolTests
{
    // Frames as NetworkWorker writes them, read back as NetworkWorker.Read does: frame header, then
    // EventParser, which must use up exactly the frame.
    private static List<ClientGameEvent> RoundTrip(params ClientGameEvent[] events)
    {
        // All frames share one stream, so a parser that overruns one frame would start the next
        // one at the wrong byte.
        var stream = new MemoryStream();
        foreach (var ev in events)
        {
            var frame = Wire.Frame(ev, Wire.ClientTag);
            stream.Write(frame, 0, frame.Length);
        }
        stream.Position = 0;
        var reader = new BEBinaryReader(stream);
        var result = new List<ClientGameEvent>();
        while (stream.Position < stream.Length)
        {
            // The first header word is skipped; the second is the body length, so a 3-byte body
            // gives end = position after the header + 3.
            reader.ReadInt32();
            long end = reader.ReadInt32() + stream.Position;
            result.Add(EventParser.Parse(reader));
            Assert.Equal(end, stream.Position);
        }
        return result;
    }

    private static ClientGameEvent Event(byte type, byte[] body, sbyte error = 0)
    {
        var ev = new ClientGameEvent(type);
        // The error code is set before the body, so error replies such as the blacklisted login
        // carry both.
        ev.SetError(error);
        ev.setData(body);
        return ev;
    }

    private static byte[] Body(System.Action<BEBinaryWriter> write)
    {
        var w = new BEBinaryWriter(new MemoryStream());
        write(w);
        // Runs the writer against a fresh memory stream and returns what it wrote.
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    private static void Text(BEBinaryWriter w, string text)
    {
        // The length prefix is a 16-bit count of UTF-8 bytes, not characters: "Bob: héllo" is 10
        // characters but 11 bytes.
        w.Write((short)Encoding.UTF8.GetByteCount(text));
        w.Write(Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void StringsReadBack()
    {
        var events = RoundTrip(
            Event(EventType.CHAT, Body(w => { w.Write((byte)0); Text(w, "Bob"); Text(w, "Bob: héllo"); })),
            Event(EventType.CHAT, Body(w => { w.Write((byte)1); Text(w, "Bob"); Text(w, ""); })),
            Event(EventType.CREATE_ROOM_RESPONSE, Encoding.UTF8.GetBytes("token42")));
        Assert.Equal("Bob: héllo", ((ChatEvent)events[0]).getChatMessage());
        // Type 1 with empty text is read as the localized "joined the room" line with the sender's
        // name filled in.
        Assert.Equal(string.Format(Language.Get("ChatMessageType.PLAYER_JOINED_ROOM"), "Bob"), ((ChatEvent)events[1]).getChatMessage());
        // This body is the raw token with no length prefix; its end is the frame's end.
        Assert.Equal("token42", ((CreateRoomResponseEvent)events[2]).getUploadToken());
        var rest = new BEBinaryReader(new MemoryStream(Encoding.ASCII.GetBytes("idtoken42")));
        rest.ReadBytes(2);
        // The same raw read after 2 bytes of "idtoken42" are skipped leaves "token42".
        Assert.Equal("token42", BufferUtils.byteBufferToString(rest));
    }

    [Fact]
    public void CameraReadBack()
    {
        var move = EventFactory.Move(5, new Vector3(10, 64, 20), new Vector3(1, 2, 3), Vector3.up);
        // The body EventFactory builds for a move is reused directly as a PLAYER_MOVE body.
        var camera = ((PlayerMoveEvent)RoundTrip(Event(EventType.PLAYER_MOVE, move.getData()))[0]).getCamera();
        Assert.Equal(5, camera.playerId);
        Assert.Equal(new Vector3(10, 64, 20), camera.at);
        Assert.Equal(new Vector3(1, 2, 3), camera.eye);
    }

    [Fact]
    public void BlockRecordsReadBack()
    {
        var edit = EventFactory.BlockType(3, 1, 2, 3, 4, 5, 6, 7, 8, 9).getData();
        // Of the 14 bytes the edit holds, the first 12 form the block record that both events
        // below are built from.
        Assert.Equal(14, edit.Length);
        var record = new byte[12];
        System.Array.Copy(edit, record, 12);
        var events = RoundTrip(
            Event(EventType.BLOCK_TYPE, record),
            Event(EventType.MODIFIED_BLOCKS, Body(w => { w.Write(0); w.Write(1); w.Write(record); w.Write(record); })));
        var block = ((SetBlockTypeEvent)events[0]).BlockInfo;
        // x, y, z, chunkX and chunkZ come from arguments 1 to 5, the block type from the sixth
        // value (6) and the block data from the eighth (8).
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 8 }, new[] { block.x, block.y, block.z, block.chunkX, block.chunkZ, block.blockType, (int)block.BlockData });
        var pack = ((ModifiedBlocksEvent)events[1]).Blocks;
        Assert.Equal(2, pack.Blocks.Count);
        Assert.Equal(1, pack.PacketCount);
        Assert.Equal(6, pack.Blocks[1].blockType);
    }

    [Fact]
    public void RoomListReadBack()
    {
        var rooms = new[]
        {
            new Room { Id = 7, Name = "Castle", Password = "pw", Entrances = 12 },
            new Room { Id = 9, Name = "Farm", ReadOnly = true },
        };
        // One vote of 1 must read back as the rating 1.
        rooms[0].Vote("a", 1);
        var packet = ((RoomlistEvent)RoundTrip(Event(EventType.ROOMLIST, Body(w =>
        {
            w.Write(0);
            w.Write(1);
            w.Write((short)2);
            w.Write((byte)3);
            // The rooms are written with the server's own Room.Write; a room with a password must
            // read back with HasPassword set.
            rooms[0].Write(w);
            rooms[1].Write(w);
        })))[0]).GetRoomsPacket();
        Assert.Equal(3, packet.sortType);
        Assert.Equal(2, packet.rooms.Count);
        var castle = packet.rooms[0];
        Assert.Equal(new object[] { 7, "Castle", true, 12, 1, false }, new object[] { castle.Id, castle.Name, castle.HasPassword, castle.EntrancesNumber, castle.Rating, castle.IsReadOnly });
        Assert.Equal(new object[] { 9, "Farm", false, true }, new object[] { packet.rooms[1].Id, packet.rooms[1].Name, packet.rooms[1].HasPassword, packet.rooms[1].IsReadOnly });
    }

    [Fact]
    public void PlayersInfoReadBack()
    {
        var camera = new MultiplayerCamera { playerId = 4, at = new Vector3(10, 64, 20), eye = Vector3.one };
        var players = ((PlayersInfoEvent)RoundTrip(Event(EventType.PLAYERS_INFO, Body(w =>
        {
            // Players are encoded as for client version 4.5, and no player count is written.
            ObjectCodec.encode(w, new PlayerInfo { Id = 4, Name = "Ann", SkinId = 14, Camera = camera }, "4.5");
            ObjectCodec.encode(w, new PlayerInfo { Id = 8, Name = "Bo", SkinId = 2, Camera = new MultiplayerCamera { playerId = 8 } }, "4.5");
        })))[0]).PlayersInfo;
        Assert.Equal(2, players.Count);
        Assert.Equal(new object[] { 4, "Ann", 14, 4 }, new object[] { players[0].Id, players[0].Name, players[0].SkinId, players[0].Camera.playerId });
        Assert.Equal(new Vector3(10, 64, 20), players[0].Camera.at);
        Assert.Equal("Bo", players[1].Name);
    }

    [Fact]
    public void LoginReplyReadBack()
    {
        var events = RoundTrip(
            Event(EventType.LOGIN_RESPONSE, Body(w => { w.Write(12); BufferUtils.writeStr(w, "Alice2", true); })),
            Event(EventType.LOGIN_RESPONSE, Body(w => { w.Write(125000L); w.Write((byte)1); BufferUtils.writeStr(w, null, true); }), ResultCodes.ERROR_BLACK_LIST_IN_DEVID));
        var ok = (LoginResponseEvent)events[0];
        Assert.Equal(new object[] { false, 12, "Alice2" }, new object[] { ok.HasError, ok.LoginId, ok.PlayerName });
        var banned = (LoginResponseEvent)events[1];
        Assert.Equal(ResultCodes.ERROR_BLACK_LIST_IN_DEVID, banned.GetError());
        // The ban message is expected to be formatted with 2, 5 and the bad-words reason.
        Assert.Equal(string.Format(LangResources.Errors.ErrorLoginDeviceIdBlacklistedFormat, 2, 5, LangResources.BanMessages.BadWords), banned.Message);
    }

    [Fact]
    public void UnknownEventIsSkipped()
    {
        // Type 99 has no event class and falls back to a plain ClientGameEvent; its 3 body bytes
        // must be skipped, or RoundTrip's end check and the ping that follows would fail.
        var events = RoundTrip(Event(99, new byte[] { 1, 2, 3 }), Event(EventType.PING_RESPONSE, null));
        Assert.IsType<ClientGameEvent>(events[0]);
        Assert.IsType<PingResponseEvent>(events[1]);
    }
}
