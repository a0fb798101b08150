/// <summary>
/// Base of every network event: the one-byte event type from the EventType table.
/// </summary>
public class GameEvent
{
    public byte EventType { get; protected set; }
}
