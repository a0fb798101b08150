using System;
using UnityEngine;

/// <summary>
/// A slot button showing an item: its icon from the atlas and the stack count.
/// </summary>
public class ToolBtn : MonoBehaviour
{
    public UISprite Icon;
    public UILabel CountLabel;

    public event Action<ToolBtn> Clicked;

    public ItemStack ItemStack { get; private set; }

    public int Index { get; private set; }

    /// <summary>
    /// The size of the icon and of the area that takes clicks.
    /// </summary>
    public Vector2 Scale
    {
        set
        {
            Icon.width = Mathf.RoundToInt(value.x);
            Icon.height = Mathf.RoundToInt(value.y);
            var box = GetComponent<BoxCollider>();
            if (box != null)
                box.size = new Vector3(value.x, value.y, box.size.z);
        }
    }

    /// <summary>
    /// Shows the stack (an empty slot for null) at the slot index; depth puts the icon over the
    /// slot's background.
    /// </summary>
    public void Init(ItemStack itemStack, UIAtlas atlas, int index, int depth)
    {
        ItemStack = itemStack;
        Index = index;
        Icon.atlas = atlas;
        Icon.depth = depth;
        Icon.enabled = itemStack != null;
        Icon.spriteName = itemStack != null ? itemStack.ItemId.ToString() : null;
        SetCountLabelText(itemStack != null && itemStack.StackSize > 1 ? itemStack.StackSize.ToString() : string.Empty);
    }

    public void SetCountLabelText(string text)
    {
        CountLabel.text = text;
    }

    private void OnClick()
    {
        if (Clicked != null)
            Clicked(this);
    }
}
