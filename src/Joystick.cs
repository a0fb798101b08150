using System;
using UnityEngine;

/// <summary>
/// The on-screen move pad: dragging the thumb away from the centre moves the player (x strafes,
/// y goes forward, each -1..1); its jump button reports press and release.
/// </summary>
public class Joystick : MonoBehaviour
{
    public Transform Thumb;
    public UIButtonAdv JumpButton;
    public float Radius = 60f;

    private Vector2 _position;

    public event Action<bool> JumpButtonPressed;
    public event Action<Vector2> PositionChanged;

    /// <summary>
    /// The finger moving the pad, -1 when none.
    /// </summary>
    public int WorkingFinger { get; private set; } = -1;

    public bool IsWorking
    {
        get { return WorkingFinger >= 0; }
    }

    public bool Visible
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// A disabled pad lets go of the thumb and takes no touches.
    /// </summary>
    public bool Enabled
    {
        get { return enabled; }
        set
        {
            if (!value)
                Release();
            enabled = value;
        }
    }

    private void Awake()
    {
        UIEventListener.Get(JumpButton.gameObject).onPress += (go, state) =>
        {
            if (JumpButtonPressed != null)
                JumpButtonPressed(state);
        };
    }

    private void OnPress(bool pressed)
    {
        if (!enabled)
            return;
        if (pressed)
            WorkingFinger = PlayerInput.MouseFinger;
        else
            Release();
    }

    private void OnDrag(Vector2 delta)
    {
        if (!enabled || !IsWorking)
            return;
        _position += delta / Radius;
        if (_position.magnitude > 1f)
            _position = _position.normalized;
        Thumb.localPosition = _position * Radius;
        if (PositionChanged != null)
            PositionChanged(_position);
    }

    private void Release()
    {
        WorkingFinger = -1;
        if (_position == Vector2.zero)
            return;
        _position = Vector2.zero;
        Thumb.localPosition = Vector3.zero;
        if (PositionChanged != null)
            PositionChanged(_position);
    }
}
