/*
 * Checks terrain generation and map bookkeeping without a running scene. Generate builds one chunk
 * with a single biome, terrain and seeded decoration, and Ids flattens a chunk's block ids for
 * comparison. Maps use the creative bounds of chunks (0, 0) to (7, 7). Other tests cover how the
 * map turns world coordinates into chunk positions, how it resizes its window, and how the thread
 * processor splits worker tasks from main-thread tasks.
 */
using System;
using System.Linq;
using System.Threading;
using Assets.Scripts.Map.Map;
using UnityEngine;
using Xunit;

public class WorldTests
{
    private static readonly Bounds2i Creative = new Bounds2i(Vector2i.Zero, new Vector2i(7, 7));

    private static Map NewMap(int seed)
    {
        var map = new GameObject("Map").AddComponent<Map>();
        // Both the window and the limits get the creative bounds. The flat test expects chunks
        // outside them to come out empty.
        map.Init(Creative, Creative, seed);
        return map;
    }

    // The calls MapGenerator.GenerateChunk makes for one chunk.
    private static Chunk Generate(ITerrainGenerationMethod generator, byte biome, Vector2i pos, Map map)
    {
        ChunkContent content = ChunkContent.Create();
        // Every column of the biome grid gets the one biome id, so decoration runs that biome.
        foreach (byte[] column in content.Biomes)
            for (int z = 0; z < Chunk.SizeZ; z++)
                column[z] = biome;
        generator.GenerateTerrain(pos, map.Seed, content);
        // The chunk seed comes from the map seed and the position. It seeds both decoration's
        // Random and the Chunk, so equal inputs give equal chunks.
        int chunkSeed = Chunk.GenerateChunkSeed(map.Seed, pos);
        // pos.X << 4 turns chunk coordinates into block coordinates, so chunk (2, 7) starts at
        // block (32, 112).
        BiomeGenBase.BiomeList[biome].Decorate(content, pos.X << 4, pos.Z << 4, new System.Random(chunkSeed));
        return new Chunk(pos, content, chunkSeed);
    }

    private static int[] Ids(Chunk chunk)
    {
        // Uses the same index layout as the save tests: i >> 11 is x, bits 4 to 10 are y and the
        // low 4 bits are z.
        return Enumerable.Range(0, 16 * 128 * 16).Select(i => (int)chunk.GetBlock(i >> 11, (i >> 4) & 127, i & 15).Id).ToArray();
    }

    [Fact]
    public void FlatChunkIsBedrockDirtGrassWithHeight50AndEmptyOutsideTheLimits()
    {
        Map map = NewMap(3);
        var generator = new FlatTerrainGenerator(map);
        Chunk chunk = Generate(generator, 0, new Vector2i(2, 7), map);
        for (int x = 0; x < 16; x++)
            for (int z = 0; z < 16; z++)
            {
                // Height 50 is one above the top solid block at y = 49.
                Assert.Equal(50, chunk.HeightMap[x][z]);
                for (int y = 0; y < 128; y++)
                    Assert.Equal(y == 0 ? 7 : y < 49 ? 3 : y == 49 ? 2 : 0, (int)chunk.GetBlock(x, y, z).Id);
            }
        // The open air above the surface has full sky light, 15.
        Assert.Equal(15, chunk.GetBlock(4, 60, 4).SkyLight);
        // Chunk x 8 is past the upper bound of 7, so every block in it is id 0.
        Chunk outside = Generate(generator, 0, new Vector2i(8, 0), map);
        Assert.All(Ids(outside), id => Assert.Equal(0, id));
    }

