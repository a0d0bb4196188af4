// Stand-in for UnityEngine.AudioClip (Unity engine): keeps the samples it is given; length follows samples / frequency.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Create ignores its stream flag, and SetData past the end enlarges the buffer and raises
    /// samples, while a Unity clip keeps the sample count it was created with.
    /// </summary>
    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
            clip.m_Data = new float[Math.Max(0, lengthSamples * channels)];
            return clip;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            for (int i = 0; i < data.Length; i++)
            {
                int j = offsetSamples * channels + i;
                data[i] = j >= 0 && j < m_Data.Length ? m_Data[j] : 0f;
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            if (start + data.Length > m_Data.Length) Array.Resize(ref m_Data, start + data.Length);
            Array.Copy(data, 0, m_Data, start, data.Length);
            samples = Math.Max(samples, m_Data.Length / Math.Max(1, channels));
            return true;
        }
    }
}
