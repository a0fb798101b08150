using System;
using System.Collections.Generic;

/// <summary>
/// Rectangle of chunk positions; Max is inclusive.
/// </summary>
public struct Bounds2i : IEquatable<Bounds2i>
{
    /// <summary>
    /// Unbounded in practice, yet block coordinates (chunk * 16) still fit an int.
    /// </summary>
    public static readonly Bounds2i Infinite =
        new Bounds2i(new Vector2i(int.MinValue / 32, int.MinValue / 32), new Vector2i(int.MaxValue / 32, int.MaxValue / 32));

    public Bounds2i(Vector2i min, Vector2i max) : this()
    {
        Min = min;
        Max = max;
    }

    public Bounds2i(Vector2i center, int radius)
        : this(new Vector2i(center.X - radius, center.Z - radius), new Vector2i(center.X + radius, center.Z + radius))
    {
    }

    public Vector2i Min { get; set; }
    public Vector2i Max { get; set; }

    public bool Contains(Vector2i position)
    {
        return position.X >= Min.X && position.X <= Max.X && position.Z >= Min.Z && position.Z <= Max.Z;
    }

    /// <summary>
    /// Clears the list and fills it with every position inside the bounds.
    /// </summary>
    public void GetVectorsIntoList(ref List<Vector2i> list)
    {
        list.Clear();
        for (int x = Min.X; x <= Max.X; x++)
            for (int z = Min.Z; z <= Max.Z; z++)
                list.Add(new Vector2i(x, z));
    }

    public static bool operator ==(Bounds2i a, Bounds2i b)
    {
        return a.Min == b.Min && a.Max == b.Max;
    }

    public static bool operator !=(Bounds2i a, Bounds2i b)
    {
        return !(a == b);
    }

    public bool Equals(Bounds2i other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is Bounds2i && this == (Bounds2i)obj;
    }

    public override int GetHashCode()
    {
        return Min.GetHashCode() ^ (Max.GetHashCode() * 31);
    }

    public override string ToString()
    {
        return string.Format("[{0} - {1}]", Min, Max);
    }
}
