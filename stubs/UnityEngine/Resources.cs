// Stand-in for UnityEngine: Resources (assets the host registered by path).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => Assets[path] = asset;

        public static Object Load(string path) => Assets.TryGetValue(path, out Object o) && o != null ? o : null;

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };
    }
}
