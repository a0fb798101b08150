using UnityEngine;

/// <summary>
/// The local first-person player.
/// </summary>
public class Player : MonoBehaviour
{
    /// <summary>
    /// Walking speed in blocks a second.
    /// </summary>
    public float Speed = 4.3f;

    private float _strafing;
    private float _forward;
    private Vector3 _reportedPosition;
    private float _reportedRotation;

    public static Player Instance { get; private set; }

    public Vector3 Position
    {
        get { return transform.position; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        if (_strafing == 0f && _forward == 0f)
        {
            return;
        }

        // Walks on the ground plane, turned by the heading only.
        var heading = Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f);
        transform.position += heading * new Vector3(_strafing, 0f, _forward) * (Speed * Time.deltaTime);
    }

    /// <summary>
    /// Gives the position and the heading (degrees around the vertical); true when either changed
    /// since the last call.
    /// </summary>
    public bool GetCurrentPositionAndRotation(out Vector3 position, out float rotation)
    {
        position = Position;
        rotation = transform.rotation.eulerAngles.y;
        bool changed = position != _reportedPosition || rotation != _reportedRotation;
        _reportedPosition = position;
        _reportedRotation = rotation;
        return changed;
    }

    /// <summary>
    /// Sets the walk input, -1..1 sideways and forwards; 0, 0 stops.
    /// </summary>
    public void SetStrafingAndForward(float strafing, float forward)
    {
        _strafing = Mathf.Clamp(strafing, -1f, 1f);
        _forward = Mathf.Clamp(forward, -1f, 1f);
    }
}
