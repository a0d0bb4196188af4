// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine): keeps the per-renderer property values set.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public bool isEmpty => m_Values.Count == 0;
        public void Clear() { m_Values.Clear(); }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        /// <summary>
        /// Keyed by ID apart from names, so GetColor by name misses it, unlike Unity where both
        /// address one property.
        /// </summary>
        public void SetColor(int nameID, Color value) { m_Values["#" + nameID] = value; }
        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public Color GetColor(string name) { return m_Values.TryGetValue(name, out var v) && v is Color c ? c : default; }
        public float GetFloat(string name) { return m_Values.TryGetValue(name, out var v) && v is float f ? f : 0f; }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Values.Clear();
            foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value;
        }
    }
}
