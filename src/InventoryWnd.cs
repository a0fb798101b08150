using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The inventory window: in creative the palette of every block, in survival the player's main
/// slots with the craft and armour buttons. A tapped slot is reported as chosen.
/// </summary>
public class InventoryWnd : ToolboxWnd
{
    public Palette Palette;
    public UIButtonAdv CraftButton;
    public UIButtonAdv ArmorButton;
    public int ItemsPerLine = 8;
    public float PaletteHeight = 400f;

    private bool _layoutPending;

    public event Action CraftButtonClicked;
    public event Action ArmorButtonClicked;
    public event Action<ItemStack> ItemChosen;

    protected override void Awake()
    {
        base.Awake();
        CraftButton.Clicked += () => { if (CraftButtonClicked != null) CraftButtonClicked(); };
        ArmorButton.Clicked += () => { if (ArmorButtonClicked != null) ArmorButtonClicked(); };
    }

    /// <summary>
    /// Fills the palette: the blocks once in creative, the current main slots every time in
    /// survival.
    /// </summary>
    public void Initialize()
    {
        CraftButton.gameObject.SetActive(Globals.IsSurvival);
        ArmorButton.gameObject.SetActive(Globals.IsSurvival);
        List<ToolBtn> buttons = Palette.ToolButtons;
        _layoutPending |= buttons.Count == 0;
        if (Globals.IsSurvival)
        {
            ItemStack[] main = Player.Instance.Inventory.MainInventory;
            for (int i = 0; i < main.Length; i++)
                Button(i).Init(main[i], Atlas, i, 1);
        }
        else if (buttons.Count == 0)
        {
            for (int id = 1; id < 256; id++)
            {
                if (BlockSet.Instance[id] == null)
                    continue;
                int index = buttons.Count;
                ToolBtn button = Button(index);
                button.Init(new ItemStack(id, 1), Atlas, index, 1);
                button.name = button.ItemStack.DisplayItemName;
            }
        }
        if (gameObject.activeInHierarchy)
            OnEnable();
    }

    /// <summary>
    /// The palette is laid out once it has its buttons and the window shows.
    /// </summary>
    private void OnEnable()
    {
        if (!_layoutPending)
            return;
        _layoutPending = false;
        StartCoroutine(Palette.InitCoroutine(PaletteHeight, ItemsPerLine, new Vector2(-Palette.CellSize * ItemsPerLine * 0.5f, PaletteHeight * 0.5f)));
    }

    private ToolBtn Button(int index)
    {
        if (index < Palette.ToolButtons.Count)
            return Palette.ToolButtons[index];
        var button = NGUITools.AddChild(Palette.Items.gameObject, SlotPrefab.gameObject).GetComponent<ToolBtn>();
        button.name = "Slot" + index;
        button.Clicked += btn => { if (btn.ItemStack != null && ItemChosen != null) ItemChosen(btn.ItemStack); };
        Palette.AddButton(button);
        return button;
    }
}
