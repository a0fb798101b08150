using System.Collections.Generic;

/// <summary>
/// Box of chunklet positions around a centre chunklet; y stays within the chunklet rows of a chunk.
/// </summary>
public struct ChunkletsBounds3i
{
    private const int MaxChunkletY = Chunk.SizeY / Chunklet.Height - 1;

    public ChunkletsBounds3i(Vector3i center, int radius) : this()
    {
        Min = new Vector3i(center.x - radius, System.Math.Max(center.y - radius, 0), center.z - radius);
        Max = new Vector3i(center.x + radius, System.Math.Min(center.y + radius, MaxChunkletY), center.z + radius);
    }

    public Vector3i Min { get; private set; }
    public Vector3i Max { get; private set; }

    public bool Contains(Vector3i p)
    {
        return p.x >= Min.x && p.x <= Max.x && p.y >= Min.y && p.y <= Max.y && p.z >= Min.z && p.z <= Max.z;
    }

    /// <summary>
    /// Clears the list and fills it with every chunklet position inside the bounds.
    /// </summary>
    public void GetVectorsIntoList(ref List<Vector3i> list)
    {
        list.Clear();
        for (int x = Min.x; x <= Max.x; x++)
            for (int z = Min.z; z <= Max.z; z++)
                for (int y = Min.y; y <= Max.y; y++)
                    list.Add(new Vector3i(x, y, z));
    }

    /// <summary>
    /// Clears the list and fills it with the positions of these bounds that are not inside other.
    /// </summary>
    public void Substract(ChunkletsBounds3i other, ref List<Vector3i> result)
    {
        GetVectorsIntoList(ref result);
        result.RemoveAll(other.Contains);
    }
}
