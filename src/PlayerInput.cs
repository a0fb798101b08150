using System;
using UnityEngine;

/// <summary>
/// Turns keys, mouse buttons and mouse movement into the game's input events. A click builds, a
/// held button digs (DigStart, then Dig when the dig time has passed, again while held, DigStop on
/// release); mouse movement turns the view. Escape is reported even while input is disabled.
/// </summary>
public class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// The finger index reported with mouse look.
    /// </summary>
    public const int MouseFinger = 0;

    public float Sensitivity = 3f;
    public float HoldTime = 0.3f;
    public float DigTime = 0.5f;
    public KeyCode JumpKey = KeyCode.Space;
    public KeyCode CrouchKey = KeyCode.LeftShift;
    public KeyCode FlyKey = KeyCode.F;

    private bool _enabled;
    private Vector2 _move;
    private float _pressTime = -1f;
    private bool _digging;
    private float _digStartTime;

    public static PlayerInput Instance { get; private set; }

    public event Action<Vector2> Move;
    public event Action Jump;
    public event Action<Quaternion, int> Look;
    public event Action<Ray> Build;
    public event Action<Ray> DigStart;
    public event Action<Ray> Dig;
    public event Action<Ray?> DigStop;
    public event Action<bool> MoveModeChanged;
    public event Action<bool, Ray> Select;
    public event Action<bool> Crouch;
    public event Action EscapePressed;

    /// <summary>
    /// Yaw and pitch (-90..90) of the view in degrees.
    /// </summary>
    public Vector2 RotationAngle { get; set; }

    /// <summary>
    /// Blocks the game input until cleared, like Enabled = false.
    /// </summary>
    public bool Lock { get; set; }

    /// <summary>
    /// Off until the game enables it. Disabling ends a press in progress (a dig stops with no ray)
    /// and forgets the movement.
    /// </summary>
    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            if (_enabled && !value)
                EndPress();
            _enabled = value;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && EscapePressed != null)
            EscapePressed();
        if (!_enabled || Lock)
        {
            EndPress();
            return;
        }
        var move = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        if (move != _move)
        {
            _move = move;
            if (Move != null)
                Move(move);
        }
        if (Input.GetKey(JumpKey) && Jump != null)
            Jump();
        if (Input.GetKeyDown(CrouchKey) && Crouch != null)
            Crouch(true);
        if (Input.GetKeyUp(CrouchKey) && Crouch != null)
            Crouch(false);
        if (Input.GetKeyDown(FlyKey) && MoveModeChanged != null && Player.Instance != null)
            MoveModeChanged(Player.Instance.IsGravity);
        UpdateLook();
        UpdatePress();
    }

    private void UpdateLook()
    {
        float dx = Input.GetAxis("Mouse X"), dy = Input.GetAxis("Mouse Y");
        if (dx == 0f && dy == 0f)
            return;
        var angle = RotationAngle;
        RotationAngle = new Vector2(Mathf.Repeat(angle.x + dx * Sensitivity, 360f), Mathf.Clamp(angle.y - dy * Sensitivity, -90f, 90f));
        if (Look != null)
            Look(Quaternion.Euler(RotationAngle.y, RotationAngle.x, 0f), MouseFinger);
        if (_pressTime >= 0f && !_digging && Select != null)
            Select(true, ViewRay());
    }

    private void UpdatePress()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _pressTime = Time.time;
            if (Select != null)
                Select(true, ViewRay());
        }
        if (_pressTime < 0f)
            return;
        if (Input.GetMouseButton(0))
        {
            if (!_digging && Time.time - _pressTime >= HoldTime)
                StartDig();
            else if (_digging && Time.time - _digStartTime >= DigTime)
            {
                if (Dig != null)
                    Dig(ViewRay());
                StartDig();
            }
            return;
        }
        var ray = ViewRay();
        if (_digging)
        {
            if (DigStop != null)
                DigStop(ray);
        }
        else
        {
            if (Select != null)
                Select(false, ray);
            if (Build != null)
                Build(ray);
        }
        _pressTime = -1f;
        _digging = false;
    }

    private void StartDig()
    {
        _digging = true;
        _digStartTime = Time.time;
        if (DigStart != null)
            DigStart(ViewRay());
    }

    private void EndPress()
    {
        if (_digging && DigStop != null)
            DigStop(null);
        _digging = false;
        _pressTime = -1f;
        _move = Vector2.zero;
    }

    /// <summary>
    /// The ray from the eye through the middle of the view.
    /// </summary>
    private static Ray ViewRay()
    {
        Camera camera = Camera.main;
        return camera == null ? new Ray(Vector3.zero, Vector3.forward) : new Ray(camera.transform.position, camera.transform.forward);
    }
}
