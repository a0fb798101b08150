/// <summary>
/// A crafting recipe: the ingredients it takes and the stack it makes. Simple recipes fit the 2x2
/// grid of the inventory; the others need a crafting table.
/// </summary>
public class Recipe
{
    public Recipe(ItemStack craftingResult, bool isSimple, params ItemStack[] ingredients)
    {
        CraftingResult = craftingResult;
        IsSimple = isSimple;
        Ingredients = ingredients;
    }

    public ItemStack CraftingResult { get; private set; }

    public ItemStack[] Ingredients { get; private set; }

    public bool IsSimple { get; private set; }
}
