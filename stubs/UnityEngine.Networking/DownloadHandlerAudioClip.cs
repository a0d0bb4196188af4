// Stand-in for UnityEngine.Networking.DownloadHandlerAudioClip (Unity engine): the reply becomes an AudioClip. A WAV
// (16-bit PCM) keeps its samples; other formats (Ogg, MP3) give a clip without samples (audio is inert).
using System;

namespace UnityEngine.Networking
{
    public class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType m_Type;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Type = audioType; }

        public AudioClip audioClip { get; private set; }
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }

        /// <summary>
        /// The audio type given to the constructor is kept but never read, and streamAudio and
        /// compressed are ignored: any reply that parses as 16-bit WAV gets samples, where Unity
        /// decodes by the type asked for.
        /// </summary>
        protected override void OnReceived(byte[] bytes)
        {
            if (bytes == null) return;
            audioClip = ReadWav(bytes) ?? AudioClip.Create("clip", 0, 1, 44100, false);
        }

        static AudioClip ReadWav(byte[] b)
        {
            if (b.Length < 44 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F' || b[8] != 'W' || b[9] != 'A') return null;
            int channels = 1, rate = 44100, bits = 16, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ") { channels = BitConverter.ToInt16(b, pos + 10); rate = BitConverter.ToInt32(b, pos + 12); bits = BitConverter.ToInt16(b, pos + 22); }
                else if (id == "data")
                {
                    if (bits != 16) return null;
                    int count = Math.Min(size, b.Length - pos - 8) / 2;
                    var data = new float[count];
                    for (int i = 0; i < count; i++) data[i] = BitConverter.ToInt16(b, pos + 8 + i * 2) / 32768f;
                    var clip = AudioClip.Create("clip", count / Math.Max(1, channels), channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                pos += 8 + size;
            }
            return null;
        }

        /// <summary>
        /// A request with another kind of handler gives null here; Unity's GetContent throws
        /// instead.
        /// </summary>
        public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip; }
    }
}
