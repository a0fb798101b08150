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
}
