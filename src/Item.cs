/// <summary>
/// A kind of item, by id: blocks carried in the inventory and the game's own items.
/// </summary>
public class Item
{
    public Item(short id, string name)
    {
        Id = id;
        Name = name;
        MaxStackSize = 64;
        DamageVsEntity = 1;
        ArmorSlot = -1;
    }

    public short Id { get; private set; }

    public string Name { get; private set; }

    public byte MaxStackSize { get; set; }

    /// <summary>
    /// Uses before the item breaks; 0 for items that do not wear.
    /// </summary>
    public short MaxDamage { get; set; }

    /// <summary>
    /// Damage a hit with the item deals.
    /// </summary>
    public int DamageVsEntity { get; set; }

    /// <summary>
    /// Food points eating it gives; 0 for items that are not food.
    /// </summary>
    public int FoodValue { get; set; }

    /// <summary>
    /// Armour slot (0 head .. 3 feet) the item is worn in, or -1.
    /// </summary>
    public int ArmorSlot { get; set; }

    public int ArmorValue { get; set; }

    /// <summary>
    /// Furnace ticks one item of fuel burns; 0 for items that do not burn.
    /// </summary>
    public int BurnTime { get; set; }

    /// <summary>
    /// What a furnace makes of the item; 0 when it cannot be smelted.
    /// </summary>
    public short SmeltingResult { get; set; }

    public override string ToString()
    {
        return Name;
    }
}
