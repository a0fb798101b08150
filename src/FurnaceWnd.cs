/*
 * Shows a furnace beside the player's main slots and moves stacks between them on taps. Update
 * polls the furnace every frame, which also brings its smelting up to the current tick. Each move
 * ends in Changed, which reports the furnace's chunk and redraws both grids.
 */
using System;
using UnityEngine;

/// <summary>
/// A furnace's input, fuel and output slots over the player's main slots. A tapped item of the
/// inventory goes in to be smelted, or as fuel when it only burns; a tapped furnace slot is taken
/// back. The labels show the smelting and burning progress.
/// </summary>
public class FurnaceWnd : ToolboxWnd
{
    public UIGrid FurnaceGrid;
    public UIGrid InventoryGrid;
    public UILabel CookLabel;
    public UILabel BurnLabel;

    private ToolBtn[] _furnaceSlots;
    private ToolBtn[] _inventorySlots;
    private FurnaceTileEntity _furnace;

    public event Action<Chunk> NotifyChunkChanged;

    public void Initialize(FurnaceTileEntity furnace)
    {
        _furnace = furnace;
        // The slot buttons are built only on the first call and are reused for later furnaces.
        if (_furnaceSlots == null)
        {
            _furnaceSlots = CreateSlots(FurnaceGrid, 3, TakeFromFurnace);
            _inventorySlots = CreateSlots(InventoryGrid, InventoryPlayer.MainSize, PutIntoFurnace);
        }
        Refresh();
    }

    private void Update()
    {
        if (_furnace == null)
            return;
        ShowSlots(_furnaceSlots, _furnace.Contents);
        // Cook progress out of CookTime: 50 ticks gives 50 * 100 / 200 = 25%.
        CookLabel.text = _furnace.FurnaceCookTime * 100 / FurnaceTileEntity.CookTime + "%";
        // The Max guards against a zero total; 400 ticks left of 1600 shows 25%.
        BurnLabel.text = _furnace.IsBurning ? _furnace.FurnaceBurnTime * 100 / Mathf.Max(1, _furnace.CurrentItemBurnTime) + "%" : string.Empty;
    }

    private void TakeFromFurnace(int slot)
    {
        ItemStack stack = _furnace[slot];
        // The inventory takes what fits and leaves the rest in the stack, so the slot is cleared
        // only when nothing is left.
        if (stack == null || !Player.Instance.Inventory.AddItemStackToInventory(stack))
            return;
        if (stack.StackSize == 0)
            _furnace[slot] = null;
        Changed();
    }

    private void PutIntoFurnace(int slot)
    {
        InventoryPlayer inventory = Player.Instance.Inventory;
        ItemStack stack = inventory.MainInventory[slot];
        if (stack == null || stack.Item == null)
            return;
        // Smeltable items go to the input slot even if they also burn, items that only burn go to
        // fuel, and others are ignored.
        int target = stack.Item.SmeltingResult != 0 ? 0 : stack.Item.BurnTime > 0 ? 1 : -1;
        if (target < 0)
            return;
        // The whole stack moves or none of it: a different item or an overflow leaves both sides
        // unchanged.
        ItemStack current = _furnace[target];
        if (current == null)
            _furnace[target] = stack.Copy();
        else if (current.ItemId == stack.ItemId && current.StackSize + stack.StackSize <= stack.MaxStackSize)
            current.StackSize += stack.StackSize;
        else
            return;
        // An empty source stack is dropped from the main slots and the hot bar by
        // ClearEmptyStacks.
        stack.StackSize = 0;
        inventory.ClearEmptyStacks();
        Changed();
    }

    private void Changed()
    {
        Chunk chunk = FindChunk(_furnace);
        if (chunk != null && NotifyChunkChanged != null)
            NotifyChunkChanged(chunk);
        Refresh();
    }

    private void Refresh()
    {
        ShowSlots(_furnaceSlots, _furnace.Contents);
        ShowSlots(_inventorySlots, Player.Instance.Inventory.MainInventory);
    }
}
