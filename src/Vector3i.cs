/*
 * Represents a block cell with value equality, arithmetic, indexing by axis and conversions.
 * Unity2MapPosition and Map2UnityPosition cross between map and Unity space. The implicit
 * conversions with Vector3 only round or widen each component, so the path a value takes decides
 * which space it ends up in. Directions and DiagonalDirections together list all 26 neighbouring
 * offsets for neighbourhood scans.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Integer block position. Map [x; y; z] is Unity [-x; y; z]; blocks are centred on integer coordinates.
/// </summary>
public struct Vector3i : IEquatable<Vector3i>
{
    public static readonly Vector3i Up = new Vector3i(0, 1, 0);
    public static readonly Vector3i Down = new Vector3i(0, -1, 0);

    /// <summary>
    /// The six face neighbours, the four horizontal ones first.
    /// </summary>
    public static readonly Vector3i[] Directions =
    {
        new Vector3i(1, 0, 0), new Vector3i(-1, 0, 0), new Vector3i(0, 0, 1), new Vector3i(0, 0, -1), Up, Down
    };

    /// <summary>
    /// The twenty neighbours that share only an edge or a corner.
    /// </summary>
    public static readonly IEnumerable<Vector3i> DiagonalDirections = GetDiagonalDirections();

    public int x;
    public int y;
    public int z;

    public Vector3i(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public int this[int axis]
    {
        // Axis 0 is x and 1 is y. Every other value, negatives and 3 or more included, reads or
        // writes z, so this[5] is z.
        get { return axis == 0 ? x : axis == 1 ? y : z; }
        set
        {
            if (axis == 0) x = value;
            else if (axis == 1) y = value;
            else z = value;
        }
    }

    public void Set(int newX, int newY, int newZ)
    {
        x = newX;
        y = newY;
        z = newZ;
    }

    public static int RoundToInt(float value)
    {
        return Mathf.RoundToInt(value);
    }

    /// <summary>
    /// Stays in integers without a square root, which is enough for comparing distances. For
    /// example, (0,0,0) to (1,2,2) gives 1+4+4 = 9.
    /// </summary>
    public static int DistanceSquared(Vector3i a, Vector3i b)
    {
        int dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
        return dx * dx + dy * dy + dz * dz;
    }

    /// <summary>
    /// Negates x before rounding, so a Unity point lands in the block whose centre is nearest.
    /// Mathf.RoundToInt sends halves to the even integer. For example, Unity (2.4, 3.6, -1.5)
    /// becomes map (-2, 4, -2). Map2UnityPosition then gives back the block centre (2, 4, -2).
    /// </summary>
    public static Vector3i Unity2MapPosition(Vector3 position)
    {
        return new Vector3i(RoundToInt(-position.x), RoundToInt(position.y), RoundToInt(position.z));
    }

    public static Vector3 Map2UnityPosition(Vector3i position)
    {
        return new Vector3(-position.x, position.y, position.z);
    }

    /// <summary>
    /// Walks the 3×3×3 cube with x outermost and z innermost. It keeps cells whose offsets sum to
    /// more than 1 in absolute value. That drops the centre and the 6 face neighbours, leaving 12
    /// edge and 8 corner cells, 20 in all, starting with (-1,-1,-1). The result is built once, when
    /// the type is initialised.
    /// </summary>
    private static Vector3i[] GetDiagonalDirections()
    {
        var result = new List<Vector3i>();
        for (int i = -1; i <= 1; i++)
            for (int j = -1; j <= 1; j++)
                for (int k = -1; k <= 1; k++)
                    if (Math.Abs(i) + Math.Abs(j) + Math.Abs(k) > 1)
                        result.Add(new Vector3i(i, j, k));
        return result.ToArray();
    }

    public static Vector3i operator +(Vector3i a, Vector3i b)
    {
        return new Vector3i(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Vector3i operator -(Vector3i a, Vector3i b)
    {
        return new Vector3i(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static bool operator ==(Vector3i a, Vector3i b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(Vector3i a, Vector3i b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Rounds each component, without the map/Unity x flip.
    /// </summary>
    public static implicit operator Vector3i(Vector3 v)
    {
        return new Vector3i(RoundToInt(v.x), RoundToInt(v.y), RoundToInt(v.z));
    }

    public static implicit operator Vector3(Vector3i v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    /// <summary>
    /// Puts the position at height 0. Converting back with the explicit operator to Vector2i drops
    /// y again, so a Vector2i survives the round trip unchanged.
    /// </summary>
    public static explicit operator Vector3i(Vector2i v)
    {
        return new Vector3i(v.X, 0, v.Z);
    }

    public static explicit operator Vector2i(Vector3i v)
    {
        return new Vector2i(v.x, v.z);
    }

    public bool Equals(Vector3i other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is Vector3i && this == (Vector3i)obj;
    }

    public override int GetHashCode()
    {
        // Uses the same XOR-of-products scheme as Vector2i, with an extra y term. Products wrap in
        // an unchecked context.
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }

    public override string ToString()
    {
        return string.Format("({0}, {1}, {2})", x, y, z);
    }
}
