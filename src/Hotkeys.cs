using System;
using UnityEngine;

/// <summary>
/// The hot bar: a slot for each hot bar stack of the inventory, the frame on the selected one, the
/// name of a newly selected item, and the button that opens the inventory (the palette in creative).
/// </summary>
public class Hotkeys : MonoBehaviour
{
    public ToolBtn[] Slots;
    public UISprite Selection;
    public UIAtlas Atlas;
    public UIButtonAdv ShowPaletteBtn;
    public FadingLabel BlockNameLabel;

    public static int Count { get; private set; }

    public event Action ShowPaletteBtnClicked;

    public event Action<int> SlotClicked;

    public void Init()
    {
        Count = Slots.Length;
        for (int i = 0; i < Slots.Length; i++)
        {
            Slots[i].name = "Hotkey" + (i + 1);
            Slots[i].Clicked += btn => { if (SlotClicked != null) SlotClicked(btn.Index); };
        }
        ShowPaletteBtn.Clicked += () => { if (ShowPaletteBtnClicked != null) ShowPaletteBtnClicked(); };
    }

    public void Show(ItemStack[] hotBar)
    {
        for (int i = 0; i < Slots.Length; i++)
            Slots[i].Init(i < hotBar.Length ? hotBar[i] : null, Atlas, i, 1);
    }

    public void SetActive(int index)
    {
        Selection.enabled = index >= 0 && index < Slots.Length;
        if (Selection.enabled)
            Selection.transform.localPosition = Slots[index].transform.localPosition;
    }
}
