using System.Collections.Generic;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;
using Application = UnityEngine.Application;

/// <summary>
/// Input window that allows entering a room name
/// Also allows entering a password for a room, which does not want in public,
/// Allows to see a saved game
/// </summary>
public class CreateRoomWnd : InputWnd
{
    public ListItem ListItem;
    public UIInput PasswordInput;
    public UIButtonAdv SelectRoomBtn;
    public GameObject SavedGamesList;
    public UITablePositioned SavedGamesTable;
    public UIToggle ReadOnlyChkBx;
    public UIButtonAdv SavedGamesCancelButton;
    private List<SavedGame> _savedGames;
    private UIPanel _savedGamesUIPanel;
    private UIScrollBar _uiScrollBar;

    public string Password { get { return PasswordInput.value; } }
    public bool IsReadOnly { get { return ReadOnlyChkBx.value; } }

    /// <summary>
    /// The first item matching SelectedItemGame, picked again each time Show rebuilds the list,
    /// or the item clicked since.
    /// </summary>
    public ListItem SelectedItem { get; private set; }

    /// <summary>
    /// Gets or sets the selected item game.
    /// </summary>
    public static SavedGame SelectedItemGame { get; set; }

    /// <summary>
    /// Awakes this instance, sets the localized labels and lays out the saved games list
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        SelectRoomBtn.Clicked += SelectRoomBtnOnClick;
        SavedGamesCancelButton.Clicked += SavedGamesCancelButtonOnClick;

        // ReSharper disable once PossibleNullReferenceException
        transform.FindChild("_WindowLabel").GetComponentInChildren<UILabel>().text =
            Language.Get("CreateRoomWnd_CREATE_ROOM");
        CancelButton.Label.text = Language.Get("CreateRoomWnd_BACK");
        SavedGamesCancelButton.Label.text = Language.Get("Common_CANCEL");
        OkButton.Label.text = Language.Get("CreateRoomWnd_START");
        ReadOnlyChkBx.GetComponentInChildren<UILabel>().text = Language.Get("MultiPlayerWnd_READONLY");
        PasswordInput.label.text = Language.Get("CreateRoomWnd_ENTER_ROOM_PASS");
        Input.label.text = Language.Get("CreateRoomWnd_ENTER_ROOM_NAME");

        if (ChangeSize)
        {
            if (DeviceInfo.IsTablet || DeviceInfo.IsDesktop)
            {
                transform.localScale = Vector3.one * 0.5f;
            }
        }
       
