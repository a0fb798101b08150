using UnityEngine;

/// <summary>
/// Game log: joins the parts of a message and writes it to the engine log, tagged with the
/// component when one is given.
/// </summary>
public static class Logger
{
    public enum LogComponents
    {
        NetworkWorker,
        Network,
        Managers,
    }

    public static void Log(params string[] message)
    {
        Debug.Log(string.Concat(message));
    }

    public static void Log(LogComponents component, params string[] message)
    {
        Debug.Log(Tagged(component, message));
    }

    public static void LogWarning(params string[] message)
    {
        Debug.LogWarning(string.Concat(message));
    }

    public static void LogError(params string[] message)
    {
        Debug.LogError(string.Concat(message));
    }

    public static void LogError(LogComponents component, params string[] message)
    {
        Debug.LogError(Tagged(component, message));
    }

    private static string Tagged(LogComponents component, string[] message)
    {
        return "[" + component + "] " + string.Concat(message);
    }

    public static void Log(System.Exception exception)
    {
        Debug.LogException(exception);
    }

    public static void LogWarning(LogComponents component, params string[] message)
    {
        Debug.LogWarning(Tagged(component, message));
    }

    /// <summary>
    /// A message that must reach the log whatever is being logged (a choice the player made).
    /// </summary>
    public static void LogForcibly(string message)
    {
        Debug.Log(message);
    }
}
