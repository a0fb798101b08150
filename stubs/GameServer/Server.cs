// Stand-in for the game server: players, rooms and the game protocol over TCP, read and written
// with the client's own event and codec classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace GameServer
{
    public class Server
    {
        public const int CurrentBuild = 8;
        public const int MaxNameLength = 16;
        public const int MaxRoomNameLength = 32;
        public const int MaxAbuseTextLength = 300;
        public const int RoomsPerPacket = 10;
        public const int BlocksPerPacket = 40;
        public static readonly TimeSpan ReportInterval = TimeSpan.FromMinutes(1);
        private const sbyte NoSuchRoom = -1, RoomFull = -2, WrongPassword = -3;
        private const sbyte RoomExists = -3, RoomNameTooLong = -7, RoomNameForbidden = -8;

        private readonly object _lock = new object();
        private readonly TcpListener _listener;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly List<Room> _rooms = new List<Room>();
        private int _lastPlayerId;
        private int _lastRoomId;

        public Server(int port, int httpPort, string worldFolder)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            Worlds = new WorldStore(this, httpPort, worldFolder);
        }

        public WorldStore Worlds { get; private set; }

        // Rooms a list request gives at most, from its fromIndex on: the client's page (a full page of
        // 50 makes its room lists and search ask for the next one).
        public int PageSize = 50;

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            Worlds.Start();
            Wire.AcceptAll(_listener, client =>
            {
                client.NoDelay = true;
                var s = new Session(client);
                lock (_lock)
                    _sessions.Add(s);
                Serve(s);
            });
        }

        public void Stop()
        {
            _listener.Stop();
            Worlds.Stop();
            lock (_lock)
                foreach (var s in _sessions.ToArray())
                    s.Close();
        }

        // Drops the link of the named player, as the server does to a misbehaving client.
        public bool Kick(string playerName)
        {
            lock (_lock)
            {
                var s = _sessions.FirstOrDefault(x => x.Player != null && x.Player.Name == playerName);
                if (s != null)
                    s.Close();
                return s != null;
            }
        }

        // The room holding an upload token, marked as having its world; null for an unknown token.
        public Room Uploaded(string token)
        {
            lock (_lock)
            {
                var room = _rooms.FirstOrDefault(r => r.Token == token);
                if (room != null)
                    room.Uploaded = true;
                return room;
            }
        }

        private void Serve(Session s)
        {
            try
            {
                byte[] payload;
                while ((payload = Wire.ReadPayload(s.Stream)) != null)
                {
                    if (payload.Length == 0)
                        continue;
                    var reader = new BEBinaryReader(new MemoryStream(payload));
                    var ev = new ClientGameEvent(reader.ReadByte());
                    ev.read(reader);
                    lock (_lock)
                        Handle(s, ev);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            lock (_lock)
            {
                Leave(s);
                _sessions.Remove(s);
            }
            s.Close();
        }

        private void Handle(Session s, ClientGameEvent ev)
        {
            var r = new BEBinaryReader(new MemoryStream(ev.getData() ?? new byte[0]));
            var type = ev.EventType;
            if (s.Player == null && type != EventType.CHECK_VERSION_REQUEST && type != EventType.LOGIN_REQUEST && type != EventType.PING_REQUEST)
                return;
            try
            {
                switch (type)
                {
                    case EventType.CHECK_VERSION_REQUEST: CheckVersion(s, r); break;
                    case EventType.LOGIN_REQUEST: Login(s, r); break;
                    case EventType.PING_REQUEST: s.Send(Event(EventType.PING_RESPONSE, 0, null)); break;
                    case EventType.ROOMLIST_REQUEST: ListRooms(s, ObjectCodec.decodeRoomlistRequest(r)); break;
                    case EventType.ROOMS_SEARCH_REQUEST: SearchRooms(s, ObjectCodec.decodeRoomSearchRequest(r)); break;
                    case EventType.CREATE_ROOM_REQUEST: CreateRoom(s, r); break;
                    case EventType.JOIN_ROOM_REQUEST: JoinRoom(s, r); break;
                }
                if (s.Room == null)
                    return;
                switch (type)
                {
                    case EventType.GRAPHICS_INITED_REQUEST: GraphicsInited(s, r); break;
                    case EventType.PLAYER_MOVE_REQUEST: Move(s, r); break;
                    case EventType.PLAYER_ACTION_REQUEST: Action(s, ev.getData()); break;
                    case EventType.BLOCK_TYPE_REQUEST: SetBlock(s, ev.getData()); break;
                    case EventType.CHAT: Chat(s, ev.getData()); break;
                    case EventType.LIKE_REQUEST: s.Room.Vote(s.Key, 1); break;
                    case EventType.DISLIKE_REQUEST: s.Room.Vote(s.Key, -1); break;
                    case EventType.REPORT_ABUSE_REQUEST: ReportAbuse(s, r); break;
                }
            }
            catch (EndOfStreamException)
            {
                Console.WriteLine("Event {0} from player {1}: body too short", type, s.Player == null ? -1 : s.Player.Id);
            }
        }

        private void CheckVersion(Session s, BEBinaryReader r)
        {
            BufferUtils.ReadStr(r);
            int build = r.ReadInt32();
            s.Send(Event(EventType.CHECK_VERSION_RESPONSE, build >= CurrentBuild ? ResultCodes.OK : ResultCodes.CRITICAL_UPDATE_AVAILABLE, null));
        }

        private void Login(Session s, BEBinaryReader r)
        {
            var login = ObjectCodec.decodeLoginRequest(r);
            sbyte error = login == null ? ResultCodes.ERROR_NULL_PLAYER_NAME
                : login.playerName.Length > MaxNameLength ? ResultCodes.ERROR_BAD_LOGIN_NAME : ResultCodes.OK;
            var w = Writer();
            if (error != ResultCodes.OK)
            {
                w.Write(0L);
                w.Write((byte)0);
                BufferUtils.writeStr(w, null, true);
                s.Send(Event(EventType.LOGIN_RESPONSE, error, Bytes(w)));
                return;
            }
            Leave(s);
            s.Login = login;
            s.Player = new PlayerInfo { Id = ++_lastPlayerId, Name = FreeName(login.playerName), SkinId = login.skin, Camera = new MultiplayerCamera() };
            w.Write(s.Player.Id);
            BufferUtils.writeStr(w, s.Player.Name, true);
            s.Send(Event(EventType.LOGIN_RESPONSE, 0, Bytes(w)));
        }

        // A name taken by another player online gets a number.
        private string FreeName(string name)
        {
            var result = name;
            for (int i = 2; _sessions.Any(x => x.Player != null && string.Equals(x.Player.Name, result, StringComparison.OrdinalIgnoreCase)); i++)
                result = name.Substring(0, Math.Min(name.Length, MaxNameLength - i.ToString().Length)) + i;
            return result;
        }

        private void ListRooms(Session s, RoomlistRequest request)
        {
            Func<Room, int> order;
            switch (request.roomlistType)
            {
                case RoomlistRequest.ROOMLIST_TYPE_ACTIVE_PLAYERS: order = x => x.Players.Count; break;
                case RoomlistRequest.ROOMLIST_TYPE_RATING: order = x => x.Rating; break;
                case RoomlistRequest.ROOMLIST_TYPE_READONLY: order = x => x.Entrances; break;
                default: return;
            }
            var listed = _rooms.Where(x => x.Uploaded && x.ReadOnly == (request.roomlistType == RoomlistRequest.ROOMLIST_TYPE_READONLY));
            SendRooms(s, request.roomlistType, listed.OrderByDescending(order).ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList(), request.fromIndex);
        }

        private void SearchRooms(Session s, RoomSearchRequest request)
        {
            var found = _rooms.Where(x => x.Uploaded && (request.searchString == null || x.Name.IndexOf(request.searchString, StringComparison.OrdinalIgnoreCase) >= 0));
            SendRooms(s, RoomlistRequest.ROOMLIST_SEARCH_RESULT, found.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList(), request.fromIndex);
        }

        // One page of the list, in packets of RoomsPerPacket rooms (at least one packet).
        private void SendRooms(Session s, byte sortType, List<Room> rooms, int fromIndex)
        {
            var page = rooms.Skip(Math.Max(0, fromIndex)).Take(PageSize).ToList();
            int packets = Math.Max(1, (page.Count + RoomsPerPacket - 1) / RoomsPerPacket);
            for (int p = 0; p < packets; p++)
            {
                var w = Writer();
                w.Write(p);
                w.Write(packets);
                w.Write((short)rooms.Count);
                w.Write(sortType);
                foreach (var room in page.Skip(p * RoomsPerPacket).Take(RoomsPerPacket))
                    room.Write(w);
                s.Send(Event(EventType.ROOMLIST, 0, Bytes(w)));
            }
        }

        private void CreateRoom(Session s, BEBinaryReader r)
        {
            var pack = ObjectCodec.DecodeRoom(r);
            bool readOnly = r.ReadByte() == 1;
            var name = pack.Name ?? string.Empty;
            sbyte error = name.Trim().Length == 0 || name.Any(c => c < ' ' || c > '~' || c == '/' || c == '\\') ? RoomNameForbidden
                : name.Length > MaxRoomNameLength ? RoomNameTooLong
                : FindRoom(name, false) != null ? RoomExists : ResultCodes.OK;
            if (error != ResultCodes.OK)
            {
                s.Send(Event(EventType.CREATE_ROOM_RESPONSE, error, null));
                return;
            }
            var room = new Room { Id = ++_lastRoomId, Name = name, Password = pack.Password, ReadOnly = readOnly, OwnerKey = s.Key, Token = Guid.NewGuid().ToString("N") };
            _rooms.Add(room);
            Enter(s, room);
            s.Send(Event(EventType.CREATE_ROOM_RESPONSE, 0, Encoding.UTF8.GetBytes(room.Token)));
        }

        private void JoinRoom(Session s, BEBinaryReader r)
        {
            var pack = ObjectCodec.DecodeRoom(r);
            var room = FindRoom(pack.Name, true);
            sbyte error = room == null ? NoSuchRoom
                : room.HasPassword && room.Password != pack.Password ? WrongPassword
                : room.Players.Count >= Room.MaxUsers && !room.Players.Contains(s) ? RoomFull : ResultCodes.OK;
            if (error != ResultCodes.OK)
            {
                var text = error == NoSuchRoom ? "No such room" : error == WrongPassword ? "Wrong password" : "The room is full";
                s.Send(Event(EventType.JOIN_ROOM_RESPONSE, error, Encoding.UTF8.GetBytes(text)));
                return;
            }
            Enter(s, room);
            room.Entrances++;
            bool owner = room.OwnerKey == s.Key;
            s.Send(Event(EventType.JOIN_ROOM_RESPONSE, 0, new[] { (byte)(owner ? 1 : 0), (byte)(room.ReadOnly && !owner ? 1 : 0) }));
        }

        private Room FindRoom(string name, bool uploadedOnly)
        {
            return _rooms.FirstOrDefault(x => (x.Uploaded || !uploadedOnly) && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private void Enter(Session s, Room room)
        {
            if (s.Room != room)
                Leave(s);
            s.Room = room;
            s.InGame = false;
            if (!room.Players.Contains(s))
                room.Players.Add(s);
        }

        // The player's map is built: it gets the players and the block edits of the room, the
        // others get the player.
        private void GraphicsInited(Session s, BEBinaryReader r)
        {
            s.Player.Camera = ReadCamera(r, s.Player.Id);
            s.InGame = true;
            s.Send(Event(EventType.GRAPHICS_INITED_RESPONSE, 0, null));
            var players = Writer();
            foreach (var o in Others(s).Where(x => x.InGame))
                ObjectCodec.encode(players, o.Player, s.ClientVersion);
            s.Send(Event(EventType.PLAYERS_INFO, 0, Bytes(players)));
            int packets = Math.Max(1, (s.Room.Blocks.Count + BlocksPerPacket - 1) / BlocksPerPacket);
            for (int p = 0; p < packets; p++)
            {
                var w = Writer();
                w.Write(p);
                w.Write(packets);
                foreach (var block in s.Room.Blocks.Skip(p * BlocksPerPacket).Take(BlocksPerPacket))
                    w.Write(block);
                s.Send(Event(EventType.MODIFIED_BLOCKS, 0, Bytes(w)));
            }
            foreach (var o in Others(s))
            {
                var joined = Writer();
                ObjectCodec.encode(joined, s.Player, o.ClientVersion);
                o.Send(Event(EventType.PLAYER_JOINED_ROOM, 0, Bytes(joined)));
                o.Send(Event(EventType.CHAT, 0, ChatBody(1, s.Player.Name, string.Empty)));
            }
        }

        private void Move(Session s, BEBinaryReader r)
        {
            s.Player.Camera = ReadCamera(r, s.Player.Id);
            s.Send(Event(EventType.MOVE_RESPONSE, 0, null));
            ToOthers(s, Event(EventType.PLAYER_MOVE, 0, ObjectCodec.encode(s.Player.Camera)));
        }

        // The camera as the client's ObjectCodec writes it, owned by the sender.
        private static MultiplayerCamera ReadCamera(BEBinaryReader r, int playerId)
        {
            var camera = new MultiplayerCamera();
            ObjectCodec.decode(r, camera);
            camera.playerId = playerId;
            return camera;
        }

        private void Action(Session s, byte[] data)
        {
            var action = ObjectCodec.decodePlayerAction(data);
            s.Send(Event(EventType.ACTION_RESPONSE, 0, null));
            ToOthers(s, Event(EventType.PLAYER_ACTION, 0, ObjectCodec.EncodePlayerAction(s.Player.Id, (byte)action.action)));
        }

        // 14-byte edit in, 12-byte record (without the previous block) stored and sent on.
        private void SetBlock(Session s, byte[] data)
        {
            var block = ObjectCodec.DecodeBlockInfo(new BEBinaryReader(new MemoryStream(data)));
            if (s.Room.ReadOnly && s.Room.OwnerKey != s.Key)
            {
                s.Send(Popup(1, string.Empty));
                return;
            }
            if (!block.isValid())
                return;
            var record = data.Take(12).ToArray();
            s.Room.SetBlock(record);
            s.Send(Event(EventType.BLOCK_TYPE_RESPONSE, 0, null));
            ToOthers(s, Event(EventType.BLOCK_TYPE, 0, record));
        }

        private void Chat(Session s, byte[] data)
        {
            var text = Encoding.UTF8.GetString(data ?? new byte[0]).Trim();
            if (text.Length == 0)
                return;
            var chat = Event(EventType.CHAT, 0, ChatBody(0, s.Player.Name, s.Player.Name + ": " + text));
            foreach (var o in s.Room.Players.Where(x => x.InGame))
                o.Send(chat);
        }

        private void ReportAbuse(Session s, BEBinaryReader r)
        {
            int enemyId = r.ReadInt32();
            var text = BufferUtils.ReadStr(r) ?? string.Empty;
            var enemy = Others(s).FirstOrDefault(x => x.Player.Id == enemyId);
            byte kind = 2;
            if (text.Length > MaxAbuseTextLength)
                kind = 6;
            else if (DateTime.UtcNow - s.LastReport < ReportInterval)
                kind = 5;
            else
            {
                s.LastReport = DateTime.UtcNow;
                Console.WriteLine("Abuse report in room {0} by {1} on {2}: {3}", s.Room.Name, s.Player.Name, enemy == null ? "player " + enemyId : enemy.Player.Name, text);
            }
            s.Send(Popup(kind, text));
        }

        private void Leave(Session s)
        {
            var room = s.Room;
            if (room == null)
                return;
            var others = Others(s).ToList();
            room.Players.Remove(s);
            if (s.InGame)
                foreach (var o in others)
                {
                    o.Send(Event(EventType.PLAYER_DISCONNECTED, 0, ObjectCodec.encode(s.Player.Id)));
                    o.Send(Event(EventType.CHAT, 0, ChatBody(3, s.Player.Name, string.Empty)));
                }
            if (!room.Uploaded && room.Players.Count == 0)
                _rooms.Remove(room);
            s.Room = null;
            s.InGame = false;
        }

        // The other players of the room, those still loading its map included.
        private static IEnumerable<Session> Others(Session s)
        {
            return s.Room.Players.Where(x => x != s);
        }

        private static void ToOthers(Session s, ClientGameEvent ev)
        {
            foreach (var o in Others(s))
                o.Send(ev);
        }

        private static byte[] ChatBody(byte kind, string playerName, string text)
        {
            var w = Writer();
            w.Write(kind);
            WriteText(w, playerName);
            WriteText(w, text);
            return Bytes(w);
        }

        private static ClientGameEvent Popup(byte kind, string reportText)
        {
            var w = Writer();
            w.Write(kind);
            w.Write(0L);
            WriteText(w, reportText);
            WriteText(w, string.Empty);
            return Event(EventType.POPUP_MESSAGE, 0, Bytes(w));
        }

        // int16 byte count and UTF-8 bytes, as IOUtils.getString reads them.
        private static void WriteText(BEBinaryWriter w, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            w.Write((short)bytes.Length);
            w.Write(bytes);
        }

        private static BEBinaryWriter Writer()
        {
            return new BEBinaryWriter(new MemoryStream());
        }

        private static byte[] Bytes(BEBinaryWriter w)
        {
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        private static ClientGameEvent Event(byte type, sbyte error, byte[] body)
        {
            var ev = new ClientGameEvent(type);
            ev.SetError(error);
            ev.setData(body);
            return ev;
        }
    }
}
