using System.Collections.Generic;

/// <summary>
/// The chat lines of the current room, kept so the chat window can be filled again when it is
/// laid out anew. A player's own lines read "Name: text".
/// </summary>
public static class ChatHistory
{
    public const int MaxCount = 50;

    private static readonly List<string> Lines = new List<string>();

    public static IEnumerable<string> Messages
    {
        get { return Lines.ToArray(); }
    }

    public static void Add(string message)
    {
        if (message == null)
            return;
        Lines.Add(message);
        // The oldest line goes first once the log is full.
        if (Lines.Count > MaxCount)
            Lines.RemoveAt(0);
    }

    /// <summary>
    /// Drops the lines written by a player who left the room.
    /// </summary>
    public static void Remove(string playerName)
    {
        Lines.RemoveAll(line => line.StartsWith(playerName + ": "));
    }

    public static void Clear()
    {
        Lines.Clear();
    }
}
