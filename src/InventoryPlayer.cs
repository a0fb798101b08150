using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's items: 36 main slots, 4 armour slots, and a hot bar of 9 that refers to stacks of
/// the main slots (the same instances).
/// </summary>
public class InventoryPlayer
{
    public const int MainSize = 36, ArmorSize = 4, HotBarSize = 9;

    private int _hotBarCount = HotBarSize;

    public InventoryPlayer()
    {
        Init(null, null, null);
    }

    public event Action NotifyInventoryChanged;

    public event Action ArmorDamaged;

    public ItemStack[] MainInventory { get; private set; }

    public ItemStack[] ArmorInventory { get; private set; }

    public ItemStack[] HotBar { get; private set; }

    public ItemStack CurrentItem { get; set; }

    /// <summary>
    /// The selected hot bar slot.
    /// </summary>
    public int CurrentItemIndex { get; set; }

    /// <summary>
    /// Armour points of the worn pieces, 0..20.
    /// </summary>
    public int TotalArmorValue
    {
        get
        {
            int total = 0;
            foreach (ItemStack stack in ArmorInventory)
            {
                if (stack != null && stack.Item != null)
                {
                    total += stack.Item.ArmorValue;
                }
            }
            return Mathf.Min(total, 20);
        }
    }

    public void Init(ItemStack[] main, ItemStack[] armor, ItemStack[] hotBar)
    {
        MainInventory = main ?? new ItemStack[MainSize];
        ArmorInventory = armor ?? new ItemStack[ArmorSize];
        HotBar = hotBar ?? new ItemStack[HotBarSize];
    }

    /// <summary>
    /// How many hot bar slots the screen shows; new stacks go only to those.
    /// </summary>
    public void SetHotBarCount(int count)
    {
        _hotBarCount = Mathf.Clamp(count, 0, HotBarSize);
        CurrentItemIndex = Mathf.Clamp(CurrentItemIndex, 0, Mathf.Max(0, _hotBarCount - 1));
    }

    /// <summary>
    /// Stone, ores, slabs and furnaces need a pickaxe in hand; everything else comes off by hand.
    /// </summary>
    public bool CanHarvestBlock(Block block)
    {
        return !ItemSet.NeedsPickaxe(block) || (CurrentItem != null && CurrentItem.ItemId == ItemSet.Pickaxe);
    }

    /// <summary>
    /// Moves what fits of the stack into the inventory, filling stacks of the same item first and
    /// then empty slots (also putting new stacks on free hot bar slots). The stack keeps what did
    /// not fit. Returns whether anything was taken.
    /// </summary>
    public bool AddItemStackToInventory(ItemStack stack)
    {
        if (stack == null || stack.StackSize == 0)
        {
            return false;
        }
        int before = stack.StackSize;
        int max = stack.MaxStackSize;
        for (int i = 0; i < MainSize && stack.StackSize > 0; i++)
        {
            ItemStack slot = MainInventory[i];
            if (slot != null && slot.ItemId == stack.ItemId && slot.ItemDurability == stack.ItemDurability && slot.StackSize < max)
            {
                int moved = Mathf.Min(max - slot.StackSize, stack.StackSize);
                slot.StackSize += (byte)moved;
                stack.StackSize -= (byte)moved;
            }
        }
        for (int i = 0; i < MainSize && stack.StackSize > 0; i++)
        {
            if (MainInventory[i] == null)
            {
                int moved = Mathf.Min(max, stack.StackSize);
                MainInventory[i] = new ItemStack(stack.ItemId, moved, stack.ItemDurability);
                stack.StackSize -= (byte)moved;
                PutOnHotBar(MainInventory[i]);
            }
        }
        if (stack.StackSize == before)
        {
            return false;
        }
        Changed();
        return true;
    }

    /// <summary>
    /// Whether the main slots hold all the stacks' items, counted by id.
    /// </summary>
    public bool HasItems(IEnumerable<ItemStack> items)
    {
        foreach (ItemStack item in items)
        {
            int count = 0;
            foreach (ItemStack slot in MainInventory)
            {
                if (slot != null && slot.ItemId == item.ItemId)
                {
                    count += slot.StackSize;
                }
            }
            if (count < item.StackSize)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Takes the stacks' items out of the main slots.
    /// </summary>
    public void RemoveItems(IEnumerable<ItemStack> items)
    {
        foreach (ItemStack item in items)
        {
            int left = item.StackSize;
            for (int i = 0; i < MainSize && left > 0; i++)
            {
                ItemStack slot = MainInventory[i];
                if (slot != null && slot.ItemId == item.ItemId)
                {
                    int taken = Mathf.Min(left, slot.StackSize);
                    slot.StackSize -= (byte)taken;
                    left -= taken;
                }
            }
        }
        ClearEmptyStacks();
    }

    /// <summary>
    /// Each worn piece wears by a quarter of the damage, at least 1; worn-out pieces break.
    /// </summary>
    public void DamageArmor(int damage)
    {
        int wear = Mathf.Max(1, damage / 4);
        for (int i = 0; i < ArmorSize; i++)
        {
            ItemStack piece = ArmorInventory[i];
            if (piece != null)
            {
                piece.DamageItem(wear);
                if (piece.StackSize == 0)
                {
                    ArmorInventory[i] = null;
                }
            }
        }
        if (ArmorDamaged != null)
        {
            ArmorDamaged();
        }
    }

    /// <summary>
    /// Empties the slots whose stacks were used up, and tells the listeners.
    /// </summary>
    public void ClearEmptyStacks()
    {
        for (int i = 0; i < MainSize; i++)
        {
            if (MainInventory[i] != null && MainInventory[i].StackSize == 0)
            {
                int hotBarSlot = Array.IndexOf(HotBar, MainInventory[i]);
                if (hotBarSlot >= 0)
                {
                    HotBar[hotBarSlot] = null;
                }
                MainInventory[i] = null;
            }
        }
        if (CurrentItem != null && CurrentItem.StackSize == 0)
        {
            CurrentItem = null;
        }
        Changed();
    }

    private void PutOnHotBar(ItemStack stack)
    {
        for (int i = 0; i < _hotBarCount; i++)
        {
            if (HotBar[i] == null)
            {
                HotBar[i] = stack;
                if (i == CurrentItemIndex && CurrentItem == null)
                {
                    CurrentItem = stack;
                }
                return;
            }
        }
    }

    private void Changed()
    {
        if (NotifyInventoryChanged != null)
        {
            NotifyInventoryChanged();
        }
    }
}
