/*
 * Wraps FlurryAgent.Instance behind a static gate, so StartSession must run first: until it has,
 * each logging call and EndSession silently does nothing. StartSession passes the key only once,
 * and any later call returns early.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Flurry
{
    private const string FlurryKey = "YOUR_FLURRY_API_KEY";
    
    /// <summary>
    /// Set only by StartSession, and checked by every other method before it calls the agent.
    /// </summary>
    private static bool _isInitialized;
    
    public static void StartSession()
    {
        if (_isInitialized)
            return;
        
        FlurryAgent.Instance.onStartSession(FlurryKey);
        _isInitialized = true;
    }

    public static void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
    {
        if (!_isInitialized)
            return;
        
        FlurryAgent.Instance.logEvent(eventName, parameters);
    }

    public static void LogEvent(string eventName)
    {
        if (!_isInitialized)
            return;
        
        FlurryAgent.Instance.logEvent(eventName);
    }

    public static void EndSession()
    {
        if (!_isInitialized)
            return;
        
        FlurryAgent.Instance.onEndSession();
    }
}
