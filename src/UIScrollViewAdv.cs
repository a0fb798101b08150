using System;
using UnityEngine;

/// <summary>
/// Scroll view that reports its vertical moves, by wheel or by its scroll bar (0 is the top, 1 the
/// bottom): reaching the bottom, leaving the bottom, and moving further up.
/// </summary>
public class UIScrollViewAdv : UIScrollView
{
    private float _lastValue;

    public event Action BottomReached;
    public event Action MovedBottom;
    public event Action MovedTop;

    private void Start()
    {
        if (verticalScrollBar == null)
            return;
        _lastValue = verticalScrollBar.value;
        EventDelegate.Add(verticalScrollBar.onChange, OnScrollBarChange);
    }

    public override void ResetPosition()
    {
        // A reset is not a move by the player, so it reports nothing.
        _lastValue = 0f;
        base.ResetPosition();
    }

    private void OnScrollBarChange()
    {
        float before = _lastValue;
        float after = _lastValue = verticalScrollBar.value;
        Action handler = after >= 1f && before < 1f ? BottomReached : after >= before ? null : before >= 1f ? MovedBottom : MovedTop;
        if (handler != null)
            handler();
    }
}