    [Fact]
    public void StandardChunksHaveSurfaceCavesTreesPlantsAndOres()
    {
        Map map = NewMap(7);
        var generator = new StandardTerrainMediumCaves();
        var chunks = new[] {new Vector2i(0, 0), new Vector2i(1, 0), new Vector2i(0, 1), new Vector2i(1, 1)}
            .Select(p => Generate(generator, 1, p, map)).ToArray();
        var ids = chunks.SelectMany(Ids).ToArray();
        foreach (Chunk chunk in chunks)
            for (int x = 0; x < 16; x++)
                for (int z = 0; z < 16; z++)
                {
                    int height = chunk.HeightMap[x][z];
                    // Every surface height must lie between 40 and 120 with a solid block just
                    // under it.
                    Assert.InRange(height, 40, 120);
                    Assert.False(chunk.GetBlock(x, height - 1, z).IsEmpty);
                    Assert.Equal(7, chunk.GetBlock(x, 0, z).Id);
                }
        // Surface heights stay above 45, so air lower down is a cave.
        Assert.Contains(0, ids.Where((id, i) => ((i >> 4) & 127) is > 0 and < 45));
        Assert.Contains(2, ids);
        Assert.Contains(17, ids);
        Assert.Contains(18, ids);
        // Either of two ids is enough in each check.
        Assert.True(ids.Contains(31) || ids.Contains(37));
        Assert.True(ids.Contains(16) || ids.Contains(15));
    }

    [Fact]
    public void SameSeedGivesSameChunk()
    {
        Map map = NewMap(11);
        Chunk a = Generate(new StandardTerrainMediumCaves(), 1, new Vector2i(3, 2), map);
        Chunk b = Generate(new StandardTerrainMediumCaves(), 1, new Vector2i(3, 2), map);
        Assert.Equal(Ids(a), Ids(b));
        Assert.Equal(a.HeightMap.SelectMany(h => h), b.HeightMap.SelectMany(h => h));
        // A neighbouring position must differ, so the equality above does not come from a constant
        // chunk.
        Assert.NotEqual(Ids(a), Ids(Generate(new StandardTerrainMediumCaves(), 1, new Vector2i(3, 3), map)));
    }

    [Fact]
    public void MapReadsAndWritesWorldCoordinatesAndResizesItsWindow()
    {
        var map = new GameObject("Map").AddComponent<Map>();
        // The window starts at chunk (-1, -1) and the map limits are infinite.
        map.Init(new Bounds2i(new Vector2i(-1, -1), 0), Bounds2i.Infinite, 1);
        var chunk = new Chunk(new Vector2i(-1, -1), ChunkContent.Create(), 1);
        map.SetChunk(chunk);
        // World (-3, 10, -16) falls in chunk (-1, -1) at local (13, 10, 0): -3 is 16 - 3 = 13
        // blocks into chunk -1, and -16 is the first block of chunk -1.
        map.SetBlock(new BlockData(BlockSet.Instance["Wood"]), -3, 10, -16);
        Assert.Equal(17, chunk.GetBlock(13, 10, 0).Id);
        // The height map rises to 11, one above the new block at y = 10.
        Assert.Equal(11, chunk.HeightMap[13][0]);
        Assert.True(chunk.WasChanged);
        Assert.Same(BlockSet.Instance[17], map.GetBlock(new Vector3i(-3, 10, -16)));
        // Chunk (0, 0) is absent, so GetBlockData returns a stub while GetBlock throws.
        Assert.True(map.GetBlockData(0, 10, 0).IsStub);
        Assert.Throws<InvalidOperationException>(() => map.GetBlock(0, 10, 0));
        // Resizing the window to (0, 0) through (1, 1) hands back the chunk that fell out of it,
        // and the map no longer holds it.
        Assert.Equal(new[] {chunk}, map.Resize(Vector2i.Zero, new Vector2i(1, 1)).Old);
        Assert.Null(map.GetChunk(new Vector2i(-1, -1)));
    }

    [Fact]
    public void BackgroundTasksRunOnWorkerAndMainThreadTasksInTheFrameLoop()
    {
        var done = new ManualResetEventSlim();
        bool onWorker = false, onMain = false;
        // done.Set runs after the low-priority task, so the wait below covers only the worker
        // task.
        ThreadProcessor.AddTask(() => onWorker = !ThreadProcessor.IsMainThread, ThreadProcessor.Priority.Low, done.Set);
        ThreadProcessor.AddTask(() => onMain = ThreadProcessor.IsMainThread, ThreadProcessor.Priority.MainThread);
        Assert.True(done.Wait(5000));
        Assert.True(onWorker);
        // The main-thread task has not run yet. It runs inside the one EngineLoop.Step that
        // follows.
        Assert.False(onMain);
        EngineLoop.Step();
        Assert.True(onMain);
    }
}
