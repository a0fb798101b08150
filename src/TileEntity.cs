/// <summary>
/// Data kept for a block in a chunk (the items of a chest or furnace); X, Y, Z are the block's
/// position inside the chunk.
/// </summary>
public abstract class TileEntity
{
    public int X { get; set; }

    public int Y { get; set; }

    public int Z { get; set; }

    public abstract string Id { get; }

    public abstract ItemStack[] Contents { get; }

    public ItemStack this[int slot]
    {
        get { return Contents[slot]; }
        set { Contents[slot] = value; }
    }
}
