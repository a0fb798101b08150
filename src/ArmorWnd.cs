/*
 * Builds two grids of slot buttons, one for worn armour and one for the main inventory, and moves
 * a piece between them when its button is tapped. Each move edits Player.Instance.Inventory
 * directly, then Changed raises ArmorChanged and redraws both grids from the inventory, so the
 * buttons show the inventory as it is after the move.
 */
using System;
using UnityEngine;

/// <summary>
/// The worn armour over the player's main slots: a tapped armour piece is put on (in place of the
/// piece worn there), a tapped worn piece is taken off.
/// </summary>
public class ArmorWnd : ToolboxWnd
{
    public UIGrid ArmorGrid;
    public UIGrid InventoryGrid;

    private ToolBtn[] _armorSlots;
    private ToolBtn[] _inventorySlots;

    public event Action ArmorChanged;

    public void Initialize()
    {
        // Slots are built only on the first call; later calls just redraw them.
        if (_armorSlots == null)
        {
            _armorSlots = CreateSlots(ArmorGrid, InventoryPlayer.ArmorSize, TakeOff);
            _inventorySlots = CreateSlots(InventoryGrid, InventoryPlayer.MainSize, PutOn);
        }
        Refresh();
    }

    private void TakeOff(int slot)
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        ItemStack piece = inventory.ArmorInventory[slot];
        // The slot is cleared only after a copy of the piece fits in the inventory, so with no
        // room the piece stays worn.
        if (piece == null || !inventory.AddItemStackToInventory(piece.Copy()))
            return;
        inventory.ArmorInventory[slot] = null;
        Changed();
    }

    private void PutOn(int slot)
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        ItemStack stack = inventory.MainInventory[slot];
        if (stack == null || stack.Item == null || stack.Item.ArmorSlot < 0)
            return;
        int armorSlot = stack.Item.ArmorSlot;
        // The piece already worn there is read before the slot is overwritten, so it can be handed
        // back to the inventory below.
        ItemStack worn = inventory.ArmorInventory[armorSlot];
        // Only one item is worn, keeping the stack's durability; a stack of 3 helmets leaves 2 in
        // the main slot.
        inventory.ArmorInventory[armorSlot] = new ItemStack(stack.ItemId, 1, stack.ItemDurability);
        stack.StackSize--;
        inventory.ClearEmptyStacks();
        if (worn != null)
            inventory.AddItemStackToInventory(worn);
        Changed();
    }

    private void Changed()
    {
        if (ArmorChanged != null)
            ArmorChanged();
        Refresh();
    }

    private void Refresh()
    {
        ShowSlots(_armorSlots, Player.Instance.Inventory.ArmorInventory);
        ShowSlots(_inventorySlots, Player.Instance.Inventory.MainInventory);
    }
}
