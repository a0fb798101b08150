/*
 * Builds one shared table of item kinds keyed by id, then answers lookups, pickaxe checks and
 * harvest drops for blocks. The private constructor lists the hand-made items first and then adds
 * an item for each block id from 1 to 255 that BlockSet knows and the list has not yet claimed.
 * Since the instance is created when the type is initialised, BlockSet.Instance must already be
 * usable the first time ItemSet is touched.
 */
using System.Collections.Generic;

/// <summary>
/// The item table: every block of BlockSet as an item under the block's id, and the game's own
/// items.
/// </summary>
public class ItemSet
{
    /// <summary>
    /// Ids of hand-made items, used by other code to test a stack's item; Planks and Wool share
    /// their id with a block.
    /// </summary>
    public const short Planks = 5, Wool = 35, IronIngot = 107, Stick = 150, Coal = 151, Leather = 152, Seeds = 153,
        Wheat = 155, Bread = 156, Sword = 157, Pickaxe = 158, Shears = 159;

    private static readonly ItemSet _instance = new ItemSet();

    /// <summary>
    /// Blocks that only a pickaxe harvests: stone, ores, slabs and furnaces.
    /// </summary>
    private static readonly HashSet<int> StoneBlocks = new HashSet<int> { 1, 14, 15, 16, 43, 44, 56, 61, 62 };

    /// <summary>
    /// Keyed by int so the int indexer and block ids look up without casts; Add overwrites on a
    /// duplicate id.
    /// </summary>
    private readonly Dictionary<int, Item> _items = new Dictionary<int, Item>();

    private ItemSet()
    {
        // These entries are added before the block loop, which skips ids already present, so their
        // settings win over the plain block item.
        Add(new Item(Planks, "Planks") { BurnTime = 300 });
        Add(new Item(15, "Iron Ore") { SmeltingResult = IronIngot });
        Add(new Item(16, "Coal Ore") { SmeltingResult = Coal });
        Add(new Item(17, "Wood") { BurnTime = 300, SmeltingResult = Coal });
        Add(new Item(Wool, "Wool"));
        Add(new Item(68, "Raw Porkchop") { FoodValue = 3, SmeltingResult = 154 });
        Add(new Item(69, "Raw Beef") { FoodValue = 3, SmeltingResult = 160 });
        Add(new Item(70, "Rotten Flesh") { FoodValue = 4 });
        Add(new Item(86, "Pumpkin"));
        Add(new Item(IronIngot, "Iron Ingot"));
        Add(new Item(Stick, "Stick") { BurnTime = 100 });
        Add(new Item(Coal, "Coal") { BurnTime = 1600 });
        Add(new Item(Leather, "Leather"));
        Add(new Item(Seeds, "Seeds"));
        Add(new Item(154, "Cooked Porkchop") { FoodValue = 8 });
        Add(new Item(Wheat, "Wheat"));
        Add(new Item(Bread, "Bread") { FoodValue = 5 });
        // A tool's stack loses one item once its wear passes MaxDamage: with 131,
        // ItemStack.DamageItem breaks it on the 132nd use, since 131 is not greater than 131.
        Add(new Item(Sword, "Sword") { MaxStackSize = 1, MaxDamage = 131, DamageVsEntity = 5 });
        Add(new Item(Pickaxe, "Pickaxe") { MaxStackSize = 1, MaxDamage = 131, DamageVsEntity = 2 });
        Add(new Item(Shears, "Shears") { MaxStackSize = 1, MaxDamage = 238 });
        Add(new Item(160, "Steak") { FoodValue = 8 });
        Add(new Item(161, "Raw Chicken") { FoodValue = 2, SmeltingResult = 162 });
        Add(new Item(162, "Cooked Chicken") { FoodValue = 6 });
        Add(new Item(163, "Feather"));
        // Lowers the stack limit from the default 64 that the Item constructor sets.
        Add(new Item(164, "Egg") { MaxStackSize = 16 });
        Add(new Item(166, "Carrot") { FoodValue = 4 });
        Add(new Item(168, "Potato") { FoodValue = 1, SmeltingResult = 169 });
        Add(new Item(169, "Baked Potato") { FoodValue = 6 });
        Add(new Item(172, "String"));
        Add(new Item(173, "Spider Eye") { FoodValue = 2 });
        Add(new Item(174, "Leather Cap") { MaxStackSize = 1, MaxDamage = 55, ArmorSlot = 0, ArmorValue = 1 });
        Add(new Item(175, "Leather Tunic") { MaxStackSize = 1, MaxDamage = 80, ArmorSlot = 1, ArmorValue = 3 });
        Add(new Item(176, "Leather Pants") { MaxStackSize = 1, MaxDamage = 75, ArmorSlot = 2, ArmorValue = 2 });
        Add(new Item(177, "Leather Boots") { MaxStackSize = 1, MaxDamage = 65, ArmorSlot = 3, ArmorValue = 1 });
        // Ids 1 to 255, the same range the creative palette walks.
        for (int id = 1; id < 256; id++)
        {
            Block block = BlockSet.Instance[id];
            if (block != null && !_items.ContainsKey(id))
            {
                Add(new Item(block.Id, block.Name));
            }
        }
    }

    public static ItemSet Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The item of this id, or null.
    /// </summary>
    public Item this[int id]
    {
        get
        {
            Item item;
            // An unknown id gives null rather than an exception; ItemStack then falls back to the
            // raw id as its name and to a stack limit of 64.
            return _items.TryGetValue(id, out item) ? item : null;
        }
    }

    public static bool NeedsPickaxe(Block block)
    {
        // Only the block's id is checked against the set.
        return StoneBlocks.Contains(block.Id);
    }

    /// <summary>
    /// What harvesting the block drops: grass gives dirt, coal ore coal, a double slab two slabs,
    /// a burning furnace a furnace, tall grass now and then seeds; leaves and bedrock nothing;
    /// any other block itself.
    /// </summary>
    public static ItemStack GetHarvestDrop(Block block, System.Random random)
    {
        switch (block.Id)
        {
            case 2:
                return new ItemStack(3, 1);
            case 7:
            case 18:
                return null;
            case 16:
                return new ItemStack(Coal, 1);
            case 31:
                // Next(8) returns 0 to 7, so seeds drop one time in eight and otherwise nothing.
                return random.Next(8) == 0 ? new ItemStack(Seeds, 1) : null;
            case 43:
                // Harvesting this block yields two of block 44 rather than one of itself.
                return new ItemStack(44, 2);
            case 62:
                return new ItemStack(61, 1);
            default:
                return new ItemStack(block.Id, 1);
        }
    }

    private void Add(Item item)
    {
        _items[item.Id] = item;
    }
}
