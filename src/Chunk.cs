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
        Entity[] entities;
        lock (_entities)
            entities = _entities.ToArray();
        foreach (Entity entity in entities)
            entity.Dispose();
        foreach (Chunklet chunklet in _chunklets)
            chunklet.Dispose();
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

    private readonly List<Entity> _entities = new List<Entity>();
    private readonly List<TileEntity> _tileEntities = new List<TileEntity>();

    /// <summary>
    /// The entities standing in the chunk; lock the list to read it off the main thread.
    /// </summary>
    public List<Entity> Entities
    {
        get { return _entities; }
    }

    public List<TileEntity> TileEntities
    {
        get { return _tileEntities; }
    }

    public void AddEntity(Entity entity)
    {
        lock (_entities)
        {
            if (!_entities.Contains(entity))
                _entities.Add(entity);
        }
    }

    public void RemoveEntity(Entity entity)
    {
        lock (_entities)
            _entities.Remove(entity);
    }

    /// <summary>
    /// Keeps the tile entity for the block at the world position, replacing one already there.
    /// </summary>
    public void OnAddTileEntity(TileEntity tileEntity, Vector3i worldPosition)
    {
        RemoveTileEntity(worldPosition);
        Vector3i local = ToLocalPosition(worldPosition);
        tileEntity.X = local.x;
        tileEntity.Y = local.y;
        tileEntity.Z = local.z;
        lock (_tileEntities)
            _tileEntities.Add(tileEntity);
    }

    /// <summary>
    /// The tile entity of the block at the world position, made for the block when it has none
    /// yet; null when the block keeps none or is of another kind.
    /// </summary>
    public T GetChunkBlockTileEntity<T>(Vector3i worldPosition) where T : TileEntity
    {
        TileEntity tileEntity = FindTileEntity(worldPosition);
        if (tileEntity == null)
        {
            Vector3i local = ToLocalPosition(worldPosition);
            BlockData data = GetBlock(local.x, local.y, local.z);
            tileEntity = data.Block != null ? data.Block.CreateTileEntity(Map.Instance, data.Data) : null;
            if (tileEntity != null)
                OnAddTileEntity(tileEntity, worldPosition);
        }
        return tileEntity as T;
    }

    /// <summary>
    /// Takes the tile entity of the block at the world position out of the chunk and returns it.
    /// </summary>
    public TileEntity RemoveTileEntity(Vector3i worldPosition)
    {
        TileEntity tileEntity = FindTileEntity(worldPosition);
        if (tileEntity != null)
        {
            lock (_tileEntities)
                _tileEntities.Remove(tileEntity);
        }
        return tileEntity;
    }

    private TileEntity FindTileEntity(Vector3i worldPosition)
    {
        Vector3i local = ToLocalPosition(worldPosition);
        lock (_tileEntities)
            return _tileEntities.Find(t => t.X == local.x && t.Y == local.y && t.Z == local.z);
    }

    private readonly List<InteractableItem> _needParticles = new List<InteractableItem>();

    /// <summary>
    /// Raised when a block of the chunk starts or stops needing particles; the handler keeps the
    /// chunk's list with AddNeedParticlesBlock and RemoveNeedParticlesBlock.
    /// </summary>
    public static event Action<InteractableItem, Chunk> NotifyAddNeedParticlesBlock;

    public static event Action<InteractableItem, Chunk> NotifyRemoveNeedParticlesBlock;

    public void AddNeedParticlesBlock(InteractableItem item)
    {
        lock (_needParticles)
        {
            if (!_needParticles.Exists(i => i.Position == item.Position))
                _needParticles.Add(item);
        }
    }

    public void RemoveNeedParticlesBlock(InteractableItem item)
    {
        lock (_needParticles)
            _needParticles.RemoveAll(i => i.Position == item.Position);
    }

    /// <summary>
    /// Burning furnaces ask for flames and furnaces that went out give them up; the listed blocks
    /// within 16 blocks of the player (a rounded Unity position) show their particles.
    /// </summary>
    public void GenerateParticles(Vector3i playerPosition)
    {
        var burning = new List<Vector3i>();
        TileEntity[] tileEntities;
        lock (_tileEntities)
            tileEntities = _tileEntities.ToArray();
        foreach (TileEntity tileEntity in tileEntities)
        {
            var furnace = tileEntity as FurnaceTileEntity;
            if (furnace != null && furnace.IsBurning)
                burning.Add(Vector3i.Map2UnityPosition(ToWorldPosition(Position, tileEntity.X, tileEntity.Y, tileEntity.Z)));
        }
        InteractableItem[] items;
        lock (_needParticles)
            items = _needParticles.ToArray();
        foreach (Vector3i position in burning)
            if (!Array.Exists(items, i => i.Position == position) && NotifyAddNeedParticlesBlock != null)
                NotifyAddNeedParticlesBlock(new InteractableItem(position, ParticleType.EnumParticleType.FurnaceParticle), this);
        foreach (InteractableItem item in items)
        {
            if (item.Type == ParticleType.EnumParticleType.FurnaceParticle && !burning.Contains(item.Position))
            {
                if (NotifyRemoveNeedParticlesBlock != null)
                    NotifyRemoveNeedParticlesBlock(item, this);
            }
            else if (Vector3i.DistanceSquared(item.Position, playerPosition) <= 16 * 16)
            {
                ParticleGenerator generator = ParticleGenerator.Instance;
                generator.GenerateParticle(item.Type == ParticleType.EnumParticleType.TorchParticle ? generator.TorchParticle : generator.FurnaceParticle, Map.Instance, item.Position);
            }
        }
    }

    /// <summary>
    /// Writes the packed light of a cell; light is not a change to save.
    /// </summary>
    public void SetLight(int x, int y, int z, byte light)
    {
        _content.Blocks[z + (y << 4) + (x << 11)].Light = light;
    }

    public Chunklet GetChunklet(int y)
    {
        return _chunklets[y];
    }
}
