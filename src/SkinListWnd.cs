/*
 * Skin picker. Init sizes the background, the clip panel and the scrollbar to the screen height,
 * then adds one image row per skin, with the sprite and label both set to the skin's ToString
 * text. A row click stores the row in SelectedItem and raises Closed with SelectSkin. Cancel and
 * Escape disable the window and raise Cancel; only that path disables it here.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools;
using UnityEngine;

public class SkinListWnd : MonoBehaviour
{
	public enum Result
	{
		Cancel,
		SelectSkin
	}

	private const int SmallMargin = 5;

	public UISprite Background;
	public UIButtonAdv CancelButton;
	public ListImageItem ListItem;
	public UITablePositioned Table;

	private IEnumerable<Skin> _items;

	private UIPanel _uiPanel;
	private UIScrollBar _uiScrollBar;
	private UILabel _nameLabel;

	public event Action<Result> Closed;
	
	public bool Enabled {
		get {
			return gameObject.activeSelf;
		}
		set {
			gameObject.SetActive(value);

			if (value) {
				PlayerInput.Instance.EscapePressed += CancelButtonOnClick;
			} else {
				PlayerInput.Instance.EscapePressed -= CancelButtonOnClick;
			}
		}
	}

	public ListImageItem SelectedItem { get; set; }
	
	private void Awake()
	{
		CancelButton.Clicked += CancelButtonOnClick;
		_uiScrollBar = transform.GetComponentInChildren<UIScrollBar>();
		_uiPanel = Table.GetComponent<UIPanel>();
		// Any ListItem children already in the table are destroyed, so only rows added by AddItems
		// remain.
		foreach (ListItem item in Table.GetComponentsInChildren<ListItem>())
		{
			Destroy(item.gameObject);
		}
		CancelButton.GetComponentInChildren<UILabel>().text = Language.Get("Common_CANCEL");
		_nameLabel = gameObject.GetComponentInChildren<UILabel>();
		_nameLabel.text = Language.Get("OptionsWnd_SKIN");
	}

	private void AddItems()
	{
		int index = 0;
		foreach (Skin s in _items) {
			string name = s.ToString();
			ListImageItem listSkin =
			NGUITools.AddChild(transform.parent.gameObject, ListItem.gameObject).GetComponent<ListImageItem>();
			listSkin.Sprite = name;
			listSkin.Text = name;
			listSkin.name = (index++).ToString("0000");
			listSkin.SetValue(s);
			listSkin.transform.parent = Table.transform;
			listSkin.transform.localScale = Vector3.one;
			listSkin.transform.localPosition = Vector3.zero;
			listSkin.OnClick += ListItemOnOnClick;
		}
		Table.Reposition();
	}

	private void CancelButtonOnClick()
	{
		Enabled = false;
		OnClosed(Result.Cancel);
	}

	public void Init(IEnumerable<Skin> skins)
	{
		// At half scale the height below is divided by 0.5, so it is doubled in local units.
		if (DeviceInfo.IsTablet || DeviceInfo.IsDesktop)
		{
		    transform.localScale = Vector3.one * 0.5f;
		}	
		_items = skins;
		Vector2 bg = Background.GetVector2Scale();
		float height = Tools.NGUIScreenResolution.y / transform.localScale.y;
		Background.SetVector2Scale(bg.x, height);
		
		float labelHeight = _nameLabel.height;
		float buttonHeight = CancelButton.GetComponentInChildren<UISprite>().height;
		// Panel height is what remains of the screen height after the label, its anchor offset,
		// the button, its anchor offset and 10 units. For example, height 720, label 40, button 60
		// and offsets of ±0.05 give 720-40-36-60-36-10 = 538.
		float panelHeight = height - labelHeight - Mathf.Abs(_nameLabel.GetComponent<UIAnchor>().relativeOffset.y) * height
			- buttonHeight - CancelButton.GetComponent<UIAnchor>().relativeOffset.y * height - 10;
		
		// The panel sits on the table object, so its clip spans -panelHeight to 0 locally. Raising
		// the table by half that height centers the visible strip while rows start at its top
		// edge.
		_uiPanel.baseClipRegion = new Vector4(_uiPanel.baseClipRegion.x , -panelHeight * .5f , _uiPanel.baseClipRegion.z, panelHeight);
		Table.transform.localPosition = new Vector2(Table.transform.localPosition.x, panelHeight * .5f);
		Transform sc = transform.FindChild("Scrollbar");
		Vector3 sLocation = sc.transform.localPosition;
		sc.transform.localPosition = new Vector2(sLocation.x, Mathf.Abs(buttonHeight - labelHeight) * .5f);

        _uiScrollBar.cachedTransform.localPosition = new Vector2(_uiScrollBar.cachedTransform.localPosition.x,
                                                                panelHeight * .5f);
        // Both scrollbar widgets are sized to the panel height.
        _uiScrollBar.backgroundWidget.SetVector2Scale(_uiScrollBar.backgroundWidget.width, panelHeight);
        _uiScrollBar.foregroundWidget.SetVector2Scale(_uiScrollBar.foregroundWidget.width, panelHeight);

        AddItems();
	}

	private void ListItemOnOnClick(ListItem item)
	{
		SelectedItem = (ListImageItem)item;
		OnClosed(Result.SelectSkin);
	}

	private void OnClosed(Result result)
	{
		Audio.PlayButtonClick();
		Action<Result> handler = Closed;
		if (handler != null) handler(result);
	}
}
