using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A 16 x 16 x 16 slice of a chunk; chunklet position is (chunk X, row 0..7, chunk Z).
/// </summary>
public class Chunklet
{
    public const int Height = 16;

    public Chunklet(Chunk chunk, int y)
    {
        Chunk = chunk;
        Position = new Vector3i(chunk.Position.X, y, chunk.Position.Z);
    }

    public Chunk Chunk { get; private set; }
    public Vector3i Position { get; private set; }

    /// <summary>
    /// No block at all in the slice.
    /// </summary>
    public bool IsEmpty
    {
        get { return All(b => b.IsEmpty); }
    }

    /// <summary>
    /// Every block of the slice is opaque.
    /// </summary>
    public bool IsSolid
    {
        get { return All(b => !b.IsTransparent); }
    }

    private bool All(System.Func<BlockData, bool> condition)
    {
        int minY = Position.y * Height;
        for (int x = 0; x < Chunk.SizeX; x++)
            for (int y = minY; y < minY + Height; y++)
                for (int z = 0; z < Chunk.SizeZ; z++)
                    if (!condition(Chunk.GetBlock(x, y, z)))
                        return false;
        return true;
    }

    public static Vector3i ToChunkletPosition(Vector3i worldPosition)
    {
        return new Vector3i(worldPosition.x >> 4, worldPosition.y >> 4, worldPosition.z >> 4);
    }

    public static Vector3i ToChunkletPosition(Vector3i worldPosition, int chunkletY)
    {
        return new Vector3i(worldPosition.x >> 4, chunkletY, worldPosition.z >> 4);
    }

    /// <summary>
    /// Position inside the chunklet, each axis wrapped into 0..15.
    /// </summary>
    public static Vector3i ToLocalPosition(Vector3i worldPosition)
    {
        return new Vector3i(worldPosition.x & 15, worldPosition.y & 15, worldPosition.z & 15);
    }

    /// <summary>
    /// The block box of a chunklet.
    /// </summary>
    public static Bounds3i ToChunkletBounds(Vector3i chunkletPosition)
    {
        var min = new Vector3i(chunkletPosition.x << 4, chunkletPosition.y << 4, chunkletPosition.z << 4);
        return new Bounds3i(min, min + new Vector3i(15, 15, 15));
    }

    /// <summary>
    /// Runs or stops the entities of the chunk that stand in this chunklet.
    /// </summary>
    public void EnableEntities(bool enable)
    {
        System.Action action = () =>
        {
            Entity[] entities;
            lock (Chunk.Entities)
                entities = System.Linq.Enumerable.ToArray(Chunk.Entities);
            foreach (Entity entity in entities)
                if (entity != null && entity.Position3i.y >> 4 == Position.y)
                    entity.Enabled = enable;
        };
        if (ThreadProcessor.IsMainThread)
            action();
        else
            ThreadProcessor.AddTask(action, ThreadProcessor.Priority.MainThread);
    }

    private const int AtlasTiles = 16;
    private static readonly Vector3[][] FaceCorners = new Vector3[6][];
    private static readonly Vector2[][] FaceUvs = new Vector2[6][];
    private readonly object _buildSync = new object();
    private GameObject _gameObject;
    private bool _meshBuilt;
    private bool _nearPlayer;
    private volatile bool _rebuildQueued;
    private DirtyStatus _dirty;

    /// <summary>
    /// Corners of the face of a block towards Vector3i.Directions[i], in Unity space around the block
    /// centre, ordered so the face points outwards; texture v runs up on the side faces.
    /// </summary>
    static Chunklet()
    {
        var signs = new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
        for (int i = 0; i < 6; i++)
        {
            Vector3i d = Vector3i.Directions[i];
            var normal = new Vector3(-d.x, d.y, d.z);
            int axis = d.x != 0 ? 0 : d.y != 0 ? 1 : 2;
            bool positive = normal[axis] > 0;
            int axisU = (axis + (positive ? 1 : 2)) % 3, axisV = (axis + (positive ? 2 : 1)) % 3;
            FaceCorners[i] = new Vector3[4];
            FaceUvs[i] = new Vector2[4];
            for (int c = 0; c < 4; c++)
            {
                var corner = normal * 0.5f;
                corner[axisU] += signs[c].x * 0.5f;
                corner[axisV] += signs[c].y * 0.5f;
                FaceCorners[i][c] = corner;
                var uv = (signs[c] + Vector2.one) * 0.5f;
                FaceUvs[i][c] = axisU == 1 ? new Vector2(uv.y, uv.x) : uv;
            }
        }
    }

