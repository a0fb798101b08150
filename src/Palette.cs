/*
 * Lays out tool buttons in a square-celled grid inside a clipped panel that scrolls only when the
 * rows overflow. Awake caches the panel and scroll view from the Items object. InitCoroutine
 * counts the grid's children, so it needs those buttons in place first. It then keeps or destroys
 * the scroll bar and sizes the clip region. Setting CellSize rescales only the buttons already
 * registered through AddButton.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools;
using UnityEngine;

public class Palette : MonoBehaviour 
{
	public UIGrid Items;
	public UIDragScrollView DragPanelContents;

	private UIPanel _uiPanel;
	public UIScrollView UIScrollView { get; private set; }

	public UIScrollBar ScrollBar;

	public float CellSize
	{
		get { return Items.cellHeight; }
		set 
		{ 
			Items.cellHeight = Items.cellWidth = value;
			for (int i = 0; i < ToolButtons.Count; i++)
			{
				ToolButtons[i].Scale = new Vector2(value - 1f, value - 1f);
			}
		}
	}

	public Vector2 Size
	{
		// Width is the clip width plus the margin plus the scroll bar width, which counts as zero
		// when ScrollBar is unset or destroyed.
		get { return new Vector2(_uiPanel.baseClipRegion.z + Tools.BigMargin + ScrollBarScale.x, _uiPanel.baseClipRegion.w); }
	}

	public Vector3 ScrollBarScale
	{
		get { return ScrollBar ? (Vector3)ScrollBar.foregroundWidget.GetVector2Scale() : Vector3.zero; }
	} 

	private List<ToolBtn> _toolButtons;

	public List<ToolBtn> ToolButtons
	{
		get { return _toolButtons ?? (_toolButtons = new List<ToolBtn>()); }
	}

	public float ScrollBarsXScale
	{
		get { return ScrollBar.backgroundWidget.width; }
	}

	private void Awake()
	{
		_uiPanel = Items.GetComponent<UIPanel>();
		UIScrollView = Items.GetComponent<UIScrollView>();
	}

	public IEnumerator InitCoroutine(float scaleY, int maxItemsPerLine, Vector2 palettesPos)
	{
		transform.localPosition = new Vector2(palettesPos.x + CellSize * 0.5f, palettesPos.y);
		// Example: 7 children at 3 per line gives ceil(2.33) = 3 rows, so 40-unit cells stack 120
		// high and a scaleY of 100 keeps the scroll bar.
		var isScrollBarNeeded = scaleY < CellSize * Mathf.CeilToInt(Items.transform.childCount / (float)maxItemsPerLine); 
		if (isScrollBarNeeded)
		{
			ScrollBar.backgroundWidget.SetVector2Scale(ScrollBarsXScale, scaleY);
			ScrollBar.foregroundWidget.SetVector2Scale(ScrollBarsXScale, scaleY);
		}
		else Destroy(ScrollBar.gameObject);
		Items.maxPerLine = maxItemsPerLine;
		Items.Reposition();
		yield return null;
		Items.transform.localPosition = Vector3.zero;
		// With scaleY 100, CellSize 40 and 3 per line, the centre is (40, -30) and the region
		// spans 120 by 100, so its left and top edges sit half a cell outside the first cell's
		// centre.
		var clipCenterPosY = -(scaleY - CellSize) * 0.5f;
		var clipRangeWidth = maxItemsPerLine * CellSize;
		var clipCenterPosX = (clipRangeWidth - CellSize) * 0.5f;
		_uiPanel.baseClipRegion = new Vector4(clipCenterPosX, clipCenterPosY, clipRangeWidth, scaleY);
		if (isScrollBarNeeded) ScrollBar.transform.localPosition = new Vector2(-Items.transform.localPosition.x + CellSize * (maxItemsPerLine - 0.5f) + Tools.BigMargin, Items.transform.localPosition.y + CellSize * 0.5f);
		if (DragPanelContents != null)
		{
			// The drag area is given the clip region's centre and size.
			DragPanelContents.transform.localPosition = new Vector2(clipCenterPosX, clipCenterPosY);
			DragPanelContents.transform.localScale = new Vector2(clipRangeWidth, scaleY);
		}
	}

	public void AddButton(ToolBtn toolBtn)
	{
		ToolButtons.Add(toolBtn);
	}
}
