using System;
using UnityEngine;

/// <summary>
/// The hot bar and the toolbox windows over it. Choosing a hot bar slot or an inventory item
/// selects it (a chosen item takes the selected hot bar slot).
/// </summary>
public class Toolbox : MonoBehaviour
{
    public enum WindowType
    {
        None,
        Inventory,
        Craft,
        Chest,
        Furnace,
        Armor
    }

    public Hotkeys Hotkeys;
    public InventoryWnd Inventory;
    public CraftWnd Craft;
    public ChestWnd Chest;
    public FurnaceWnd Furnace;
    public ArmorWnd Armor;

    /// <summary>
    /// The selected stack, and whether it was picked on the hot bar.
    /// </summary>
    public event Action<ItemStack, bool> Select;

    public event Action ArmorChanged;

    private void Awake()
    {
        Hotkeys.Init();
        Hotkeys.SlotClicked += HotkeysOnSlotClicked;
        Inventory.ItemChosen += InventoryOnItemChosen;
        Armor.ArmorChanged += () => { if (ArmorChanged != null) ArmorChanged(); };
    }

    /// <summary>
    /// Shows the player's hot bar; an empty creative hot bar gets the first blocks.
    /// </summary>
    public void Init()
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        if (!Globals.IsSurvival && Array.TrueForAll(inventory.HotBar, s => s == null))
        {
            for (int id = 1, slot = 0; id < 256 && slot < Hotkeys.Count; id++)
                if (BlockSet.Instance[id] != null)
                    inventory.HotBar[slot++] = new ItemStack(id, 1);
        }
        ShowWindow(WindowType.None);
        SyncWithInventory();
    }

    public void ShowWindow(WindowType type)
    {
        Inventory.Visible = Craft.Visible = Chest.Visible = Furnace.Visible = Armor.Visible = false;
        switch (type)
        {
            case WindowType.Inventory:
                Inventory.Visible = true;
                break;
            case WindowType.Craft:
                Craft.Visible = true;
                break;
            case WindowType.Chest:
                Chest.Visible = true;
                break;
            case WindowType.Furnace:
                Furnace.Visible = true;
                break;
            case WindowType.Armor:
                Armor.Visible = true;
                break;
        }
    }

    /// <summary>
    /// Shows the inventory's current content on the hot bar and the open window.
    /// </summary>
    public void SyncWithInventory()
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        Hotkeys.Show(inventory.HotBar);
        SetActiveHotkey(inventory.CurrentItemIndex);
        Player.Instance.SetCurrentItem(inventory.HotBar[inventory.CurrentItemIndex]);
        if (Globals.IsSurvival && Inventory.Visible)
            Inventory.Initialize();
    }

    public void SetActiveHotkey(int index)
    {
        Hotkeys.SetActive(index);
    }

    private void HotkeysOnSlotClicked(int index)
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        inventory.CurrentItemIndex = index;
        SetActiveHotkey(index);
        if (Select != null)
            Select(inventory.HotBar[index], true);
    }

    /// <summary>
    /// A survival stack moves onto the selected hot bar slot (still the same stack as its main
    /// slot); a creative palette item is copied there.
    /// </summary>
    private void InventoryOnItemChosen(ItemStack stack)
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        int slot = inventory.CurrentItemIndex;
        if (Globals.IsSurvival)
        {
            int old = Array.IndexOf(inventory.HotBar, stack);
            if (old >= 0)
                inventory.HotBar[old] = null;
        }
        inventory.HotBar[slot] = Globals.IsSurvival ? stack : stack.Copy();
        Hotkeys.Show(inventory.HotBar);
        if (Select != null)
            Select(inventory.HotBar[slot], false);
    }
}
