// Stand-in for DarkTonic.MasterAudio.MasterAudio (Master Audio): audio is inert; the sound groups are the MasterAudioGroup children of the scene's MasterAudio object, found by name (another is missing: PlaySound gives null, PlaySoundAndForget false, GrabGroup null); a play starts one of the group's variations (the one named, or one at random) on its AudioSource; the master volume is kept.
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
            return PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName, timeToSchedulePlay) != null;
        }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            var group = GrabGroup(sType, false);
            if (group == null || group.groupVariations.Count == 0) return null;
            var variation = variationName != null ? group.groupVariations.Find(v => v.name == variationName) : group.groupVariations[Random.Range(0, group.groupVariations.Count)];
            if (variation == null) return null;
            variation.VarAudio.Play();
            return new PlaySoundResult { SoundPlayed = true, ActingVariation = variation };
        }

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            var group = Instance == null ? null : Instance.transform.Find(sType)?.GetComponent<MasterAudioGroup>();
            if (group == null && logIfMissing) Debug.LogError("MasterAudio: no sound group '" + sType + "'");
            return group;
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
