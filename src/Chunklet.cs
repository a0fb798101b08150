/// <summary>
/// A 16 x 16 x 16 part of a chunk.
/// </summary>
public class Chunklet
{
    public const int Size = 16;

    /// <summary>
    /// Position inside the chunklet, 0..15 on each axis.
    /// </summary>
    public static Vector3i ToLocalPosition(Vector3i position)
    {
        return new Vector3i(position.x & (Size - 1), position.y & (Size - 1), position.z & (Size - 1));
    }

    /// <summary>
    /// Index of the chunklet holding the position (x and z are the chunk's index).
    /// </summary>
    public static Vector3i ToChunkletPosition(Vector3i position)
    {
        return new Vector3i(position.x >> 4, position.y >> 4, position.z >> 4);
    }
}
