/*
 * Moves stacks between a chest and the player's main inventory, shown as two grids of slot
 * buttons. Tapping a chest slot hands its stack to the inventory; tapping an inventory slot copies
 * the whole stack into the first empty chest slot and zeroes the original. Each move then raises
 * NotifyChunkChanged for the chest's chunk and redraws both grids. Initialize must run first; the
 * buttons are made once and reused for later chests.
 */
using System;
using UnityEngine;

/// <summary>
/// A chest's slots over the player's main slots: a tapped stack moves to the other side.
/// </summary>
public class ChestWnd : ToolboxWnd
{
    public UIGrid ChestGrid;
    public UIGrid InventoryGrid;

    private ToolBtn[] _chestSlots;
    private ToolBtn[] _inventorySlots;
    private ChestTileEntity _chest;

    public event Action<Chunk> NotifyChunkChanged;

    public void Initialize(ChestTileEntity chest)
    {
        _chest = chest;
        if (_chestSlots == null)
        {
            _chestSlots = CreateSlots(ChestGrid, chest.Contents.Length, TakeFromChest);
            _inventorySlots = CreateSlots(InventoryGrid, InventoryPlayer.MainSize, PutIntoChest);
        }
        Refresh();
    }

    private void TakeFromChest(int slot)
    {
        ItemStack stack = _chest[slot];
        if (stack == null || !Player.Instance.Inventory.AddItemStackToInventory(stack))
            return;
        // Cleared only when the stack's size reached zero; a remainder stays in the chest slot.
        if (stack.StackSize == 0)
            _chest[slot] = null;
        Changed();
    }

    private void PutIntoChest(int slot)
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        ItemStack stack = inventory.MainInventory[slot];
        int free = Array.IndexOf(_chest.Contents, null);
        if (stack == null || free < 0)
            return;
        _chest[free] = stack.Copy();
        stack.StackSize = 0;
        inventory.ClearEmptyStacks();
        Changed();
    }

    private void Changed()
    {
        Chunk chunk = FindChunk(_chest);
        if (chunk != null && NotifyChunkChanged != null)
            NotifyChunkChanged(chunk);
        Refresh();
    }

    private void Refresh()
    {
        ShowSlots(_chestSlots, _chest.Contents);
        ShowSlots(_inventorySlots, Player.Instance.Inventory.MainInventory);
    }
}
