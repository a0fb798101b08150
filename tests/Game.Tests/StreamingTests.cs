/*
 * Runs the streaming part of the game scene over a flat generated world kept in a temporary
 * folder. Each test calls Start with its map limits. Start wires file components into
 * FileProcessor.Instance, builds the map, clock, player with the main camera and the map
 * optimizer, then waits until the optimizer reports its first build. Checks then read chunk
 * presence, the SavedChunks record and chunklet meshes, which are found by GameObject name under
 * the map. Dispose resets the light state and Frames for the tests that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;
using Xunit;

// The game scene's streaming part: map, player with the main camera, clock and map optimizer, on a
// generated flat world around the player (look radius 1).
public class StreamingTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "streaming-tests-" + Guid.NewGuid().ToString("N"));
    private Map _map;
    private Player _player;
    private MapOptimizer _optimizer;

    public void Dispose()
    {
        new SunLightController(_map, null, null); // back to day for the other tests
        Frames.Reset();
        // The folder exists only once Start has run, so it is checked before the delete.
        if (Directory.Exists(_root))
            Directory.Delete(_root, true);
    }

    private void Start(Bounds2i limits)
    {
        Frames.Reset();
        // Reads ThreadProcessor.Instance only for the getter's side effect, so the processor
        // exists before the world starts loading.
        _ = ThreadProcessor.Instance;
        Application.persistentDataPath = _root;
        // A look radius of 1 matches the 3 × 3 chunklet square that the first test checks around
        // the player.
        OptionsStorage.ChunkletLookRadius = 1;
        Globals.MapType = MapType.Flat;
        var world = new SavedGame(Path.Combine(_root, "World"), "World");
        world.RegionDirectory.Create();
        var files = new GameObject("Files");
        FileProcessor.Instance.Init(world, files.AddComponent<ChunkProcessor>(), files.AddComponent<Level>());
        FileProcessor.Instance.SetSavedChunks(files.AddComponent<SavedChunks>());
        _map = new GameObject("Map").AddComponent<Map>();
        new GameObject("Time").AddComponent<TimeController>().Init(6000);
        _player = new GameObject("Player").AddComponent<Player>();
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        camera.transform.parent = _player.transform;
        _optimizer = new GameObject("MapOptimizer").AddComponent<MapOptimizer>();
        bool completed = false;
        // The handler is attached before Init, so a build that completes during Init is still
        // seen.
        _optimizer.InitialBuildCompleted += () => completed = true;
        _optimizer.Init(new SinglePlayerChunkProvider(new MapGenerator(MapGenerator.GeneratorType.Flat, 5, false, null), FileProcessor.Instance), 5, null, limits);
        Assert.True(Until(() => completed));
    }

    private static bool Until(Func<bool> condition)
    {
        return Frames.Until(condition, 20);
    }

    private Mesh MeshOf(Vector3i chunkletPosition)
    {
        Transform t = _map.transform.Find("Chunklet " + chunkletPosition);
        // A chunklet that is missing or inactive counts as having no mesh.
        return t == null || !t.gameObject.activeSelf ? null : t.GetComponent<MeshFilter>().sharedMesh;
    }

    // The player's chunklet row is the one of the grass he stands on.
    private bool Shown(int dx, int dz)
    {
        Mesh mesh = MeshOf(Chunklet.ToChunkletPosition(_player.Position3i + Vector3i.Down) + new Vector3i(dx, 0, dz));
        return mesh != null && mesh.vertexCount > 0;
    }

    [Fact]
    public void AfterInitTheChunkletsAroundThePlayerHaveMeshes()
    {
        Start(Bounds2i.Infinite);
        for (int x = -1; x <= 1; x++)
            for (int z = -1; z <= 1; z++)
                Assert.True(Shown(x, z));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void MovingTwoChunksAwayLoadsNewChunksAndDropsOldOnes()
    {
        Start(Bounds2i.Infinite);
        // The test expects Unity x to run opposite to map X. Moving -32 units, two 16-block
        // chunks, should bring in chunk X + 3 and drop chunk X - 2.
        Vector2i start = _player.Chunk.Position, ahead = start + new Vector2i(3, 0), behind = start + new Vector2i(-2, 0);
        Chunk old = _map.GetChunk(behind);
        _player.SetPosition(_player.Position + new Vector3(-32f, 0f, 0f));
        Assert.True(Until(() => _map.IsChunkPresent(ahead) && !_map.IsChunkPresent(behind) && old.IsDisposed && Shown(1, 0)));
        // The dropped chunk must be in SavedChunks, so it was recorded as saved when it left the
        // map.
        Assert.True(FileProcessor.Instance.SavedChunks.Contains(behind));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RespawnLoadsTheChunksAtTheSpawnPointAndRaisesTheRespawn()
    {
        Start(Bounds2i.Infinite);
        Chunk old = _player.Chunk;
        bool respawned = false;
        _player.RespawnAction += () => respawned = true;
        var spawn = new Vector3i(300, 50, 300);
        // The spawn point is far from the starting chunks, so once the respawn finishes the old
        // chunk must be disposed and recorded as saved.
        _optimizer.LoadRespawnChunks(spawn);
        Assert.True(Until(() => respawned && Shown(0, 0)));
        Assert.Equal(spawn, _player.Position3i);
        Assert.True(old.IsDisposed);
        Assert.True(FileProcessor.Instance.SavedChunks.Contains(old.Position));
    }

    [Fact]
    public void OnALimitedMapTheChunkletsComingIntoViewAreBuiltAndThePlayerStaysInside()
    {
        Start(new Bounds2i(Vector2i.Zero, new Vector2i(7, 7)));
        _player.SetPosition(_player.Position + new Vector3(-32f, 0f, 0f));
        Assert.True(Until(() => Shown(1, 0)));
        // Map point (130, 60, 140) lies past chunks 0 to 7. After one step the player is expected
        // at x = -127.4 and z = 127.4, inside the map edge, with x negated in Unity coordinates.
        _player.SetPosition(new Vector3i(130, 60, 140));
        EngineLoop.Step();
        Assert.Equal(new Vector2(-127.4f, 127.4f), new Vector2(_player.Position.x, _player.Position.z));
    }

    [Fact]
    public void BreakingABlockRebuildsItsChunkletAndTheOneAcrossTheBorder()
    {
        Start(Bounds2i.Infinite);
        Vector3i position = Chunk.ToWorldPosition(_player.Chunk.Position, 0, 49, 8);
        Mesh own = MeshOf(Chunklet.ToChunkletPosition(position)), west = MeshOf(Chunklet.ToChunkletPosition(position) - new Vector3i(1, 0, 0));
        int ownCount = own.vertexCount, westCount = west.vertexCount;
        // Vertex counts are read right after NotifyBlockChange with no frame wait, so the rebuild
        // must happen within the call.
        _map.GetBlock(position).BreakBlock(_map, position, 1f);
        _map.NotifyBlockChange(position);
        // The counts are in four-vertex faces. Local x = 0 lies on the chunk border, so the
        // block's own chunklet gains a net three faces (+12) and the western chunklet gains one
        // (+4).
        Assert.Equal(ownCount + 12, own.vertexCount);
        Assert.Equal(westCount + 4, west.vertexCount);
    }

    [Fact]
    public void AtNightTheSkyLightOffsetIsLowerThanAtNoonAndTheMapDarkens()
    {
        Start(Bounds2i.Infinite);
        var environment = new GameObject("Environment").AddComponent<Environment>();
        var sun = new SunLightController(_map, environment, TimeController.Instance);
        environment.Init(true);
        sun.SubscribeForTicks();
        Mesh mesh = MeshOf(Chunklet.ToChunkletPosition(_player.Position3i + Vector3i.Down));
        // First waits for full brightness, a red of 255 in the mesh colours by day, and only then
        // checks that the offset is zero.
        Assert.True(Until(() => mesh.colors32.Max(c => c.r) == 255));
        Assert.Equal(0, SunLightController.CurrentLightLevelOffset);
        // Jumps the clock to 18000 ticks. Darkening shows as a negative offset and the mesh's
        // brightest red dropping below 255.
        TimeController.Instance.Init(18000);
        Assert.True(Until(() => SunLightController.CurrentLightLevelOffset < 0 && mesh.colors32.Max(c => c.r) < 255));
    }
}
