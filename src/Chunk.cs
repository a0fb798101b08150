/// <summary>
/// A 16 x 128 x 16 column of the map.
/// </summary>
public class Chunk
{
    public const int Size = 16;

    /// <summary>
    /// World position of a position local to the chunk (y is the world height).
    /// </summary>
    public static Vector3i ToWorldPosition(Vector2i chunk, Vector3i local)
    {
        return new Vector3i(chunk.X * Size + local.x, local.y, chunk.Z * Size + local.z);
    }
}
