using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game clock: 20 ticks a second of game time, 24000 ticks a day, tick 0 at 6:00 in the
/// morning. Tick handlers run on the main thread.
/// </summary>
public class TimeController : MonoBehaviour
{
    public const int TicksPerDay = 24000;
    public const float TickDuration = 0.05f;

    private readonly List<Tuple<Action, int>> _customTicks = new List<Tuple<Action, int>>();
    private float _elapsed;

    public static TimeController Instance { get; private set; }

    public event Action Tick;

    public long Ticks { get; private set; }

    /// <summary>
    /// Stops the clock only; the rest of the game keeps running.
    /// </summary>
    public bool Paused { get; set; }

    /// <summary>
    /// The game's date and time of day.
    /// </summary>
    public DateTime Now
    {
        get { return new DateTime(2000, 1, 1, 6, 0, 0).AddSeconds(Ticks * 86400.0 / TicksPerDay); }
    }

    /// <summary>
    /// The first half of each day, 6:00 to 18:00.
    /// </summary>
    public bool IsDaytime
    {
        get { return Ticks % TicksPerDay < TicksPerDay / 2; }
    }

    /// <summary>
    /// Freezes the whole game: game time, and so every frame-driven update and timed wait.
    /// </summary>
    public static void PauseTime()
    {
        Time.timeScale = 0f;
    }

    public static void ResumeTime()
    {
        Time.timeScale = 1f;
    }

    public void Init(long ticks)
    {
        Ticks = ticks;
        _elapsed = 0f;
    }

    /// <summary>
    /// Calls the handler on every tick whose number is a multiple of the interval.
    /// </summary>
    public void SubscribeToTicksCustom(Action handler, int interval)
    {
        _customTicks.Add(new Tuple<Action, int>(handler, interval));
    }

    public void UnsubscribeFromTicksCustom(Action handler, int interval)
    {
        _customTicks.RemoveAll(t => t.First == handler && t.Second == interval);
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
        if (Paused)
        {
            return;
        }
        _elapsed += Time.deltaTime;
        while (_elapsed >= TickDuration)
        {
            _elapsed -= TickDuration;
            Ticks++;
            if (Tick != null)
            {
                Tick();
            }
            foreach (Tuple<Action, int> custom in _customTicks.ToArray())
            {
                if (Ticks % custom.Second == 0)
                {
                    custom.First();
                }
            }
        }
    }
}
