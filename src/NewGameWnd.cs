/*
 * New-game dialog built on the input window: a world-name input, Creative/Survival toggles, and a
 * map popup that is shown only in Creative. On close it turns the toggles and the popup text into
 * GameType and Map, then lets the base window finish closing. PopupListOnClick flips the input's
 * collider on each click. Pressing Ok or Cancel, changing the popup selection, a main-menu fade
 * click, or switching modes turns the collider back on. While the input is selected, the window is
 * lifted and later returned to the position captured in Show.
 */
using UnityEngine;

public class NewGameWnd : InputWnd
{
    public UIPopupList PopupList;
    public UIToggle CreativeChkBx;
    public UIToggle SurvivalChkBx;

    private bool _creativeWasChecked;
    private Vector3 _defaultPosition;

    public GameType GameType
    {
        get;
        private set;
    }

    public MapType Map
    {
        get;
        set;
    }

    /// <summary>
    /// The map is chosen by comparing against localized strings, so popup text matching neither the
    /// flat nor the predefined entry gives Random. Survival always gives Random.
    /// </summary>
    protected override void OnClosed(Result result)
    {
        if (CreativeChkBx.value)
        {
            GameType = GameType.Creative;
            if (PopupList.value == Language.Get("NewGameWnd_FLATMAP"))
                Map = MapType.Flat;
            else if (PopupList.value == Language.Get("NewGameWnd_PREDEFINED_MAP"))
                Map = MapType.Saved;
            else
                Map = MapType.Random;
        }
        else
        {
            GameType = GameType.Survival;
            Map = MapType.Random;
        }
        base.OnClosed(result);
    }

    protected override void Awake()
    {
        CreativeChkBx.GetComponentInChildren<UILabel>().text = Language.Get("NewGameWnd_CREATIVE");
        SurvivalChkBx.GetComponentInChildren<UILabel>().text = Language.Get("NewGameWnd_SURVIVAL");
        Input.GetComponentInChildren<UILabel>().text = Assets.Scripts.Enums.LangResources.Messages.EnterWorldName;
        // The items are rebuilt in the current language, and Random is selected so a Creative
        // close with no change yields MapType.Random.
        PopupList.items.Clear();
        PopupList.items.Add(Language.Get("NewGameWnd_RANDOM_MAP"));
        PopupList.items.Add(Language.Get("NewGameWnd_FLATMAP"));
        PopupList.items.Add(Language.Get("NewGameWnd_PREDEFINED_MAP"));
        PopupList.value = Language.Get("NewGameWnd_RANDOM_MAP");
        // Both toggles go to one handler, which uses _creativeWasChecked to tell whether the mode
        // actually changed.
        UIEventListener.Get(CreativeChkBx.gameObject).onClick += go => SurvivalChkBxOnClick();
        UIEventListener.Get(SurvivalChkBx.gameObject).onClick += go => SurvivalChkBxOnClick();
        UIEventListener.Get(PopupList.gameObject).onClick += go => PopupListOnClick();
        MainMenu.FadeClicked += MainMenuOnFadeClicked;
        EventDelegate.Add(PopupList.onChange, OnSelectionChange);
        PopupList.fontSize = 40;
        UIEventListener.Get(CancelButton.gameObject).onPress += (go, press) => Input.collider.enabled = true;
        UIEventListener.Get(OkButton.gameObject).onPress += (go, press) => Input.collider.enabled = true;
        base.Awake();
    }

    public override void Show(string wndName, string message, string inputText, bool showText, string leftBtn, string rightBtn, int maxChars = 0, UIInput.KeyboardType type = UIInput.KeyboardType.Default, bool isPassword = false, bool focus = false, bool multiLine = true, bool changePanelDepth = false, bool trueTypeFont = false)
    {
        // changePanelDepth and trueTypeFont are not passed on, so the base gets its own defaults
        // for them.
        base.Show(wndName, message, inputText, showText, leftBtn, rightBtn, maxChars, type, isPassword, focus, multiLine);
        Input.label.multiLine = false;
        // The position is captured after the base Show, so OnInputSelect(false) restores the
        // window to where it was shown.
        _defaultPosition = CachedTransform.localPosition;
    }

    private void OnDestroy()
    {
        MainMenu.FadeClicked -= MainMenuOnFadeClicked;
    }

    private void OnSelectionChange()
    {
        Audio.PlayButtonClick();
        Input.collider.enabled = true;
    }

    private void MainMenuOnFadeClicked()
    {
        Input.collider.enabled = true;
    }

    private void SurvivalChkBxOnClick()
    {
        // Returns when the mode is unchanged. For example, with _creativeWasChecked false,
        // clicking an already-on Survival toggle leaves SurvivalChkBx.value true and exits here
        // without a sound or relayout.
        if (_creativeWasChecked && CreativeChkBx.value || !_creativeWasChecked && SurvivalChkBx.value)
            return;
        Audio.PlayButtonClick();
        Input.collider.enabled = true;
        PopupList.gameObject.SetActive(CreativeChkBx.value);
        if (!CreativeChkBx.value)
        {
            // When switching to Survival, any open drop-down under the popup's parent is destroyed
            // so it does not stay on screen after the popup is hidden.
            var popupList = PopupList.transform.parent.FindChild("Drop-down List");
            if (popupList != null)
                Destroy(popupList.gameObject);
        }
        StartCoroutine(Reposition());
        // Stored last, so the next click compares against the mode just applied.
        _creativeWasChecked = CreativeChkBx.value;
    }

    private void PopupListOnClick()
    {
        Audio.PlayButtonClick();
        // Each popup click flips the input collider: the first click turns it off, the next turns
        // it back on.
        Input.collider.enabled = !Input.collider.enabled;
    }

    protected override void OnInputSelect(bool state)
    {
        // On select, the window keeps its x and moves to half the background height. On deselect,
        // it goes back to _defaultPosition.
        CachedTransform.localPosition = state ? new Vector2(CachedTransform.localPosition.x, Background.height * 0.5f) : _defaultPosition;
        base.OnInputSelect(state);
    }
}
