using System;
using System.Collections.Generic;
using Assets.Scripts.Map.Map;

/// <summary>
/// A 16 x 128 x 16 column of blocks at a chunk position, made of 8 chunklets.
/// </summary>
public class Chunk
{
    public const int SizeX = 16;
    public const int SizeY = 128;
    public const int SizeZ = 16;

    private readonly ChunkContent _content;
    private readonly Chunklet[] _chunklets = new Chunklet[SizeY / Chunklet.Height];

    public Chunk(Vector2i position, ChunkContent content, int seed)
    {
        Position = position;
        _content = content;
        Randomizer = new Random(seed);
        for (int i = 0; i < _chunklets.Length; i++)
            _chunklets[i] = new Chunklet(this, i);
    }

    /// <summary>
    /// A chunk loaded from disk; its seed comes from the map seed and its position.
    /// </summary>
    public Chunk(Vector2i position, ChunkContent content)
        : this(position, content, GenerateChunkSeed(Map.Instance != null ? Map.Instance.Seed : 0, position))
    {
    }

    public Vector2i Position { get; private set; }

    /// <summary>
    /// Set when the chunk differs from what its generator or file gave, so it must be saved.
    /// </summary>
    public bool WasChanged { get; set; }

    public bool IsDisposed { get; private set; }
    public bool LightCalculated { get; set; }
    public bool RoughLightCalculated { get; set; }
    public Random Randomizer { get; private set; }

    public byte[][] HeightMap
    {
        get { return _content.HeightMap; }
    }

    public byte[][] Biomes
    {
        get { return _content.Biomes; }
    }

    public IEnumerable<Chunklet> Chunklets
    {
        get { return _chunklets; }
    }

    public BlockData GetBlock(int x, int y, int z)
    {
        return _content.Blocks[z + (y << 4) + (x << 11)];
    }

    /// <summary>
    /// Writes a block at a local position, keeps the height map one above the highest opaque block,
    /// and marks the chunk changed.
    /// </summary>
    public void SetBlock(BlockData block, int x, int y, int z)
    {
        _content.Blocks[z + (y << 4) + (x << 11)] = block;
        byte[] heights = _content.HeightMap[x];
        if (!block.IsTransparent && y >= heights[z])
        {
            heights[z] = (byte)(y + 1);
        }
        else if (block.IsTransparent && y == heights[z] - 1)
        {
            int top = y;
            while (top > 0 && GetBlock(x, top - 1, z).IsTransparent)
                top--;
            heights[z] = (byte)top;
        }
        WasChanged = true;
    }

    public void Dispose()
    {
        IsDisposed = true;
    }

    /// <summary>
    /// Local position inside a chunk (x and z wrap into 0..15, also for negative values); y is kept.
    /// </summary>
    public static Vector3i ToLocalPosition(int x, int y, int z)
    {
        return new Vector3i(x & (SizeX - 1), y, z & (SizeZ - 1));
    }

    public static Vector3i ToLocalPosition(Vector3i position)
    {
        return ToLocalPosition(position.x, position.y, position.z);
    }

    public static Vector2i ToChunkPosition(Vector3i worldPosition)
    {
        return new Vector2i(worldPosition.x >> 4, worldPosition.z >> 4);
    }

    /// <summary>
    /// The chunk holding the block column at world (X, Z).
    /// </summary>
    public static Vector2i ToChunkPosition(Vector2i worldPosition)
    {
        return new Vector2i(worldPosition.X >> 4, worldPosition.Z >> 4);
    }

    public static Vector3i ToWorldPosition(Vector2i chunkPosition, Vector3i localPosition)
    {
        return ToWorldPosition(chunkPosition, localPosition.x, localPosition.y, localPosition.z);
    }

    public static Vector3i ToWorldPosition(Vector2i chunkPosition, int x, int y, int z)
    {
        return new Vector3i((chunkPosition.X << 4) + x, y, (chunkPosition.Z << 4) + z);
    }

    /// <summary>
    /// The same map seed and position always give the same chunk seed.
    /// </summary>
    public static int GenerateChunkSeed(int mapSeed, Vector2i position)
    {
        unchecked
        {
            return mapSeed * 1000003 ^ position.X * 73856093 ^ position.Z * 19349663;
        }
    }
}
