using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Tools.Singleton;
using UnityEngine;

/// <summary>
/// The world in memory: a window of loaded chunks (MinChunk..MaxChunk) inside the map limits, and
/// block access in world coordinates.
/// </summary>
public class Map : MonoBehaviour, IEnumerable<Chunk>
{
    private readonly object _sync = new object();
    private Chunk[,] _chunks = new Chunk[0, 0];

    public static Map Instance { get; private set; }

    /// <summary>
    /// Raised with position, block id, previous id, data and previous data when a block is changed.
    /// </summary>
    public event Action<Vector3i, byte, byte, byte, byte> SetBlockEvent;

    public int Seed { get; private set; }
    public Bounds2i Limits { get; private set; }
    public Vector2i MinChunk { get; private set; }
    public Vector2i MaxChunk { get; private set; }

    /// <summary>
    /// The loaded window, [x - MinChunk.X, z - MinChunk.Z]; null where a chunk is not loaded.
    /// </summary>
    public Chunk[,] Chunks
    {
        get { return _chunks; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void Init(Bounds2i loadBounds, Bounds2i limits, int seed)
    {
        Limits = limits;
        Seed = seed;
        Clear();
        Resize(loadBounds.Min, loadBounds.Max);
    }

    /// <summary>
    /// Moves the window to min..max; the chunks that fall out of it are returned in Old.
    /// </summary>
    public ResizeResult Resize(Vector2i min, Vector2i max)
    {
        var result = new ResizeResult();
        lock (_sync)
        {
            var chunks = new Chunk[max.X - min.X + 1, max.Z - min.Z + 1];
            foreach (Chunk chunk in _chunks)
            {
                if (chunk == null)
                    continue;
                int x = chunk.Position.X - min.X, z = chunk.Position.Z - min.Z;
                if (x >= 0 && z >= 0 && x < chunks.GetLength(0) && z < chunks.GetLength(1))
                    chunks[x, z] = chunk;
                else
                    result.Old.Add(chunk);
            }
            _chunks = chunks;
            MinChunk = min;
            MaxChunk = max;
        }
        return result;
    }

    /// <summary>
    /// Forgets every loaded chunk (the caller saves and disposes them).
    /// </summary>
    public void Clear()
    {
        lock (_sync)
            Array.Clear(_chunks, 0, _chunks.Length);
    }

    /// <summary>
    /// Stores a chunk at its position when that lies in the window.
    /// </summary>
    public void SetChunk(Chunk chunk)
    {
        if (chunk == null)
            return;
        lock (_sync)
        {
            int x = chunk.Position.X - MinChunk.X, z = chunk.Position.Z - MinChunk.Z;
            if (x >= 0 && z >= 0 && x < _chunks.GetLength(0) && z < _chunks.GetLength(1))
                _chunks[x, z] = chunk;
        }
    }

    public Chunk GetChunk(Vector2i position)
    {
        lock (_sync)
        {
            int x = position.X - MinChunk.X, z = position.Z - MinChunk.Z;
            return x >= 0 && z >= 0 && x < _chunks.GetLength(0) && z < _chunks.GetLength(1) ? _chunks[x, z] : null;
        }
    }

    public bool IsCorrectChunkPosition(Vector2i position)
    {
        return Limits.Contains(position);
    }

    public bool IsChunkPresent(Vector2i position)
    {
        return GetChunk(position) != null;
    }

    /// <summary>
    /// The block at a world position. Above or below the column it is lit air; where no chunk is
    /// loaded it is BlockData.Stub.
    /// </summary>
    public BlockData GetBlockData(int x, int y, int z)
    {
        Chunk chunk = GetChunk(new Vector2i(x >> 4, z >> 4));
        if (chunk == null || chunk is StubChunk)
            return BlockData.Stub;
        if (y < 0 || y >= Chunk.SizeY)
            return new BlockData(null, 0, 15, 0);
        return chunk.GetBlock(x & 15, y, z & 15);
    }

    public BlockData GetBlockData(Vector3i position)
    {
        return GetBlockData(position.x, position.y, position.z);
    }

    /// <summary>
    /// The block at a world position, null for air. Throws when its chunk is not loaded.
    /// </summary>
    public Block GetBlock(int x, int y, int z)
    {
        BlockData data = GetBlockData(x, y, z);
        if (data.IsStub)
            throw new InvalidOperationException(string.Format("Chunk of block ({0}, {1}, {2}) is not loaded", x, y, z));
        return data.Block;
    }

    public Block GetBlock(Vector3i position)
    {
        return GetBlock(position.x, position.y, position.z);
    }

    /// <summary>
    /// Writes a block at a world position; ignored where no chunk is loaded or outside 0..127.
    /// </summary>
    public void SetBlock(BlockData block, int x, int y, int z)
    {
        Chunk chunk = GetChunk(new Vector2i(x >> 4, z >> 4));
        if (chunk == null || chunk is StubChunk || y < 0 || y >= Chunk.SizeY)
            return;
        chunk.SetBlock(block, x & 15, y, z & 15);
    }

    public BlockSet GetBlockSet()
    {
        return BlockSet.Instance;
    }

    /// <summary>
    /// The loaded chunks, as a snapshot of the window.
    /// </summary>
    public IEnumerator<Chunk> GetEnumerator()
    {
        var result = new List<Chunk>();
        lock (_sync)
        {
            foreach (Chunk chunk in _chunks)
                if (chunk != null)
                    result.Add(chunk);
        }
        return result.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public class ResizeResult
    {
        public ResizeResult()
        {
            Old = new List<Chunk>();
        }

        public List<Chunk> Old { get; private set; }
    }

    private SurvivalController _survivalController;

    public SurvivalController SurvivalController
    {
        get
        {
            if (_survivalController == null)
                _survivalController = GetComponent<SurvivalController>() ?? gameObject.AddComponent<SurvivalController>();
            return _survivalController;
        }
    }

    /// <summary>
    /// The boxes of the solid blocks and of the other entities that the box touches.
    /// </summary>
    public List<AABB> GetCollidingBoundingBoxes(Entity entity, AABB box)
    {
        List<AABB> boxes = Entity.GetBlockBoxes(box);
        foreach (Entity other in GetEntitiesWithinAABBExcludingEntity(entity, box))
            boxes.Add(other.BoundingBox);
        return boxes;
    }

    public List<Entity> GetEntitiesWithinAABBExcludingEntity(Entity entity, AABB box)
    {
        var result = new List<Entity>();
        foreach (Entity other in Entity.GetEntitiesInRange<Entity>(box.Center, box.Size.magnitude * 0.5f + 2f))
            if (other != entity && other.BoundingBox.IntersectWith(box))
                result.Add(other);
        return result;
    }

    /// <summary>
    /// Terrain material (the block texture atlas) of the chunklet meshes.
    /// </summary>
    public Material ChunkletMaterial;

    /// <summary>
    /// The chunklet at a chunklet position; a ChunkletStub where no chunk is loaded.
    /// </summary>
    public Chunklet GetChunkletData(Vector3i chunkletPosition)
    {
        Chunk chunk = GetChunk((Vector2i)chunkletPosition);
        if (chunk == null || chunk is StubChunk || chunkletPosition.y < 0 || chunkletPosition.y >= Chunk.SizeY / Chunklet.Height)
            return new ChunkletStub(chunkletPosition);
        return chunk.GetChunklet(chunkletPosition.y);
    }

    /// <summary>
    /// Writes a block, then re-lights and rebuilds around it. A change that came from the network
    /// (isRemote) is not raised again in SetBlockEvent.
    /// </summary>
    public void SetBlockAndRecompute(BlockData block, Vector3i position, bool isRemote)
    {
        BlockData previous = GetBlockData(position);
        SetBlock(block, position.x, position.y, position.z);
        Recompute(position);
        if (!isRemote && SetBlockEvent != null)
            SetBlockEvent(position, block.Id, previous.Id, block.Data, previous.Data);
    }

    /// <summary>
    /// A block removed by another player.
    /// </summary>
    public void RemoveBlock(Vector3i position)
    {
        SetBlockAndRecompute(new BlockData(0), position, true);
    }

    /// <summary>
    /// After a block was written with SetBlock (a block broken here): re-lights and rebuilds around
    /// it and raises SetBlockEvent, with 0xFF for the previous block that is no longer known.
    /// </summary>
    public void NotifyBlockChange(Vector3i position)
    {
        Recompute(position);
        BlockData block = GetBlockData(position);
        if (SetBlockEvent != null)
            SetBlockEvent(position, block.Id, 0xFF, block.Data, 0xFF);
    }

    /// <summary>
    /// Light first, so the meshes of the block's chunklet and of the neighbours it touches are built
    /// at once with the new light.
    /// </summary>
    private void Recompute(Vector3i position)
    {
        LightComputer.ComputeLightForBlock(position, Chunklet.DirtyStatus.LightDirty);
        GetChunkletData(Chunklet.ToChunkletPosition(position)).BuildSync(Chunklet.GetBorderDirections(position));
    }

    /// <summary>
    /// Uses the block the ray hits (a bed, crafting table, chest or furnace) in survival. Returns
    /// whether the block took the action.
    /// </summary>
    public bool PerformActionOnBlock(Ray ray)
    {
        Vector3i? position = RayBoxCollision.Raycast(this, true, ray);
        if (!Globals.IsSurvival || !position.HasValue)
            return false;
        BlockData data = GetBlockData(position.Value);
        return data.Block != null && data.Block.Click(position.Value, data.Data);
    }

    /// <summary>
    /// Puts the block in hand into the empty cell in front of the block the ray hits, unless a
    /// creature or the player stands there; a bed points the way the player looks. Survival uses
    /// up one item of the stack.
    /// </summary>
    public void UseItem(Ray ray, ItemStack itemStack)
    {
        Block block = BlockSet.Instance[itemStack.ItemId];
        Vector3i? cell = RayBoxCollision.Raycast(this, false, ray);
        if (block == null || itemStack.StackSize == 0 || !cell.HasValue || cell.Value.y < 0 || cell.Value.y >= Chunk.SizeY)
            return;
        Vector3i position = cell.Value;
        BlockData old = GetBlockData(position);
        var data = new BlockData(block, 0, old.SkyLight, old.BlockLight);
        if (block.IsObstacle && GetEntitiesWithinAABBExcludingEntity(null, block.GetCollisionBoundingBox(data, position)).Exists(e => e is LivingEntity))
            return;
        if (block.Id == (byte)Assets.Scripts.Enums.Material.Bed)
            data.Data = (byte)(Mathf.RoundToInt(Player.Instance.Rotation.eulerAngles.y / 90f) & 3);
        SetBlockAndRecompute(data, position, false);
        if (Globals.IsSurvival)
        {
            itemStack.StackSize--;
            Player.Instance.Inventory.ClearEmptyStacks();
        }
    }
}
