using System;
using UnityEngine;

/// <summary>
/// Base of the toolbox windows (inventory, crafting, chest, furnace, armour): one shows at a time,
/// their close buttons all report to the same event, and they show items in slot buttons.
/// </summary>
public class ToolboxWnd : MonoBehaviour
{
    public UIButtonAdv CloseButton;
    public ToolBtn SlotPrefab;
    public UIAtlas Atlas;

    public static bool IsShowing { get; private set; }

    public static event Action CloseButtonClicked;

    public bool Visible
    {
        get { return gameObject.activeSelf; }
        set
        {
            gameObject.SetActive(value);
            IsShowing = value;
        }
    }

    protected virtual void Awake()
    {
        CloseButton.Clicked += () =>
        {
            if (CloseButtonClicked != null)
                CloseButtonClicked();
        };
    }

    /// <summary>
    /// Slot buttons in the grid, named after it and numbered; a tap reports the slot's number.
    /// </summary>
    protected ToolBtn[] CreateSlots(UIGrid grid, int count, Action<int> clicked)
    {
        var slots = new ToolBtn[count];
        for (int i = 0; i < count; i++)
        {
            slots[i] = NGUITools.AddChild(grid.gameObject, SlotPrefab.gameObject).GetComponent<ToolBtn>();
            slots[i].name = grid.name + i;
            int index = i;
            slots[i].Clicked += btn => clicked(index);
        }
        grid.Reposition();
        return slots;
    }

    protected void ShowSlots(ToolBtn[] slots, ItemStack[] stacks)
    {
        for (int i = 0; i < slots.Length; i++)
            slots[i].Init(i < stacks.Length ? stacks[i] : null, Atlas, i, 1);
    }

    /// <summary>
    /// The loaded chunk keeping the tile entity.
    /// </summary>
    protected static Chunk FindChunk(TileEntity tileEntity)
    {
        foreach (Chunk chunk in Map.Instance)
            if (chunk.TileEntities.Contains(tileEntity))
                return chunk;
        return null;
    }
}
