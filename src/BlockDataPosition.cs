/// <summary>
/// A block together with its world position, as handed to block search conditions.
/// </summary>
public struct BlockDataPosition
{
    public BlockDataPosition(BlockData blockData, Vector3i position) : this()
    {
        BlockData = blockData;
        Position = position;
    }

    public BlockData BlockData { get; private set; }
    public Vector3i Position { get; private set; }
}
