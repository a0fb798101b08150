// Stand-in for UnityEngine: Time (game time advanced by EngineLoop, 1/60 s a frame; real time is the
// wall clock when frames run in real time, else the frames' unscaled clock).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => EngineLoop.RealTime ? (float)Clock.Elapsed.TotalSeconds : frameCount * EngineLoop.FrameTime;
    }
}
