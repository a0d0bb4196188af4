// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): Prepare fetches its url (as the web requests do: this machine's
// servers only) and reads the video's length from the MP4 file's movie header (moov/mvhd); nothing is decoded or drawn, and its
// frames are counted at 30 a second. Once prepared it plays: its time runs on with the player's time (unscaled, as a video's
// clock does), its frame follows its time, and at the end it stops on its last frame (or starts again when looping) and raises
// loopPointReached. A url that does not answer, or a file with no movie header, is reported through errorReceived.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        const double FrameRate = 30;

        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        bool m_Playing;
        double m_Time;
        float m_PlayedSince;

        public string url { get; set; }
        public bool isPlaying { get { Advance(); return m_Playing; } }
        public bool isPrepared { get; private set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; }
        public ulong frameCount { get; private set; }
        public double length { get; private set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        /// <summary>The stand-in plays no sound, so a video has no audio tracks.</summary>
        public ushort audioTrackCount { get { return 0; } }
        public RenderTexture targetTexture { get; set; }

        public double time
        {
            get { Advance(); return m_Time; }
            set { m_Time = Math.Clamp(value, 0, length); m_PlayedSince = Time.unscaledTime; }
        }

        /// <summary>The frame shown; setting it seeks there.</summary>
        public long frame
        {
            get { return frameCount == 0 ? 0 : Math.Min((long)(time * FrameRate), (long)frameCount - 1); }
            set { time = value / FrameRate; seekCompleted?.Invoke(this); }
        }

        public void Prepare()
        {
            isPrepared = false;
            var request = Networking.UnityWebRequest.Get(url);
            request.SendWebRequest().completed += _ =>
            {
                if (this == null) return;
                double seconds = request.result == Networking.UnityWebRequest.Result.Success ? MovieLength(request.downloadHandler.data) : 0;
                if (seconds <= 0) { errorReceived?.Invoke(this, "Cannot play " + url + ": " + (request.error ?? "no movie header")); return; }
                length = seconds;
                frameCount = (ulong)Math.Round(seconds * FrameRate);
                m_Time = 0;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            };
        }

        /// <summary>Plays from where it is (from the start once it has reached its end).</summary>
        public void Play()
        {
            if (!isPrepared || isPlaying) return;
            if (m_Time >= length) m_Time = 0;
            m_PlayedSince = Time.unscaledTime;
            m_Playing = true;
        }

        public void Pause() { Advance(); m_Playing = false; }
        public void Stop() { m_Playing = false; m_Time = 0; }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { }

        /// <summary>Runs the time on by the player's time since it was last read; at the end it stops (or loops) and raises loopPointReached.</summary>
        void Advance()
        {
            if (!m_Playing) return;
            m_Time = Math.Min(length, m_Time + (Time.unscaledTime - m_PlayedSince));
            m_PlayedSince = Time.unscaledTime;
            if (m_Time < length) return;
            if (isLooping) m_Time = 0;
            else m_Playing = false;
            loopPointReached?.Invoke(this);
        }

        /// <summary>The length in seconds of an MP4 file, from its movie header box (moov/mvhd): its duration over its time scale; 0 without one.</summary>
        static double MovieLength(byte[] data)
        {
            int at = 0, end = data?.Length ?? 0;
            while (at + 8 <= end)
            {
                long size = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(at));
                string type = Encoding.ASCII.GetString(data, at + 4, 4);
                if (size == 0) size = end - at;
                if (size < 8 || at + size > end) break;
                if (type == "moov") { end = at + (int)size; at += 8; continue; }
                // Version 1 holds 64-bit times, version 0 32-bit ones: creation and modification times, then the time scale and duration.
                bool wide = size > 8 && data[at + 8] == 1;
                int scaleAt = at + 12 + (wide ? 16 : 8);
                if (type == "mvhd" && scaleAt + (wide ? 12 : 8) <= at + size)
                {
                    double scale = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(scaleAt));
                    double duration = wide ? BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(scaleAt + 4)) : BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(scaleAt + 4));
                    return scale > 0 ? duration / scale : 0;
                }
                at += (int)size;
            }
            return 0;
        }
    }
}
