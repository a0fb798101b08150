/*
 * Drives the Game scene through Host commands and frame waits, against a Server started
 * in-process, while peers act as other players over TCP. Each test builds fresh state in the
 * constructor: a per-test data directory, reset Frames, registered scenes, a started Host and a
 * started server. Dispose undoes it, including the NetworkWorker timeouts saved when the instance
 * was built. Play takes the game's own player through login, then room creation or join, then the
 * scene load. PeerInRoom then adds a peer, and Avatar waits for that peer's Enemy, so the tests
 * can check moves, block edits, chat and a lost link in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Assets.Scripts.Tools.FileProcessing;
using GameServer;
using UnityEngine;
using Xunit;

// The multiplayer jobs through MultiplayerGame in the Game scene the host builds, against the game
// server stand-in started in-process; the other player is a bare TCP client speaking through the
// game's own EventFactory, EventParser and framing.
public class MultiplayerGameTests : IDisposable
{
    private const string ServerHost = "game-server.example";
    /// <summary>
    /// A new directory for each test instance, so saved games and downloaded worlds never carry
    /// over between tests; Dispose deletes it recursively.
    /// </summary>
    private readonly string _data = Path.Combine(Path.GetTempPath(), "mp-game-tests-" + Guid.NewGuid().ToString("N"));
    private readonly Server _server;
    private readonly List<MultiplayerTests.Peer> _peers = new List<MultiplayerTests.Peer>();
    /// <summary>
    /// Captured at construction because LosingTheConnectionOffersToKeepTheWorld lowers both static
    /// timeouts to 1; Dispose writes these values back for the next test.
    /// </summary>
    private readonly int[] _pingTimeouts = { NetworkWorker.PingTimeout, NetworkWorker.ConnectTimeout };

    public MultiplayerGameTests()
    {
        // Points the game's persistent data path into the per-test directory, so the saved game
        // checked by the last test lands there and is deleted afterwards.
        Application.persistentDataPath = _data;
        Frames.Reset();
        Host.RegisterScenes();
        Host.Start();
        // The port is read back from _server.Port when clients connect.
        _server = new Server(0, 0, Path.Combine(_data, "server"));
        _server.Start();
    }

    public void Dispose()
    {
        Multiplayer.Instance.HardDisconnect();
        foreach (var peer in _peers)
            peer.Dispose();
        _server.Stop();
        Frames.Reset();
        NetworkWorker.PingTimeout = _pingTimeouts[0];
        NetworkWorker.ConnectTimeout = _pingTimeouts[1];
        // Play switches multiplayer mode on; it is reset so the next test starts from
        // single-player state.
        Globals.IsMultiplayerMode = false;
        Directory.Delete(_data, true);
    }

    private static bool Until(Func<bool> condition, float seconds = 10f)
    {
        return Frames.Until(condition, seconds);
    }

    /// <summary>
    /// Passes each command to Host.Execute in the given order, e.g. "hold W 0.5" then "wait 1".
    /// </summary>
    private static void Run(params string[] commands)
    {
        foreach (string command in commands)
            Host.Execute(command);
    }

    // The game player logs in, creates the room (its world uploaded) or joins it, and plays in a
    // copy of starter world 1 as the menu starts a downloaded world, until the server has it in game.
    private void Play(string room, bool create)
    {
        var m = Multiplayer.Instance;
        // One flag is shared by every handler below and reset to false before each wait, so each
        // wait sees only the answer to its own step.
        bool ready = false;
        Action<int> loggedIn = id => ready = true;
        // Room creation counts as done only once the server reports an upload for the returned
        // token, so the wait also covers the game uploading its world.
        Action<string> created = token => ready = _server.Uploaded(token) != null;
        Action joined = () => ready = true;
        // joined is attached both to RoomJoined and to GraphicsInitializedResponse and stays
        // attached through the scene load, where the graphics answer sets ready again.
        m.GraphicsInitializedResponse += joined;
        m.LoginOk += loggedIn;
        m.CreateRoomOk += created;
        m.RoomJoined += joined;
        Assert.True(m.Connect(ServerHost, _server.Port));
        // Event processing must be on for the handlers to run while Until pumps frames.
        m.ProcessEvents = true;
        m.Login("Alice", 0, "4.5", "device-alice");
        Assert.True(Until(() => ready));
        ready = false;
        if (create)
            m.CreateRoom(room, null, false);
        else
            m.JoinRoom(room, null);
        Assert.True(Until(() => ready));
        m.LoginOk -= loggedIn;
        m.CreateRoomOk -= created;
        // Turned off before the scene load, so events that arrive while the map is built are held
        // rather than handled.
        m.ProcessEvents = false;
        Globals.WorldName = room;
        Globals.IsMultiplayerMode = true;
        var world = new DirectoryInfo(Path.Combine(_data, "download"));
        // Only the .dat and .mcr files of starter map 1 are copied into the download folder the
        // saved game points at.
        new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Maps", "1")).CopyTo(world, new[] { ".dat", ".mcr" });
        Globals.SavedGame = new SavedGame(world, room);
        ready = false;
        Application.LoadLevelAsync("Empty");
        // The scene load builds the map, hence the 60-second limit; the player counts as playing
        // once the graphics answer has come and PlayerInput is enabled.
        Assert.True(Until(() => ready && PlayerInput.Instance != null && PlayerInput.Instance.Enabled, 60f));
        m.RoomJoined -= joined;
        m.GraphicsInitializedResponse -= joined;
    }

    // A second player in the room: joined (or created, with the world uploaded) and with its map built.
    private MultiplayerTests.Peer PeerInRoom(string name, string room, bool create)
    {
        var peer = new MultiplayerTests.Peer(_server.Port, name);
        _peers.Add(peer);
        // With create the peer makes the room itself, and the server must already report an upload
        // for the token it returns.
        if (create)
        {
            peer.Send(EventFactory.CreateRoom(peer.Id, room, null, false));
            Assert.NotNull(_server.Uploaded(peer.Next<CreateRoomResponseEvent>().getUploadToken()));
        }
        else
        {
            peer.Send(EventFactory.JoinRoom(peer.Id, room, null));
            peer.Next<JoinRoomResponseEvent>();
        }
        // Waiting for the answer to GraphicsInited means the peer's map counts as built before the
        // peer is returned.
        peer.Send(EventFactory.GraphicsInited(peer.Id, Vector3.one, Vector3.zero, Vector3.up));
        peer.Next<GraphicsInitedResponseEvent>();
        return peer;
    }

    private static Enemy Avatar(int playerId)
    {
        Enemy enemy = null;
        // The Enemy appears in MultiplayerGame.Enemies under the peer's id once the game has
        // handled its arrival; the method waits for it up to the default 10 seconds.
        Assert.True(Until(() => MultiplayerGame.Instance.Enemies.TryGetValue(playerId, out enemy)));
        return enemy;
    }

    [Fact]
    public void MovesAndBlockEditsReachTheOtherPlayer()
    {
        Play("Room1", true);
        var bob = PeerInRoom("Bob", "Room1", false);
        Enemy avatar = Avatar(bob.Id);
        // Single() also checks that Bob is told of exactly one other player, and that player's
        // camera is within 0.5 of where the game player stands.
        Assert.True((bob.Next<PlayersInfoEvent>().PlayersInfo.Single().Camera.at - Player.Instance.Position).magnitude < 0.5f);

        var at = new Vector3(-3.5f, 49.5f, 6.5f);
        bob.Send(EventFactory.Move(bob.Id, at, new Vector3(1f, 0f, 0f), Vector3.up));
        // Exact equality: the avatar must be placed at the sent position itself.
        Assert.True(Until(() => avatar.transform.position == at));
        bob.Send(EventFactory.Action(bob.Id, (byte)ActionType.HoldStart));
        Assert.True(Until(() => avatar.Animation.IsPlaying("Dig")));

        Run("hold W 0.5", "wait 1");
        Vector3 position = Player.Instance.Position;
        // Next skips earlier moves and waits for the one reporting the position reached after one
        // second of waiting.
        bob.Next<PlayerMoveEvent>(e => e.getCamera().at == position);

        Run("look 0 -15", "mouse left 0.1");
        var placed = bob.Next<SetBlockTypeEvent>().BlockInfo;
        // Turns the chunk coordinates and the block's coordinates within the chunk into the world
        // cell the map is queried with.
        Vector3i cell = Chunk.ToWorldPosition(new Vector2i(placed.chunkX, placed.chunkZ), new Vector3i(placed.x, placed.y, placed.z));
        Assert.Equal(Player.Instance.Inventory.HotBar[0].ItemId, placed.blockType);
        Assert.Equal(placed.blockType, Map.Instance.GetBlockData(cell).Id);
        // The click that placed the block is also sent on as a player action, after the block
        // edit.
        Assert.Equal((int)ActionType.Click, bob.Next<PlayerActionEvent>().getPlayerAction().action);

        // The seventh argument is the new block type, so 0 turns the placed block back into an
        // empty cell.
        bob.Send(EventFactory.BlockType(bob.Id, placed.x, placed.y, placed.z, placed.chunkX, placed.chunkZ, 0, placed.blockType, 0, 0));
        Assert.True(Until(() => Map.Instance.GetBlockData(cell).IsEmpty));
    }

    [Fact]
    public void ChatLineReachesBothPlayers()
    {
        Play("Room1", true);
        var bob = PeerInRoom("Bob", "Room1", false);
        Run("click ChatBtn", "type InputWnd hello all");
        // The server prefixes the sender's name, and the game shows the same line in quotes.
        bob.Next<ChatEvent>(e => e.getChatMessage() == "Alice: hello all");
        Assert.True(Until(() => Host.ScreenText().Contains("\"Alice: hello all\"")));
    }

    [Fact]
    public void PlayerJoiningLaterGetsTheBlockEditsAndThePlayers()
    {
        var bob = PeerInRoom("Bob", "Room1", true);
        // Block type 4 at (12, 62, 6) in chunk (3, 4); with 16 cells a chunk that is world cell
        // 3*16+12 = 60 by 4*16+6 = 70, the cell checked below.
        bob.Send(EventFactory.BlockType(bob.Id, 12, 62, 6, 3, 4, 4, 0, 0, 0));
        bob.Next<BlockTypeResponseEvent>();
        Play("Room1", false);
        // The edit was made before Alice joined, so it can only reach her map through what the
        // server sends on joining.
        Assert.True(Until(() => Map.Instance.GetBlockData(new Vector3i(60, 62, 70)).Id == 4));
        Assert.Equal("Bob", Avatar(bob.Id).Info.Name);
    }

    [Fact]
    public void LosingTheConnectionOffersToKeepTheWorld()
    {
        Play("Room1", true);
        // With both timeouts at 1 the lost link is noticed within seconds; Dispose restores the
        // saved values.
        NetworkWorker.PingTimeout = NetworkWorker.ConnectTimeout = 1;
        _server.Stop();
        Assert.True(Until(() => Host.ScreenText().Contains(Assets.Scripts.Enums.LangResources.Errors.ErrorConnectionLost)));
        Run("click OkButton");
        Assert.True(Until(() => EngineLoop.CurrentScene == "Menu", 30f));
        // After OK on the error the world played in is kept as a saved game under the room's name.
        Assert.Contains(FileHelper.Instance.GetSavedGames(), g => g.GameName == "Room1");
    }
}
