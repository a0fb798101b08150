using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The in-game overlay: hot bar and toolbox, move pad, buttons, cross, stats, chat and system
/// messages, the game's windows, the loading spinner, the screen fade and the block cursor.
/// </summary>
public class HUD : MonoBehaviour
{
    [Flags]
    public enum HUDComponents
    {
        None = 0,
        Toolbox = 1,
        Joystick = 2,
        Buttons = 4,
        Cross = 8,
        Stats = 16,
        Chat = 32,
        SystemMessages = 64,
        All = 127
    }

    public Toolbox Toolbox;
    public Joystick Joystick;
    public UISprite Cross;
    public ArmorUI ArmorUI;
    public LivesUI LivesUI;
    public HungerUI HungerUI;
    public GameMenuWnd GameMenuWnd;
    public DieWnd DieWnd;
    public OnScreenMessagesScrollableWnd ChatWnd;
    public OnScreenMessagesWnd SystemMessagesWnd;
    public MessageWnd MessageWnd;
    public DialogWnd DialogWnd;
    public InputWnd InputWnd;
    public OptionsWnd OptionsWnd;
    public PlayersListWnd PlayersListWnd;
    public ReportAbuseWnd ReportAbuseWnd;
    public Loader Loader;
    public TweenColor FadeSprite;
    public TweenColor DamageSprite;
    public CubeCursor CubeCursor;
    public UIButtonAdv MenuBtn;
    public UIButtonAdv FlyBtn;
    public UIButtonAdv SneakBtn;
    public UIButtonAdv JumpBtn;
    public UIButtonAdv ChatBtn;
    public UIButtonAdv ReportAbuseBtn;
    public int ChatWidth = 400;
    public int ChatHeight = 160;
    public float StatsRowHeight = 24f;

    private bool _enabled = true;
    private bool _isFlyMode;
    private bool _chatInitialized;
    private float _chatTop;

    public static HUD Instance { get; private set; }

    public event Action Initialized;
    public event Action MenuBtnClick;
    public event Action SneakBtnClick;
    public event Action FlyBtnClick;
    public event Action ReportAbuseBtnClick;
    public event Action ChatBtnClick;
    public event Action<bool> JumpBtnPress;
    public event Action<bool> SneakBtnPress;

