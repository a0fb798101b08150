/*
 * Death dialog with two buttons that reports Respawn or QuitToTitle through the Closed event,
 * after a click sound. Show and Close only toggle the GameObject and the static IsShowing flag. A
 * button click does not hide the dialog, so a subscriber has to call Close.
 */
using System;
using UnityEngine;

public class DieWnd : MonoBehaviour
{
    public enum Result
    {
        Respawn = 0,
        QuitToTitle = 1
    }

    public UISprite Background;
    public UIButtonAdv RespawnBtn;
    public UIButtonAdv QuitBtn;
    public UILabel DieLbl;

    public static bool IsShowing { get; private set; }

    public event Action<Result> Closed;


    private void Awake()
    {
        QuitBtn.Clicked += QuitBtnOnClick;
        RespawnBtn.Clicked += RespawnBtnOnClick;
        // Starts hidden, which also resets IsShowing.
        Visible = false;
    }

    private void RespawnBtnOnClick()
    {
        OnClosed(Result.Respawn);
    }

    private void QuitBtnOnClick()
    {
        OnClosed(Result.QuitToTitle);
    }

    private void OnClosed(Result result)
    {
        Audio.PlayButtonClick();
        Action<Result> handler = Closed;
        if (handler != null) handler(result);
    }

    private bool Visible
    {
        set
        {
            gameObject.SetActive(value);
            IsShowing = value;
        }
    }

    public void Show()
    {
        Visible = true;
    }

    public void Close()
    {
        Visible = false;
    }
}
