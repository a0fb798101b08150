using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anything in the map that is not a block. Position is the bottom centre of the entity's box in
/// Unity coordinates; Motion is in blocks per tick. The entity updates in ticks of 1/20 s of game
/// time, moving by its motion and colliding with the map's blocks.
/// </summary>
public abstract class Entity : MonoBehaviour
{
    public const float TickTime = 0.05f;
    private static readonly Vector3 HalfUp = new Vector3(0f, 0.5f, 0f);

    public Vector3 Motion;

    protected float FallDistance;

    private readonly object _safeLock = new object();
    private Vector3 _safePosition;
    private Vector3 _safeRotation;
    private float _width = 0.6f;
    private float _height = 1.8f;
    private float _tickTime;
    private Transform _transform;
    private ModelBase _model;

    public static Map Map
    {
        get { return Map.Instance; }
    }

    public abstract string Id { get; }

    public virtual bool CanBeSaved
    {
        get { return true; }
    }

    /// <summary>
    /// Whether the player's hits and throws can select it.
    /// </summary>
    public virtual bool CanBeCollidedWith
    {
        get { return false; }
    }

    public virtual float CollisionBorderSize
    {
        get { return 0.1f; }
    }

    public Transform Transform
    {
        get
        {
            if (ReferenceEquals(_transform, null))
            {
                _transform = transform;
            }
            return _transform;
        }
    }

    public ModelBase Model
    {
        get
        {
            if (ReferenceEquals(_model, null))
            {
                _model = GetComponentInChildren<ModelBase>();
            }
            return _model;
        }
    }

    public Chunk Chunk { get; set; }

    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    public Vector3 Position
    {
        get { return Transform.position; }
        set
        {
            Transform.position = value;
            UpdateSafeCopies();
        }
    }

    /// <summary>
    /// The map block the entity stands in.
    /// </summary>
    public Vector3i Position3i
    {
        get { return Vector3i.Unity2MapPosition(Position + HalfUp); }
    }

    /// <summary>
    /// Euler angles; y is the yaw.
    /// </summary>
    public Vector3 Rotation
    {
        get { return Transform.eulerAngles; }
        set
        {
            Transform.eulerAngles = value;
            UpdateSafeCopies();
        }
    }

    /// <summary>
    /// Copies of Position and Rotation (Euler) taken on the main thread, for worker threads.
    /// </summary>
    public Vector3 SafePosition
    {
        get { lock (_safeLock) return _safePosition; }
    }

    public Vector3 SafeRotation
    {
        get { lock (_safeLock) return _safeRotation; }
    }

    public bool IsGrounded { get; protected set; }

    public bool IsCollidedHorizontally { get; protected set; }

    public virtual bool IsOnLadder
    {
        get { return IsIn("Ladder"); }
    }

    public bool IsInWater
    {
        get { return IsIn("Water"); }
    }

    public float Width
    {
        get { return _width; }
    }

    public float Height
    {
        get { return _height; }
    }

    /// <summary>
    /// The highest ledge the entity walks up without jumping.
    /// </summary>
    public float StepHeight { get; set; }

    public AABB BoundingBox
    {
        get
        {
            Vector3 p = Position;
            float half = _width * 0.5f;
            return new AABB(p.x - half, p.y, p.z - half, p.x + half, p.y + _height, p.z + half);
        }
    }

    /// <summary>
    /// Height of the eyes above the feet.
    /// </summary>
    public virtual float EyeHeight
    {
        get { return _height * 0.85f; }
    }

    /// <summary>
    /// Called from constructors, so it touches no engine object.
    /// </summary>
    protected void SetSize(float width, float height)
    {
        _width = width;
        _height = height;
    }

    public void SetPosition(Chunk chunk, Vector3 position)
    {
        Position = position;
        if (chunk != null)
        {
            SetChunk(chunk);
        }
    }

    public abstract void DamageEntity(int damage, Entity source = null);

    /// <summary>
    /// Takes the entity out of its chunk and destroys it, on the main thread.
    /// </summary>
    public virtual void Dispose()
    {
        if (ThreadProcessor.IsMainThread)
        {
            DisposeNow();
        }
        else
        {
            ThreadProcessor.AddTask(DisposeNow, ThreadProcessor.Priority.MainThread);
        }
    }

    public void AddVelocity(Vector3 velocity)
    {
        Motion += velocity;
    }

