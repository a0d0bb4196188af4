using System;
using System.IO;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>A recorded clip as the bytes of a WAV file (16-bit PCM), for a note's voice upload.</summary>
    public static class SavWav
    {
        /// <summary>Writes the clip as a WAV file at the path under the device folder (persistentDataPath; ".wav"
        /// added when missing); with trim, the silent samples at either end (the unrecorded rest of a recording's
        /// buffer) are left out.</summary>
        public static bool Save(string filepath, AudioClip clip, bool trim = false)
        {
            if (clip == null || string.IsNullOrEmpty(filepath))
            {
                return false;
            }
            if (!filepath.ToLower().EndsWith(".wav"))
            {
                filepath += ".wav";
            }
            filepath = Path.Combine(Application.persistentDataPath, filepath);
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            File.WriteAllBytes(filepath, GetWav(clip, out _, trim));
            return true;
        }

        /// <summary>The clip's samples as a WAV file, and its sampling frequency.</summary>
        public static byte[] GetWav(AudioClip clip, out uint frequency, bool trim = false)
        {
            var samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            if (trim)
            {
                int start = 0, end = samples.Length;
                while (start < end && samples[start] == 0f) start++;
                while (end > start && samples[end - 1] == 0f) end--;
                start -= start % clip.channels;
                end += (clip.channels - end % clip.channels) % clip.channels;
                samples = samples[start..end];
            }
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                int dataSize = samples.Length * 2;
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                writer.Write(36 + dataSize);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)clip.channels);
                writer.Write(clip.frequency);
                writer.Write(clip.frequency * clip.channels * 2);
                writer.Write((short)(clip.channels * 2));
                writer.Write((short)16);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(dataSize);
                foreach (float s in samples)
                {
                    writer.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
                }
                writer.Flush();
                frequency = (uint)clip.frequency;
                return stream.ToArray();
            }
        }
    }
}
