// Stand-in for UnityEngine: Screen and SystemInfo (values the host may set; the device id follows the data folder).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "PC";
        public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
        public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);

        /// <summary>
        /// Unlike Unity's per-device id, this lowercase SHA-1 hex also changes with
        /// Application.persistentDataPath.
        /// </summary>
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + System.Environment.UserName + "/" + Application.persistentDataPath))).ToLowerInvariant();
    }
}
