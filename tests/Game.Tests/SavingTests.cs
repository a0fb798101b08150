/*
 * Exercises world persistence against a temporary folder that the constructor installs as
 * Application.persistentDataPath and Dispose deletes. Most tests build a world with CopyStarter,
 * which copies a starter map from the streaming assets folder into a new world folder and
 * initialises the copy. They then call Open to wire new file components into the shared
 * FileProcessor.Instance. A second Open on the same world re-initialises that processor, so every
 * read after it goes through fresh components. Blocks flattens a chunk so whole chunks compare as
 * arrays. The last test adds a local game server and the multiplayer client to move a compressed
 * world through upload and download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.Tools.FileProcessing;
using GameServer;
using LibNbt.Tags;
using UnityEngine;
using Xunit;

// Saving, loading, listing and moving worlds through the game's own file classes, in a temporary persistent data folder.
public class SavingTests : IDisposable
{
    /// <summary>
    /// xUnit creates one class instance per test, so the GUID gives each test its own save folder
    /// and runs never share worlds.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "saving-tests-" + Guid.NewGuid().ToString("N"));

    public SavingTests()
    {
        // This is set before any SavedGame is created, so the worlds the tests build land under
        // the folder that Dispose removes.
        Application.persistentDataPath = _root;
    }

    public void Dispose()
    {
        // The recursive delete removes every world, region file and server upload the test left
        // under the root.
        Directory.Delete(_root, true);
    }

    private static bool Until(Func<bool> condition)
    {
        // Polls the condition through Frames.Until with 10 as its limit, and each caller asserts
        // on the returned flag.
        return Frames.Until(condition, 10);
    }

    // A new world from starter map n, as MainMenu.NewGameCoroutine makes it.
    private static SavedGame CopyStarter(int n, string path)
    {
        // The starter is used only as a copy source, so it gets a null name.
        var starter = new SavedGame(string.Format("{0}/Maps/{1}/", Application.streamingAssetsPath, n), null);
        var world = new SavedGame(path, Path.GetFileName(path));
        // Only files with the two listed extensions are copied. Init runs after the copy, and the
        // next tests read world.GameType right after CopyStarter returns.
        starter.Path.CopyTo(world.Path, new[] {".mcr", ".dat"});
        world.Init();
        return world;
    }

    // The file components of the game scene, opened on a world as Game.Awake does.
    private static ChunkProcessor Open(SavedGame world)
    {
        // Each call creates a new GameObject with new components and re-initialises the shared
        // FileProcessor.Instance with them.
        var files = new GameObject("Files");
        var chunkProcessor = files.AddComponent<ChunkProcessor>();
        FileProcessor.Instance.Init(world, chunkProcessor, files.AddComponent<Level>());
        FileProcessor.Instance.SetSavedChunks(files.AddComponent<SavedChunks>());
        return chunkProcessor;
    }

    private static int[] Blocks(Chunk chunk)
    {
        // Walks all 16 × 128 × 16 = 32768 positions. Bits 11 and up give x, bits 4 to 10 give y
        // and the low 4 bits give z, so i = 2069 reads (1, 1, 5). Each block packs to Id << 8 |
        // Data, so id 17 with data 2 gives 4354, and a changed data value also fails a comparison.
        return Enumerable.Range(0, 32768).Select(i => chunk.GetBlock(i >> 11, (i >> 4) & 127, i & 15)).Select(b => b.Id << 8 | b.Data).ToArray();
    }

    [Fact]
    public void SavedWorldLoadsBackWithTheSameBlocksCreaturesAndPlayerState()
    {
        Map map = CreatureScene.Build(1234);
        Globals.GameType = GameType.Survival;
        Globals.MapType = MapType.Flat;
        map.SetBlock(new BlockData(BlockSet.Instance[17], 2, 0, 0), 20, 60, 5);
        CreatureScene.Spawn<Cow>(new Vector3i(5, 50, 5));
        var player = Player.Instance;
        player.Health = 13;
        player.FoodLevel = 7;
        player.SpawnBedPosition = new Vector3i(3, 50, 4);
        // Both slots get one ItemStack object. The Assert.Same after reload checks that this
        // sharing survives save and load, not just equal contents.
        player.Inventory.MainInventory[4] = player.Inventory.HotBar[2] = new ItemStack(3, 10);
        player.Inventory.ArmorInventory[1] = new ItemStack(175, 1, 12);
        EngineLoop.Step();
        var world = new SavedGame(string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Kept"), "Kept");
        // A world made this way has no files, unlike one from CopyStarter, so the region directory
        // is created by hand before the first save.
        world.RegionDirectory.Create();
        Open(world);
        // Only chunks with a changed block or at least one entity are saved. This gives the later
        // provider check a mix of stored and regenerated chunks.
        var changed = map.Where(c => c.WasChanged || c.Entities.Count > 0).ToList();
        FileProcessor.Instance.Save(changed);

        Open(world);
        var level = FileProcessor.Instance.Level;
        // Each expected value is boxed with its exact type, short for the food level and long for
        // time, because object equality fails between an int and a short. Time must equal the 1234
        // passed to CreatureScene.Build.
        Assert.Equal(new object[] {13, (short)7, 1234L, 5, GameType.Survival, MapType.Flat, new Vector3i(3, 50, 4)},
            new object[] {level.Health, level.FoodLevel, level.Time, level.Seed, level.GameType, level.MapType, level.SpawnBedPosition});
        // Position is compared within 0.001 units rather than exactly, which allows for float
        // rounding through save and load.
        Assert.True(Vector3.Distance(player.Position, level.PlayerPosition) < 0.001f);
        Assert.Equal(new[] {3, 10}, new[] {(int)level.MainInventory[4].ItemId, level.MainInventory[4].StackSize});
        Assert.Same(level.MainInventory[4], level.HotBar[2]);
        Assert.Equal(new[] {175, 12}, new[] {(int)level.ArmorInventory[1].ItemId, level.ArmorInventory[1].ItemDurability});
        // The chunks saved come from the region file, the others from the generator.
        var provider = new SinglePlayerChunkProvider(new MapGenerator(MapGenerator.GeneratorType.Flat, 5, false, null), FileProcessor.Instance);
        var loaded = provider.GetChunks(map.Select(c => c.Position).ToList());
        EngineLoop.Step();
        // Every map position must come back, and each chunk must have blocks equal to the
        // in-memory chunk.
        Assert.Equal(map.Count(), loaded.Count);
        foreach (var chunk in loaded)
            Assert.Equal(Blocks(map.GetChunk(chunk.Position)), Blocks(chunk));
        var cows = loaded.Single(c => c.Position == Vector2i.Zero).Entities.OfType<Cow>().ToList();
        Assert.Single(cows);
        // The cow's position is raised by 0.5 before conversion, and it must map back to the block
        // it was spawned at.
        Assert.Equal(new Vector3i(5, 50, 5), Vector3i.Unity2MapPosition(cows[0].Position + new Vector3(0f, 0.5f, 0f)));
    }

    [Fact]
    public void StarterWorldCopiesIntoANewWorldThatLoadsAsAnEightByEightSavedMap()
    {
        // Starter map 4 must be creative. The Saved map type and a size of (7, 7), the highest
        // chunk index on each axis, are read only after Open.
        var world = CopyStarter(4, string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Island"));
        Assert.True(SavedGame.CheckIsCorrect(world.Path));
        Assert.Equal(GameType.Creative, world.GameType);
        var chunkProcessor = Open(world);
        Assert.Equal(MapType.Saved, FileProcessor.Instance.Level.MapType);
        Assert.Equal(new Vector2i(7, 7), chunkProcessor.GetMapSize());
    }

    [Fact]
    public void SavingAChangedChunkOfASavedMapKeepsItsOtherChunks()
    {
        var world = CopyStarter(5, string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Edited"));
        var positions = new List<Vector2i>();
        // Fills positions with every chunk position from (0, 0) to (7, 7).
        new Bounds2i(Vector2i.Zero, new Vector2i(7, 7)).GetVectorsIntoList(ref positions);
        var chunks = Open(world).LoadChunks(positions);
        var chunk = chunks.Single(c => c.Position == new Vector2i(3, 3));
        chunk.SetBlock(new BlockData(BlockSet.Instance[17]), 4, 100, 4);
        // Only chunk (3, 3) is written. Comparing against a fresh Open shows that writing one
        // chunk into the region leaves its neighbours intact, and the earlier list already holds
        // the edited block.
        FileProcessor.Instance.ChunkProcessor.SaveChunks(new List<Chunk> {chunk});
        Assert.Equal(chunks.Select(Blocks), Open(world).LoadChunks(positions).Select(Blocks));
    }

    [Fact]
    public void AfterALoadOfAbsentChunksFailsTheRegionStillSavesAndLoads()
    {
        var world = CopyStarter(5, string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Absent"));
        var positions = new List<Vector2i> {new Vector2i(3, 3)};
        ChunkProcessor chunkProcessor = Open(world);
        Chunk chunk = chunkProcessor.LoadChunks(positions).Single();
        chunk.SetBlock(new BlockData(BlockSet.Instance[17]), 4, 100, 4);
        // Chunk (20, 20) is not in the starter region, so this load throws. The two checks after
        // it show the processor still saves and loads.
        Assert.ThrowsAny<Exception>(() => chunkProcessor.LoadChunks(new List<Vector2i> {new Vector2i(20, 20)}));
        // The save runs on a worker and is waited on for at most 10000 ms. A hang left by the
        // failed load becomes a failed assertion instead of a stuck run.
        Assert.True(Task.Run(() => chunkProcessor.SaveChunks(new List<Chunk> {chunk})).Wait(10000));
        // The edited block must read back from the region file, not just from the chunk in memory.
        Assert.Equal(Blocks(chunk), Blocks(chunkProcessor.LoadChunks(positions).Single()));
    }

    [Fact]
    public void TruncatedRegionFileIsReportedAsCorrupted()
    {
        var world = CopyStarter(1, string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Broken"));
        var region = Path.Combine(world.RegionDirectory.FullName, "r.0.0.mcr");
        // Keeps only the first 100000 bytes of the region file, cutting it off partway.
        File.WriteAllBytes(region, File.ReadAllBytes(region).Take(100000).ToArray());
        // The failure must surface as FileProcessorException as soon as the map size is read.
        Assert.Throws<FileProcessorException>(() => Open(world).GetMapSize());
    }

    [Fact]
    public void ListsWorldsNewestFirstAfterMovingOldSavesAndDeletesThem()
    {
        // The helper is a scene component, so finally destroys it even when an assertion fails.
        var helper = new GameObject("FileHelper").AddComponent<FileHelper>();
        try
        {
            // This world is put directly under Saved rather than at Constants.SavePathMap. The
            // listing below is expected to move it into Saved/Creative.
            var old = CopyStarter(2, Path.Combine(_root, "Saved", "Old"));
            var hard = CopyStarter(3, string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Hard"));
            var level = new NbtFileProcessor();
            // Reads the level file as one NBT file keyed by Vector2i.Zero, sets its game type to
            // survival and writes it back compressed.
            level.LoadFile(new MemoryStream(File.ReadAllBytes(hard.LevelFile.FullName)), true, new[] {Vector2i.Zero});
            level.NbtFiles[Vector2i.Zero].Query<NbtInt>("//Data/GameType").Value = (int)GameType.Survival;
            level.SaveCompressedFile(hard.LevelFile.FullName);
            // Backdating the old world's level file by two days makes Hard the newest world, which
            // sets the expected order.
            File.SetLastWriteTime(old.LevelFile.FullName, DateTime.Now.AddDays(-2));

            Assert.Equal(new[] {"Hard", "Old"}, helper.GetSavedGames().Select(g => g.GameName));
            Assert.True(SavedGame.CheckIsCorrect(new DirectoryInfo(Path.Combine(_root, "Saved", "Creative", "Old"))));
            // Passing true lists only creative worlds, and Hard was switched to survival, so only
            // Old remains.
            var creative = helper.GetSavedGames(true);
            Assert.Equal(new[] {"Old"}, creative.Select(g => g.GameName));
            creative[0].Delete();
            Assert.Equal(new[] {"Hard"}, helper.GetSavedGames().Select(g => g.GameName));
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(helper.gameObject);
        }
    }

    [Fact]
    public void CompressedWorldUploadsDownloadsAndExtractsToTheSameFiles()
    {
        var world = new SavedGame(string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, "Up"), "Up");
        world.RegionDirectory.Create();
        // Both files hold plain byte patterns, i * 7 and i cut to a byte. The checks below
        // therefore test a byte-for-byte round trip through compress, upload, download and
        // extract.
        File.WriteAllBytes(world.LevelFile.FullName, Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray());
        File.WriteAllBytes(Path.Combine(world.RegionDirectory.FullName, "r.0.0.mcr"), Enumerable.Range(0, 9000).Select(i => (byte)i).ToArray());
        // The server listens on the port of Constants.WorldUploadURL, where the helper uploads and
        // downloads, and keeps its files under the root folder.
        var server = new Server(0, new Uri(Constants.WorldUploadURL).Port, Path.Combine(_root, "server"));
        server.Start();
        new GameObject("NetworkWorker").AddComponent<NetworkWorker>();
        var helper = new GameObject("FileHelper").AddComponent<FileHelper>();
        var m = Multiplayer.Instance;
        try
        {
            bool versionOk = false, loggedIn = false, uploaded = false;
            string token = null;
            FileInfo downloaded = null;
            // The handlers only set flags. Each request below waits for its flag before the next
            // one, which keeps the version check, login and room creation in sequence.
            m.CheckVersionOk += () => versionOk = true;
            m.LoginOk += id => loggedIn = true;
            m.CreateRoomOk += t => token = t;
            Assert.True(m.Connect("game-server.example", server.Port));
            m.ProcessEvents = true;
            m.CheckVersion("GooglePlay", 8);
            Assert.True(Until(() => versionOk));
            m.Login("Saver", 0, "4.5", "device-saver");
            Assert.True(Until(() => loggedIn));
            m.CreateRoom("Upload", null, false);
            // The room token from this step is passed to the upload and later used to look the
            // upload up on the server.
            Assert.True(Until(() => token != null));

            helper.FileUploadOk += () => uploaded = true;
            helper.UploadMapfile(helper.CompressMap(world.Path), token);
            Assert.True(Until(() => uploaded));
            helper.DownloadFileCompleted += file => downloaded = file;
            // No room has id 0, so the first download fails while the second runs.
            helper.DownLoadMapFile(0);
            // The real id is taken from the server's record of the upload made with this token.
            int id = server.Uploaded(token).Id;
            helper.DownLoadMapFile(id);
            Assert.True(Until(() => downloaded != null));
            // DecompressMap's result becomes the received world's path, so the files must be found
            // in their usual places under it.
            var received = new SavedGame(helper.DecompressMap(downloaded), "Up");

            Assert.True(SavedGame.CheckIsCorrect(received.Path));
            Assert.Equal(File.ReadAllBytes(world.LevelFile.FullName), File.ReadAllBytes(received.LevelFile.FullName));
            Assert.Equal(File.ReadAllBytes(Path.Combine(world.RegionDirectory.FullName, "r.0.0.mcr")),
                File.ReadAllBytes(Path.Combine(received.RegionDirectory.FullName, "r.0.0.mcr")));
            // The download is expected in a folder named after the id it was fetched with.
            Assert.Equal(id.ToString(), downloaded.Directory.Name);
        }
        finally
        {
            // This teardown runs even after a failed assertion, so the client disconnects and the
            // server stops before the next test.
            m.HardDisconnect();
            server.Stop();
            UnityEngine.Object.DestroyImmediate(helper.gameObject);
        }
    }
}
