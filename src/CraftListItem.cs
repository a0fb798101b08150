/*
 * Fills a crafting-list row from a recipe: the icon, an optional count badge, the name, the row
 * width and the click area, with a white or gray tint for selection and craftability.
 */
using System;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools;
using UnityEngine;

public class CraftListItem : ListItem
{
	public ToolBtn ToolBtn;
	public UISprite Background;
	public UISprite LBackground;

	public void Init(Recipe recipe, Func<ItemStack, UIAtlas> getAtlasFunc, float size, int count, bool canBeCrafted)
	{
		var itemStack = recipe.CraftingResult;
		// A result given as a block id is shown with the icon of the item it maps to.
		if (BlockSet.BlockToItemMap.ContainsKey(itemStack.ItemId))
			itemStack = new ItemStack(BlockSet.BlockToItemMap[itemStack.ItemId], itemStack.StackSize, itemStack.ItemDurability);

		ToolBtn.Init(itemStack, getAtlasFunc(itemStack), 0, 1);
		if(count > 0)
			ToolBtn.SetCountLabelText(count.ToString());

		Text = recipe.CraftingResult.DisplayItemName;

		
		Background.SetVector2Scale(size, Background.height);
		// The label gets what remains of size after the icon's 0.55 share, two LBackground widths
		// and a margin; CalculateResultWidth adds the same terms back.
		Label.width = Mathf.FloorToInt(size - ToolBtn.Icon.width * 0.55f - LBackground.width * 2 - Tools.BigMargin);
		
		SetValue(recipe);
		CanBeCrafted = canBeCrafted;

		var boxCollider = (BoxCollider)transform.collider;
		boxCollider.size = Background.GetVector2Scale();
		// The collider matches the background and is centered at half its width, so it spans
		// rightward from the pivot.
		boxCollider.center = new Vector3(boxCollider.size.x * 0.5f, boxCollider.center.y, boxCollider.center.z);
	}

	public float CalculateResultWidth(float labelWidth)
	{
		return labelWidth + ToolBtn.Icon.width*0.55f + LBackground.width*2 + Tools.BigMargin;
	}

	public bool Selected
	{
		set { Background.color = value ? Color.white : Color.gray; }
	}

	public bool CanBeCrafted
	{
		set { Label.color = value ? Color.white : Color.gray; }
	}
}
