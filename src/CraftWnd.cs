/*
 * Keeps one list row per recipe: SetRecipesList grows the row pool to the recipe count and
 * disables any extra rows, and Refresh redraws each shown row with its greyed state and selection.
 * Clicking a row selects its recipe; the craft button passes the selection to CraftButtonClicked
 * and then refreshes, so the greying follows the inventory as the handler left it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The recipes the player can make here, greyed out when the inventory lacks the ingredients; the
/// craft button makes the selected one.
/// </summary>
public class CraftWnd : ToolboxWnd
{
    public UITablePositioned Table;
    public CraftListItem ItemPrefab;
    public UIButtonAdv CraftButton;
    public float ItemWidth = 300f;

    private readonly List<CraftListItem> _items = new List<CraftListItem>();
    private List<Recipe> _recipes = new List<Recipe>();
    private Recipe _selected;

    public event Action<Recipe> CraftButtonClicked;

    protected override void Awake()
    {
        base.Awake();
        CraftButton.Clicked += () =>
        {
            if (_selected != null && CraftButtonClicked != null)
                CraftButtonClicked(_selected);
            Refresh();
        };
    }

    public void SetRecipesList(List<Recipe> recipes)
    {
        _recipes = recipes;
        // The previous selection may not belong to the new list.
        _selected = null;
        // Rows are only added, never removed, so Refresh can index _items by recipe index.
        while (_items.Count < recipes.Count)
        {
            var item = NGUITools.AddChild(Table.gameObject, ItemPrefab.gameObject).GetComponent<CraftListItem>();
            item.OnClick += row =>
            {
                _selected = row.GetValue<Recipe>();
                Refresh();
            };
            _items.Add(item);
        }
        for (int i = 0; i < _items.Count; i++)
            _items[i].Enabled = i < recipes.Count;
        Refresh();
        Table.Reposition();
    }

    private void Refresh()
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        for (int i = 0; i < _recipes.Count; i++)
        {
            Recipe recipe = _recipes[i];
            // Zero padding makes the names compare as text in list order, e.g. row 7 becomes "007"
            // and comes before "010".
            _items[i].name = i.ToString("D3") + "." + recipe.CraftingResult.DisplayItemName;
            _items[i].Init(recipe, stack => Atlas, ItemWidth, recipe.CraftingResult.StackSize, inventory.HasItems(recipe.Ingredients));
            _items[i].Selected = recipe == _selected;
        }
    }
}
