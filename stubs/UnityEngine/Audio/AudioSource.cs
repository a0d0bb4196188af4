// Stand-in for UnityEngine.AudioSource (Unity engine): keeps the clip and settings; playing is silent and ends after the clip's length.
namespace UnityEngine
{
    /// <summary>
    /// PlayScheduled starts at once instead of waiting for the given DSP time, PlayOneShot does
    /// nothing, and the play length ignores pitch, unlike Unity.
    /// </summary>
    public class AudioSource : Behaviour
    {
        float m_StartedAt = -1f;
        bool m_Paused;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public bool mute { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (m_StartedAt < 0f || m_Paused || clip == null) return false;
                return loop || Time.time - m_StartedAt < clip.length;
            }
        }

        public void Play() { m_StartedAt = Time.time; m_Paused = false; }
        public void PlayScheduled(double time) { Play(); }
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) { }
        public void Stop() { m_StartedAt = -1f; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }
    }
}
