// Stand-in for UnityEngine.Microphone (Unity engine): one recording device that hears silence; a recording is a clip of
// the asked length and frequency whose samples stay zero, its position running with the game's time.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        const string Device = "Microphone (silent stand-in)";
        static readonly Dictionary<string, (AudioClip clip, float start, bool loop)> s_Recording = new Dictionary<string, (AudioClip, float, bool)>();

        public static string[] devices => new[] { Device };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (deviceName != Device && !string.IsNullOrEmpty(deviceName)) return null;
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_Recording[Device] = (clip, Time.time, loop);
            return clip;
        }

        public static void End(string deviceName) { s_Recording.Remove(Device); }

        public static bool IsRecording(string deviceName) { return s_Recording.ContainsKey(Device); }

        public static int GetPosition(string deviceName)
        {
            if (!s_Recording.TryGetValue(Device, out var r)) return 0;
            int position = (int)((Time.time - r.start) * r.clip.frequency);
            return r.loop ? position % r.clip.samples : Mathf.Min(position, r.clip.samples);
        }
    }
}
