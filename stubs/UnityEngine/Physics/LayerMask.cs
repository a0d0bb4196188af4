// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of the 32 layers; converts to and from int. Layer names are Unity's built-in ones.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_BuiltIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        static readonly string[] s_Names = new string[32];

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        /// <summary>The layer index of a built-in or project layer name, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int builtIn = Array.IndexOf(s_BuiltIn, layerName);
            return builtIn >= 0 ? builtIn : Array.IndexOf(s_Names, layerName);
        }

        /// <summary>Stand-in only: names a user layer (8-31), as the project's tag manager settings do.</summary>
        public static void SetLayerName(int layer, string layerName) { if (layer >= 8 && layer < 32) s_Names[layer] = layerName; }

        /// <summary>The mask of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
