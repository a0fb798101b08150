using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;

/// <summary>
/// Saves the world in the background every Interval seconds of play: the chunks changed since the
/// last save (or holding entities) and the level. Disabling it cancels a save still waiting to run.
/// </summary>
public class AutoSaver : MonoBehaviour
{
    private const int Idle = 0, Queued = 1, Running = 2;

    public float Interval = 120f;

    private readonly Stopwatch _watch = new Stopwatch();
    private float _nextSave;
    private int _state;

    public bool Enabled
    {
        get { return enabled; }
        set
        {
            enabled = value;
            if (!value)
                Interlocked.CompareExchange(ref _state, Idle, Queued);
        }
    }

    public bool Saving
    {
        get { return _state != Idle; }
    }

    /// <summary>
    /// Milliseconds since the current save was started.
    /// </summary>
    public long SavingTime
    {
        get { return _watch.ElapsedMilliseconds; }
    }

    private void Start()
    {
        _nextSave = Time.time + Interval;
    }

    private void Update()
    {
        if (Saving || Time.time < _nextSave || Map.Instance == null)
            return;
        _nextSave = Time.time + Interval;
        var chunks = new List<Chunk>();
        foreach (Chunk chunk in Map.Instance)
        {
            if (chunk is StubChunk || (!chunk.WasChanged && chunk.Entities.Count == 0 && chunk.TileEntities.Count == 0))
                continue;
            chunk.WasChanged = false;
            chunks.Add(chunk);
        }
        _state = Queued;
        _watch.Restart();
        ThreadProcessor.AddTask(() =>
        {
            if (Interlocked.CompareExchange(ref _state, Running, Queued) != Queued)
                return;
            try
            {
                FileProcessor.Instance.Save(chunks);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                _state = Idle;
            }
        }, ThreadProcessor.Priority.Low);
    }
}
