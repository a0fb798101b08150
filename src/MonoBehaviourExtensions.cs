using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs an action later on a behaviour's coroutines.
/// </summary>
public static class MonoBehaviourExtensions
{
    /// <summary>
    /// Runs the action on the next frame.
    /// </summary>
    public static Coroutine DelayedStart(this MonoBehaviour behaviour, Action action)
    {
        return behaviour.StartCoroutine(Delayed(action, null));
    }

    /// <summary>
    /// Runs the action after the given seconds of game time; a paused game (time scale 0) holds it.
    /// </summary>
    public static Coroutine DelayedStart(this MonoBehaviour behaviour, Action action, float seconds)
    {
        return behaviour.StartCoroutine(Delayed(action, new WaitForSeconds(seconds)));
    }

    public static Coroutine DelayedStart(this MonoBehaviour behaviour, Action action, YieldInstruction wait)
    {
        return behaviour.StartCoroutine(Delayed(action, wait));
    }

    /// <summary>
    /// Runs the action after the given seconds of real time, so it also fires while the game is
    /// paused.
    /// </summary>
    public static Coroutine DelayedStartPause(this MonoBehaviour behaviour, Action action, float seconds)
    {
        return behaviour.StartCoroutine(DelayedRealtime(action, seconds));
    }

    private static IEnumerator Delayed(Action action, YieldInstruction wait)
    {
        yield return wait;
        action();
    }

    private static IEnumerator DelayedRealtime(Action action, float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end)
        {
            yield return null;
        }
        action();
    }
}
