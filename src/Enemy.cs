using UnityEngine;

/// <summary>
/// The avatar of another player in the room: its name over the head; it walks to the position of
/// the player's camera record, faces the player's look direction and shows clicks and digging.
/// </summary>
public class Enemy : MonoBehaviour
{
    public UILabel NameLabel;
    public Animation Animation;
    // Blocks a second the avatar walks to a new position; farther moves (teleports, respawns)
    // are made at once.
    public float Speed = 10f;
    public float MaxWalkDistance = 8f;

    private const string WalkClip = "Walk", HitClip = "Hit", DigClip = "Dig";

    private PlayerInfo _info;
    private Vector3 _target;

    /// <summary>
    /// Setting the player puts the avatar at the player's position at once.
    /// </summary>
    public PlayerInfo Info
    {
        get { return _info; }
        set
        {
            _info = value;
            NameLabel.text = value.Name;
            Move(false);
        }
    }

    /// <summary>
    /// Goes to the position of the camera record, walking there when animated.
    /// </summary>
    public void Move(bool animate)
    {
        _target = _info.Camera.at;
        Vector3 look = _info.Camera.eye;
        if (look.x != 0f || look.z != 0f)
            transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg, 0f);
        if (!animate || Vector3.Distance(transform.position, _target) > MaxWalkDistance)
        {
            transform.position = _target;
            return;
        }
        if (!Animation.IsPlaying(DigClip))
            Animation.Play(WalkClip);
    }

    /// <summary>
    /// Shows an action of the player (an ActionType value): a click swings the hand once, digging
    /// swings until it stops.
    /// </summary>
    public void Action(int action)
    {
        switch ((ActionType)action)
        {
            case ActionType.Click:
                Animation.Play(HitClip);
                break;
            case ActionType.HoldStart:
                Animation.Play(DigClip);
                break;
            case ActionType.HoldFinish:
                Animation.Stop();
                break;
        }
    }

    private void Update()
    {
        if (transform.position == _target)
            return;
        transform.position = Vector3.MoveTowards(transform.position, _target, Speed * Time.deltaTime);
        if (transform.position == _target && Animation.IsPlaying(WalkClip))
            Animation.Stop();
    }
}
