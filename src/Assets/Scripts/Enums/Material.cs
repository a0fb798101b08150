namespace Assets.Scripts.Enums
{
    /// <summary>
    /// Ids of the blocks and items the game handles specially.
    /// </summary>
    public enum Material : short
    {
        Bed = 26,
        Chest = 54,
        CraftingTable = 58,
        Furnace = 61,
        BurningFurnace = 62,
        Food = ItemSet.Bread,
        Sword = ItemSet.Sword
    }
}
