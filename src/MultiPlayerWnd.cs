/*
 * Room browser with three lists of rooms: by player number, read-only, and by rating. Rooms arrive
 * from outside through PopulateRoomList, which picks the list from the RoomType. When any list
 * scrolls to its end, the window asks Multiplayer for more rooms of that type. The user's choice
 * is reported through Closed, and a picked room is also sent through RoomSelected. The Enabled
 * setter shows or hides the object and adds or removes the escape-key handler to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MultiPlayerWnd : MonoBehaviour
{
    public enum Result
    {
        Cancel,
        Upload,
        Search,
        Join
    }

    public UIButtonAdv CancelButton;
    public RoomListItem ListItem;
    public UIButtonAdv CreateRoomButton;
    public UIButtonAdv RefreshButton;
    public UIButtonAdv SearchButton;
    public List OnlineList;
    public List EntranceList;
    public List RatingList;

    public event Action<Result> Closed;
    public event Action<RoomPack> RoomSelected;

    /// <summary>
    /// Hiding removes the same escape handler that showing added, so escape only closes the window
    /// while it is shown.
    /// </summary>
    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set
        {
            gameObject.SetActive(value);
            // The tables are laid out again only after the object has been made active.
            if (value)
                Reposition();
            if (value)
                PlayerInput.Instance.EscapePressed += CancelButtonOnClick;
            else
                PlayerInput.Instance.EscapePressed -= CancelButtonOnClick;
        }
    }

    private void Awake()
    {
        CreateRoomButton.Clicked += UploadButtonOnClick;
        RefreshButton.Clicked += RefreshButtonButtonOnClick;
        SearchButton.Clicked += SearchButtonButtonOnClick;
        CancelButton.Clicked += CancelButtonOnClick;
        OnlineList.EndReached += OnEndReached;
        EntranceList.EndReached += OnEndReached;
        RatingList.EndReached += OnEndReached;

        CancelButton.Label.text = Language.Get("Common_CANCEL");
        CreateRoomButton.Label.text = Language.Get("MultiPlayerWnd_UPLOAD");
        RefreshButton.Label.text = Language.Get("MultiPlayerWnd_REFRESH");
        SearchButton.Label.text = Language.Get("MultiPlayerWnd_SEARCH");
        OnlineList.GetComponentInChildren<UILabel>().text = Language.Get("MultiPlayerWnd_ONLINE_USERS");
        EntranceList.GetComponentInChildren<UILabel>().text = Language.Get("MultiPlayerWnd_READONLY");
        RatingList.GetComponentInChildren<UILabel>().text = Language.Get("MultiPlayerWnd_RATING");
    }

    /// <summary>
    /// Upload reports its result but leaves the window shown and the escape handler attached.
    /// </summary>
    private void UploadButtonOnClick()
    {
        OnClosed(Result.Upload, disable: false);
    }

    private void RefreshButtonButtonOnClick()
    {
        Audio.PlayButtonClick();
        Refresh();
    }

    private void SearchButtonButtonOnClick()
    {
        OnClosed(Result.Search);
    }

    private void CancelButtonOnClick()
    {
        OnClosed(Result.Cancel);
    }

    public void PopulateRoomList(List<RoomPack> roomPack, RoomType type)
    {
        switch (type)
        {
            case RoomType.RoomsByPlayerNumber:
                OnlineList.AddItems(roomPack, ListItem, ListItemOnClick);
                break;
            case RoomType.RoomsReadOnly:
                EntranceList.AddItems(roomPack, ListItem, ListItemOnClick);
                break;
            case RoomType.RoomsByRating:
                RatingList.AddItems(roomPack, ListItem, ListItemOnClick);
                break;
        }
    }

    /// <summary>
    /// RoomSelected is raised before Closed(Join), so a Closed handler can count on the chosen room
    /// already being delivered.
    /// </summary>
    private void ListItemOnClick(ListItem item)
    {
        OnRoomSelected(item.GetValue<RoomPack>());
        OnClosed(Result.Join);
    }

    /// <summary>
    /// Forwards the list's current item count as ListRooms' second argument; Refresh passes 0 there
    /// right after clearing.
    /// </summary>
    private void OnEndReached(RoomType roomType, int itemCount)
    {
        Multiplayer.Instance.ListRooms(roomType, itemCount);
    }

    /// <summary>
    /// The window is hidden before Closed is raised, so handlers already see it inactive and the
    /// escape handler removed.
    /// </summary>
    private void OnClosed(Result result, bool disable = true)
    {
        if (disable)
            Enabled = false;

        if (Closed != null)
            Closed(result);
    }

    private void OnRoomSelected(RoomPack roomPack)
    {
        if (RoomSelected != null)
            RoomSelected(roomPack);
    }

    public void ClearLists()
    {
        OnlineList.Clear();
        EntranceList.Clear();
        RatingList.Clear();
    }

    /// <summary>
    /// The lists are cleared first, so rooms that PopulateRoomList adds afterwards start from empty
    /// lists rather than being appended to stale ones.
    /// </summary>
    public void Refresh()
    {
        ClearLists();
        Multiplayer.Instance.ListRooms(RoomType.RoomsByPlayerNumber, 0);
        Multiplayer.Instance.ListRooms(RoomType.RoomsReadOnly, 0);
        Multiplayer.Instance.ListRooms(RoomType.RoomsByRating, 0);
    }

    public void Reposition()
    {
        OnlineList.Table.Reposition();
        EntranceList.Table.Reposition();
        RatingList.Table.Reposition();
    }
}