    /// <summary>
    /// A chunklet of the given chunk placed at another position (placeholders for unloaded space).
    /// </summary>
    protected Chunklet(Chunk chunk, Vector3i position)
    {
        Chunk = chunk;
        Position = position;
    }

    public enum DirtyStatus
    {
        None,
        LightDirty
    }

    /// <summary>
    /// Shown (enabled) by the map optimizer.
    /// </summary>
    public bool IsVisible { get; private set; }

    /// <summary>
    /// No mesh is built for the current blocks and light (blocks or light changed since the build).
    /// </summary>
    public bool IsMeshEmpty
    {
        get { return !_meshBuilt || _dirty != DirtyStatus.None; }
    }

    /// <summary>
    /// A mesh is made and waits to be handed to its object on the main thread.
    /// </summary>
    public bool IsBuilding { get; private set; }

    /// <summary>
    /// The player is within look distance: the entities in the chunklet run; else they stand still.
    /// </summary>
    public bool NearPlayer
    {
        get { return _nearPlayer; }
        set
        {
            _nearPlayer = value;
            EnableEntities(value);
        }
    }

    /// <summary>
    /// Every cell just outside the six sides is opaque, so nothing inside can be seen.
    /// </summary>
    public bool IsSurroundedBySolids
    {
        get
        {
            Bounds3i bounds = ToChunkletBounds(Position);
            Map map = Map.Instance;
            foreach (var pos in new Bounds3i(bounds.Min - new Vector3i(1, 1, 1), bounds.Max + new Vector3i(1, 1, 1)))
                if (!bounds.Contains(pos) && pos.y >= 0 && pos.y < Chunk.SizeY && map.GetBlockData(pos).IsTransparent)
                    return false;
            return true;
        }
    }

    public BlockBounds Bounds
    {
        get { return new BlockBounds(ToChunkletBounds(Position)); }
    }

    /// <summary>
    /// Shows the mesh.
    /// </summary>
    public virtual void Enable()
    {
        IsVisible = true;
        NearPlayer = true;
        RunOnMainThread(UpdateActive);
    }

    public virtual void Disable()
    {
        IsVisible = false;
        RunOnMainThread(UpdateActive);
    }

    /// <summary>
    /// Builds the mesh now (on this thread; it is handed to its object on the main thread), then
    /// the meshes of the neighbour chunklets on the given sides.
    /// </summary>
    public virtual void BuildSync(CardinalDirections neighbours)
    {
        // A build still queued when the game ends finds no map and does nothing.
        Map map = Map.Instance;
        if (map == null)
            return;
        lock (_buildSync)
        {
            IsBuilding = true;
            _dirty = DirtyStatus.None;
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var colors = new List<Color32>();
            var triangles = new List<int>();
            var min = ToChunkletBounds(Position).Min;
            for (int x = 0; x < Chunk.SizeX; x++)
                for (int y = 0; y < Height; y++)
                    for (int z = 0; z < Chunk.SizeZ; z++)
                    {
                        Block block = Chunk.GetBlock(x, min.y + y, z).Block;
                        if (block == null)
                            continue;
                        for (int i = 0; i < 6; i++)
                        {
                            Vector3i d = Vector3i.Directions[i];
                            int ny = min.y + y + d.y;
                            if (ny < 0)
                                continue;
                            int nx = x + d.x, nz = z + d.z;
                            BlockData next = nx >= 0 && nx < Chunk.SizeX && nz >= 0 && nz < Chunk.SizeZ && ny < Chunk.SizeY
                                ? Chunk.GetBlock(nx, ny, nz) : map.GetBlockData(min.x + nx, ny, min.z + nz);
                            if (!next.IsTransparent)
                                continue;
                            AddFace(block, i, new Vector3(-x, y, z), next, vertices, uvs, colors, triangles);
                        }
                    }
            _meshBuilt = true;
            RunOnMainThread(() => ApplyMesh(vertices.ToArray(), uvs.ToArray(), colors.ToArray(), triangles.ToArray()));
        }
        for (int i = 0; i < 6; i++)
            if ((neighbours & (CardinalDirections)(1 << i)) != 0)
            {
                var position = Position + Vector3i.Directions[i];
                if (position.y >= 0 && position.y < Chunk.SizeY / Height)
                    map.GetChunkletData(position).BuildSync(CardinalDirections.None);
            }
    }

