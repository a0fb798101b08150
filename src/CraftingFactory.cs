/*
 * Builds the fixed recipe list once, in the private constructor of the single shared instance, and
 * takes the simple recipes from it. DoCraft checks the ingredients, removes them and adds a copy
 * of the recipe's result to the inventory, dropping whatever is left of that copy at the player's
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;

/// <summary>
/// The recipes, and crafting from the player's inventory.
/// </summary>
public class CraftingFactory
{
    private static readonly CraftingFactory _instance = new CraftingFactory();

    private CraftingFactory()
    {
        AllRecipes = new List<Recipe>
        {
            Make(ItemSet.Planks, 4, true, (int)BlockType.Trunk, 1),
            Make(ItemSet.Stick, 4, true, ItemSet.Planks, 2),
            Make((int)Material.CraftingTable, 1, true, ItemSet.Planks, 4),
            Make((int)Material.Chest, 1, false, ItemSet.Planks, 8),
            Make((int)Material.Furnace, 1, false, (int)BlockType.Stone, 8),
            new Recipe(new ItemStack((int)Material.Bed, 1), false, new ItemStack(ItemSet.Wool, 3), new ItemStack(ItemSet.Planks, 3)),
            new Recipe(new ItemStack(ItemSet.Sword, 1), false, new ItemStack(ItemSet.Planks, 2), new ItemStack(ItemSet.Stick, 1)),
            new Recipe(new ItemStack(ItemSet.Pickaxe, 1), false, new ItemStack(ItemSet.Planks, 3), new ItemStack(ItemSet.Stick, 2)),
            Make(ItemSet.Shears, 1, true, ItemSet.IronIngot, 2),
            Make(ItemSet.Bread, 1, false, ItemSet.Wheat, 3),
            Make(174, 1, false, ItemSet.Leather, 5),
            Make(175, 1, false, ItemSet.Leather, 8),
            Make(176, 1, false, ItemSet.Leather, 7),
            Make(177, 1, false, ItemSet.Leather, 4)
        };
        // Filtered once here; recipes added to AllRecipes later do not appear in SimpleRecipes.
        SimpleRecipes = AllRecipes.Where(r => r.IsSimple).ToList();
    }

    public static CraftingFactory Instance
    {
        get { return _instance; }
    }

    public List<Recipe> AllRecipes { get; private set; }

    /// <summary>
    /// The recipes of the inventory's 2x2 grid.
    /// </summary>
    public List<Recipe> SimpleRecipes { get; private set; }

    /// <summary>
    /// Takes the ingredients out of the inventory and puts the result in; without all the
    /// ingredients nothing changes. What does not fit is dropped at the player's feet.
    /// </summary>
    public bool DoCraft(Recipe recipe, InventoryPlayer inventory)
    {
        if (!inventory.HasItems(recipe.Ingredients))
        {
            return false;
        }
        inventory.RemoveItems(recipe.Ingredients);
        // A copy, so the inventory works on its own stack: the recipe's result keeps its size for
        // the next craft, and the check below reads what is left in the copy.
        ItemStack result = recipe.CraftingResult.Copy();
        inventory.AddItemStackToInventory(result);
        // With no map or no player, the leftover is not dropped.
        if (result.StackSize > 0 && Entity.Map != null && Player.Instance != null)
        {
            Entity.Map.SurvivalController.AddDroppableItem(result, Player.Instance.Position, true);
        }
        return true;
    }

    /// <summary>
    /// A recipe with one ingredient: Make(ItemSet.Stick, 4, true, ItemSet.Planks, 2) turns two
    /// planks into four sticks and counts as simple.
    /// </summary>
    private static Recipe Make(int resultId, int count, bool isSimple, int ingredientId, int ingredientCount)
    {
        return new Recipe(new ItemStack(resultId, count), isSimple, new ItemStack(ingredientId, ingredientCount));
    }
}
