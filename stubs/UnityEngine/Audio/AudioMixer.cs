// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine): keeps the exposed parameters set; audio is inert.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);

        public bool ClearFloat(string name) => m_Values.Remove(name);
    }
}