    /// <summary>
    /// True while the screen is faded out (or fading out).
    /// </summary>
    public bool Fade { get; private set; }

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            _enabled = value;
            SetEnabled(HUDComponents.All, value);
        }
    }

    /// <summary>
    /// While flying the sneak button is held to descend; on the ground a tap toggles sneaking.
    /// </summary>
    public bool IsFlyMode
    {
        get { return _isFlyMode; }
        set
        {
            _isFlyMode = value;
            FlyBtn.GetComponentInChildren<UISprite>().spriteName = value ? "walk" : "fly";
        }
    }

    private void Awake()
    {
        Instance = this;
        MenuBtn.Clicked += () => Raise(MenuBtnClick);
        FlyBtn.Clicked += () => Raise(FlyBtnClick);
        ChatBtn.Clicked += () => Raise(ChatBtnClick);
        ReportAbuseBtn.Clicked += OnReportAbuseBtnClick;
        SneakBtn.Clicked += () => { if (!_isFlyMode) Raise(SneakBtnClick); };
        UIEventListener.Get(SneakBtn.gameObject).onPress += (go, state) => { if (_isFlyMode) OnSneakPress(state); };
        UIEventListener.Get(JumpBtn.gameObject).onPress += (go, state) => { if (JumpBtnPress != null) JumpBtnPress(state); };
        _chatTop = ChatWnd.transform.localPosition.y;
        FadeSprite.GetComponent<UIWidget>().color = Color.black;
        Fade = true;
        Loader.Enabled = false;
        CubeCursor.Hide();
        SetEnabled(HUDComponents.All, false);
    }

    private void Start()
    {
        if (PlayerInput.Instance != null)
            PlayerInput.Instance.Crouch += OnSneakPress;
    }

    private void OnDestroy()
    {
        if (PlayerInput.Instance != null)
            PlayerInput.Instance.Crouch -= OnSneakPress;
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Shows the parts of the game mode and the player's hot bar, and reports Initialized once laid
    /// out.
    /// </summary>
    public void Init()
    {
        Toolbox.Init();
        SetLeftRightHandedMode();
        SetEnabled(HUDComponents.All, _enabled);
        StartCoroutine(InitCoroutine());
    }

    private IEnumerator InitCoroutine()
    {
        yield return null;
        Raise(Initialized);
    }

    /// <summary>
    /// Sets up the chat and the system messages once, and puts the chat under the stats rows.
    /// </summary>
    public void InitChatWindow()
    {
        if (!_chatInitialized)
        {
            _chatInitialized = true;
            ChatWnd.Init(ChatWidth, ChatHeight, 50, 3, UIWidget.Pivot.TopLeft);
            SystemMessagesWnd.Init(ChatWidth, 5, 2, 5, UIWidget.Pivot.Top);
            // Lines that arrived before the chat was set up.
            foreach (string line in ChatHistory.Messages)
                ChatWnd.Add(line);
            // The chat's input window wakes once (finding its panel), hidden.
            InputWnd.gameObject.SetActive(true);
            InputWnd.Hide();
        }
        int rows = Globals.IsSurvival ? (ArmorUI.Enabled ? 3 : 2) : 0;
        Vector3 position = ChatWnd.transform.localPosition;
        ChatWnd.transform.localPosition = new Vector3(position.x, _chatTop - rows * StatsRowHeight, position.z);
        SetEnabled(HUDComponents.Chat | HUDComponents.SystemMessages, _enabled);
    }

    public void SetEnabled(HUDComponents components, bool state)
    {
        if ((components & HUDComponents.Toolbox) != 0)
            Toolbox.Hotkeys.gameObject.SetActive(state);
        if ((components & HUDComponents.Joystick) != 0)
            Joystick.Visible = state && !OptionsStorage.HideMovePad;
        if ((components & HUDComponents.Buttons) != 0)
        {
            foreach (UIButtonAdv button in new[] { MenuBtn, SneakBtn, JumpBtn })
                button.gameObject.SetActive(state);
            FlyBtn.gameObject.SetActive(state && !Globals.IsSurvival);
            ChatBtn.gameObject.SetActive(state && Globals.IsMultiplayerMode);
            ReportAbuseBtn.gameObject.SetActive(state && Globals.IsMultiplayerMode);
        }
        if ((components & HUDComponents.Cross) != 0)
            Cross.gameObject.SetActive(state && OptionsStorage.IsSplitControlMode);
        if ((components & HUDComponents.Stats) != 0)
        {
            LivesUI.Enabled = HungerUI.Enabled = state && Globals.IsSurvival;
            ArmorUI.Enabled = state && Globals.IsSurvival;
        }
        if ((components & HUDComponents.Chat) != 0 && _chatInitialized)
            ChatWnd.Enabled = state && Globals.IsMultiplayerMode;
        if ((components & HUDComponents.SystemMessages) != 0 && _chatInitialized)
            SystemMessagesWnd.Enabled = state;
    }

    /// <summary>
    /// Fades the screen to black (fadeOut) or back in over the duration.
    /// </summary>
    public void Fading(bool fadeOut, float duration = 0.5f)
    {
        Fade = fadeOut;
        FadeSprite.duration = duration;
        FadeSprite.FadeTo(FadeSprite.GetComponent<UIWidget>().color, fadeOut ? Color.black : new Color(0f, 0f, 0f, 0f));
    }

    /// <summary>
    /// Puts the cursor on the block the ray hits: the breaking cursor, animated over the dig time,
    /// or the plain one.
    /// </summary>
    public void HighlightBlock(Map map, Ray ray, bool isBreak = true)
    {
        Vector3i? block = RayBoxCollision.Raycast(map, true, ray);
        if (!block.HasValue)
        {
            HideHighlightBlock();
            return;
        }
        CubeCursor.transform.position = Vector3i.Map2UnityPosition(block.Value);
        CubeCursor.Show(isBreak, PlayerInput.Instance != null ? PlayerInput.Instance.DigTime : 1f);
    }

    public void HideHighlightBlock()
    {
        CubeCursor.Hide();
    }

    /// <summary>
    /// Ends a highlight; with the cross shown the plain cursor stays on the block aimed at.
    /// </summary>
    public void HideHighlightBlock(Map map, Ray ray)
    {
        if (OptionsStorage.IsSplitControlMode && Cross.gameObject.activeSelf)
            HighlightBlock(map, ray, false);
        else
            HideHighlightBlock();
    }

    public void ShowToolboxWindow(Toolbox.WindowType windowType)
    {
        Toolbox.ShowWindow(windowType);
    }

    public void SetTopButtonsState(bool state)
    {
        foreach (UIButtonAdv button in new[] { MenuBtn, FlyBtn, ChatBtn, ReportAbuseBtn })
            button.isEnabled = state;
    }

    /// <summary>
    /// Split control aims with the cross in the middle of the screen.
    /// </summary>
    public void SetLeftRightHandedMode()
    {
        Cross.gameObject.SetActive(_enabled && OptionsStorage.IsSplitControlMode);
    }

    /// <summary>
    /// Flashes the screen red.
    /// </summary>
    public void OnPlayerDamaged()
    {
        DamageSprite.duration = 0.4f;
        DamageSprite.FadeTo(new Color(1f, 0f, 0f, 0.5f), new Color(1f, 0f, 0f, 0f));
    }

    public void PlayerEntityHealthsChanged(int health, bool highlighted)
    {
        LivesUI.SetValue(health, highlighted);
    }

    public void PlayerEntityHungerChanged(int foodLevel, bool highlighted)
    {
        HungerUI.SetValue(foodLevel, highlighted);
    }

    /// <summary>
    /// Poison tints the hearts.
    /// </summary>
    public void PlayerEntityPoisonChanged(bool poisoned)
    {
        LivesUI.SetValue(Player.Instance.Health, false, poisoned);
    }

    public void OnReportAbuseBtnClick()
    {
        Raise(ReportAbuseBtnClick);
    }

    private void OnSneakPress(bool state)
    {
        if (SneakBtnPress != null)
            SneakBtnPress(state);
    }

    private static void Raise(Action handler)
    {
        if (handler != null)
            handler();
    }
}
