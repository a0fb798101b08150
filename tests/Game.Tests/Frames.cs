using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

// Runs frames in real time until the condition holds or the time runs out; the short sleep lets
// what other threads do (network replies, worker tasks) come in between frames.
internal static class Frames
{
    public static bool Until(Func<bool> condition, double seconds)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                return false;
            EngineLoop.Step();
            Thread.Sleep(1);
        }
        return true;
    }

    // Resets the engine once the worker is idle: its waiting tasks are dropped and the running one
    // ends first, since a task ending after the reset would make a processor of its own off the
    // frame loop, one whose main-thread tasks no frame runs.
    public static void Reset()
    {
        ThreadProcessor processor = ThreadProcessor.Instance;
        SpinWait.SpinUntil(() => { processor.Clear(); return processor.QueuedTasksCount == 0; }, 10000);
        EngineLoop.Reset();
    }
}
