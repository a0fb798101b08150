/*
 * Room search window built on the input dialog. Results arrive through AddItems, which adds rows
 * only for rooms not already listed. Paging subscribes ResultPanelOnBottomReached only after a
 * full page of 50. Reaching the bottom then requests the next page, using the current row count as
 * the offset, and receives it once through AppendItems. Clicking a room hides the window and
 * raises ItemSelected with that room's RoomPack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SearchWnd : InputWnd
{
	public BottomItemLoader BottomItemLoader;
	public RoomListItem ListItem;
	public UIScrollViewAdv ResultPanel;
	public UITable ResultTable;

	private string _lastSearchText;

	public event Action<RoomPack> ItemSelected;

	private void ListItemOnClick(ListItem item) {
		Audio.PlayButtonClick();
		Hide();
		OnItemSelected(item.GetValue<RoomPack>());
	}

	protected override void Awake() {
		base.Awake();

		BottomItemLoader.Enabled = false;
		Label.text = Language.Get("SearchWnd_SEARCH_RESULTS");
		Hide();
	}

    private void OnEnable()
    {
        if(BottomItemLoader.gameObject.activeSelf)
            BottomItemLoader.Enabled = true;
        Input.label.text = Language.Get("MainMenu_ROOMNAME");
    }

    public override void Show(
		string wndName,
		string message,
		string inputText,
		bool showText,
		string leftBtn,
		string rightBtn,
		int maxChars = 0,
		UIInput.KeyboardType type = UIInput.KeyboardType.Default,
		bool isPassword = false,
		bool focus = false,
        bool multiLine = true,
		bool changePanelDepth = false,
        bool trueTypeFont = false) {

		// Passes false for changePanelDepth and trueTypeFont whatever the caller gives, then
		// forces single-line input and clears the text.
		base.Show(wndName, message, inputText, showText, leftBtn, rightBtn,
				  maxChars, type, isPassword, focus, multiLine, false, false);
        Input.label.multiLine = false;
		Input.value = string.Empty;
	}

	public void AddItems(List<RoomPack> roomPack) {
		BottomItemLoader.Enabled = false;
		// Ids of rows already in the table. Incoming rooms with these ids are dropped, and the
		// dropped count is kept for the page-size check.
		List<int> alreadyPersistingItems = ResultTable.transform.GetComponentsInChildren<RoomListItem>().Select(i => i.GetValue<RoomPack>().Id).ToList();
		int repeated = roomPack.RemoveAll(rp => alreadyPersistingItems.Contains(rp.Id));

		// An empty first page shows a single "no results" row with no click handler and no value.
		if (roomPack.Count == 0 && alreadyPersistingItems.Count == 0) {
			RoomListItem roomListItem = (RoomListItem)Instantiate(ListItem);
			roomListItem.Text = Language.Get("SearchWnd_NORESULTS");
			roomListItem.BottomLabel.text = null;
			roomListItem.HasPassword = false;
			roomListItem.IsReadOnly = false;
			roomListItem.transform.parent = ResultTable.transform;
			roomListItem.transform.localPosition = Vector3.zero;
			roomListItem.transform.localScale = Vector3.one;
		} else {
			// Numbering continues from the existing row count, so after 50 rows the new names
			// start at '00050' and sort in arrival order.
			int index = alreadyPersistingItems.Count;

			foreach (RoomPack rp in roomPack) {
				RoomListItem roomListItem = (RoomListItem)Instantiate(ListItem);
				roomListItem.name = (index++).ToString("00000");
				roomListItem.Text = rp.Name;
				roomListItem.HasPassword = rp.HasPassword;
				roomListItem.IsReadOnly = rp.IsReadOnly;
				roomListItem.SetBottomText(rp);
				roomListItem.SetValue(rp);
				roomListItem.transform.parent = ResultTable.transform;
				roomListItem.transform.localPosition = Vector3.zero;
				roomListItem.transform.localScale = Vector3.one;
				roomListItem.OnClick += ListItemOnClick;
			}

			// Only a full page of 50, repeated rooms included, suggests there may be more, so only
			// then does reaching the bottom request the next page.
			if (roomPack.Count + repeated == 50)
				ResultPanel.BottomReached += ResultPanelOnBottomReached;
		}

		ResultTable.Reposition();
	}

	private void AppendItems(List<RoomPack> roomPack) {
		Multiplayer.Instance.SearchRoomListed -= AppendItems;
		AddItems(roomPack);
	}

	public void ClearLists()
    {
        ResultPanel.ResetPosition();
		foreach (ListItem item in ResultTable.GetComponentsInChildren<ListItem>()) {
			Destroy(item.gameObject);
		}
		ResultTable.Reposition();
		ResultPanel.transform.localPosition = Vector3.zero;
	    ResultPanel.panel.baseClipRegion = new Vector4(0f, 0f, ResultPanel.panel.baseClipRegion.z, ResultPanel.panel.baseClipRegion.w);
        ResultPanel.currentMomentum = Vector3.zero;
	}

	protected override void OnClosed(Result result) {
		// Captured here so that ResultPanelOnBottomReached repeats the same search for later
		// pages.
		_lastSearchText = Input.value;
		base.OnClosed(result);

		// A LeftButton close with empty text leaves paging and the loader untouched.
		if (result == Result.LeftButton && string.IsNullOrEmpty(_lastSearchText))
			return;

		// Every other close drops any pending bottom-reached subscription, so an old search cannot
		// request more pages.
		ResultPanel.BottomReached -= ResultPanelOnBottomReached;

		switch (result) {
			case Result.LeftButton:
				BottomItemLoader.Enabled = true;
				break;
			case Result.RightButton:
				break;
			default:
				throw new ArgumentOutOfRangeException("result");
		}
	}

	private void OnItemSelected(RoomPack roomPack) {
		Action<RoomPack> handler = ItemSelected;
		if (handler != null) handler(roomPack);
	}

	private void ResultPanelOnBottomReached() {
		BottomItemLoader.Enabled = true;
		ResultTable.Reposition();
		// Unsubscribes so that one bottom reach makes one request. AddItems subscribes again if
		// the new page is full.
		ResultPanel.BottomReached -= ResultPanelOnBottomReached;
		Multiplayer.Instance.SearchRoomListed += AppendItems;
		Multiplayer.Instance.RoomSearch(_lastSearchText, ResultTable.transform.childCount);
	}

	public override void Hide() {
		BottomItemLoader.Enabled = false;
		base.Hide();
	}
}
