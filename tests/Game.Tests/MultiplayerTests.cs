/*
 * Exercises the Multiplayer client on the engine's frame loop against a Server started for each
 * test with its own worlds folder. A second player is a Peer, a raw TCP client that frames and
 * parses events with the game's own code; MultiplayerGameTests uses it too. The tests cover
 * connecting, version check, login, room creation and world upload, search, join by password and
 * world download, likes, abuse reports, pings, reconnecting, and what others see of a player.
 * LogIn, JoinAndPlay and Upload are the usual path into a room. Search waits for the answer
 * through the client's events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

// The multiplayer jobs through Multiplayer.Instance on the engine's frame loop, against the game
// server stand-in started on free ports; the second player is a bare TCP client.
public class MultiplayerTests : IDisposable
{
    private const string Host = "game-server.example";
    /// <summary>
    /// The exact bytes Upload sends as the world file; the download test compares them byte for
    /// byte with what the server gives back.
    /// </summary>
    private static readonly byte[] World = { 31, 139, 8, 0, 1, 2, 3, 4, 5 };
    /// <summary>
    /// Static, so the first instance creates the NetworkWorker object and every later test reuses
    /// it; the reconnect test subscribes to its Reconnected event and reads its Incoming queue.
    /// </summary>
    private static NetworkWorker _worker;
    private readonly Server _server;
    private readonly string _worlds = Path.Combine(Path.GetTempPath(), "mp-tests-" + Guid.NewGuid().ToString("N"));
    private readonly List<Peer> _peers = new List<Peer>();

    private static Multiplayer M
    {
        get { return Multiplayer.Instance; }
    }

    public MultiplayerTests()
    {
        // One fixed directory shared by all instances and left in place, unlike _worlds, which is
        // per test and deleted in Dispose.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "mp-tests-data");
        if (_worker == null)
            _worker = new GameObject("NetworkWorker").AddComponent<NetworkWorker>();
        _server = new Server(0, 0, _worlds);
        _server.Start();
    }

    public void Dispose()
    {
        // HardDisconnect is called only when a test left the client connected.
        if (M.IsConnected)
            M.HardDisconnect();
        foreach (var peer in _peers)
            peer.Dispose();
        _server.Stop();
        Directory.Delete(_worlds, true);
    }

    private static bool Until(Func<bool> condition, int milliseconds = 5000)
    {
        // global:: is needed because this class's own Frames method hides the Frames type;
        // milliseconds become seconds, so 5000 becomes 5.0.
        return global::Frames.Until(condition, milliseconds / 1000.0);
    }

    private static void Frames(float seconds)
    {
        // Runs frames for the given time by waiting on a condition that never holds, e.g. 3.5f
        // gives 3500 ms; the result is ignored.
        Until(() => false, (int)(seconds * 1000));
    }

    private int LogIn(string name)
    {
        // The handlers added here stay subscribed to the shared client after return; each one
        // writes only its own call's locals.
        bool versionOk = false;
        int id = -1;
        M.CheckVersionOk += () => versionOk = true;
        M.LoginOk += i => id = i;
        Assert.True(M.Connect(Host, _server.Port));
        M.ProcessEvents = true;
        // The version check must be answered before the login is sent; id starts at -1, so any
        // positive id means the login went through.
        M.CheckVersion("GooglePlay", 8);
        Assert.True(Until(() => versionOk));
        M.Login(name, 0, "4.5", "device-" + name);
        Assert.True(Until(() => id > 0));
        return id;
    }

    // Joins as the menu and the game scene do: events held while the map loads.
    private void JoinAndPlay(string room, string password, Action whileLoading = null)
    {
        bool joined = false;
        M.RoomJoined += () => joined = true;
        M.JoinRoom(room, password);
        Assert.True(Until(() => joined));
        // Turning processing off after the join and before GraphicsInitialized holds every event
        // from here on, including those caused by whileLoading, until it is turned back on.
        M.ProcessEvents = false;
        M.GraphicsInitialized(new Vector3(8, 70, 8), Vector3.one, Vector3.up);
        if (whileLoading != null)
            whileLoading();
        M.ProcessEvents = true;
    }

    private Peer NewPeer(string name)
    {
        var peer = new Peer(_server.Port, name);
        _peers.Add(peer);
        return peer;
    }

    // A peer's room with its world uploaded, the peer playing in it.
    private Peer PeerInRoom(string name, string room, string password = null, bool readOnly = false)
    {
        var peer = NewPeer(name);
        // Uploading makes the room visible: CreatesRoomAndUploadsWorld shows a room without its
        // world is not found by search.
        Upload(peer.CreateRoom(room, password, readOnly));
        peer.Send(EventFactory.GraphicsInited(peer.Id, Vector3.one, Vector3.zero, Vector3.up));
        peer.Next<GraphicsInitedResponseEvent>();
        return peer;
    }

    private Uri Url(string constant, string path = "")
    {
        // Keeps the scheme, host and path of the constant with the path appended, and replaces
        // only the port with the server's world port.
        return new UriBuilder(constant + path) { Port = _server.Worlds.Port }.Uri;
    }

    // The world upload with the body FileHelper.UploadMapfile writes: form field uploadToken, then
    // the file part "file" of type gzip.
    private void Upload(string token)
    {
        // The boundary is a run of dashes followed by the current tick count in hex.
        var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
        var head = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"uploadToken\"\r\n\r\n{1}\r\n--{0}\r\n" +
            "Content-Disposition: form-data; name=\"file\"; filename=\"world.tar.gz\"\r\nContent-Type: gzip\r\n\r\n", boundary, token);
        // Text head in UTF-8, then the raw World bytes, then the closing boundary line.
        var body = Encoding.UTF8.GetBytes(head).Concat(World).Concat(Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n")).ToArray();
        var content = new ByteArrayContent(body);
        content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
        using (var http = new HttpClient())
            Assert.True(http.PostAsync(Url(Constants.WorldUploadURL), content).Result.IsSuccessStatusCode);
    }

    private List<RoomPack> Search(string text)
    {
        List<RoomPack> found = null;
        // The list is copied when it arrives; the handler is removed before returning, so later
        // searches are not recorded.
        Action<List<RoomPack>> handler = rooms => found = rooms.ToList();
        M.SearchRoomListed += handler;
        M.RoomSearch(text, 0);
        Assert.True(Until(() => found != null));
        M.SearchRoomListed -= handler;
        return found;
    }

    [Fact]
    public void ConnectsChecksVersionAndLogsIn()
    {
        // Alice is taken by the peer first, so the game's login as Alice further down must be
        // given another name.
        NewPeer("Alice");
        sbyte error = 0;
        M.LoginFail += (e, m) => error = e;
        M.Connect(Host, _server.Port);
        // No version check before this login; an empty name is answered with error -8.
        M.Login("", 0, "4.5", "device");
        Assert.True(Until(() => error != 0));
        Assert.Equal(-8, error);
        M.HardDisconnect();
        OptionsStorage.PlayerName = "Alice";
        LogIn("Alice");
        // The name the server gave back replaces the stored player name.
        Assert.Equal("Alice2", OptionsStorage.PlayerName);
    }

    [Fact]
    public void SearchesRoomsByName()
    {
        var peer = NewPeer("Bob");
        foreach (var room in new[] { "Stone castle", "Farm", "Sand Castle" })
            Upload(peer.CreateRoom(room, null, false));
        LogIn("Alice");
        // Matching ignores case and picks up "castle" anywhere in the name; the results come in
        // this order, not in upload order.
        Assert.Equal(new[] { "Sand Castle", "Stone castle" }, Search("castle").Select(r => r.Name));
    }

    [Fact]
    public void CreatesRoomAndUploadsWorld()
    {
        string token = null;
        sbyte error = 0;
        M.CreateRoomOk += t => token = t;
        M.CreateRoomFailed += e => error = e;
        LogIn("Alice");
        M.CreateRoom("Home", "pw", false);
        Assert.True(Until(() => token != null));
        // Created but not yet uploaded, the room is not found.
        Assert.Empty(Search("Home"));
        Upload(token);
        Assert.Equal("Home", Search("Home").Single().Name);
        // A name differing only in case is refused with -3.
        M.CreateRoom("home", null, false);
        Assert.True(Until(() => error != 0));
        Assert.Equal(-3, error);
    }

    [Fact]
    public void JoinsRoomWithPasswordAndDownloadsWorld()
    {
        PeerInRoom("Bob", "Secret", "pw", true);
        sbyte error = 0;
        M.RoomJoinFailed += (e, m) => error = e;
        LogIn("Alice");
        M.JoinRoom("Secret", "bad");
        Assert.True(Until(() => error != 0));
        // A wrong password is refused with -3.
        Assert.Equal(-3, error);
        JoinAndPlay("Secret", "pw");
        Assert.False(M.IsOwner);
        // Bob created the room read-only, and Alice, who only joined it, is not its owner.
        Assert.True(M.IsReadOnly);
        var id = Search("Secret").Single().Id;
        using (var http = new HttpClient())
            Assert.Equal(World, http.GetByteArrayAsync(Url(Constants.WorldDownloadURL, id + "/" + Constants.CompressedWorldName)).Result);
    }

    [Fact]
    public void LikeAndDislikeRateTheRoom()
    {
        PeerInRoom("Bob", "Castle");
        LogIn("Alice");
        JoinAndPlay("Castle", null);
        var ratings = new List<int>();
        Action<RoomType, List<RoomPack>> handler = (type, rooms) => ratings.Add(rooms.Single().Rating);
        M.RoomListed += handler;
        M.Like();
        M.ListRooms(RoomType.RoomsByRating, 0);
        Assert.True(Until(() => ratings.Count == 1));
        M.Dislike();
        M.ListRooms(RoomType.RoomsByRating, 0);
        Assert.True(Until(() => ratings.Count == 2));
        M.RoomListed -= handler;
        // The rating goes from 1 to -1, not to 0: Alice's dislike replaces her earlier like rather
        // than adding to it.
        Assert.Equal(new[] { 1, -1 }, ratings);
    }

    [Fact]
    public void ReportedAbuseIsAnswered()
    {
        var bob = PeerInRoom("Bob", "Castle");
        LogIn("Alice");
        JoinAndPlay("Castle", null);
        var popups = new List<string>();
        M.PopupMessage += popups.Add;
        M.ReportAbuse(bob.Id, "griefing");
        M.ReportAbuse(bob.Id, "griefing again");
        Assert.True(Until(() => popups.Count == 2));
        Assert.Equal(string.Format(Language.Get("PopupMessageType.REPORTED_ABUSE"), "griefing"), popups[0]);
        // The first report is confirmed with the reason in the message; the second, sent straight
        // after it, is answered with the too-often message.
        Assert.Equal(Language.Get("PopupMessageType.ABUSE_TOO_OFTEN"), popups[1]);
    }

    [Fact]
    public void PingsKeepTheLinkAlive()
    {
        // Turned off so the timed-out pings here are checked outside game mode; the reconnect test
        // turns it on.
        Globals.IsGameMode = false;
        bool lost = false;
        M.ConnectionLost += () => lost = true;
        NetworkWorker.PingTimeout = 1;
        NetworkWorker.ConnectTimeout = 2;
        try
        {
            // Before the first login there is no player id to ping with, and no answer is awaited.
            typeof(Multiplayer).GetProperty("PlayerId").SetValue(M, -1);
            Assert.True(M.Connect(Host, _server.Port));
            // 3.5 seconds is longer than both timeouts, yet with no player id the link must not be
            // reported lost.
            Frames(3.5f);
            Assert.False(lost);
            M.HardDisconnect();
            LogIn("Alice");
            // Once logged in, pings are sent and must be answered within the one-second timeout
            // for 1.5 seconds.
            Frames(1.5f);
        }
        finally
        {
            // Restores 30 and 40 rather than values read at the start.
            NetworkWorker.PingTimeout = 30;
            NetworkWorker.ConnectTimeout = 40;
        }
        Assert.False(lost);
        Assert.True(M.IsConnected);
    }

    [Fact]
    public void TheOwnerReconnectsAndRejoinsItsPasswordRoomAfterTheServerDropsTheLink()
    {
        // A Player object and game mode are set up because the reconnect is tested while in game;
        // both are undone in finally.
        var player = new GameObject("Player").AddComponent<Player>();
        Globals.IsGameMode = true;
        try
        {
            bool reconnected = false;
            _worker.Reconnected += () => reconnected = true;
            // A reconnect left while it logs in again (the player quits the game) leaves no login
            // pending for the next one.
            PeerInRoom("Carl", "Farm");
            LogIn("Alice");
            JoinAndPlay("Farm", null);
            Assert.True(_server.Kick("Alice"));
            // Two chat sends follow the kick; the worker must then report Reconnected within 10
            // seconds.
            M.SendChatMessage("anyone?");
            M.SendChatMessage("hello?");
            Assert.True(Until(() => reconnected, 10000));
            M.HardDisconnect();
            string token = null;
            M.CreateRoomOk += t => token = t;
            int first = LogIn("Alice");
            M.CreateRoom("Castle", "pw1", false);
            Assert.True(Until(() => token != null));
            Upload(token);
            // As the room's creator Alice goes straight to GraphicsInitialized, without a join.
            M.GraphicsInitialized(new Vector3(8, 70, 8), Vector3.one, Vector3.up);
            var bob = NewPeer("Bob");
            bob.Send(EventFactory.JoinRoom(bob.Id, "Castle", "pw1"));
            bob.Next<JoinRoomResponseEvent>();
            bob.Send(EventFactory.GraphicsInited(bob.Id, Vector3.one, Vector3.zero, Vector3.up));
            bob.Next<PlayerJoinedRoomEvent>(e => e.Player.Id == first);
            // A block edit held while the map loads outlasts the reconnect.
            M.ProcessEvents = false;
            bob.Send(EventFactory.BlockType(bob.Id, 1, 62, 2, 0, 0, 4, 0, 0, 0));
            // The edit sits in the worker's Incoming queue, unhandled because processing is off.
            Assert.True(Until(() => _worker.Incoming.Any(e => e is SetBlockTypeEvent)));
            Assert.True(_server.Kick("Alice"));
            // Bob must see Alice leave before the reconnect is awaited.
            bob.Next<PlayerDisconnectedEvent>(e => e.getEnemyId() == first);
            M.SendChatMessage("anyone?");
            M.SendChatMessage("hello?");
            reconnected = false;
            Assert.True(Until(() => reconnected, 10000));
            BlockInfo held = null;
            M.ModifiedBlock += b => held = b;
            // held is checked right after processing is turned on, with no frames in between, so
            // the edit held since before the kick must be delivered by this step.
            M.ProcessEvents = true;
            Assert.NotNull(held);
            // Bob sees Alice join again by name after the reconnect; the new player id must be the
            // one the client now holds, and the room is the password room Castle.
            var again = bob.Next<PlayerJoinedRoomEvent>(e => e.Player.Name == "Alice", 10000).Player.Id;
            Assert.Equal(again, M.PlayerId);
            Assert.True(M.IsConnected);
        }
        finally
        {
            Globals.IsGameMode = false;
            UnityEngine.Object.Destroy(player.gameObject);
        }
    }

    [Fact]
    public void OthersSeeADisconnect()
    {
        var bob = PeerInRoom("Bob", "Castle");
        int alice = LogIn("Alice");
        JoinAndPlay("Castle", null);
        bob.Next<PlayerJoinedRoomEvent>(e => e.Player.Id == alice);
        // Disconnect, unlike HardDisconnect, lets the server tell the others that the player left.
        M.Disconnect();
        bob.Next<PlayerDisconnectedEvent>(e => e.getEnemyId() == alice);
        Assert.False(M.IsConnected);
    }

    [Fact]
    public void APlayerWhoJoinsWhileTheMapLoadsIsSeenOnceItHasLoaded()
    {
        var bob = PeerInRoom("Bob", "Castle");
        var carol = NewPeer("Carol");
        LogIn("Alice");
        // Carol joins and finishes loading while Alice's events are held; the 0.5 seconds of
        // frames let those events reach Alice's worker before processing resumes.
        JoinAndPlay("Castle", null, () =>
        {
            carol.Send(EventFactory.JoinRoom(carol.Id, "Castle", null));
            carol.Next<JoinRoomResponseEvent>();
            carol.Send(EventFactory.GraphicsInited(carol.Id, Vector3.one, Vector3.zero, Vector3.up));
            bob.Next<PlayerJoinedRoomEvent>(e => e.Player.Id == carol.Id);
            Frames(0.5f);
        });
        // Both players must be among Alice's enemies once the held events are handled.
        Assert.True(Until(() => M.Enemies.ContainsKey(carol.Id) && M.Enemies.ContainsKey(bob.Id)));
    }

    // A second player: a bare TCP client speaking through the game's own events and framing.
    internal class Peer : IDisposable
    {
        private readonly TcpClient _tcp;
        private readonly List<ClientGameEvent> _received = new List<ClientGameEvent>();

        public Peer(int port, string name)
        {
            _tcp = new TcpClient(Host, port);
            // The reader thread starts before the login is sent, so the login answer is captured;
            // being a background thread, it does not keep the process alive.
            new Thread(Receive) { IsBackground = true }.Start();
            Send(EventFactory.Login(name, 0, "4.5", "peer-" + name, "PC", "Linux", "Unity 8"));
            // The constructor blocks until the server answers the login, and the peer's id is the
            // one it assigns.
            Id = Next<LoginResponseEvent>().LoginId;
        }

        public int Id { get; private set; }

        public void Send(ClientGameEvent ev)
        {
            // Frames the event the same way the game's client does, marked with the client tag.
            var frame = Wire.Frame(ev, Wire.ClientTag);
            _tcp.GetStream().Write(frame, 0, frame.Length);
        }

        public string CreateRoom(string room, string password, bool readOnly)
        {
            Send(EventFactory.CreateRoom(Id, room, password, readOnly));
            return Next<CreateRoomResponseEvent>().getUploadToken();
        }

        // The first received event of type T (that matches), waited for while the game runs frames.
        public T Next<T>(Func<T, bool> match = null, int milliseconds = 5000) where T : ClientGameEvent
        {
            T found = null;
            Assert.True(Until(() =>
            {
                lock (_received)
                    found = _received.OfType<T>().FirstOrDefault(e => match == null || match(e));
                return found != null;
            }, milliseconds), "no " + typeof(T).Name);
            lock (_received)
                _received.Remove(found);
            return found;
        }

        private void Receive()
        {
            try
            {
                byte[] payload;
                // ReadPayload returns null when the stream ends, which ends the loop and the
                // thread.
                while ((payload = Wire.ReadPayload(_tcp.GetStream())) != null)
                    lock (_received)
                        _received.Add(EventParser.Parse(new BEBinaryReader(new MemoryStream(payload))));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            // Closing the socket also ends the Receive thread.
            _tcp.Close();
        }
    }
}
