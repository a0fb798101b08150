using UnityEngine;

/// <summary>
/// Integer block coordinates on the map. Map [x; y; z] is Unity [-x; y; z]; blocks are centred on
/// integer coordinates.
/// </summary>
public struct Vector3i
{
    public int x;
    public int y;
    public int z;

    public Vector3i(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3i Unity2MapPosition(Vector3 position)
    {
        return new Vector3i(Mathf.RoundToInt(-position.x), Mathf.RoundToInt(position.y), Mathf.RoundToInt(position.z));
    }

    public static bool operator ==(Vector3i a, Vector3i b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(Vector3i a, Vector3i b)
    {
        return !(a == b);
    }
}