    /// <summary>
    /// The mesh no longer matches: a shown chunklet is rebuilt by a worker (once for many marks), a
    /// hidden one when it is shown again.
    /// </summary>
    public virtual void MarkDirty(DirtyStatus status)
    {
        _dirty = status;
        if (!IsVisible || _rebuildQueued)
            return;
        _rebuildQueued = true;
        ThreadProcessor.AddTask(() =>
        {
            _rebuildQueued = false;
            if (_dirty != DirtyStatus.None && IsVisible && !Chunk.IsDisposed)
                BuildSync(CardinalDirections.None);
        });
    }

    /// <summary>
    /// The sides of its chunklet that a block at a world position touches.
    /// </summary>
    public static CardinalDirections GetBorderDirections(Vector3i worldPosition)
    {
        var local = ToLocalPosition(worldPosition);
        var result = CardinalDirections.None;
        for (int i = 0; i < 6; i++)
        {
            var next = local + Vector3i.Directions[i];
            if (ToChunkletPosition(next) != new Vector3i(0, 0, 0))
                result |= (CardinalDirections)(1 << i);
        }
        return result;
    }

    /// <summary>
    /// Frees the mesh object, when its chunk leaves the map.
    /// </summary>
    public void Dispose()
    {
        IsVisible = false;
        RunOnMainThread(() =>
        {
            if (_gameObject != null)
                Object.Destroy(_gameObject);
            _gameObject = null;
        });
    }

    /// <summary>
    /// Texture tile from the block table, colour from the light of the cell the face looks into.
    /// </summary>
    private static void AddFace(Block block, int face, Vector3 center, BlockData next, List<Vector3> vertices, List<Vector2> uvs, List<Color32> colors, List<int> triangles)
    {
        int tile = face == 4 ? block.TopTexture : face == 5 ? block.BottomTexture : block.SideTexture;
        var tileMin = new Vector2(tile % AtlasTiles, AtlasTiles - 1 - tile / AtlasTiles) / AtlasTiles;
        int level = Mathf.Max(Mathf.Max(1, next.SkyLight + SunLightController.CurrentLightLevelOffset), next.BlockLight);
        Color32 color = LightComputer.LightLevelToColor(level);
        int first = vertices.Count;
        for (int c = 0; c < 4; c++)
        {
            vertices.Add(center + FaceCorners[face][c]);
            uvs.Add(tileMin + FaceUvs[face][c] / AtlasTiles);
            colors.Add(color);
        }
        triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
    }

    private void ApplyMesh(Vector3[] vertices, Vector2[] uvs, Color32[] colors, int[] triangles)
    {
        IsBuilding = false;
        if (Chunk.IsDisposed || Map.Instance == null)
            return;
        if (_gameObject == null)
        {
            _gameObject = new GameObject("Chunklet " + Position);
            _gameObject.transform.parent = Map.Instance.transform;
            _gameObject.transform.position = Vector3i.Map2UnityPosition(ToChunkletBounds(Position).Min);
            _gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            _gameObject.AddComponent<MeshRenderer>().sharedMaterial = Map.Instance.ChunkletMaterial;
        }
        Mesh mesh = Mesh;
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.colors32 = colors;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        UpdateActive();
    }

    private Mesh Mesh
    {
        get { return _gameObject == null ? null : _gameObject.GetComponent<MeshFilter>().sharedMesh; }
    }

    private void UpdateActive()
    {
        if (_gameObject != null)
            _gameObject.SetActive(IsVisible && Mesh.vertexCount > 0);
    }

    private static void RunOnMainThread(System.Action action)
    {
        if (ThreadProcessor.IsMainThread)
            action();
        else
            ThreadProcessor.AddTask(action, ThreadProcessor.Priority.MainThread);
    }

    /// <summary>
    /// The block box of a chunklet.
    /// </summary>
    public struct BlockBounds
    {
        public BlockBounds(Bounds3i bounds) : this()
        {
            Bounds = bounds;
        }

        public Bounds3i Bounds { get; private set; }
    }
}
