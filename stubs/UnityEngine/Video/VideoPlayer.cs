// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): keeps its settings; no video can be fetched or decoded here, so Prepare reports an error through errorReceived.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public string url { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; }
        public long frame { get; set; }
        public ulong frameCount { get; private set; }
        public double time { get; set; }
        public double length { get; private set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public RenderTexture targetTexture { get; set; }

        public void Prepare()
        {
            isPrepared = false;
            errorReceived?.Invoke(this, "Video streaming is not available: " + url);
        }

        public void Play() { if (isPrepared) isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; frame = 0; time = 0; }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { }
    }
}
