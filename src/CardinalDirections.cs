using System;

/// <summary>
/// Neighbour sides of a chunklet, in map coordinates. Flag 1 &lt;&lt; i is the side Vector3i.Directions[i].
/// </summary>
[Flags]
public enum CardinalDirections
{
    None = 0,
    West = 1,
    East = 2,
    North = 4,
    South = 8,
    Up = 16,
    Down = 32
}