    public void AddVelocity(float x, float y, float z)
    {
        Motion += new Vector3(x, y, z);
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }
        AudioSource source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.Play();
    }

    /// <summary>
    /// Entities of the given type whose position is within the range, the player included.
    /// </summary>
    public static List<T> GetEntitiesInRange<T>(Vector3 center, float range) where T : Entity
    {
        var result = new List<T>();
        Vector3i c = Vector3i.Unity2MapPosition(center);
        int r = Mathf.CeilToInt(range);
        Vector2i min = Chunk.ToChunkPosition(new Vector3i(c.x - r, 0, c.z - r));
        Vector2i max = Chunk.ToChunkPosition(new Vector3i(c.x + r, 0, c.z + r));
        for (int x = min.X; Map != null && x <= max.X; x++)
        {
            for (int z = min.Z; z <= max.Z; z++)
            {
                Chunk chunk = Map.GetChunk(new Vector2i(x, z));
                if (chunk == null)
                {
                    continue;
                }
                Entity[] entities;
                lock (chunk.Entities)
                {
                    entities = chunk.Entities.ToArray();
                }
                foreach (Entity entity in entities)
                {
                    T found = entity as T;
                    if (found != null && (found.Position - center).sqrMagnitude <= range * range)
                    {
                        result.Add(found);
                    }
                }
            }
        }
        T player = Player.Instance as T;
        if (player != null && (player.Position - center).sqrMagnitude <= range * range)
        {
            result.Add(player);
        }
        return result;
    }

    protected virtual void AwakeInternal()
    {
    }

    protected virtual void StartInternal()
    {
    }

    /// <summary>
    /// Runs the ticks due since the last frame.
    /// </summary>
    protected virtual void UpdateInternal()
    {
        _tickTime = Mathf.Min(_tickTime + Time.deltaTime, TickTime * 5);
        while (_tickTime >= TickTime && enabled)
        {
            _tickTime -= TickTime;
            OnUpdate();
        }
        UpdateSafeCopies();
    }

    protected virtual void DestroyInternal()
    {
    }

    /// <summary>
    /// One tick of a plain entity: it falls, slides to a stop and bounces a little.
    /// </summary>
    protected virtual void OnUpdate()
    {
        Motion.y -= 0.04f;
        MoveEntity(Motion);
        float friction = IsGrounded ? 0.546f : 0.98f;
        Motion = new Vector3(Motion.x * friction, Motion.y * (IsGrounded ? -0.5f : 0.98f), Motion.z * friction);
        UpdateChunk();
        ProcessEntityLighting();
    }

    /// <summary>
    /// Lights the model by the light of the block the entity is in.
    /// </summary>
    protected virtual void ProcessEntityLighting()
    {
        if (Model == null || Map == null)
        {
            return;
        }
        BlockData data = Map.GetBlockData(Position3i);
        int light = Mathf.Max(data.SkyLight + SunLightController.CurrentLightLevelOffset, data.BlockLight);
        Model.SetLight((byte)Mathf.Clamp(light, 1, LightComputer.MaxLight));
    }

    /// <summary>
    /// Called on landing after a fall of the given number of blocks.
    /// </summary>
    protected virtual void Fall(float fallDistance)
    {
    }

    /// <summary>
    /// Moves by the vector as far as the blocks allow, stepping up ledges up to StepHeight, and
    /// updates the ground and collision flags and the fall distance.
    /// </summary>
    protected void MoveEntity(Vector3 move)
    {
        AABB start = BoundingBox;
        float x = move.x, y = move.y, z = move.z;
        List<AABB> boxes = GetBlockBoxes(start.AddCoord(x, y, z));
        AABB box = Slide(start, boxes, ref x, ref y, ref z);
        bool grounded = IsGrounded || (y != move.y && move.y < 0);
        if (StepHeight > 0 && grounded && (x != move.x || z != move.z))
        {
            float sx = move.x, sy = StepHeight, sz = move.z;
            List<AABB> stepBoxes = GetBlockBoxes(start.AddCoord(sx, sy, sz));
            AABB stepped = Slide(start, stepBoxes, ref sx, ref sy, ref sz);
            float down = -sy;
            foreach (AABB b in stepBoxes)
            {
                down = b.CalculateYOffset(stepped, down);
            }
            if (sx * sx + sz * sz > x * x + z * z)
            {
                box = stepped.Offset(0, down, 0);
                x = sx;
                y = sy + down;
                z = sz;
            }
        }
        IsCollidedHorizontally = x != move.x || z != move.z;
        bool collidedVertically = y != move.y;
        IsGrounded = collidedVertically && move.y < 0;
        Motion = new Vector3(x != move.x ? 0 : Motion.x, collidedVertically ? 0 : Motion.y, z != move.z ? 0 : Motion.z);
        Position = new Vector3((box.MinX + box.MaxX) * 0.5f, box.MinY, (box.MinZ + box.MaxZ) * 0.5f);
        if (IsGrounded || IsOnLadder)
        {
            if (FallDistance > 0)
            {
                Fall(FallDistance);
            }
            FallDistance = 0;
        }
        else if (y < 0)
        {
            FallDistance -= y;
        }
    }

    /// <summary>
    /// Moves the entity into the list of the chunk it now stands in.
    /// </summary>
    protected void UpdateChunk()
    {
        Vector2i position = Chunk.ToChunkPosition(Position3i);
        if (Map == null || (Chunk != null && Chunk.Position == position))
        {
            return;
        }
        Chunk chunk = Map.GetChunk(position);
        if (chunk != null)
        {
            SetChunk(chunk);
        }
    }

    protected virtual void SetChunk(Chunk chunk)
    {
        if (Chunk == chunk)
        {
            return;
        }
        if (Chunk != null)
        {
            Chunk.RemoveEntity(this);
        }
        Chunk = chunk;
        chunk.AddEntity(this);
    }

    private bool IsIn(string blockName)
    {
        if (Map == null)
        {
            return false;
        }
        Block block = Map.GetBlockData(Position3i).Block;
        return block != null && block.Name == blockName;
    }

    private static AABB Slide(AABB box, List<AABB> boxes, ref float x, ref float y, ref float z)
    {
        foreach (AABB b in boxes)
        {
            y = b.CalculateYOffset(box, y);
        }
        box = box.Offset(0, y, 0);
        foreach (AABB b in boxes)
        {
            x = b.CalculateXOffset(box, x);
        }
        box = box.Offset(x, 0, 0);
        foreach (AABB b in boxes)
        {
            z = b.CalculateZOffset(box, z);
        }
        return box.Offset(0, 0, z);
    }

    /// <summary>
    /// Boxes of the solid blocks inside the region; blocks of chunks that are not loaded, and the
    /// space under the map, count as solid.
    /// </summary>
    public static List<AABB> GetBlockBoxes(AABB region)
    {
        var boxes = new List<AABB>();
        for (int ux = Mathf.FloorToInt(region.MinX + 0.5f); Map != null && ux <= Mathf.FloorToInt(region.MaxX + 0.5f); ux++)
        {
            for (int y = Mathf.FloorToInt(region.MinY + 0.5f); y <= Mathf.FloorToInt(region.MaxY + 0.5f); y++)
            {
                for (int z = Mathf.FloorToInt(region.MinZ + 0.5f); z <= Mathf.FloorToInt(region.MaxZ + 0.5f); z++)
                {
                    var position = new Vector3i(-ux, y, z);
                    BlockData data = y < 0 ? BlockData.Stub : y >= Chunk.SizeY ? default(BlockData) : Map.GetBlockData(position);
                    if (data.IsStub)
                    {
                        boxes.Add(new AABB(ux - 0.5f, y - 0.5f, z - 0.5f, ux + 0.5f, y + 0.5f, z + 0.5f));
                    }
                    else if (data.IsObstacle)
                    {
                        boxes.Add(data.Block.GetCollisionBoundingBox(data, position));
                    }
                }
            }
        }
        return boxes;
    }

    private void DisposeNow()
    {
        if (Chunk != null)
        {
            Chunk.RemoveEntity(this);
        }
        if (this != null)
        {
            enabled = false;
            Destroy(gameObject);
        }
    }

    private void UpdateSafeCopies()
    {
        lock (_safeLock)
        {
            _safePosition = Transform.position;
            _safeRotation = Transform.eulerAngles;
        }
    }

    private void Awake()
    {
        UpdateSafeCopies();
        AwakeInternal();
    }

    private void Start()
    {
        StartInternal();
    }

    private void Update()
    {
        UpdateInternal();
    }

    private void OnDestroy()
    {
        DestroyInternal();
    }
}
