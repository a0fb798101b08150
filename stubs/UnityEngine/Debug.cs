// Stand-in for UnityEngine: Debug (logs to the console; callable from any thread).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object Lock = new object();
        public static bool isDebugBuild = true;

        public static void Log(object message) => Write(Console.Out, "", message);
        public static void LogWarning(object message) => Write(Console.Error, "Warning: ", message);
        public static void LogError(object message) => Write(Console.Error, "Error: ", message);
        public static void LogException(Exception exception) => Write(Console.Error, "Exception: ", exception);

        private static void Write(System.IO.TextWriter w, string prefix, object message)
        {
            lock (Lock)
                w.WriteLine(prefix + message);
        }
    }
}
