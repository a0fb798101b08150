using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sky and block light of the map (0..15 a cell) and the brightness of each light level. Sky light
/// is 15 above the height map of each column; both lights lose one level a step through
/// transparent cells, also across chunk borders.
/// </summary>
public static class LightComputer
{
    public const int MaxLight = 15;
    private static readonly object Sync = new object();

    static LightComputer()
    {
        SetLightCoef(OptionsStorage.DarkAreaBrightness);
    }

    /// <summary>
    /// Brightness (0..1) of each light level 0..15.
    /// </summary>
    public static float[] LightCoef { get; private set; }

    /// <summary>
    /// Level 15 is full brightness and level 0 is darkAreaBrightness, with a curve that keeps the
    /// middle levels dim.
    /// </summary>
    public static void SetLightCoef(float darkAreaBrightness)
    {
        var coef = new float[MaxLight + 1];
        for (int i = 0; i <= MaxLight; i++)
        {
            float dark = 1f - i / (float)MaxLight;
            coef[i] = (1f - dark) / (dark * 3f + 1f) * (1f - darkAreaBrightness) + darkAreaBrightness;
        }
        LightCoef = coef;
    }

    public static Color LightLevelToColor(int lightLevel)
    {
        float coef = LightCoef[Mathf.Clamp(lightLevel, 0, MaxLight)];
        return new Color(coef, coef, coef, 1f);
    }

    /// <summary>
    /// Quick light of a chunk on its own: full sky light above the height map, none below, and the
    /// light of glowing blocks. Chunks that already have light are left as they are.
    /// </summary>
    public static void ComputeRoughLightForChunk(Chunk chunk)
    {
        if (chunk == null || chunk.RoughLightCalculated)
            return;
        lock (Sync)
        {
            for (int x = 0; x < Chunk.SizeX; x++)
                for (int z = 0; z < Chunk.SizeZ; z++)
                    for (int y = 0; y < Chunk.SizeY; y++)
                        chunk.SetLight(x, y, z, GetInitialLight(chunk, x, y, z));
            chunk.RoughLightCalculated = true;
        }
    }

    /// <summary>
    /// Full light of a loaded chunk: spread inside it and into and out of its loaded neighbours.
    /// The chunklets whose mesh colours change are marked with markAs. Done once a chunk.
    /// </summary>
    public static void ComputeLightForChunk(Vector2i chunkPos, Chunklet.DirtyStatus markAs)
    {
        Map map = Map.Instance;
        Chunk chunk = map == null ? null : map.GetChunk(chunkPos);
        if (chunk == null || chunk is StubChunk || chunk.LightCalculated)
            return;
        var min = Chunk.ToWorldPosition(chunkPos, 0, 0, 0);
        ComputeLight(map, new Bounds3i(min, min + new Vector3i(Chunk.SizeX - 1, Chunk.SizeY - 1, Chunk.SizeZ - 1)), markAs);
        chunk.LightCalculated = chunk.RoughLightCalculated = true;
    }

    /// <summary>
    /// Light after a block change: no cell farther than 15 steps can depend on it, so that box is
    /// lit afresh from its own sources and from the cells around it.
    /// </summary>
    public static void ComputeLightForBlock(Vector3i position, Chunklet.DirtyStatus markAs)
    {
        var min = new Vector3i(position.x - MaxLight, Mathf.Max(0, position.y - MaxLight), position.z - MaxLight);
        var max = new Vector3i(position.x + MaxLight, Mathf.Min(Chunk.SizeY - 1, position.y + MaxLight), position.z + MaxLight);
        ComputeLight(Map.Instance, new Bounds3i(min, max), markAs);
    }