        BoxCollider savedGamesCollider = SavedGamesList.transform.FindChild("Background").GetComponent<BoxCollider>();
        Vector3 size = savedGamesCollider.size;
        // The control height is the cancel sprite height plus the anchor offset converted to local
        // units; dividing by the window scale undoes the tablet halving.
        float guiControlsHeight = SavedGamesCancelButton.GetComponentInChildren<UISprite>().height + SavedGamesCancelButton.GetComponent<UIAnchor>().relativeOffset.y*Tools.NGUIScreenResolution.y/transform.localScale.y;
        float screenHeight = Tools.NGUIScreenResolution.y / transform.localScale.y;
        // The list gets the screen height minus the controls, the label and two big margins.
        float height = screenHeight - guiControlsHeight - Label.height - Tools.BigMargin * 2;
        savedGamesCollider.size = new Vector3(size.x, height , size.z);
        _savedGamesUIPanel = SavedGamesList.GetComponentInChildren<UIPanel>();
        float labelHeight = Label.height;
        // The clip region is centred below the panel origin and spans the full list height.
        _savedGamesUIPanel.baseClipRegion = new Vector4(_savedGamesUIPanel.baseClipRegion.x, -height*0.5f,_savedGamesUIPanel.baseClipRegion.z, height);
        SavedGamesTable.transform.localPosition = new Vector2(SavedGamesTable.transform.localPosition.x, height * 0.5f);
        Vector3 pos = SavedGamesList.transform.localPosition;
        SavedGamesList.transform.localPosition = new Vector2(pos.x, Mathf.Abs(guiControlsHeight - labelHeight) * 0.5f);
        _uiScrollBar = SavedGamesList.GetComponentInChildren<UIScrollBar>();
        _uiScrollBar.cachedTransform.localPosition = new Vector2(_uiScrollBar.cachedTransform.localPosition.x, height * 0.5f);
        _uiScrollBar.backgroundWidget.SetVector2Scale(_uiScrollBar.backgroundWidget.width, height);
        _uiScrollBar.foregroundWidget.SetVector2Scale(_uiScrollBar.foregroundWidget.width, height);
    }

    /// <summary>
    /// Adds saved games to table
    /// </summary>
    private void AddItems()
    {
        // Destroy is deferred to the end of the frame, so the removed children remain during this
        // loop and Reposition.
        for (int index = 0; index < SavedGamesTable.transform.childCount; index++)
        {
            Transform child = SavedGamesTable.transform.GetChild(index);
            Destroy(child.gameObject);
        }
        SelectedItem = null;
        if (_savedGames == null || _savedGames.Count == 0) return;
        int id = 0;
        for (int i = 0; i < _savedGames.Count; i++)
        {
            SavedGame savedGame = _savedGames[i];
            ListItem item = NGUITools.AddChild(SavedGamesTable.gameObject, ListItem.gameObject).GetComponent<ListItem>();
            // Zero-padded names such as 00003 keep the table's name order equal to list order.
            item.name = (id++).ToString("00000");
            item.Text = savedGame.GameName;
            item.SetValue(savedGame);
            item.OnClick += ListItemOnOnClick;
            if (SelectedItem == null)
            {
                // With no stored game, the first item becomes the selection.
                if (SelectedItemGame == null || SelectedItemGame.Equals(savedGame))
                {
                    SelectedItem = item;
                    SelectRoomBtn.Label.text = item.Text;
                }
            }
        }
        SavedGamesTable.Reposition();
    }
    
    /// <summary>
    /// Selects the room button on click event.
    /// Hides input controls and shows saved games list
    /// </summary>
    private void SelectRoomBtnOnClick()
    {
        SetControlsState(false);
        Label.text = Language.Get("CreateRoomWnd_SELECT_SAVED_ROOM");
    }

    /// <summary>
    /// Lists the item on on click.
    /// </summary>
    /// <param name="selectedItem">The selected item.</param>
    private void ListItemOnOnClick(ListItem selectedItem)
    {
        SetControlsState(true);
        Label.text = Language.Get("CreateRoomWnd_CREATE_ROOM");
        SelectedItem = selectedItem;
        SelectRoomBtn.Label.text = selectedItem.Text;
    }

    /// <summary>
    /// Saveds the games cancel button on click.
    /// </summary>
    private void SavedGamesCancelButtonOnClick()
    {
        SetControlsState(true);
        Label.text = Language.Get("CreateRoomWnd_CREATE_ROOM");
    }

    /// <summary>
    /// Shows the dialog with the specified saved games.
    /// </summary>
    /// <param name="savedGames">The saved games.</param>
    public void Show(List<SavedGame> savedGames)
    {
        // The password is cleared on every show, but the name input is not.
        PasswordInput.value = string.Empty;
        _savedGames = savedGames;
        Show();
        // Must run after Show so the list starts hidden and the input controls visible.
        SetControlsState(true);
        AddItems();
        SetFocusOnInput(true);
    }

    /// <summary>
    /// Sets the controls active state.
    /// </summary>
    /// <param name="state">if set to <c>true</c> [state].</param>
    private void SetControlsState(bool state)
    {
        // The saved games list and the input controls are always shown in opposite states.
        SavedGamesList.gameObject.SetActive(!state);
        PasswordInput.gameObject.SetActive(state);
        SelectRoomBtn.gameObject.SetActive(state);
        OkButton.gameObject.SetActive(state);
        CancelButton.gameObject.SetActive(state);
        Input.gameObject.SetActive(state);
        SavedGamesTable.Reposition();
        Background.gameObject.SetActive(state);
        ReadOnlyChkBx.gameObject.SetActive(state);
    }
}
