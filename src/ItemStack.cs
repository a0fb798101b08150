/// <summary>
/// A number of items of one kind; ItemDurability is the wear taken so far.
/// </summary>
public class ItemStack
{
    public ItemStack(int itemId, int stackSize, int damage = 0)
    {
        ItemId = (short)itemId;
        StackSize = (byte)stackSize;
        ItemDurability = (short)damage;
    }

    public ItemStack(Item item, int stackSize = 1, int damage = 0) : this(item.Id, stackSize, damage)
    {
    }

    public short ItemId { get; private set; }

    public byte StackSize { get; set; }

    public short ItemDurability { get; set; }

    /// <summary>
    /// The item of the stack, or null for an unknown id.
    /// </summary>
    public Item Item
    {
        get { return ItemSet.Instance[ItemId]; }
    }

    public string DisplayItemName
    {
        get { return Item != null ? Item.Name : ItemId.ToString(); }
    }

    public int MaxStackSize
    {
        get { return Item != null ? Item.MaxStackSize : 64; }
    }

    public ItemStack Copy()
    {
        return new ItemStack(ItemId, StackSize, ItemDurability);
    }

    /// <summary>
    /// Uses the stack on an entity: shears shear a grown sheep, an animal's luring item makes it
    /// fall in love. Returns whether the stack was used.
    /// </summary>
    public bool OnItemUse(Map map, Entity target)
    {
        bool used = false;
        var sheep = target as Sheep;
        var animal = target as AnimalEntity;
        if (ItemId == ItemSet.Shears)
        {
            if (sheep != null && !sheep.IsSheared && !sheep.IsChild)
            {
                sheep.Shear();
                DamageItem(1);
                used = true;
            }
        }
        else if (animal != null)
        {
            used = animal.Feed(this);
        }
        if (used && Player.Instance != null)
        {
            Player.Instance.Inventory.ClearEmptyStacks();
        }
        return used;
    }

    /// <summary>
    /// A hit with a tool or sword wears it by one use.
    /// </summary>
    public void HitEntity(LivingEntity target, Player player)
    {
        if (Item == null || Item.MaxDamage == 0)
        {
            return;
        }
        DamageItem(1);
        player.Inventory.ClearEmptyStacks();
    }

    /// <summary>
    /// Wears the item; past its maximum one item of the stack breaks.
    /// </summary>
    public void DamageItem(int amount)
    {
        if (Item == null || Item.MaxDamage == 0)
        {
            return;
        }
        ItemDurability += (short)amount;
        if (ItemDurability > Item.MaxDamage)
        {
            StackSize--;
            ItemDurability = 0;
        }
    }

    public override string ToString()
    {
        return string.Format("{0} x{1}", DisplayItemName, StackSize);
    }
}
