/*
 * An asset, made from the PlanetCollab/AudioEvent menu, that describes one sound: the clip, the
 * mixer output, a base volume and pitch with random jitter, and whether playback is positional and
 * looping. PlanetCollabAudioPlayer.FireEvent reads every one of these fields when it plays the
 * event.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace CyneRa.PlanetCollabScene.AudioSystem
{
    [CreateAssetMenu(fileName = "NewAudioEvent", menuName = "PlanetCollab/AudioEvent" , order = 1)]
    public class PlanetCollabAudioEvent : ScriptableObject
    {
        [Header("SCRIPTABLE OBJECTS ARE DESTRUCTABLE AT RUNTIME")]
        [Header("If experimenting with new settings you will lose current settings, make a back up if needed!")]
        [Space(10)] [Tooltip("Audio File to play for this event")]
        public AudioClip audioClip;
        [Tooltip("Audio Channel this clip should play on")]
        public AudioMixerGroup mixerGroup;
        
        [Range(0,1)] [Tooltip("Base level for volume if clip not normalized")]
        public float volumeBaseLevel = 1.0f;
        /// <summary>
        /// FireEvent adds a uniform random offset in [-jitter, jitter]. For example, base 0.8 with
        /// jitter 0.1 gives 0.7 to 0.9, and pitchJitter works the same way.
        /// </summary>
        [Tooltip("Volume offset range applied positively / negatively")]
        public float volumeJitter;
        [Range(-3,3)] [Tooltip("Base level for pitch")]
        public float pitchBaseLevel = 1.0f;
        [Tooltip("Pitch offset range applied positively / negatively")]
        public float pitchJitter;
        
        [Tooltip("Should audio be spawned at a position and play in 3D space?")]
        public bool positionalAudio;
        [Tooltip("Should audio be set to loop?")]
        public bool loopingAudio;
    }
}
