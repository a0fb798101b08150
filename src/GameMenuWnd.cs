/*
 * In-game pause menu window. Awake wires each button's click to a handler and sets localized
 * labels, and outside multiplayer it removes the player-list and report-abuse buttons. Every
 * handler goes through OnClosed, which plays a click sound and raises Closed with a Result naming
 * the button pressed. The window never hides itself, so the subscriber decides what happens next.
 * The first time it is shown through Enabled, a coroutine lays out the content and sizes the
 * background once.
 */
using System;
using System.Collections;
using Assets.Scripts.Multiplayer;
using UnityEngine;

public class GameMenuWnd : MonoBehaviour
{
    public UIButtonAdv BackToGameBtn;
    /// <summary>
    /// Extra height added to the measured content height when Recalc sizes the background.
    /// </summary>
    public int Border = 7;

    public UISprite Background;
    public UITablePositioned Content;
    public UIButtonAdv PlayersListBtn;
    public UIButtonAdv QuitBtn;
    public UIButtonAdv OptionsBtn;
    public UIButtonAdv ReportAbuseBtn;
    public UIButtonAdv ClearChatBtn;

    /// <summary>
    /// Set when Recalc finishes, so later showings keep the first layout.
    /// </summary>
    private bool _recalculated;

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set
        {
            gameObject.SetActive(value);
            // IsShowing is static, so it reflects whichever instance last set Enabled.
            IsShowing = value;
            if(value && !_recalculated)
                StartCoroutine(Recalc());
        }
    }

    public static bool IsShowing { get; private set; }

    private void Awake()
    {
        if (Globals.IsMultiplayerMode)
        {
            PlayersListBtn.Clicked += PlayersListBtnOnClick;
            ReportAbuseBtn.Clicked += ReportAbuseBtnOnClick;
        }
        else
        {
            // Destroy is deferred to the end of the frame in Unity, so the label assignments below
            // still reach these buttons.
            Destroy(PlayersListBtn.gameObject);
            Destroy(ReportAbuseBtn.gameObject);
        }
        BackToGameBtn.Clicked += OnBackToGameBtnClick;
        QuitBtn.Clicked += QuitBtnOnClick;
        OptionsBtn.Clicked += OptionsBtnOnClick;
        ClearChatBtn.Clicked += ClearChatBtnOnClicked;

        QuitBtn.Label.text = Language.Get("GameMenuWnd_QUIT_TITLE");
        OptionsBtn.Label.text = Language.Get("MainMenu_OPTIONS");
        BackToGameBtn.Label.text = Language.Get("GameMenuWnd_BACK_GAME");
        PlayersListBtn.Label.text = Language.Get("GameMenuWnd_PLAYERS_LIST");
        ReportAbuseBtn.Label.text = "Report Abuse";

        Content.transform.Find("0.Label").GetComponent<UILabel>().text = Language.Get("GameMenuWnd_GAME_MENU");
    }

    private void OnBackToGameBtnClick()
    {
        OnClosed(Result.BackToGame);
    }

    private void OnClosed(Result result)
    {
        Audio.PlayButtonClick();
        if (Closed != null) 
            Closed(result);
    }

    public event Action<Result> Closed;

    private void ReportAbuseBtnOnClick()
    {
        OnClosed(Result.ReportAbuse);
    }

    private void PlayersListBtnOnClick()
    {
        OnClosed(Result.PlayersList);
    }

    private void QuitBtnOnClick()
    {
        OnClosed(Result.QuitToTitle);
    }

    private void OptionsBtnOnClick()
    {
        OnClosed(GameMenuWnd.Result.Options);
    }

    private void ClearChatBtnOnClicked()
    {
        OnClosed(GameMenuWnd.Result.ClearChat);
    }

    public enum Result
    {
        BackToGame,
        PlayersList,
        Options,
        QuitToTitle,
        ReportAbuse,
        ClearChat
    }

    private IEnumerator Recalc()
    {
        // One frame passes before Reposition and one after it, so the table's layout is applied
        // before its bounds are measured. For example, content 200 tall with the default Border
        // gives a background 207 tall.
        yield return null;
        Content.Reposition();
        yield return null;
        var height = NGUIMath.CalculateRelativeWidgetBounds(Content.transform).size.y + Border;
        Background.SetVector2Scale(Background.width, height);
        _recalculated = true;
    }

    /// <summary>
    /// Closing from code reports BackToGame, the same result as the back button, and also plays the
    /// click sound.
    /// </summary>
    public void Close()
    {
        OnClosed(Result.BackToGame);
    }
}
