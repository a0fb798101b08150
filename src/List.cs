/*
 * Shows rooms in a table inside a scroll view and asks for more through EndReached when the user
 * scrolls to the bottom after a full page. AddItems appends new rooms and arms the bottom handler.
 * PanelOnBottomReached disarms the handler and reports the room type and the current row count.
 * Clear destroys the rows and resets the view after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools;
using UnityEngine;

/// <summary>
/// Списки обычные
/// </summary>
public class List : MonoBehaviour
{
	public BottomItemLoader BottomItemLoader;

	public UIScrollViewAdv Panel;

	public RoomType RoomType;

	public UITablePositioned Table;
	
	/// <summary>
	/// Достигнут конец листа
	/// </summary>
	public event Action<RoomType, int> EndReached;

	void OnListEndReached()
	{
		if (EndReached != null)
			EndReached(RoomType, Table.transform.childCount);
	}

	void Start()
	{
		transform.GetComponent<UIAnchor>().uiCamera = NGUITools.FindInParents<Camera>(gameObject);

		// On wide-ratio screens the table shrinks by 1.3 and the label by the matching factor
		// 1/1.3; on other screens the table grows by 1.1.
		if (DeviceInfo.Is3To4RatioOrBigger)
		{
			Table.transform.localScale /= 1.3f;

			var label = transform.FindChild("Label").GetComponent<UILabel>();
			label.SetVector2Scale(0.7692308f);
		}
		else
		{
		    Table.transform.localScale *= 1.1f;
		}
	}

	void OnEnable()
	{
		if (BottomItemLoader.gameObject.activeSelf)
			BottomItemLoader.Enabled = true;
	}

	public void AddItems(List<RoomPack> roomPack, RoomListItem itemPrefab, Action<ListItem> onClickReciever)
	{
		BottomItemLoader.Enabled = false;

		// Rooms already shown are dropped by Id. New rows are named 00000, 00001 and so on,
		// continuing from the current count, so with 3 rows present the next row is 00003.
		var alreadyPersistingItems = Table.transform.GetComponentsInChildren<RoomListItem>().Select(i => i.GetValue<RoomPack>().Id).ToList();
		int repeated = roomPack.RemoveAll(rp => alreadyPersistingItems.Contains(rp.Id));
		int count = alreadyPersistingItems.Count;
		
		foreach (RoomPack pack in roomPack)
		{
            var listItem = NGUITools.AddChild(Table.gameObject, itemPrefab.gameObject).GetComponent<RoomListItem>();
            listItem.name = count++.ToString("00000");
            listItem.Text = pack.Name;
            listItem.HasPassword = pack.HasPassword;
			// Rows in a RoomsReadOnly list are never marked read-only.
			listItem.IsReadOnly = RoomType == RoomType.RoomsReadOnly ? false : pack.IsReadOnly;
	        listItem.SetBottomText(pack);
	        listItem.SetValue(pack);
	        listItem.OnClick += onClickReciever;
        }
		
		Table.Reposition();

		// Only a full page of 50, repeated rooms included, arms the bottom handler, once, for the
		// next page.
		Panel.BottomReached -= PanelOnBottomReached;
		if (roomPack.Count + repeated == 50)
			Panel.BottomReached += PanelOnBottomReached;
	}

	public void Clear()
	{
		foreach (var child in Table.GetComponentsInChildren<RoomListItem>())
		{
			Destroy(child.gameObject);
		}

		// Нужна задержка, потому что Destroy не удаляет элемент моментально
		if (gameObject.activeInHierarchy)
			this.DelayedStart(ClearDelayed, 0.1f);
	}

	void ClearDelayed()
	{
		BottomItemLoader.Enabled = true;
		Table.Reposition();
		Panel.ResetPosition();
	}

	void PanelOnBottomReached()
	{
		Panel.BottomReached -= PanelOnBottomReached;
		BottomItemLoader.Enabled = true;
		Table.Reposition();
		OnListEndReached();
	}
}
