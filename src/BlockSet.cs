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
        SetLooks();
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

    /// <summary>
    /// Texture tiles (top, side, bottom) and the light of glowing blocks.
    /// </summary>
    private void SetLooks()
    {
        Look("Stone", 1, 1, 1);
        Look("Grass", 0, 3, 2);
        Look("Dirt", 2, 2, 2);
        Look("Bedrock", 17, 17, 17);
        Look("Gold Ore", 32, 32, 32);
        Look("Iron Ore", 33, 33, 33);
        Look("Coal Ore", 34, 34, 34);
        Look("Wood", 21, 20, 21);
        Look("Leaves", 52, 52, 52);
        Look("Bed", 135, 151, 4);
        Look("Tall Grass", 39, 39, 39);
        Look("Flower", 13, 13, 13);
        Look("Double Slab", 6, 5, 6);
        Look("Slab", 6, 5, 6);
        Look("Chest", 25, 26, 25);
        Look("Diamond Ore", 50, 50, 50);
        Look("Crafting Table", 43, 59, 4);
        Look("Furnace", 62, 45, 62);
        Look("Burning Furnace", 62, 45, 62).LightEmission = 13;
        Look("Ladder", 83, 83, 83);
    }

    private Block Look(string name, int top, int side, int bottom)
    {
        Block block = _byName[name];
        block.TopTexture = top;
        block.SideTexture = side;
        block.BottomTexture = bottom;
        return block;
    }
}