    /// <summary>
    /// Resets the light in the box to its sources, then spreads light breadth first from those
    /// sources and from the lit cells just outside the box. Outside the box light only grows.
    /// </summary>
    private static void ComputeLight(Map map, Bounds3i box, Chunklet.DirtyStatus markAs)
    {
        lock (Sync)
        {
            Vector3i size = box.Max - box.Min + new Vector3i(1, 1, 1);
            var oldLight = new byte[size.x * size.y * size.z];
            var queue = new Queue<Vector3i>();
            var changed = new List<Vector3i>();
            ForEachCell(map, box, (chunk, pos) =>
            {
                int x = pos.x & 15, z = pos.z & 15;
                oldLight[Index(pos - box.Min, size)] = chunk.GetBlock(x, pos.y, z).Light;
                byte light = GetInitialLight(chunk, x, pos.y, z);
                chunk.SetLight(x, pos.y, z, light);
                if (light > MaxLight || (light > 1 && !IsOpenSky(chunk, x, pos.y, z)))
                    queue.Enqueue(pos);
                if (pos.x != box.Min.x && pos.x != box.Max.x && pos.y != box.Min.y && pos.y != box.Max.y && pos.z != box.Min.z && pos.z != box.Max.z)
                    return;
                // The lit cells just outside the box shine into it.
                for (int i = 0; i < Vector3i.Directions.Length; i++)
                {
                    var next = pos + Vector3i.Directions[i];
                    if (!box.Contains(next) && GetLoadedChunk(map, next) != null && map.GetBlockData(next).Light != 0)
                        queue.Enqueue(next);
                }
            });

            while (queue.Count > 0)
            {
                var pos = queue.Dequeue();
                BlockData data = map.GetBlockData(pos);
                for (int i = 0; i < Vector3i.Directions.Length; i++)
                {
                    var next = pos + Vector3i.Directions[i];
                    Chunk chunk = GetLoadedChunk(map, next);
                    if (chunk == null)
                        continue;
                    BlockData nextData = chunk.GetBlock(next.x & 15, next.y, next.z & 15);
                    if (!nextData.IsTransparent)
                        continue;
                    int sky = Mathf.Max(nextData.SkyLight, data.SkyLight - 1);
                    int block = Mathf.Max(nextData.BlockLight, data.BlockLight - 1);
                    if (sky == nextData.SkyLight && block == nextData.BlockLight)
                        continue;
                    chunk.SetLight(next.x & 15, next.y, next.z & 15, (byte)(sky | (block << 4)));
                    queue.Enqueue(next);
                    if (!box.Contains(next))
                        changed.Add(next);
                }
            }

            ForEachCell(map, box, (chunk, pos) =>
            {
                if (chunk.GetBlock(pos.x & 15, pos.y, pos.z & 15).Light != oldLight[Index(pos - box.Min, size)])
                    changed.Add(pos);
            });
            MarkChunklets(map, changed, markAs);
        }
    }

    /// <summary>
    /// Calls action for each cell of the box whose chunk is loaded.
    /// </summary>
    private static void ForEachCell(Map map, Bounds3i box, System.Action<Chunk, Vector3i> action)
    {
        for (int x = box.Min.x; x <= box.Max.x; x++)
            for (int z = box.Min.z; z <= box.Max.z; z++)
            {
                Chunk chunk = GetLoadedChunk(map, new Vector3i(x, 0, z));
                if (chunk != null)
                    for (int y = box.Min.y; y <= box.Max.y; y++)
                        action(chunk, new Vector3i(x, y, z));
            }
    }

    /// <summary>
    /// A cell's colour shows on the faces of its six neighbours, so their chunklets are marked too.
    /// </summary>
    private static void MarkChunklets(Map map, List<Vector3i> changed, Chunklet.DirtyStatus markAs)
    {
        var chunklets = new HashSet<Vector3i>();
        foreach (var pos in changed)
        {
            chunklets.Add(Chunklet.ToChunkletPosition(pos));
            for (int i = 0; i < Vector3i.Directions.Length; i++)
            {
                var next = pos + Vector3i.Directions[i];
                if (next.y >= 0 && next.y < Chunk.SizeY)
                    chunklets.Add(Chunklet.ToChunkletPosition(next));
            }
        }
        foreach (var chunkletPos in chunklets)
            map.GetChunkletData(chunkletPos).MarkDirty(markAs);
    }

    /// <summary>
    /// Packed light of a cell before spreading: sky 15 in transparent cells above the height map,
    /// block light from a glowing block.
    /// </summary>
    private static byte GetInitialLight(Chunk chunk, int x, int y, int z)
    {
        BlockData data = chunk.GetBlock(x, y, z);
        int sky = data.IsTransparent && y >= chunk.HeightMap[x][z] ? MaxLight : 0;
        return (byte)(sky | ((data.Block == null ? 0 : data.Block.LightEmission) << 4));
    }

    /// <summary>
    /// Sky light above the height maps of the column and of its four neighbours in the chunk lights
    /// nothing that is not lit already.
    /// </summary>
    private static bool IsOpenSky(Chunk chunk, int x, int y, int z)
    {
        if (x == 0 || z == 0 || x == Chunk.SizeX - 1 || z == Chunk.SizeZ - 1)
            return false;
        byte[][] heights = chunk.HeightMap;
        return y >= heights[x][z] && y >= heights[x - 1][z] && y >= heights[x + 1][z] && y >= heights[x][z - 1] && y >= heights[x][z + 1];
    }

    private static Chunk GetLoadedChunk(Map map, Vector3i pos)
    {
        if (pos.y < 0 || pos.y >= Chunk.SizeY)
            return null;
        Chunk chunk = map.GetChunk(Chunk.ToChunkPosition(pos));
        return chunk is StubChunk ? null : chunk;
    }

    private static int Index(Vector3i local, Vector3i size)
    {
        return (local.x * size.y + local.y) * size.z + local.z;
    }
}
