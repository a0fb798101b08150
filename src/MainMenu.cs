/*
 * Runs the main menu scene: Awake and Start wire the main buttons, the language list and the fade
 * overlay. From there the player is led through the single-player flow (new, load, delete or
 * upload a world) and the multiplayer flow (name entry, connect, version check, login, room list,
 * search, create, join). Each dialog window is created lazily by its property on first use and
 * reports back through Closed events. Handlers attach just before a window is shown and detach
 * themselves when it closes, so the shared message, dialog and input windows only notify whoever
 * is currently waiting on them. Multiplayer traffic arrives as events from the Multiplayer
 * singleton, which ShowMultiplayerWindow attaches and MultiplayerUnsubscribe detaches. Every path
 * into a game ends in LoadGameLevel, which puts the chosen SavedGame and mode into Globals and
 * loads the next scene asynchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Enums;
using Assets.Scripts.Tools;
using Assets.Scripts.Tools.FileProcessing;
using Assets.Scripts.Tools.FileProcessing.Streams;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
  /// <summary>
  /// Colour tween for the dimming overlay behind windows. Awake copies its original from/to
  /// colours, and SetFadeSpriteState swaps them to fade in or out. Clicks on its object raise
  /// FadeClicked.
  /// </summary>
  public TweenColor FadeSprite;
  public UIButtonAdv MultiPlayerButton;
  public UIButtonAdv SinglePlayerButton;
  public UIButtonAdv OptionsButton;
  public UIButtonAdv MoreButton;
  [SerializeField]
  private UIButtonAdv _helpButton;
  [SerializeField]
  private UIButtonAdv _rateUsButton;
  [SerializeField]
  private UIPopupList _languageList;
  public InputWnd InputWndPrefab;
  public ProgressBar ProgressBarPrefab;
  public Loader LoaderPrefab;
  public UISprite LogoSprite;
  public UIAnchor MainButtonsAnchor;
  public UILabel VersionLabel;
  public CreateRoomWnd CreateRoomWndPrefab;
  public MultiPlayerWnd MultiPlayerWndPrefab;
  public NewGameWnd NewGameWndPrefab;
  public SinglePlayerWnd SinglePlayerWndPrefab;
  public MessageWnd MessageWndPrefab;
  public DialogWnd DialogWndPrefab;
  public SearchWnd SearchWndPrefab;
  public OptionsWnd OptionsWndPrefab;
  public PromoButtons PromoButtonsPrefab;
  public UIButton QuitButtonPrefab;
  public OnlineHelpWnd OnlineHelpWndPrefab;
  /// <summary>
  /// Starts as the tween's original target colour. Every SetFadeSpriteState call overwrites its
  /// alpha, so it holds the alpha of the most recent fade.
  /// </summary>
  private Color _fadeTo;
  /// <summary>
  /// The tween's original start colour. It is assigned only in Awake and is the resting end of
  /// every fade.
  /// </summary>
  private Color _fadeFrom;
  /// <summary>
  /// The room picked from the room list or search results. JoinRoom reads it, and
  /// MultiplayerOnUserJoinedRoom does nothing while it is null.
  /// </summary>
  private RoomPack _roomPack;
  /// <summary>
  /// Percentage that ShowProgress pushes to the bar. It runs 0–30 while a map downloads (value ×
  /// 0.3) and rises in steps of 10 up to 50 while it decompresses. The error handlers reset it to
  /// 0.
  /// </summary>
  private int _loadingProgress;
  /// <summary>
  /// Status text that ShowProgress shows next to _loadingProgress. The download, decompress and
  /// load steps each replace it.
  /// </summary>
  private string _loadingText;
  private SinglePlayerWnd _singlePlayerWnd;
  private NewGameWnd _newGameWnd;
  private OnlineHelpWnd _onlineHelpWnd;
  private MultiPlayerWnd _multiPlayerWnd;
  private CreateRoomWnd _createRoomWnd;
  private InputWnd _inputWnd;
  private MessageWnd _messageWnd;
  private DialogWnd _dialogWnd;
  private SearchWnd _searchWnd;
  private OptionsWnd _optionsWnd;
  public HelpWnd HelpWndPrefab;
  private Loader _loader;
  private ProgressBar _progressBar;
  /// <summary>
  /// Continuation that RateUs runs, either at once or after the rate dialog closes. Both main play
  /// buttons set it before calling RateUs, so it is never null when RateUs runs.
  /// </summary>
  private Action _rateUsNextAction;

  /// <summary>
  /// Static, so subscribers are attached to the type rather than to this menu instance.
  /// OnFadeClicked raises it whenever the overlay is clicked.
  /// </summary>
  public static event Action FadeClicked;

  /// <summary>
  /// The world that LoadGameLevel will hand to Globals. It is null while a multiplayer map is
  /// downloading, and LoadMultiplayerMap polls until the decompress step fills it.
  /// </summary>
  private SavedGame SavedGame { get; set; }

  /// <summary>
  /// Created on first access, parented next to this menu at unit scale, and subscribed to Closed
  /// only at creation. Later reads return the cached window, so the handler is attached once per
  /// instance.
  /// </summary>
  private SinglePlayerWnd SinglePlayerWnd
  {
    get
    {
      if (this._singlePlayerWnd == null)
      {
        this._singlePlayerWnd = (SinglePlayerWnd) UnityEngine.Object.Instantiate(this.SinglePlayerWndPrefab);
        this._singlePlayerWnd.transform.parent = this.transform.parent;
        this._singlePlayerWnd.transform.localScale = Vector3.one;
        this._singlePlayerWnd.Closed += new Action<SinglePlayerWnd.Result>(this.SinglePlayerWndOnClosed);
      }
      return this._singlePlayerWnd;
    }
  }

  private NewGameWnd NewGameWnd
  {
    get
    {
      if (this._newGameWnd == null)
      {
        // NGUITools.AddChild puts the window under this menu's parent, the same place the
        // Instantiate-based windows are moved to by hand.
        this._newGameWnd = NGUITools.AddChild(this.transform.parent.gameObject, this.NewGameWndPrefab.gameObject).GetComponent<NewGameWnd>();
        this._newGameWnd.Closed += new Action<DefaultWnd.Result, string>(this.NewGameWndOnClosed);
      }
      return this._newGameWnd;
    }
  }

  public OnlineHelpWnd OnlineHelpWnd
  {
    get
    {
      if (this._onlineHelpWnd != null)
        return this._onlineHelpWnd;
      // Unlike most windows here, this one becomes a child of the menu object itself, not of its
      // parent.
      this._onlineHelpWnd = NGUITools.AddChild(this.gameObject, this.OnlineHelpWndPrefab.gameObject).GetComponent<OnlineHelpWnd>();
      this._onlineHelpWnd.Closed += new Action(this.OnlineHelpWndOnClosed);
      return this._onlineHelpWnd;
    }
  }

  private MultiPlayerWnd MultiPlayerWnd
  {
    get
    {
      if (this._multiPlayerWnd == null)
      {
        this._multiPlayerWnd = (MultiPlayerWnd) UnityEngine.Object.Instantiate(this.MultiPlayerWndPrefab);
        this._multiPlayerWnd.transform.parent = this.transform.parent;
        this._multiPlayerWnd.transform.localScale = Vector3.one;
        this._multiPlayerWnd.Closed += new Action<MultiPlayerWnd.Result>(this.MultiPlayerWndOnClosed);
        // A pick in the room list goes straight to MultiPlayerWndOnRoomSelected, which either asks
        // for a password or joins.
        this._multiPlayerWnd.RoomSelected += new Action<RoomPack>(this.MultiPlayerWndOnRoomSelected);
      }
      return this._multiPlayerWnd;
    }
  }

  private CreateRoomWnd CreateRoomWnd
  {
    get
    {
      if (this._createRoomWnd == null)
      {
        this._createRoomWnd = NGUITools.AddChild(this.transform.parent.gameObject, this.CreateRoomWndPrefab.gameObject).GetComponent<CreateRoomWnd>();
        this._createRoomWnd.Closed += new Action<DefaultWnd.Result, string>(this.CreateRoomWndOnClosed);
      }
      return this._createRoomWnd;
    }
  }

  /// <summary>
  /// No Closed handler is attached here. The player-name and password flows each attach their own
  /// handler and detach it when the window closes.
  /// </summary>
  private InputWnd InputWnd
  {
    get
    {
      if (this._inputWnd == null)
      {
        this._inputWnd = (InputWnd) UnityEngine.Object.Instantiate(this.InputWndPrefab);
        this._inputWnd.transform.parent = this.transform.parent;
        this._inputWnd.transform.localScale = Vector3.one;
        this._inputWnd.transform.localPosition = Vector3.one;
      }
      return this._inputWnd;
    }
  }

  private MessageWnd MessageWnd
  {
    get
    {
      if (this._messageWnd == null)
        this._messageWnd = NGUITools.AddChild(this.gameObject, this.MessageWndPrefab.gameObject).GetComponent<MessageWnd>();
      return this._messageWnd;
    }
  }

  private DialogWnd DialogWnd
  {
    get
    {
      if (this._dialogWnd == null)
      {
        // One dialog is shared by the overwrite, delete, quit, update and rate prompts, each with
        // its own self-removing Closed handler.
        this._dialogWnd = (DialogWnd) UnityEngine.Object.Instantiate(this.DialogWndPrefab);
        this._dialogWnd.transform.parent = this.transform.parent;
        this._dialogWnd.transform.localScale = Vector3.one;
      }
      return this._dialogWnd;
    }
  }

  public SearchWnd SearchWnd
  {
    get
    {
      if (this._searchWnd == null)
      {
        this._searchWnd = (SearchWnd) UnityEngine.Object.Instantiate(this.SearchWndPrefab);
        this._searchWnd.transform.parent = this.transform.parent;
        this._searchWnd.transform.localScale = Vector3.one;
        // Search results use the same handler as the room list, so joining from a search behaves
        // exactly like joining from the list.
        this._searchWnd.ItemSelected += new Action<RoomPack>(this.MultiPlayerWndOnRoomSelected);
        this._searchWnd.Closed += new Action<DefaultWnd.Result, string>(this.SearchWndOnClosed);
      }
      return this._searchWnd;
    }
  }

  public OptionsWnd OptionsWnd
  {
    get
    {
      if (this._optionsWnd == null)
      {
        this._optionsWnd = (OptionsWnd) UnityEngine.Object.Instantiate(this.OptionsWndPrefab);
        this._optionsWnd.transform.parent = this.transform.parent;
        this._optionsWnd.transform.localScale = Vector3.one;
        this._optionsWnd.Closed += new Action(this.OptionsWndOnClosed);
        // Two handlers run on close: the main buttons come back, and then Audio.PlaySounds is
        // called.
        this._optionsWnd.Closed += new Action(Audio.PlaySounds);
      }
      return this._optionsWnd;
    }
  }

  public Loader Loader
  {
    get
    {
      if (this._loader == null)
        this._loader = NGUITools.AddChild(this.gameObject, this.LoaderPrefab.gameObject).GetComponent<Loader>();
      return this._loader;
    }
  }

  /// <summary>
  /// Resets global runtime state before the menu is used: time scale 1, a 60 fps target, network
  /// timeouts of 5, and single-player mode flags off. It then localises labels, logs the language
  /// to Flurry and wires every button.
  /// </summary>
  private void Awake()
  {
    Time.timeScale = 1f;
    Application.targetFrameRate = 60;
    this.LogoSprite.gameObject.SetActive(true);
    this.MainButtonsAnchor.gameObject.SetActive(true);
    this.InitLocalization();
    // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays lit while the menu is open.
    Screen.sleepTimeout = -1;
    Flurry.StartSession();
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add("SystemLanguage", Language.CurrentLanguage.ToString());
    Flurry.LogEventWithParameters("Localization", parameters);
    NetworkWorker.PingTimeout = 5;
    NetworkWorker.ConnectTimeout = 5;
    Globals.IsGameMode = false;
    // Copies the tween colours before the first SetFadeSpriteState call, because that method
    // overwrites FadeSprite.to and from. Every later fade is rebuilt from these copies.
    this._fadeTo = this.FadeSprite.to;
    this._fadeFrom = this.FadeSprite.from;
    this.SetFadeSpriteState(false, 0.4f, null);
    // The progress bar is a singleton that may already exist. A new one is made only when none
    // exists, because Start reads ProgressBar.Instance and would fail on null.
    if (ProgressBar.Instance == null)
      UnityEngine.Object.Instantiate(this.ProgressBarPrefab);
    this.SinglePlayerButton.Clicked += new Action(this.SinglePlayerButtonOnClick);
    this.MultiPlayerButton.Clicked += new Action(this.MultiPlayerButtonOnClick);
    this.OptionsButton.Clicked += new Action(this.OptionsButtonOnClick);
    this.MoreButton.Clicked += new Action(this.MoreButtonOnClick);
    this._helpButton.Clicked += new Action(this.HelpButtonOnClick);
    this._rateUsButton.Clicked += new Action(this.RateUsButtonOnClick);
    this._languageList.value = Language.CurrentLanguage.ToString();
    // Attached after the value was set, so the assignment on the line above cannot call the
    // handler.
    EventDelegate.Add(this._languageList.onChange, new EventDelegate.Callback(this.LanguageListValueOnChange));
    // Frees managed memory and unreferenced assets before the menu starts running.
    GC.Collect();
    Resources.UnloadUnusedAssets();
    UIEventListener.Get(this.FadeSprite.gameObject).onClick += (UIEventListener.VoidDelegate) (gO => this.FadeOnClick());
    Globals.IsMultiplayerMode = false;
    OptionsStorage.LoadPlayerName();
    // The agent object is loaded from Resources only when none with that name is already in the
    // scene, so re-entering the menu does not create duplicates.
    if (GameObject.Find("MmediaAdAgent") == null)
      UnityEngine.Object.Instantiate(Resources.Load("MmediaAdAgent"));
    MmediaAd.Instance().LoadInterstitialAd(false);
  }

  /// <summary>
  /// Called from Awake and again after every language switch, so all main-menu labels follow the
  /// current language.
  /// </summary>
  private void InitLocalization()
  {
    this.SinglePlayerButton.Label.text = Language.Get("MainMenu_SINGLEPLAYER");
    this.MultiPlayerButton.Label.text = Language.Get("MainMenu_MULTIPLAYER");
    this.OptionsButton.Label.text = Language.Get("MainMenu_OPTIONS");
    this.MoreButton.Label.text = Language.Get("MainMenu_MORE");
    this._helpButton.Label.text = Language.Get("OptionsWnd_HELP");
    this._rateUsButton.Label.text = Language.Get("MainMenu_RATE");
    this.VersionLabel.text = string.Format("{0} {1} ", Language.Get("MainMenu_VERSION"), "2.0");
    // On a first Awake this runs before the progress bar is instantiated, so the bar may not exist
    // yet. It is only relocalised when it does.
    if (!(ProgressBar.Instance != null))
      return;
    ProgressBar.Instance.InitLocalization();
  }

  private void LanguageListValueOnChange()
  {
    // Choosing the language that is already active returns early, so labels are refreshed only on
    // a real change.
    LanguageCode languageEnum = LocalizationSettings.GetLanguageEnum(UIPopupList.current.value);
    if (languageEnum == Language.CurrentLanguage)
      return;
    Language.SwitchLanguage(languageEnum);
    this.InitLocalization();
  }

  private static void OnFadeClicked()
  {
    // With no subscribers the event is null, and invoking it would throw.
    if (MainMenu.FadeClicked == null)
      return;
    MainMenu.FadeClicked();
  }

  private void FadeOnClick()
  {
    MainMenu.OnFadeClicked();
  }

  /// <summary>
  /// Start runs after every Awake, so the progress bar created there is available here. The bar is
  /// hidden until a load begins.
  /// </summary>
  private void Start()
  {
    this._progressBar = ProgressBar.Instance;
    this._progressBar.Enabled = false;
    this._progressBar.CancelButtonClicked += new Action(this.ProgressBarOnCancelButtonClicked);
    this.MainButtonsAnchor.relativeOffset = new Vector2(0.0f, 0.1f);
    // Showing the main buttons also fades the overlay out and attaches the Escape handler.
    this.SetMainButtonsState(true);
  }

  /// <summary>
  /// Detaches from objects that outlive or outrank this menu, so their events do not call into a
  /// destroyed component. The multiplayer window's own handlers are removed first.
  /// </summary>
  private void OnDestroy()
  {
    if (this._multiPlayerWnd != null)
    {
      this._multiPlayerWnd.Closed -= new Action<MultiPlayerWnd.Result>(this.MultiPlayerWndOnClosed);
      this._multiPlayerWnd.RoomSelected -= new Action<RoomPack>(this.MultiPlayerWndOnRoomSelected);
    }
    this.MultiplayerUnsubscribe();
    this._progressBar.CancelButtonClicked -= new Action(this.ProgressBarOnCancelButtonClicked);
  }

  /// <summary>
  /// The left button confirms a world name, which must pass, in order, the non-empty, ASCII and
  /// IsAllowedName checks. Each failure shows an error, and closing it reopens the new-game window.
  /// A valid name sets the globals and either asks to overwrite an existing save or starts
  /// NewGameCoroutine.
  /// </summary>
  private void NewGameWndOnClosed(DefaultWnd.Result result, string worldName)
  {
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        // Trimming first means a name such as "   " fails the empty check instead of creating a
        // blank-named world.
        worldName = worldName.Trim();
        if (string.IsNullOrEmpty(worldName))
        {
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedNewWorldNameMessageWndOnClosed);
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.PleaseEnterWorldName);
          break;
        }
        else if (!worldName.IsASCIIString())
        {
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedNewWorldNameMessageWndOnClosed);
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.EnglishOnly);
          break;
        }
        else if (!worldName.IsAllowedName())
        {
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedNewWorldNameMessageWndOnClosed);
          // This message is shown 0.1 s later through DelayedStart, while the reopen handler is
          // attached now, so it is in place before the message can close.
          this.DelayedStart(() => this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.SpecialCharacter), 0.1f);
          break;
        }
        else
        {
          Globals.GameType = this.NewGameWnd.GameType;
          Globals.MapType = this.NewGameWnd.Map;
          Globals.WorldName = worldName;
          // The save location is built from Constants.SavePathMap with the persistent data path
          // and the trimmed name. Two worlds with the same name therefore map to the same folder.
          this.SavedGame = new SavedGame(string.Format(Constants.SavePathMap, OptionsStorage.PersistentDataPath, worldName), worldName);
          if (this.SavedGame.Exists)
          {
            // The single-player window is disabled while the overwrite question is open. Either
            // answer re-enables it or starts the new game.
            this.SinglePlayerWnd.Enabled = false;
            this.DialogWnd.Closed += new Action<DefaultWnd.Result>(this.OverwriteRoomDialogWndClosed);
            this.DialogWnd.Show(LangResources.Messages.OverwriteRoom, string.Format(LangResources.Messages.OverwriteRoomConfirm, worldName));
            break;
          }
          else
          {
            this.StartCoroutine(this.NewGameCoroutine());
            break;
          }
        }
      case DefaultWnd.Result.RightButton:
        this.SinglePlayerWnd.Enabled = true;
        break;
    }
  }

  /// <summary>
  /// Detaches first, then reopens the new-game window with the same arguments as the NewGame case,
  /// so the player can try another name.
  /// </summary>
  private void NotAllowedNewWorldNameMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.NotAllowedNewWorldNameMessageWndOnClosed);
    this.NewGameWnd.Show(Language.Get("MainMenu_NEWGAME"), Language.Get("MainMenu_WORLDNAME"), LangResources.Messages.EnterWorldName, false, LangResources.Windows.Ok, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, true, false, false);
  }

  private void NotAllowedUploadWorldNameMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.NotAllowedUploadWorldNameMessageWndOnClosed);
    this.ShowCreateRoomWnd();
  }

  private void NotAllowedSearchWorldNameMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.NotAllowedSearchWorldNameMessageWndOnClosed);
    this.SearchWnd.Show(LangResources.Windows.Search, null, Language.Get("MainMenu_ROOMNAME"), false, LangResources.Windows.Search, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, true, false, false);
    this.SearchWnd.ClearLists();
  }

  /// <summary>
  /// Yes deletes the old save before NewGameCoroutine writes the new world into the same path. No
  /// returns to the single-player window. Any other result throws.
  /// </summary>
  private void OverwriteRoomDialogWndClosed(DefaultWnd.Result result)
  {
    this.DialogWnd.Closed -= new Action<DefaultWnd.Result>(this.OverwriteRoomDialogWndClosed);
    Audio.PlayButtonClick();
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        this.SavedGame.Delete();
        this.StartCoroutine(this.NewGameCoroutine());
        break;
      case DefaultWnd.Result.RightButton:
        this.SinglePlayerWnd.Enabled = true;
        break;
      default:
        throw new ArgumentOutOfRangeException("result");
    }
  }

  /// <summary>
  /// The main buttons are hidden and the overlay dimmed first. The single-player window then opens
  /// through _rateUsNextAction, either at once or after the rate prompt.
  /// </summary>
  private void SinglePlayerButtonOnClick()
  {
    Audio.PlayButtonClick();
    this.SetMainButtonsState(false);
    this.SetFadeSpriteState(true, 0.4f, null);
    this._rateUsNextAction = () => this.SinglePlayerWnd.Enabled = true;
    this.RateUs();
  }

  /// <summary>
  /// Dispatches the single-player window's result. LoadLevel loads the selected save behind a fully
  /// opaque fade. DeleteGame asks for confirmation. UploadOnline stores the save in
  /// CreateRoomWnd.SelectedItemGame and enters the multiplayer flow.
  /// </summary>
  private void SinglePlayerWndOnClosed(SinglePlayerWnd.Result result)
  {
    Audio.PlayButtonClick();
    switch (result)
    {
      case global::SinglePlayerWnd.Result.Cancel:
        this.SetMainButtonsState(true);
        break;
      case global::SinglePlayerWnd.Result.NewGame:
        this.NewGameWnd.Show(Language.Get("MainMenu_NEWGAME"), Language.Get("MainMenu_WORLDNAME"), LangResources.Messages.EnterWorldName, false, LangResources.Windows.Ok, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, true, false, false);
        break;
      case global::SinglePlayerWnd.Result.LoadLevel:
        this.SavedGame = this.SinglePlayerWnd.SelectedItem.GetValue<SavedGame>();
        Globals.MapType = MapType.Saved;
        this._progressBar.SetProgress(0, Language.Get("MainMenu_LOADING") + "...");
        this.SetFadeSpriteState(true, 1f, () => this.LoadGameLevel(false));
        break;
      case global::SinglePlayerWnd.Result.DeleteGame:
        this.SinglePlayerWnd.Enabled = false;
        this.DialogWnd.Closed += new Action<DefaultWnd.Result>(this.RemoveRoomDialogWndClosed);
        this.DialogWnd.Show(Language.Get("MainMenu_DELETEWORLD"), string.Format(LangResources.Messages.DeleteRoomConfirm, this.SinglePlayerWnd.SelectedItem.Text));
        break;
      case global::SinglePlayerWnd.Result.UploadOnline:
        this.SinglePlayerWnd.Enabled = false;
        // Because this static selection is set, MultiplayerOnLoginOk opens the create-room window
        // instead of the room list once login succeeds.
        CreateRoomWnd.SelectedItemGame = this.SinglePlayerWnd.SelectedItem.GetValue<SavedGame>();
        this.MultiPlayerButtonOnClick();
        break;
    }
  }

  /// <summary>
  /// Deletes only on the left button, and re-enables the single-player window in both cases.
  /// </summary>
  private void RemoveRoomDialogWndClosed(DefaultWnd.Result result)
  {
    this.DialogWnd.Closed -= new Action<DefaultWnd.Result>(this.RemoveRoomDialogWndClosed);
    if (result == DefaultWnd.Result.LeftButton)
      this.SinglePlayerWnd.SelectedItem.GetValue<SavedGame>().Delete();
    this.SinglePlayerWnd.Enabled = true;
  }

  private void MultiPlayerButtonOnClick()
  {
    Audio.PlayButtonClick();
    this.SetMainButtonsState(false);
    // When no player name is stored, the player is asked for one before connecting. Otherwise
    // ShowMultiplayerWindow connects at once.
    this._rateUsNextAction = () =>
    {
      if (string.IsNullOrEmpty(OptionsStorage.PlayerName))
      {
        this.SetFadeSpriteState(true, 0.4f, null);
        this.InputWnd.Input.label.text = LangResources.Messages.EnterNameInput;
        this.InputWnd.Show(LangResources.Messages.EnterNameLabel, LangResources.Messages.EnterNameMessage, null, false, LangResources.Windows.Ok, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, false, false, false);
        this.InputWnd.Closed += new Action<DefaultWnd.Result, string>(this.PlayerNameInputWndOnClosed);
      }
      else
        this.ShowMultiplayerWindow();
    };
    this.RateUs();
  }

  /// <summary>
  /// Reopens the name prompt and re-attaches its handler, because PlayerNameInputWndOnClosed
  /// detached it before showing this error.
  /// </summary>
  private void NotAllowedPlayerNameMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.NotAllowedPlayerNameMessageWndOnClosed);
    this.InputWnd.Show(LangResources.Messages.EnterNameLabel, LangResources.Messages.EnterNameMessage, null, false, LangResources.Windows.Ok, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, false, false, false);
    this.InputWnd.Closed += new Action<DefaultWnd.Result, string>(this.PlayerNameInputWndOnClosed);
  }

  /// <summary>
  /// Detaches before handling, so reopening the input after an error does not stack a second
  /// handler. A valid name must be non-empty and ASCII. It is stored, PlayerPrefs.Save writes
  /// pending preference changes to disk, and then the connection starts.
  /// </summary>
  private void PlayerNameInputWndOnClosed(DefaultWnd.Result result, string playerName)
  {
    Audio.PlayButtonClick();
    this.InputWnd.Closed -= new Action<DefaultWnd.Result, string>(this.PlayerNameInputWndOnClosed);
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        if (string.IsNullOrEmpty(playerName))
        {
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.EnterNameLabel);
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedPlayerNameMessageWndOnClosed);
          break;
        }
        else if (!playerName.IsASCIIString())
        {
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.EnglishOnly);
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedPlayerNameMessageWndOnClosed);
          break;
        }
        else
        {
          OptionsStorage.PlayerName = playerName;
          PlayerPrefs.Save();
          this.ShowMultiplayerWindow();
          break;
        }
      case DefaultWnd.Result.RightButton:
        this.SetMainButtonsState(true);
        break;
    }
  }

  /// <summary>
  /// Hides the loader, then passes the list to the multiplayer window for the three list types.
  /// Search results are ignored here because they arrive through SearchRoomListed, and unknown
  /// types throw.
  /// </summary>
  private void MultiplayerOnRoomListResponse(RoomType roomType, List<RoomPack> roomPack)
  {
    if (this.Loader.Enabled)
      this.SetLoaderState(false, false, null, 0.4f);
    switch (roomType)
    {
      case RoomType.RoomsByPlayerNumber:
        this.MultiPlayerWnd.PopulateRoomList(roomPack, RoomType.RoomsByPlayerNumber);
        break;
      case RoomType.RoomsReadOnly:
        this.MultiPlayerWnd.PopulateRoomList(roomPack, RoomType.RoomsReadOnly);
        break;
      case RoomType.RoomsByRating:
        this.MultiPlayerWnd.PopulateRoomList(roomPack, RoomType.RoomsByRating);
        break;
      case RoomType.RoomsSearch:
        break;
      default:
        throw new ArgumentOutOfRangeException("roomType");
    }
  }

  /// <summary>
  /// Cancel returns to the main menu, Search opens an empty search window, and Upload opens
  /// create-room. Join only logs an analytics event, because the join itself starts from
  /// RoomSelected.
  /// </summary>
  private void MultiPlayerWndOnClosed(MultiPlayerWnd.Result result)
  {
    Audio.PlayButtonClick();
    switch (result)
    {
      case global::MultiPlayerWnd.Result.Cancel:
        this.ShowMainMenu();
        break;
      case global::MultiPlayerWnd.Result.Search:
        this.SearchWnd.Show(LangResources.Windows.Search, null, Language.Get("MainMenu_ROOMNAME"), false, LangResources.Windows.Search, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, true, false, false);
        this.SearchWnd.ClearLists();
        break;
      case global::MultiPlayerWnd.Result.Upload:
        this.ShowCreateRoomWnd();
        break;
      case global::MultiPlayerWnd.Result.Join:
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("StartGame", "JoinTheRoom");
        Flurry.LogEventWithParameters("StartMultiPlayer", parameters);
        break;

      default:
        this.SetMainButtonsState(true);
        break;
    }
  }

  /// <summary>
  /// Offers the player's saved games for upload. With none, an info message asks them to make a
  /// world in single-player first, and closing it re-enables the multiplayer window.
  /// </summary>
  private void ShowCreateRoomWnd()
  {
    List<SavedGame> savedGames = FileHelper.Instance.GetSavedGames(true);
    // A room chosen earlier, whose join failed or was cancelled, is no longer the player's choice.
    this._roomPack = null;
    this.MultiPlayerWnd.Enabled = false;
    if (savedGames.Count > 0)
    {
      this.CreateRoomWnd.Show(savedGames);
    }
    else
    {
      this.MessageWnd.Show(LangResources.Windows.Information, LangResources.Messages.CreateWorldInSingleFirst);
      this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.MessageWndOnClosed);
    }
  }

  /// <summary>
  /// Detaches itself so later messages do not re-enable the multiplayer window.
  /// </summary>
  private void MessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.MessageWndOnClosed);
    Audio.PlayButtonClick();
    this.MultiPlayerWnd.Enabled = true;
  }

  /// <summary>
  /// Acts once per search: it detaches itself, so each RoomSearch needs a new subscription, as
  /// SearchWndOnClosed provides.
  /// </summary>
  private void MultiplayerOnSearchRoomListed(List<RoomPack> roomPack)
  {
    Multiplayer.Instance.SearchRoomListed -= new Action<List<RoomPack>>(this.MultiplayerOnSearchRoomListed);
    this.SearchWnd.AddItems(roomPack);
  }

  /// <summary>
  /// Only the ASCII check applies to a room name here. On success an opaque loader covers the
  /// screen while CreateRoom is sent with the window's password and read-only flag, and the reply
  /// arrives as CreateRoomOk or CreateRoomFailed. Cancel re-enables and refreshes the room list.
  /// </summary>
  private void CreateRoomWndOnClosed(DefaultWnd.Result result, string roomName)
  {
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        if (!roomName.IsASCIIString())
        {
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.EnglishOnly);
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedUploadWorldNameMessageWndOnClosed);
          break;
        }
        else
        {
          this.SetLoaderState(true, true, null, 1f);
          Multiplayer.Instance.CreateRoom(roomName, this.CreateRoomWnd.Password, this.CreateRoomWnd.IsReadOnly);
          Globals.WorldName = roomName;
          break;
        }
      case DefaultWnd.Result.RightButton:
        this.MultiPlayerWnd.Enabled = true;
        this.MultiPlayerWnd.Refresh();
        break;
    }
  }

  /// <summary>
  /// The upload result handlers are attached before the upload coroutine starts, so neither outcome
  /// is missed. Pinging stops for the duration of the transfer.
  /// </summary>
  private void MultiplayerOnCreateRoomOk(string uploadToken)
  {
    FileHelper.Instance.FileUploadOk += new Action(this.FileHelperOnFileUploadOk);
    FileHelper.Instance.FileUploadFail += new Action(this.FileHelperOnFileUploadFail);
    this.SetLoaderState(false, false, null, 0.4f);
    Multiplayer.Instance.StopPing();
    this.StartCoroutine(this.CompressAndUploadMapCoroutine(uploadToken));
  }

  /// <summary>
  /// Each label update is followed by a frame-end yield, so the bar is drawn before the blocking
  /// compress or upload call. The selected save's folder is compressed into one gzip file and
  /// uploaded with the server's token. The result comes back through FileUploadOk or
  /// FileUploadFail.
  /// </summary>
  private IEnumerator CompressAndUploadMapCoroutine(string uploadToken)
  {
    this._progressBar.SetProgress(0, Language.Get("MainMenu_COMPRESSING"));
    yield return new WaitForEndOfFrame();
    FileInfo gzip = FileHelper.Instance.CompressMap(this.CreateRoomWnd.SelectedItem.GetValue<SavedGame>().Path);
    this._progressBar.SetProgress(5, Language.Get("MainMenu_UPLOADING"));
    yield return new WaitForEndOfFrame();
    FileHelper.Instance.UploadMapfile(gzip, uploadToken);
  }

  /// <summary>
  /// Detaches both upload handlers, logs the start of a created room, and names the selected save
  /// after the list item's text. It then loads that save in multiplayer mode.
  /// </summary>
  private void FileHelperOnFileUploadOk()
  {
    FileHelper.Instance.FileUploadOk -= new Action(this.FileHelperOnFileUploadOk);
    FileHelper.Instance.FileUploadFail -= new Action(this.FileHelperOnFileUploadFail);
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add("StartGame", "CreateTheRoom");
    Flurry.LogEventWithParameters("StartMultiPlayer", parameters);
    SavedGame savedGame = this.CreateRoomWnd.SelectedItem.GetValue<SavedGame>();
    savedGame.GameName = this.CreateRoomWnd.SelectedItem.Text;
    this.SavedGame = savedGame;
    this.SetLoaderState(false, false, null, 0.4f);
    this.LoadGameLevel(true);
  }

  /// <summary>
  /// The search text goes through the same checks as a new world name. The search window hides
  /// first, and closing the error reopens it with cleared lists. Valid text clears old results and
  /// requests page 0 of matches through a one-shot subscription. Cancel goes back to the room list.
  /// </summary>
  private void SearchWndOnClosed(DefaultWnd.Result result, string searchText)
  {
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        if (string.IsNullOrEmpty(searchText))
        {
          this.SearchWnd.Hide();
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedSearchWorldNameMessageWndOnClosed);
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.PleaseEnterWorldName);
          break;
        }
        else if (!searchText.IsASCIIString())
        {
          this.SearchWnd.Hide();
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedSearchWorldNameMessageWndOnClosed);
          this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.EnglishOnly);
          break;
        }
        else if (!searchText.IsAllowedName())
        {
          this.SearchWnd.Hide();
          this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.NotAllowedSearchWorldNameMessageWndOnClosed);
          this.DelayedStart(() => this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Messages.SpecialCharacter), 0.1f);
          break;
        }
        else
        {
          this.SearchWnd.ClearLists();
          Multiplayer.Instance.SearchRoomListed += new Action<List<RoomPack>>(this.MultiplayerOnSearchRoomListed);
          Multiplayer.Instance.RoomSearch(searchText, 0);
          break;
        }
      case DefaultWnd.Result.RightButton:
        this.SearchWnd.Hide();
        this.MultiPlayerWnd.Enabled = true;
        break;
      default:
        throw new ArgumentOutOfRangeException("result");
    }
  }

  /// <summary>
  /// Stores the room for JoinRoom and MultiplayerOnUserJoinedRoom. A password-protected room first
  /// asks for the password through the shared input window.
  /// </summary>
  private void MultiPlayerWndOnRoomSelected(RoomPack roomPack)
  {
    this._roomPack = roomPack;
    if (roomPack.HasPassword)
    {
      this.InputWnd.Show(LangResources.Messages.EnterPassword, null, string.Empty, false, LangResources.Windows.Ok, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, true, false, true, false, false);
      this.InputWnd.Closed += new Action<DefaultWnd.Result, string>(this.OnPasswordWndOnClosed);
    }
    else
      this.JoinRoom();
  }

  /// <summary>
  /// Detaches first. The left button copies the typed password into the stored room and joins. The
  /// right button returns to the room list.
  /// </summary>
  private void OnPasswordWndOnClosed(DefaultWnd.Result result, string password)
  {
    this.InputWnd.Closed -= new Action<DefaultWnd.Result, string>(this.OnPasswordWndOnClosed);
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        this.SetLoaderState(true, true, null, 1f);
        this._roomPack.Password = password;
        this.JoinRoom();
        break;
      case DefaultWnd.Result.RightButton:
        this.MultiPlayerWnd.Enabled = true;
        break;
    }
  }

  /// <summary>
  /// Returns at once when no room was picked, for example after ShowCreateRoomWnd cleared it.
  /// Otherwise SavedGame is set to null so LoadMultiplayerMap waits, the map download starts, and
  /// its progress is shown. Pinging and event processing stop while the map is fetched.
  /// </summary>
  private void MultiplayerOnUserJoinedRoom()
  {
    if (this._roomPack == null)
      return;
    Globals.WorldName = this._roomPack.Name;
    this.SavedGame = null;
    this.SetLoaderState(false, false, null, 0.4f);
    FileHelper.Instance.DownLoadMapFile(this._roomPack.Id);
    FileHelper.Instance.DownloadFileCompleted += new Action<FileInfo>(this.FileHelperOnDownloadDataCompleted);
    FileHelper.Instance.DownloadProgressChanged += new Action<int>(this.FileHelperOnDownloadProgressChanged);
    this.StartCoroutine(this.LoadMultiplayerMap());
    this._loadingText = Language.Get("MainMenu_DOWNLOADING") + "...";
    // Started by name because LoadGameLevel and HideProgressBar stop it with
    // StopCoroutine("ShowProgress"), and Unity only stops string-started coroutines that way.
    this.StartCoroutine("ShowProgress");
    Multiplayer.Instance.StopPing();
    Multiplayer.Instance.ProcessEvents = false;
  }

  /// <summary>
  /// Closes every multiplayer window that is open and detaches the handlers those windows were
  /// waiting on. It then hides the progress bar and loader and shows a connection error that leads
  /// back to the main buttons. Optional windows are checked through their fields, so windows never
  /// opened are not created just to be closed.
  /// </summary>
  private void MultiplayerOnConnectionLost()
  {
    this.MultiplayerUnsubscribe();
    this.MultiPlayerWnd.Enabled = false;
    if (this._searchWnd != null && this._searchWnd.enabled)
      this._searchWnd.Hide();
    if (this._createRoomWnd != null && this._createRoomWnd.enabled)
      this._createRoomWnd.Hide();
    this.HideProgressBar();
    if (this._inputWnd != null && this._inputWnd.enabled)
    {
      this._inputWnd.Hide();
      this._inputWnd.Closed -= new Action<DefaultWnd.Result, string>(this.PlayerNameInputWndOnClosed);
      this._inputWnd.Closed -= new Action<DefaultWnd.Result, string>(this.OnPasswordWndOnClosed);
    }
    if (this._messageWnd != null && this._messageWnd.enabled)
    {
      this._messageWnd.Closed -= new Action<DefaultWnd.Result>(this.UpdateGameOnClosed);
      this._messageWnd.Closed -= new Action<DefaultWnd.Result>(this.CriticalUpdateGameOnClosed);
      this._messageWnd.Closed -= new Action<DefaultWnd.Result>(this.ErrorMessageWndOnClosed);
    }
    if (this._dialogWnd != null && this._dialogWnd.enabled)
    {
      this._dialogWnd.Hide();
      this._dialogWnd.Closed -= new Action<DefaultWnd.Result>(this.UpdateGameOnClosed);
      this._dialogWnd.Closed -= new Action<DefaultWnd.Result>(this.CriticalUpdateGameOnClosed);
    }
    if (this.Loader.Enabled)
      this.SetLoaderState(false, false, null, 0.4f);
    this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Errors.ErrorConnection);
    this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.ConnectionLostWndOnClosed);
  }

  /// <summary>
  /// The download counts as 30%. The decompress handler is attached before DecompressMap runs, so
  /// its ticks are caught. SavedGame is set only after decompression returns, which releases
  /// LoadMultiplayerMap's wait.
  /// </summary>
  private void FileHelperOnDownloadDataCompleted(FileInfo gzipFile)
  {
    this._loadingProgress = 30;
    FileHelper.Instance.DecompressProgressEvent += new Action(this.FileHelperDecompressProgressEvent);
    this.SavedGame = new SavedGame(FileHelper.Instance.DecompressMap(gzipFile), Globals.WorldName);
  }

  private void FileHelperOnDownloadProgressChanged(int value)
  {
    // Maps download percent onto 0–30 of the bar. For example, 50 becomes (int)(50 × 0.3) = 15,
    // and 100 becomes 30.
    this._loadingProgress = (int) ((float) value * 0.3f);
  }

  /// <summary>
  /// Each tick adds 10, capped at 50, and ticks at 50 or above are ignored. From 30 the first tick
  /// gives 40 with the "extracting" text, and the second gives 50 with "loading &lt;world&gt;". A
  /// value of 45 would be capped straight to 50.
  /// </summary>
  private void FileHelperDecompressProgressEvent()
  {
    if (this._loadingProgress >= 50)
      return;
    if (this._loadingProgress + 10 > 50)
      this._loadingProgress = 50;
    else
      this._loadingProgress += 10;
    if (this._loadingProgress < 50)
      this._loadingText = Language.Get("MainMenu_EXTRACTING") + "...";
    else
      this._loadingText = string.Format("{0} {1}...", Language.Get("MainMenu_LOADING"), Globals.WorldName);
  }

  /// <summary>
  /// For an optional update, Download opens the store page and returns to the main menu. Cancel
  /// resumes pinging and continues through CheckVersionOk as if the check had passed.
  /// </summary>
  private void UpdateGameOnClosed(DefaultWnd.Result btn)
  {
    this.DialogWnd.Closed -= new Action<DefaultWnd.Result>(this.UpdateGameOnClosed);
    switch (btn)
    {
      case DefaultWnd.Result.LeftButton:
        Application.OpenURL("market://details?id=com.example.worldcraft2");
        this.ShowMainMenu();
        break;
      case DefaultWnd.Result.RightButton:
        this.UpdateGameWndOnCancelButtonClick();
        break;
    }
  }

  private void UpdateGameWndOnCancelButtonClick()
  {
    Multiplayer.Instance.StartPing();
    this.CheckVersionOk();
  }

  /// <summary>
  /// For a critical update, both buttons end at the main menu and only Download opens the store, so
  /// this dialog gives no way to log in.
  /// </summary>
  private void CriticalUpdateGameOnClosed(DefaultWnd.Result btn)
  {
    this.DialogWnd.Closed -= new Action<DefaultWnd.Result>(this.CriticalUpdateGameOnClosed);
    if (btn == DefaultWnd.Result.LeftButton)
      Application.OpenURL("market://details?id=com.example.worldcraft2");
    this.ShowMainMenu();
  }

  /// <summary>
  /// Returns from any multiplayer state to the main buttons. It reloads the stored player name,
  /// detaches multiplayer events, hides the room list and loader, and stops every coroutine on this
  /// component, including ShowProgress and LoadMultiplayerMap.
  /// </summary>
  private void ShowMainMenu()
  {
    OptionsStorage.LoadPlayerName();
    this.MultiplayerUnsubscribe();
    this.SetMainButtonsState(true);
    this.MultiPlayerWnd.Enabled = false;
    this.SetLoaderState(false, false, null, 0.4f);
    this.StopAllCoroutines();
  }

  /// <summary>
  /// Shows the error text for the server's code. Closing it reopens the create-room window with its
  /// previous text.
  /// </summary>
  private void MultiplayerOnCreateRoomFailed(sbyte errorCode)
  {
    if (this.Loader.Enabled)
      this.SetLoaderState(false, false, null, 0.4f);
    this.MessageWnd.Show(LangResources.Errors.Error, Multiplayer.GetErrorCreateRoomMessage(errorCode));
    this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.CreateRoomFailedErrorMessageWndOnClosed);
  }

  /// <summary>
  /// Detaches and disconnects before showing the error, so no further events from this session
  /// reach the menu. A non-empty server message is preferred over the text derived from the code.
  /// </summary>
  private void MultiplayerOnLoginFail(sbyte errorCode, string message)
  {
    this.MultiplayerUnsubscribe();
    Multiplayer.Instance.Disconnect();
    if (this.Loader.Enabled)
      this.SetLoaderState(false, false, null, 0.4f);
    this.MessageWnd.Show(LangResources.Errors.Error, string.IsNullOrEmpty(message) ? Multiplayer.GetErrorLoginMessage(errorCode) : message);
    this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.LoginErrorMessageWndOnClosed);
  }

  /// <summary>
  /// Closing this error returns the player to the room list through ErrorMessageWndOnClosed.
  /// </summary>
  private void MultiplayerOnJoinRoomFail(sbyte errorCode, string message)
  {
    this.SetLoaderState(false, false, null, 0.4f);
    this.MessageWnd.Show(LangResources.Errors.Error, string.IsNullOrEmpty(message) ? Multiplayer.GetErrorJoinRoomMessage(errorCode) : message);
    this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.ErrorMessageWndOnClosed);
  }

  /// <summary>
  /// Detaches both upload handlers, since only one outcome arrives. Hiding the progress bar also
  /// stops any map download.
  /// </summary>
  private void FileHelperOnFileUploadFail()
  {
    FileHelper.Instance.FileUploadOk -= new Action(this.FileHelperOnFileUploadOk);
    FileHelper.Instance.FileUploadFail -= new Action(this.FileHelperOnFileUploadFail);
    this.HideProgressBar();
    this.MessageWnd.Show(LangResources.Errors.Error, LangResources.Errors.UploadFileFailed);
    this.MessageWnd.Closed += new Action<DefaultWnd.Result>(this.ErrorMessageWndOnClosed);
  }

  /// <summary>
  /// Resets progress, hides the loader, and dims the overlay again at 0.4 before re-enabling the
  /// room list.
  /// </summary>
  private void ErrorMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.ErrorMessageWndOnClosed);
    this._loadingProgress = 0;
    this.SetLoaderState(false, false, null, 0.4f);
    this.SetFadeSpriteState(true, 0.4f, null);
    this.MultiPlayerWnd.Enabled = true;
  }

  /// <summary>
  /// Same reset as ErrorMessageWndOnClosed, but it reopens the create-room window and restores its
  /// previous text.
  /// </summary>
  private void CreateRoomFailedErrorMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.CreateRoomFailedErrorMessageWndOnClosed);
    this._loadingProgress = 0;
    this.SetLoaderState(false, false, null, 0.4f);
    this.SetFadeSpriteState(true, 0.4f, null);
    this.ShowCreateRoomWnd();
    this.CreateRoomWnd.SetPrevText();
  }

  private void LoginErrorMessageWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.LoginErrorMessageWndOnClosed);
    this.ShowMainMenu();
  }

  /// <summary>
  /// Resets progress and loader, shows the main buttons, and reloads the stored player name.
  /// </summary>
  private void ConnectionLostWndOnClosed(DefaultWnd.Result result)
  {
    this.MessageWnd.Closed -= new Action<DefaultWnd.Result>(this.ConnectionLostWndOnClosed);
    this._loadingProgress = 0;
    this.SetLoaderState(false, false, null, 0.4f);
    this.SetMainButtonsState(true);
    OptionsStorage.LoadPlayerName();
  }

  /// <summary>
  /// When a single-player upload is pending (SelectedItemGame set), login leads to the create-room
  /// window. Otherwise it opens and refreshes the room list.
  /// </summary>
  private void MultiplayerOnLoginOk(int playerId)
  {
    if (this.Loader.Enabled)
      this.SetLoaderState(false, false, null, 0.4f);
    if (CreateRoomWnd.SelectedItemGame == null)
    {
      this.MultiPlayerWnd.Enabled = true;
      this.MultiPlayerWnd.Refresh();
    }
    else
      this.ShowCreateRoomWnd();
  }

  /// <summary>
  /// Closing online help brings back the main buttons, which also fades the overlay out.
  /// </summary>
  private void OnlineHelpWndOnClosed()
  {
    this.SetMainButtonsState(true);
  }

  /// <summary>
  /// Hides the main buttons and dims the overlay to 0.6 alpha behind the options window.
  /// </summary>
  private void OptionsButtonOnClick()
  {
    Audio.PlayButtonClick();
    this.SetMainButtonsState(false);
    this.SetFadeSpriteState(true, 0.6f, null);
    this.OptionsWnd.Enabled = true;
  }

  private void OptionsWndOnClosed()
  {
    Audio.PlayButtonClick();
    this.SetMainButtonsState(true);
  }

  private void MoreButtonOnClick()
  {
    Audio.PlayButtonClick();
    Application.OpenURL("market://search?q=pub:examplepublisher");
  }

  private void RateUsButtonOnClick()
  {
    // Opens the store review page without counting toward or changing the rate-prompt state.
    Application.OpenURL("market://details?id=com.example.worldcraft2&reviewId=0");
  }

  /// <summary>
  /// Same pattern as options: hide the buttons, dim to 0.6 alpha, show help.
  /// </summary>
  private void HelpButtonOnClick()
  {
    Audio.PlayButtonClick();
    this.SetMainButtonsState(false);
    this.SetFadeSpriteState(true, 0.6f, null);
    this.OnlineHelpWnd.Enabled = true;
  }

  /// <summary>
  /// Aborts the download and connection, then reloads the Menu scene, which rebuilds the menu from
  /// its initial state.
  /// </summary>
  private void ProgressBarOnCancelButtonClicked()
  {
    FileHelper.Instance.StopDownloadMapFile();
    Multiplayer.Instance.HardDisconnect();
    Application.LoadLevel("Menu");
  }

  /// <summary>
  /// Attached only while the main buttons are shown, so Escape offers to quit only from the main
  /// menu.
  /// </summary>
  private void EscapeButtonOnClick()
  {
    Audio.PlayButtonClick();
    this.ShowQuitDialog();
  }

  /// <summary>
  /// Hiding the buttons also detaches the Escape handler, so repeated presses do not open more quit
  /// dialogs.
  /// </summary>
  private void ShowQuitDialog()
  {
    this.SetMainButtonsState(false);
    this.DialogWnd.Show(Language.Get("MainMenu_WANTEXIT"), null, Language.Get("Common_YES"), Language.Get("Common_NO"));
    this.DialogWnd.Closed += new Action<DefaultWnd.Result>(this.QuitDialogWndOnClosed);
  }

  /// <summary>
  /// Yes quits the application. No brings the main buttons back. Any other result throws.
  /// </summary>
  private void QuitDialogWndOnClosed(DefaultWnd.Result result)
  {
    Audio.PlayButtonClick();
    this.DialogWnd.Closed -= new Action<DefaultWnd.Result>(this.QuitDialogWndOnClosed);
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        Application.Quit();
        break;
      case DefaultWnd.Result.RightButton:
        this.SetMainButtonsState(true);
        break;
      default:
        throw new ArgumentOutOfRangeException("result");
    }
  }

  /// <summary>
  /// Until the game is rated, each press of either play button is counted. When the count reaches
  /// RateUsPeriod, the counter resets, the rate dialog appears and the continuation waits for
  /// RateUsClosed. For example, with a period of 20 and 19 stored starts, the count becomes 20, so
  /// the prompt shows and the count returns to 0. Rated players go straight to the continuation.
  /// </summary>
  private void RateUs()
  {
    if (!OptionsStorage.IsRated)
    {
      int gamesStarted = OptionsStorage.GamesStarted + 1;
      OptionsStorage.GamesStarted = gamesStarted;
      if (gamesStarted >= OptionsStorage.RateUsPeriod)
      {
        OptionsStorage.GamesStarted = 0;
        this.DialogWnd.Closed += new Action<DefaultWnd.Result>(this.RateUsClosed);
        // The buttons are hidden again 0.2 s later through DelayedStart.
        this.DelayedStart(() => this.SetMainButtonsState(false), 0.2f);
        this.DialogWnd.Show(Language.Get("Game_REVIEWGAME"), string.Format(LangResources.Messages.RateUsMessage, "Worldcraft 2", "Google Play"), Language.Get("Game_REVIEWNOW"), Language.Get("Game_LATER"));
        return;
      }
    }
    this._rateUsNextAction();
  }

  /// <summary>
  /// The continuation runs first whatever the answer. Review marks the game rated and opens the
  /// review page. Later sets the period to 20, so the next prompt comes after 20 more starts.
  /// </summary>
  private void RateUsClosed(DefaultWnd.Result result)
  {
    this.DialogWnd.Closed -= new Action<DefaultWnd.Result>(this.RateUsClosed);
    this._rateUsNextAction();
    switch (result)
    {
      case DefaultWnd.Result.LeftButton:
        Logger.LogForcibly("Setting IsRated = true");
        OptionsStorage.IsRated = true;
        Application.OpenURL("market://details?id=com.example.worldcraft2&reviewId=0");
        break;
      case DefaultWnd.Result.RightButton:
        OptionsStorage.RateUsPeriod = 20;
        break;
    }
  }

  /// <summary>
  /// true shows the logo, buttons and version label, fades the overlay out and attaches the Escape
  /// handler. false hides them and detaches it. Removing a handler that is not attached has no
  /// effect.
  /// </summary>
  private void SetMainButtonsState(bool state)
  {
    this.MainButtonsAnchor.gameObject.SetActive(state);
    this.LogoSprite.gameObject.SetActive(state);
    this.VersionLabel.gameObject.SetActive(state);
    if (state)
      this.SetFadeSpriteState(false, 0.4f, null);
    if (state)
      PlayerInput.Instance.EscapePressed += new Action(this.EscapeButtonOnClick);
    else
      PlayerInput.Instance.EscapePressed -= new Action(this.EscapeButtonOnClick);
  }

  /// <summary>
  /// Polls every 0.1 s until FileHelperOnDownloadDataCompleted has set SavedGame, waits for the
  /// frame end, then loads the map in multiplayer mode.
  /// </summary>
  private IEnumerator LoadMultiplayerMap()
  {
    while (this.SavedGame == null)
      yield return new WaitForSeconds(0.1f);
    yield return new WaitForEndOfFrame();
    this._loadingText = Language.Get("MainMenu_LOADING") + " " + Globals.WorldName + "...";
    this.LoadGameLevel(true);
  }

  /// <summary>
  /// Never ends on its own. It refreshes the bar from the shared progress fields every 0.1 s until
  /// StopCoroutine("ShowProgress") or StopAllCoroutines stops it.
  /// </summary>
  private IEnumerator ShowProgress()
  {
    this._progressBar.Enabled = true;
    while (true)
    {
      this._progressBar.SetProgress(this._loadingProgress, this._loadingText);
      yield return new WaitForSeconds(0.1f);
    }
  }

  /// <summary>
  /// Toggles the loader and, when withFade is set, fades the overlay the same way at the given
  /// alpha. An action runs after the fade's duration plus 0.1 s, so with a 0.5 s tween it runs 0.6
  /// s later.
  /// </summary>
  private void SetLoaderState(bool state, bool withFade = true, Action action = null, float alpha = 0.4f)
  {
    this.Loader.Enabled = state;
    if (withFade)
      this.SetFadeSpriteState(state, alpha, null);
    if (action == null)
      return;
    this.DelayedStart(action, this.FadeSprite.duration + 0.1f);
  }

  /// <summary>
  /// true tweens from the original colour to _fadeTo, dimming the screen. false tweens back,
  /// clearing it. Resetting the tween first makes each call restart from its start value rather
  /// than from where a running tween had reached.
  /// </summary>
  private void SetFadeSpriteState(bool state, float alpha = 0.4f, Action action = null)
  {
    // The new alpha stays in _fadeTo, so a fade-out starts from the alpha passed to that call.
    // After a fade-in at 1, SetFadeSpriteState(false, 0.4f) tweens from 0.4 alpha, not from 1.
    this._fadeTo = new Color(this._fadeTo.r, this._fadeTo.g, this._fadeTo.b, alpha);
    if (state)
    {
      this.FadeSprite.to = this._fadeTo;
      this.FadeSprite.from = this._fadeFrom;
      this.FadeSprite.ResetToBeginning();
      this.FadeSprite.Play(true);
    }
    else
    {
      this.FadeSprite.to = this._fadeFrom;
      this.FadeSprite.from = this._fadeTo;
      this.FadeSprite.ResetToBeginning();
      this.FadeSprite.Play(true);
    }
    if (action == null)
      return;
    // With an action, the bar is set to 5 after 0.3 s, and the action runs once the fade has had
    // its full duration plus 0.1 s.
    this.DelayedStart(() => this._progressBar.SetProgress(5, null), 0.3f);
    this.DelayedStart(action, this.FadeSprite.duration + 0.1f);
  }

  /// <summary>
  /// Attaches every Multiplayer handler this menu uses, shows the loader and connects. The version
  /// check is sent only when Connect reports success. After that the chain is CheckVersionOk →
  /// Login → LoginOk → room list or create-room, with failures landing in the matching error
  /// handlers.
  /// </summary>
  private void ShowMultiplayerWindow()
  {
    Multiplayer.Instance.LoginOk += new Action<int>(this.MultiplayerOnLoginOk);
    Multiplayer.Instance.LoginFail += new Action<sbyte, string>(this.MultiplayerOnLoginFail);
    Multiplayer.Instance.RoomListed += new Action<RoomType, List<RoomPack>>(this.MultiplayerOnRoomListResponse);
    Multiplayer.Instance.CreateRoomOk += new Action<string>(this.MultiplayerOnCreateRoomOk);
    Multiplayer.Instance.CreateRoomFailed += new Action<sbyte>(this.MultiplayerOnCreateRoomFailed);
    Multiplayer.Instance.RoomJoined += new Action(this.MultiplayerOnUserJoinedRoom);
    Multiplayer.Instance.RoomJoinFailed += new Action<sbyte, string>(this.MultiplayerOnJoinRoomFail);
    Multiplayer.Instance.ConnectionLost += new Action(this.MultiplayerOnConnectionLost);
    Multiplayer.Instance.CheckVersionOk += new Action(this.CheckVersionOk);
    Multiplayer.Instance.CheckVersionFail += new Action<sbyte, string>(this.CheckVersionFail);
    this.SetLoaderState(true, true, null, 0.4f);
    bool connected = Multiplayer.Instance.Connect("game-server.example", 12530, 2000);
    Multiplayer.Instance.ProcessEvents = true;
    if (!connected)
      return;
    Multiplayer.Instance.CheckVersion("GooglePlay", 8);
  }

  /// <summary>
  /// Stops pinging and shows a critical or an optional update dialog. Server-supplied text replaces
  /// the default message when it is non-empty, and other error ids show no dialog.
  /// </summary>
  private void CheckVersionFail(sbyte errorId, string clientVersion)
  {
    Multiplayer.Instance.StopPing();
    string download = Language.Get("MainMenu_DOWNLOAD");
    string cancel = Language.Get("Common_CANCEL");
    string updateAvailable = Language.Get("MainMenu_UPDATE_AVAILABLE");
    switch (errorId)
    {
      case ResultCodes.CRITICAL_UPDATE_AVAILABLE:
        this.DialogWnd.Closed += new Action<DefaultWnd.Result>(this.CriticalUpdateGameOnClosed);
        this.DialogWnd.Show(updateAvailable, string.IsNullOrEmpty(clientVersion) ? LangResources.Messages.CriticalUpdateAvailable : clientVersion, download, cancel);
        break;
      case ResultCodes.UPDATE_AVAILABLE:
        this.DialogWnd.Closed += new Action<DefaultWnd.Result>(this.UpdateGameOnClosed);
        this.DialogWnd.Show(updateAvailable, string.IsNullOrEmpty(clientVersion) ? LangResources.Messages.UpdateAvailable : clientVersion, download, cancel);
        break;
    }
  }

  /// <summary>
  /// Logs in with the stored player name, skin and device identifier. It is reached both from a
  /// passed version check and from declining an optional update.
  /// </summary>
  private void CheckVersionOk()
  {
    Multiplayer.Instance.Login(OptionsStorage.PlayerName, OptionsStorage.Skin, "4.5", SystemInfo.deviceUniqueIdentifier);
  }

  /// <summary>
  /// Covers the screen with an opaque loader, then sends the join request for the stored room's
  /// name and password.
  /// </summary>
  private void JoinRoom()
  {
    this.SetLoaderState(true, true, null, 1f);
    Multiplayer.Instance.JoinRoom(this._roomPack.Name, this._roomPack.Password);
  }

  /// <summary>
  /// Stops the ShowProgress poller so it cannot overwrite the final value, and hands the save and
  /// mode to Globals for the next scene. The bar moves up by 10, for example 50 to 60, and the
  /// Empty scene loads asynchronously at the end of the frame.
  /// </summary>
  private void LoadGameLevel(bool isMultiplayer)
  {
    this.StopCoroutine("ShowProgress");
    Globals.SavedGame = this.SavedGame;
    Globals.IsMultiplayerMode = isMultiplayer;
    this._progressBar.SetProgress(this._progressBar.Progress + 10, null);
    this.DelayedStart(() => Application.LoadLevelAsync("Empty"), new WaitForEndOfFrame());
  }

  /// <summary>
  /// The static upload selection is cleared first, even when the Multiplayer instance no longer
  /// exists. Every handler that ShowMultiplayerWindow attached is then removed. Removing absent
  /// handlers has no effect, so this may run several times.
  /// </summary>
  private void MultiplayerUnsubscribe()
  {
    CreateRoomWnd.SelectedItemGame = null;
    if (Multiplayer.Instance == null)
      return;
    Multiplayer.Instance.RoomJoinFailed -= new Action<sbyte, string>(this.MultiplayerOnJoinRoomFail);
    Multiplayer.Instance.LoginOk -= new Action<int>(this.MultiplayerOnLoginOk);
    Multiplayer.Instance.LoginFail -= new Action<sbyte, string>(this.MultiplayerOnLoginFail);
    Multiplayer.Instance.RoomListed -= new Action<RoomType, List<RoomPack>>(this.MultiplayerOnRoomListResponse);
    Multiplayer.Instance.CreateRoomOk -= new Action<string>(this.MultiplayerOnCreateRoomOk);
    Multiplayer.Instance.CreateRoomFailed -= new Action<sbyte>(this.MultiplayerOnCreateRoomFailed);
    Multiplayer.Instance.RoomJoined -= new Action(this.MultiplayerOnUserJoinedRoom);
    Multiplayer.Instance.ConnectionLost -= new Action(this.MultiplayerOnConnectionLost);
    Multiplayer.Instance.CheckVersionOk -= new Action(this.CheckVersionOk);
    Multiplayer.Instance.CheckVersionFail -= new Action<sbyte, string>(this.CheckVersionFail);
  }

  /// <summary>
  /// Acts only when the bar exists and is showing. It hides and resets the bar, stops the poller
  /// and stops any map download.
  /// </summary>
  private void HideProgressBar()
  {
    if (!(this._progressBar != null) || !this._progressBar.Enabled)
      return;
    this._progressBar.Enabled = false;
    this._progressBar.Reset();
    this.StopCoroutine("ShowProgress");
    FileHelper.Instance.StopDownloadMapFile();
  }

  /// <summary>
  /// Logs the chosen map type and prepares the world folder. For Saved maps it copies a bundled
  /// template world into the new save path before loading in single-player mode behind a fully
  /// opaque fade.
  /// </summary>
  private IEnumerator NewGameCoroutine()
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add("MapType", this.NewGameWnd.Map.ToString());
    Flurry.LogEventWithParameters("StartSinglePlayer", parameters);
    if (Globals.IsGenerated)
      this.SavedGame.RegionDirectory.Create();
    if (Globals.MapType == MapType.Saved)
    {
      // Integer Random.Range excludes its maximum, so this picks one of the template folders
      // numbered 1 to 9.
      int random = UnityEngine.Random.Range(1, 10);
      SavedGame streamingAssetsGame = new SavedGame(string.Format("{0}/Maps/{1}/", Application.streamingAssetsPath, random), null);
      // Where the streaming-assets path is a URL, plain file copies cannot read it. The level file
      // and region file are then fetched with WWW and written out with File.WriteAllBytes.
      if (streamingAssetsGame.Path.GetFullName().Contains("://"))
      {
        WWW www = new WWW(streamingAssetsGame.LevelFile.GetFullName());
        yield return www;
        // File.WriteAllBytes does not create folders, so the target directories are created first.
        if (!this.SavedGame.LevelFile.Directory.Exists)
          this.SavedGame.LevelFile.Directory.Create();
        File.WriteAllBytes(this.SavedGame.LevelFile.FullName, www.bytes);
        www = new WWW(Path.Combine(streamingAssetsGame.RegionDirectory.GetFullName(), "r.0.0.mcr"));
        yield return www;
        if (!this.SavedGame.RegionDirectory.Exists)
          this.SavedGame.RegionDirectory.Create();
        File.WriteAllBytes(Path.Combine(this.SavedGame.RegionDirectory.FullName, "r.0.0.mcr"), www.bytes);
      }
      else
        streamingAssetsGame.Path.CopyTo(this.SavedGame.Path, new string[2]
        {
          ".mcr",
          ".dat"
        });
      // Runs after the template files are in place, so the save is initialised from the copied
      // data.
      this.SavedGame.Init();
    }
    this._progressBar.SetProgress(0, Language.Get("MainMenu_LOADING") + "...");
    this.SetFadeSpriteState(true, 1f, () => this.LoadGameLevel(false));
  }
}
