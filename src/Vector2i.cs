/// <summary>
/// Integer chunk coordinates (x, z).
/// </summary>
public struct Vector2i
{
    public int X;
    public int Z;

    public Vector2i(int x, int z)
    {
        X = x;
        Z = z;
    }
}
