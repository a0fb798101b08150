// Stand-in for UnityEngine: Input (keys, mouse buttons and axes fed by the host, frame by frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> Held = new Dictionary<KeyCode, int>();
        private static HashSet<KeyCode> _now = new HashSet<KeyCode>(), _prev = new HashSet<KeyCode>();
        private static float _pendingX, _pendingY, _mouseX, _mouseY;

        public static void Hold(KeyCode key, int frames) => Held[key] = Math.Max(1, frames);
        public static void HoldMouse(int button, int frames) => Hold(KeyCode.Mouse0 + button, frames);

        public static void MoveMouse(float dx, float dy)
        {
            _pendingX += dx;
            _pendingY += dy;
        }

        internal static void NextFrame()
        {
            _prev = _now;
            _now = new HashSet<KeyCode>();
            foreach (KeyCode k in new List<KeyCode>(Held.Keys))
            {
                _now.Add(k);
                if (--Held[k] <= 0)
                    Held.Remove(k);
            }
            _mouseX = _pendingX;
            _mouseY = _pendingY;
            _pendingX = _pendingY = 0f;
        }

        internal static void Clear()
        {
            Held.Clear();
            _now.Clear();
            _prev.Clear();
            _pendingX = _pendingY = _mouseX = _mouseY = 0f;
        }

        public static bool GetKey(KeyCode key) => _now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _now.Contains(key) && !_prev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !_now.Contains(key) && _prev.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X":
                    return _mouseX;
                case "Mouse Y":
                    return _mouseY;
                case "Horizontal":
                    // The result jumps straight to -1, 0 or 1 from the held keys, unlike Unity,
                    // which smooths Horizontal and Vertical so they ramp over several frames.
                    return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical":
                    return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                default:
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        /// <summary>
        /// GetAxis is already unsmoothed here, so both calls return the same value, whereas in
        /// Unity only GetAxisRaw skips the smoothing.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        private static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }
}
