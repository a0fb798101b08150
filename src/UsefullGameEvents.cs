using System.Collections.Generic;

public class UsefullGameEvents
{
    /// <summary>
    /// Event type codes checked by Contains. Any type not listed is not counted as useful.
    /// </summary>
    public static readonly List<byte> Events = new List<byte>()
    {
        1,
        10,
        12,
        14,
        18,
        24,
        27,
        30,
        34,
        37,
        51
    };

    public static bool Contains(GameEvent gameEvent)
    {
        return Events.Contains(gameEvent.EventType);
    }
}
