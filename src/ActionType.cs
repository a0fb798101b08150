/// <summary>
/// Player actions sent to the others in a room; the value is the action byte on the wire.
/// </summary>
public enum ActionType
{
    Click = 0,
    HoldStart = 1,
    HoldFinish = 2,
}
