using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Tools;
using UnityEngine;

/// <summary>
/// Modal window with a title and one or two buttons; reports the button pressed through Closed.
/// Escape answers with the right button, or with the only one, as Android's Back key does.
/// </summary>
public class DefaultWnd : MonoBehaviour
{
    public enum Result
    {
        LeftButton,
        RightButton,
        Cancel
    }

    private static readonly List<DefaultWnd> ShownWindows = new List<DefaultWnd>();

    public UILabel Label;
    public UISprite Background;
    public UIButtonAdv OkButton;
    public UIButtonAdv CancelButton;
    public bool HideOnClose = true;
    public bool ChangeSize;

    private Transform _cachedTransform;
    private bool _singleButton;

    public event Action<Result> Closed;

    /// <summary>
    /// True while any window of this kind is shown; destroyed windows no longer count.
    /// </summary>
    public static bool IsShowing
    {
        get
        {
            ShownWindows.RemoveAll(w => w == null);
            return ShownWindows.Count > 0;
        }
    }

    public Transform CachedTransform
    {
        get { return _cachedTransform ?? (_cachedTransform = transform); }
    }

    public Vector3 Position
    {
        get { return CachedTransform.localPosition; }
        set { CachedTransform.localPosition = value; }
    }

    protected virtual void Awake()
    {
        OkButton.Clicked += () => Close(Result.LeftButton);
        CancelButton.Clicked += () => Close(Result.RightButton);
    }

    /// <summary>
    /// A null rightBtn shows the left button alone.
    /// </summary>
    public void Show(string wndName, string leftBtn, string rightBtn)
    {
        Label.text = wndName;
        OkButton.Label.text = leftBtn;
        _singleButton = rightBtn == null;
        CancelButton.gameObject.SetActive(!_singleButton);
        if (!_singleButton)
            CancelButton.Label.text = rightBtn;
        Show();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (!ShownWindows.Contains(this))
        {
            ShownWindows.Add(this);
            PlayerInput.Instance.EscapePressed += PlayerInputOnEscapePressed;
        }
        StartCoroutine(Reposition());
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
        if (ShownWindows.Remove(this))
            PlayerInput.Instance.EscapePressed -= PlayerInputOnEscapePressed;
    }

    public void Close(Result result)
    {
        OnClosed(result);
    }

    protected virtual void OnClosed(Result result)
    {
        if (HideOnClose)
            Hide();
        if (Closed != null)
            Closed(result);
    }

    protected void PlayerInputOnReturnBtnPressed()
    {
        Close(Result.LeftButton);
    }

    private void PlayerInputOnEscapePressed()
    {
        Close(_singleButton ? Result.LeftButton : Result.RightButton);
    }

    /// <summary>
    /// Once the widgets are laid out: the left button moves to the middle when it is alone, and the
    /// background fits the content shown.
    /// </summary>
    protected IEnumerator Reposition()
    {
        yield return new WaitForEndOfFrame();
        Vector3 ok = OkButton.transform.localPosition;
        float x = CancelButton.gameObject.activeSelf ? -Mathf.Abs(CancelButton.transform.localPosition.x) : 0f;
        OkButton.transform.localPosition = new Vector3(x, ok.y, ok.z);
        if (Background == null || !Background.gameObject.activeSelf)
            yield break;
        Background.enabled = false;
        Bounds content = NGUIMath.CalculateRelativeWidgetBounds(CachedTransform);
        Background.enabled = true;
        Background.height = Mathf.RoundToInt(content.size.y) + Tools.BigMargin * 2;
    }
}
