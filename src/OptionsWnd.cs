using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.Tools;
using UnityEngine;

/// <summary>
/// The options window: one OptionWndItem row an option kept by OptionsStorage. A click changes a
/// switch or opens the name prompt or the skin list; a slider sets a number between its bounds.
/// </summary>
public class OptionsWnd : MonoBehaviour
{
    public UILabel Title;
    public UISprite Background;
    public UIButtonAdv BackButton;
    public UIGrid Grid;
    public OptionWndItem LabelItemPrefab;
    public OptionWndItem SliderItemPrefab;
    public OptionWndItem SkinItemPrefab;
    public InputWnd InputWnd;
    public SkinListWnd SkinListWnd;

    private readonly List<Action> _refreshActions = new List<Action>();
    private OptionWndItem _playerNameItem;
    private OptionWndItem _skinItem;
    private OptionWndItem _lookRadiusItem;
    private bool _skinsAdded;
    private bool _refreshing;

    public static bool IsShowing { get; private set; }

    public event Action Closed;

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set
        {
            IsShowing = value;
            gameObject.SetActive(value);
            if (value)
            {
                Refresh();
                PlayerInput.Instance.EscapePressed += PlayerInputOnEscapePressed;
            }
            else
            {
                Background.gameObject.SetActive(false);
                PlayerInput.Instance.EscapePressed -= PlayerInputOnEscapePressed;
            }
        }
    }

    private void Awake()
    {
        Title.text = Language.Get("OptionsWnd_TITLE");
        BackButton.Label.text = Language.Get("HelpWnd_BACK");
        BackButton.Clicked += Close;
        _playerNameItem = AddItem(LabelItemPrefab, "PlayerName", () => _playerNameItem.SetValue(OptionsStorage.PlayerName));
        _playerNameItem.Clicked += PlayerNameItemOnClicked;
        _skinItem = AddItem(SkinItemPrefab, "Skin", () => _skinItem.SetValue((Skin)OptionsStorage.Skin));
        _skinItem.Clicked += SkinItemOnClicked;
        _lookRadiusItem = AddSlider("LookRadius", 1, 4, () => OptionsStorage.ChunkletLookRadius, v => OptionsStorage.ChunkletLookRadius = Mathf.RoundToInt(v));
        AddSlider("FogDistance", 16, 96, () => OptionsStorage.FogDistance, v => OptionsStorage.FogDistance = v);
        AddSlider("FarClip", 32, 128, () => OptionsStorage.MainCameraFarClip, v => OptionsStorage.MainCameraFarClip = v);
        AddSlider("Brightness", 0, 1, () => OptionsStorage.DarkAreaBrightness, v => OptionsStorage.DarkAreaBrightness = v);
        AddSwitch("Clouds", () => OptionsStorage.EnableClouds, v => OptionsStorage.EnableClouds = v);
        AddSwitch("Autojump", () => OptionsStorage.Autojump, v => OptionsStorage.Autojump = v);
        AddSwitch("HideMovePad", () => OptionsStorage.HideMovePad, v => OptionsStorage.HideMovePad = v);
        AddSwitch("SplitControl", () => OptionsStorage.IsSplitControlMode, v => OptionsStorage.IsSplitControlMode = v);
        AddSwitch("Sound", () => OptionsStorage.Sound, v => OptionsStorage.Sound = v);
        Grid.Reposition();
        SkinListWnd.Closed += SkinListWndOnClosed;
    }

    // A window that goes with its scene no longer shows.
    private void OnDestroy()
    {
        IsShowing = false;
    }

    /// <summary>
    /// Shows the window's own background, for use over the game where no fade covers the world.
    /// </summary>
    public void EnableBackground()
    {
        Background.gameObject.SetActive(true);
    }

    public void Close()
    {
        PlayerPrefs.Save();
        Enabled = false;
        if (Closed != null)
            Closed();
    }

    /// <summary>
    /// Values are shown as kept. The view radius is fixed while a world is open, and the name and
    /// skin while a multiplayer game runs, since the server got them at login.
    /// </summary>
    private void Refresh()
    {
        _refreshing = true;
        foreach (Action refresh in _refreshActions)
            refresh();
        _refreshing = false;
        _lookRadiusItem.Enabled = !Globals.IsGameMode;
        _playerNameItem.Enabled = _skinItem.Enabled = !Globals.IsMultiplayerMode;
    }

    private OptionWndItem AddItem(OptionWndItem prefab, string optionName, Action refresh)
    {
        OptionWndItem item = NGUITools.AddChild(Grid.gameObject, prefab.gameObject).GetComponent<OptionWndItem>();
        item.name = optionName;
        item.Icon.spriteName = optionName;
        item.Name = Language.Get("OptionsWnd_" + optionName.ToUpperInvariant());
        item.Enabled = true;
        _refreshActions.Add(refresh);
        return item;
    }

    private void AddSwitch(string optionName, Func<bool> get, Action<bool> set)
    {
        OptionWndItem item = null;
        item = AddItem(LabelItemPrefab, optionName, () => item.SetValue(get()));
        item.Clicked += () =>
        {
            if (!item.Enabled)
                return;
            Audio.PlayButtonClick();
            set(!get());
            item.SetValue(get());
        };
    }

    /// <summary>
    /// The slider runs from min to max; after each move it shows the value as kept (rounded, or
    /// unchanged on a greyed row).
    /// </summary>
    private OptionWndItem AddSlider(string optionName, float min, float max, Func<float> get, Action<float> set)
    {
        OptionWndItem item = null;
        item = AddItem(SliderItemPrefab, optionName, () => item.SetValue((get() - min) / (max - min)));
        UISlider slider = item.Value.GetComponent<UISlider>();
        EventDelegate.Add(slider.onChange, () =>
        {
            if (item.Enabled && !_refreshing)
                set(min + (max - min) * slider.value);
            item.SetValue((get() - min) / (max - min));
        });
        return item;
    }

    private void PlayerNameItemOnClicked()
    {
        if (!_playerNameItem.Enabled)
            return;
        Audio.PlayButtonClick();
        InputWnd.Show(Language.Get("OptionsWnd_PLAYERNAME"), null, OptionsStorage.PlayerName, true, LangResources.Windows.Ok, LangResources.Windows.Cancel, 16, UIInput.KeyboardType.Default, false, true, false);
        InputWnd.Closed += InputWndOnClosed;
    }

    /// <summary>
    /// An empty or non-ASCII name is not taken; the name shown stays.
    /// </summary>
    private void InputWndOnClosed(DefaultWnd.Result result, string playerName)
    {
        InputWnd.Closed -= InputWndOnClosed;
        playerName = playerName.Trim();
        if (result == DefaultWnd.Result.LeftButton && playerName.Length > 0 && playerName.IsASCIIString())
            OptionsStorage.PlayerName = playerName;
        _playerNameItem.SetValue(OptionsStorage.PlayerName);
    }

    private void SkinItemOnClicked()
    {
        if (!_skinItem.Enabled)
            return;
        Audio.PlayButtonClick();
        SkinListWnd.Enabled = true;
        if (!_skinsAdded)
            SkinListWnd.Init((Skin[])Enum.GetValues(typeof(Skin)));
        _skinsAdded = true;
    }

    private void SkinListWndOnClosed(SkinListWnd.Result result)
    {
        if (result != SkinListWnd.Result.SelectSkin)
            return;
        Skin skin = SkinListWnd.SelectedItem.GetValue<Skin>();
        OptionsStorage.Skin = (short)skin;
        _skinItem.SetValue(skin);
        SkinListWnd.Enabled = false;
    }

    /// <summary>
    /// Escape goes to the name prompt or the skin list while one of them is open.
    /// </summary>
    private void PlayerInputOnEscapePressed()
    {
        if (!SkinListWnd.Enabled && !DefaultWnd.IsShowing)
            Close();
    }
}
