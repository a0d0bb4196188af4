// Stand-in for UnityEngine.Animator (Unity engine): plays nothing; keeps the parameter values set (by name hash) so they
// can be read back, and counts the triggers set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Triggers = new Dictionary<int, int>();

        /// <summary>Unity's name hash is internal; any stable hash of the name serves, as callers only compare them.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? string.Empty) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(int id) { return m_Bools.TryGetValue(id, out bool value) && value; }

        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(int id) { return m_Ints.TryGetValue(id, out int value) ? value : 0; }

        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        /// <summary>Damping is not simulated: the value is set at once.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { m_Floats[id] = value; }

        public void SetTrigger(int id) { m_Triggers[id] = (m_Triggers.TryGetValue(id, out int count) ? count : 0) + 1; }
    }
}
