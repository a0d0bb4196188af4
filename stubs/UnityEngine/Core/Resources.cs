// Stand-in for UnityEngine.Resources (Unity engine). The assets of the Resources folders are not in the source: Load finds
// only what the Player or a test registered under a path, and gives null otherwise, as Unity does for a missing asset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>Makes an asset loadable under a path (not part of Unity's API).</summary>
        public static void Register(string path, Object asset) { s_Assets[path] = asset; }

        internal static void Reset() { s_Assets.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return s_Assets.TryGetValue(path, out var a) && a && systemTypeInstance.IsInstanceOfType(a) ? a : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type type)
        {
            string prefix = path.TrimEnd('/') + "/";
            return s_Assets.Where(kv => (kv.Key == path || kv.Key.StartsWith(prefix) || path.Length == 0) && kv.Value && type.IsInstanceOfType(kv.Value))
                .Select(kv => kv.Value).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(true); }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }
}
