// Stand-in for DarkTonic.MasterAudio.MasterAudio (Master Audio): audio is inert; no sound group exists, so nothing plays (PlaySound gives null, PlaySoundAndForget false, GrabGroup null); the master volume is kept.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        static MasterAudio s_Instance;

        /// <summary>The MasterAudio object of the scene, if there is one.</summary>
        public static MasterAudio Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = FindObjectOfType<MasterAudio>();
                return s_Instance;
            }
        }

        public static float MasterVolumeLevel { get; set; } = 1f;

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
        {
            return false;
        }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            return null;
        }

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            if (logIfMissing) Debug.LogError("MasterAudio: no sound group '" + sType + "'");
            return null;
        }

        public static bool IsSoundGroupPlaying(string sType) { return false; }
        public static void StopAllOfSound(string sType) { }
        public static void FadeOutAllOfSound(string sType, float fadeTime) { }
        public static void SetGroupVolume(string sType, float volumeLevel) { }
        public static void StopBus(string busName) { }
        public static void StartPlaylist(string playlistName) { }
        public static void StopPlaylist(string playlistControllerName = null) { }
        public static void PauseEverything() { }
        public static void UnpauseEverything() { }
    }
}
