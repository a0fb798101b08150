using System.Diagnostics;

namespace Assets.Scripts.Tools
{
    /// <summary>
    /// Helpers shared by the scripts.
    /// </summary>
    public static partial class Tools
    {
        /// <summary>
        /// Measures repeated runs of some work and keeps their average duration.
        /// </summary>
        public class Timer
        {
            private readonly Stopwatch _stopwatch = new Stopwatch();
            private long _totalTicks;
            private int _count;

            public void StartAverageTimer()
            {
                lock (_stopwatch)
                    _stopwatch.Restart();
            }

            public void StopAverageTimer()
            {
                lock (_stopwatch)
                {
                    _stopwatch.Stop();
                    _totalTicks += _stopwatch.ElapsedTicks;
                    _count++;
                }
            }

            /// <summary>
            /// The average in milliseconds over the runs measured so far.
            /// </summary>
            public override string ToString()
            {
                lock (_stopwatch)
                    return string.Format("{0:F2} ms average of {1}", _count == 0 ? 0 : _totalTicks * 1000.0 / Stopwatch.Frequency / _count, _count);
            }
        }
    }
}
