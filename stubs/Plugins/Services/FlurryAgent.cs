// Stand-in for the Flurry analytics plug-in: writes the session and the events it is given to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryAgent
{
    public static readonly FlurryAgent Instance = new FlurryAgent();

    public void onStartSession(string apiKey)
    {
        Debug.Log("Flurry: session started");
    }

    public void logEvent(string eventName)
    {
        Debug.Log("Flurry: " + eventName);
    }

    public void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        Debug.Log("Flurry: " + eventName + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
    }

    public void onEndSession()
    {
        Debug.Log("Flurry: session ended");
    }
}
