/// <summary>
/// A chest's 27 slots.
/// </summary>
public class ChestTileEntity : TileEntity
{
    /// <summary>
    /// Contents returns this same array, so writes through it change the chest itself.
    /// </summary>
    private readonly ItemStack[] _contents = new ItemStack[27];

    public override string Id
    {
        get { return "Chest"; }
    }

    public override ItemStack[] Contents
    {
        get { return _contents; }
    }
}
