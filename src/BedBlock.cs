/// <summary>
/// The bed block's data: its low two bits tell which way the bed points.
/// </summary>
public static class BedBlock
{
    private static readonly Vector3i[] Directions =
    {
        new Vector3i(0, 0, 1), new Vector3i(-1, 0, 0), new Vector3i(0, 0, -1), new Vector3i(1, 0, 0)
    };

    /// <summary>
    /// The map direction from the foot to the head of the bed.
    /// </summary>
    public static Vector3i GetDirectionV3i(byte metadata)
    {
        return Directions[metadata & 3];
    }
}
