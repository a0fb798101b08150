using System.Collections.Generic;

/// <summary>
/// The block table: every block the game knows, by id and by name.
/// </summary>
public class BlockSet
{
    private static readonly BlockSet _instance = new BlockSet();
    private readonly Block[] _byId = new Block[256];
    private readonly Dictionary<string, Block> _byName = new Dictionary<string, Block>();

    private BlockSet()
    {
        // id, name, transparent, obstacle
        Add(1, "Stone", false, true);
        Add(2, "Grass", false, true);
        Add(3, "Dirt", false, true);
        Add(7, "Bedrock", false, true);
        Add(14, "Gold Ore", false, true);
        Add(15, "Iron Ore", false, true);
        Add(16, "Coal Ore", false, true);
        Add(17, "Wood", false, true);
        Add(18, "Leaves", false, true);
        Add(26, "Bed", false, true);
        Add(31, "Tall Grass", true, false);
        Add(37, "Flower", true, false);
        Add(43, "Double Slab", false, true);
        Add(44, "Slab", false, true);
        Add(54, "Chest", false, true);
        Add(56, "Diamond Ore", false, true);
        Add(58, "Crafting Table", false, true);
        Add(61, "Furnace", false, true);
        Add(62, "Burning Furnace", false, true);
        Add(65, "Ladder", true, false);
    }

    public static BlockSet Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The block with this id, or null for air and unknown ids.
    /// </summary>
    public Block this[int id]
    {
        get { return id > 0 && id < _byId.Length ? _byId[id] : null; }
    }

    public Block this[string name]
    {
        get
        {
            Block block;
            return _byName.TryGetValue(name, out block) ? block : null;
        }
    }

    public bool IsPresent(byte id)
    {
        return _byId[id] != null;
    }

    private void Add(byte id, string name, bool isTransparent, bool isObstacle)
    {
        var block = new Block(id, name, isTransparent, isObstacle);
        _byId[id] = block;
        _byName[name] = block;
    }

    /// <summary>
    /// Blocks shown in lists by the icon of another item: a burning furnace as a furnace.
    /// </summary>
    public static readonly Dictionary<short, byte> BlockToItemMap = new Dictionary<short, byte> {{62, 61}};
}
