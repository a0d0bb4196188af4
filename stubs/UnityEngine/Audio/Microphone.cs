// Stand-in for UnityEngine.Microphone (Unity engine): one recording device in a quiet room; a recording is a clip of the
// asked length and frequency, its position running with the game's time, which the device fills with the room's faint hiss
// up to that position (the rest of the clip stays silent, as a real recording's unrecorded buffer does).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        const string Device = "Microphone (quiet room stand-in)";

        sealed class Recording
        {
            public AudioClip clip;
            public float start;
            public bool loop;
            public int heard;
            public readonly System.Random hiss = new System.Random(1);
        }

        static readonly Dictionary<string, Recording> s_Recording = new Dictionary<string, Recording>();

        public static string[] devices => new[] { Device };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (deviceName != Device && !string.IsNullOrEmpty(deviceName)) return null;
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_Recording[Device] = new Recording { clip = clip, start = Time.time, loop = loop };
            return clip;
        }

        public static void End(string deviceName)
        {
            if (s_Recording.TryGetValue(Device, out var r)) Hear(r);
            s_Recording.Remove(Device);
        }

        public static bool IsRecording(string deviceName) { return s_Recording.ContainsKey(Device); }

        public static int GetPosition(string deviceName)
        {
            if (!s_Recording.TryGetValue(Device, out var r)) return 0;
            int position = Hear(r);
            return r.loop ? position % r.clip.samples : Mathf.Min(position, r.clip.samples);
        }

        /// <summary>Fills the clip with what the device heard since it last did, up to the time now; the samples heard in all.</summary>
        static int Hear(Recording r)
        {
            int position = (int)((Time.time - r.start) * r.clip.frequency);
            int upTo = Mathf.Min(position, r.clip.samples);
            if (upTo > r.heard)
            {
                var samples = new float[upTo - r.heard];
                for (int i = 0; i < samples.Length; i++) samples[i] = (float)(r.hiss.NextDouble() * 2 - 1) * 0.01f;
                r.clip.SetData(samples, r.heard);
                r.heard = upTo;
            }
            return position;
        }
    }
}
