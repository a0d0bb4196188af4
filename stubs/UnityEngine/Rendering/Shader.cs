// Stand-in for UnityEngine.Shader (Unity engine): shaders are named only; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>
        /// Never null here; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }

        internal static string NameOf(int id)
        {
            foreach (var pair in s_Ids) if (pair.Value == id) return pair.Key;
            return "#" + id;
        }
    }
}
