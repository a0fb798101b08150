using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Box of block positions in map coordinates; Max is inclusive.
/// </summary>
public struct Bounds3i : IEnumerable<Vector3i>
{
    public Bounds3i(Vector3i min, Vector3i max) : this()
    {
        Min = min;
        Max = max;
    }

    public Bounds3i(Vector3i center, int radius)
        : this(center - new Vector3i(radius, radius, radius), center + new Vector3i(radius, radius, radius))
    {
    }

    public Vector3i Min { get; set; }
    public Vector3i Max { get; set; }

    public bool Contains(Vector3i p)
    {
        return p.x >= Min.x && p.x <= Max.x && p.y >= Min.y && p.y <= Max.y && p.z >= Min.z && p.z <= Max.z;
    }

    /// <summary>
    /// The Unity box covering the blocks: x flipped, and half a block added around the block centres.
    /// </summary>
    public static Bounds MapToUnityBounds(Bounds3i bounds)
    {
        var result = new Bounds();
        result.SetMinMax(new Vector3(-bounds.Max.x - 0.5f, bounds.Min.y - 0.5f, bounds.Min.z - 0.5f),
            new Vector3(-bounds.Min.x + 0.5f, bounds.Max.y + 0.5f, bounds.Max.z + 0.5f));
        return result;
    }

    public IEnumerator<Vector3i> GetEnumerator()
    {
        for (int x = Min.x; x <= Max.x; x++)
            for (int y = Min.y; y <= Max.y; y++)
                for (int z = Min.z; z <= Max.z; z++)
                    yield return new Vector3i(x, y, z);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override string ToString()
    {
        return string.Format("[{0} - {1}]", Min, Max);
    }
}
