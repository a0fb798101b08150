/*
 * Help menu that opens external pages. On Awake each button in _buttons is matched to a HelpType
 * by its GameObject name, given a localized label, and set to open the URL mapped to that type.
 * The back button or escape hides the window, raises Closed, and clears the static IsShowing
 * through the Enabled setter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnlineHelpWnd : MonoBehaviour
{
    public enum HelpType
    {
        Wiki,
        Forum,
        Videos,
        WebSite,
        Updates,
        Facebook,
        Twitter,
        Support
    }

    public event Action Closed;

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set
        {
            IsShowing = value;
            gameObject.SetActive(value);
            if (value)
                PlayerInput.Instance.EscapePressed += OnClosed;
            else
                PlayerInput.Instance.EscapePressed -= OnClosed;
        }
    }

    /// <summary>
    /// Static, and set only through Enabled, so it holds the value most recently set by any
    /// instance.
    /// </summary>
    public static bool IsShowing { get; private set; }

    /// <summary>
    /// Every HelpType used as a button name needs an entry here, or the indexer in
    /// HelpButtonClicked throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<HelpType, string> _buttonsActions = new Dictionary<HelpType, string>
    {
        { HelpType.Wiki, "http://wiki.cubeworld.example/wiki/Main_Page" }, 
        { HelpType.Forum, "http://cubeworld.example/forum" }, 
        { HelpType.Videos, "http://www.youtube.com/user/CubeWorldChannel/feed" }, 
        { HelpType.WebSite, "http://cubeworld.example/" },
        { HelpType.Updates, "http://cubeworld.example/content/updates" }, 
        { HelpType.Facebook, "https://www.facebook.com/cubeworldpage" }, 
        { HelpType.Twitter, "https://twitter.com/CubeWorldChannel" }, 
        { HelpType.Support, "http://cubeworld.example/content/support-form?platform=googleplay" } 
    };

    [SerializeField]
    private UILabel _label;

    [SerializeField]
    private UIButtonAdv _backBtn;

    [SerializeField]
    private List<UIButtonAdv> _buttons;

    private void Awake()
    {
        _label.text = Language.Get("OptionsWnd_HELP");
        _backBtn.Label.text = Language.Get("HelpWnd_BACK");
        _backBtn.Clicked += OnClosed;
        foreach (var btn in _buttons)
        {
            var currentBtn = btn;
            // Enum.Parse throws ArgumentException if a button's name is not exactly a member name,
            // such as "Forum".
            var helpType = (HelpType)Enum.Parse(typeof(HelpType), currentBtn.name);
            // Builds keys such as "OnlineHelpWnd_Forum" from the enum member name.
            currentBtn.Label.text = Language.Get (string.Format ("OnlineHelpWnd_{0}", helpType));
            btn.Clicked += () => HelpButtonClicked(helpType);
        }
    }

    private void HelpButtonClicked(HelpType helpType)
    {
        Audio.PlayButtonClick();
        Application.OpenURL(_buttonsActions[helpType]);
    }

    private void OnClosed()
    {
        Audio.PlayButtonClick();
        Enabled = false;
        if (Closed != null)
            Closed();
    }

    /// <summary>
    /// Same path as the back button, including the click sound and the Closed event.
    /// </summary>
    public void Close()
    {
        OnClosed();
    }
}
