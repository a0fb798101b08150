/*
 * Saved-games window. Each time it is enabled it destroys the old rows and rebuilds one
 * SavedGameListItem per saved game in a coroutine, sharing a screenshot cache that lives as long
 * as the window. Every exit, whether back, Escape, new game, row click, delete or upload, goes
 * through OnClosed, which disables the window and then raises Closed. SelectedItem tells the
 * listener which row a load, delete or upload concerns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;

public class SinglePlayerWnd : MonoBehaviour
{
    public enum Result
    {
        Cancel,
        NewGame,
        LoadLevel,
        DeleteGame,
        UploadOnline
    }

    [SerializeField]
    private ListItem _listItem;

    [SerializeField]
    private UIScrollViewAdv _savedGamesScrollView;
    [SerializeField]
    private UITablePositioned _savedGamesUITable;

    [SerializeField]
    private UIButtonAdv _backButton;
    [SerializeField]
    private UIButtonAdv _newGameButton;

    [SerializeField]
    private UIButtonAdv _moveLeftButton;
    [SerializeField]
    private UIButtonAdv _moveRightButton;

    [SerializeField]
    private UILabel _title;

    public event Action<Result> Closed;

    public bool Enabled
    {
        get
        {
            return gameObject.activeSelf;
        }
        set
        {
            // Escape is bound and unbound only here, so showing the window through this property
            // keeps exactly one Escape subscription.
            gameObject.SetActive(value);

            if (value)
            {
                PlayerInput.Instance.EscapePressed += CancelButtonOnClick;
            }
            else
            {
                PlayerInput.Instance.EscapePressed -= CancelButtonOnClick;
            }
        }
    }

    private List<SavedGame> _savedGames;
    public ListItem SelectedItem { get; private set; }

    private readonly Dictionary<string, Texture2D> _mapScreenshotCache = new Dictionary<string, Texture2D>();

    private void Awake()
    {
        _backButton.GetComponentInChildren<UILabel>().text = Language.Get("SinglePlayerWnd_BACK");
        _newGameButton.GetComponentInChildren<UILabel>().text = Language.Get("SinglePlayerWnd_CREATE");
        _title.text = Language.Get("SinglePlayerWnd_TITLE");

        _newGameButton.Clicked += NewGameButtonOnClick;
        _backButton.Clicked += CancelButtonOnClick;


        var panel = _savedGamesScrollView.GetComponent<UIPanel>();
        // Clip width is the screen width in UIRoot units, using integer arithmetic: a 1920x1080
        // screen with manualHeight 720 gives 1920*720/1080 = 1280.
        panel.baseClipRegion = new Vector4(0f, 0f, Screen.width * NGUITools.FindActive<UIRoot>()[0].manualHeight / Screen.height, panel.baseClipRegion.w);
    
        Destroy(_moveLeftButton.gameObject);
        Destroy(_moveRightButton.gameObject);
    }

    private void OnEnable()
    {
        Init();
    }
    private IEnumerator AddItems()
    {
        _savedGamesScrollView.currentMomentum = Vector3.zero;
        _savedGames = FileHelper.Instance.GetSavedGames(false);
        int i = 0;
        foreach (var savedGame in _savedGames)
        {
            SavedGameListItem listItem =
              NGUITools.AddChild(_savedGamesUITable.gameObject, _listItem.gameObject).GetComponent<SavedGameListItem>();
            // Zero-padded indexes give the rows names that sort in list order.
            listItem.name = (i++).ToString("00000");
            listItem.Init(savedGame, _mapScreenshotCache);
            listItem.DragScrollView.scrollView = _savedGamesScrollView;
            listItem.OnClick += ListItemOnOnClick;
            listItem.OnDeleteClick += OnListItemOnDeleteClick;
            listItem.OnUploadOnlineButtonClick += OnUploadOnlineButtonClick;
            // Replaces the raw enum text that Init set with a localized label. Every type other
            // than Creative shows the Survival text.
            listItem.GameTypeLbl.text = Language.Get(savedGame.GameType == GameType.Creative ? "NewGameWnd_CREATIVE" : "NewGameWnd_SURVIVAL");
        }
        // Rows destroyed by ClearItems are only removed after the update, so waiting lets
        // Reposition see just the new rows.
        yield return new WaitForEndOfFrame();
        _savedGamesUITable.Reposition();
        
        // With exactly one save the view is reset. With any other count, after one more frame, a
        // tiny scroll is applied.
        if (_savedGames.Count == 1)
        {
            _savedGamesScrollView.ResetPosition();
        }
        else
        {
            yield return new WaitForEndOfFrame();

            _savedGamesScrollView.Scroll(-0.0005f);
        }
    }

    private void OnListItemOnDeleteClick(SavedGameListItem savedGameListItem)
    {
        SelectedItem = savedGameListItem;
        OnClosed(Result.DeleteGame);
    }

    private void OnUploadOnlineButtonClick(SavedGameListItem savedGameListItem)
    {
        SelectedItem = savedGameListItem;
        OnClosed(Result.UploadOnline);
    }

    private void ClearItems()
    {
        foreach (ListItem item in _savedGamesUITable.GetComponentsInChildren<ListItem>())
        {
            Destroy(item.gameObject);
        }
    }

    private void Init()
    {
        ClearItems();
        StartCoroutine(AddItems());
    }

    private void CancelButtonOnClick()
    {
        OnClosed(Result.Cancel);
    }

    private void ListItemOnOnClick(ListItem item)
    {
        // The row text holds the saved game name that Init set, and it becomes Globals.WorldName.
        SelectedItem = item;
        Globals.WorldName = item.Text;
        OnClosed(Result.LoadLevel);
    }

    private void NewGameButtonOnClick()
    {
        OnClosed(Result.NewGame);
    }

    protected virtual void OnClosed(Result result)
    {
        // Disabling first also unbinds Escape, so a listener that reopens the window gets a fresh
        // binding.
        Enabled = false;

        if (Closed != null)
        {
            Closed(result);
        }
    }
}
