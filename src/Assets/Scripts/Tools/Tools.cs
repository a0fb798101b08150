using System.Diagnostics;
using System.Linq;
using UnityEngine;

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

        public const int BigMargin = 20;
        public const int SmallMargin = 5;

        private const string NotAllowedNameChars = "\\/:*?\"<>|";

        /// <summary>
        /// The screen in NGUI units: the UI root's height and the width that keeps the screen's shape.
        /// </summary>
        public static Vector2 NGUIScreenResolution
        {
            get
            {
                float ratio = NGUIScreenRatio;
                return new Vector2(Screen.width / ratio, Screen.height / ratio);
            }
        }

        /// <summary>
        /// Screen pixels to one NGUI unit.
        /// </summary>
        public static float NGUIScreenRatio
        {
            get
            {
                UIRoot root = NGUITools.FindActive<UIRoot>().FirstOrDefault();
                return root != null ? (float)Screen.height / root.manualHeight : 1f;
            }
        }

        public static bool IsASCIIString(this string text)
        {
            return text.All(c => c < 128);
        }

        /// <summary>
        /// A name that can be a folder name on every platform: no path or wildcard characters, no
        /// control characters, not dots only.
        /// </summary>
        public static bool IsAllowedName(this string name)
        {
            return name.Trim('.').Length > 0 && !name.Any(c => char.IsControl(c) || NotAllowedNameChars.IndexOf(c) >= 0);
        }
    }
}
