// Stand-in for DarkTonic.MasterAudio.SoundGroupVariation (Master Audio): one clip of a sound group, on an AudioSource; keeps its volume.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        public delegate void SoundFinishedEventHandler();

        public event SoundFinishedEventHandler SoundFinished;

        public AudioSource VarAudio => GetComponent<AudioSource>();

        public void Stop()
        {
            if (VarAudio != null) VarAudio.Stop();
            SoundFinished?.Invoke();
        }

        public void FadeOutNowAndStop() { Stop(); }

        /// <summary>Audio is inert, so the fade is not heard: the variation stops now.</summary>
        public void FadeOutNowAndStop(float fadeTime) { Stop(); }

        public void AdjustVolume(float volumePercentage)
        {
            if (VarAudio != null) VarAudio.volume = volumePercentage;
        }
    }
}
