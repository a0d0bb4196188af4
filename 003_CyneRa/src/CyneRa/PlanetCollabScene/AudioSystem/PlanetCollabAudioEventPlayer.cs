/*
 * Turns named scene events into sounds and mixer volume changes. OnExternalEventListener maps each
 * event name to a key in a serialized dictionary of audio events. PlayAudio then creates a player
 * from the prefab as a child of this object and fires that audio event on it, passing a Transform
 * source or null. CustomEventData marks a looping sound: the player is stored under its
 * CustomStringData until a Dispose event, or a new sound with the same key, destroys it. Volume
 * settings arrive as 0 to 100 values and are converted to decibels for exposed mixer parameters.
 */
using System;
using System.Collections.Generic;
using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using UnityEngine;
using UnityEngine.Audio;

namespace CyneRa.PlanetCollabScene.AudioSystem
{
    /// <summary>
    /// Concrete subclass that closes the generic dictionary type, so the field below has a
    /// non-generic type for the Inspector.
    /// </summary>
    [Serializable]
    public class StringToAudioEventDictionary : SerializableDictionaryGeneric<string, PlanetCollabAudioEvent>{}
    
    public class PlanetCollab_AudioHandler : PlanetCollabEventBehaviour
    {
        [SerializeField]
        private StringToAudioEventDictionary _audioEventDictionary = new StringToAudioEventDictionary();

        [SerializeField]
        private PlanetCollabAudioPlayer _audioPlayerPrefab;

        [SerializeField]
        private AudioMixer _audioMixer;

        [SerializeField]
        private Dictionary<string, PlanetCollabAudioPlayer> _loopingAudioLibrary = new Dictionary<string, PlanetCollabAudioPlayer>();

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            switch (eventName)
            {
                case "PlanetCollab_OnLocalPlayerLanded":
                    PlayAudio("PlanetCollab_Audio_PlayerLand");
                    break;
                case "PlanetCollab_OnLocalPlayerJumped":
                    PlayAudio("PlanetCollab_Audio_PlayerJump");
                    break;
                case "PlanetCollab_OnLocalPlayerCrouched":
                    PlayAudio("PlanetCollab_Audio_PlayerCrouch");
                    break;
                case "PlanetCollab_OnLocalPlayerUnCrouched":
                    PlayAudio("PlanetCollab_Audio_PlayerUnCrouch");
                    break;
                case "PlanetCollab_OnLocalPlayerAddDesign":
                    // The as cast gives null for data that is not a Transform, so the sound then
                    // plays with no source.
                    PlayAudio("PlanetCollab_Audio_AddDesign", eventData as Transform);
                    break;
                case "PlanetCollab_OnLocalPlayerRemoveDesign":
                    PlayAudio("PlanetCollab_Audio_RemoveDesign", eventData as Transform);
                    break;
                case "PlanetCollab_OnPlanetInitComplete":
                    PlayAudio("PlanetCollab_Audio_PlanetEnter");
                    break;
                case "PlanetCollab_AudioEvent_DesignSpawning":
                    // Only this event passes CustomEventData, so only design spawning sounds are
                    // tracked as looping.
                    PlayAudio("PlanetCollab_Audio_DesignSpawning", eventData as CustomEventData);
                    break;
                case "PlanetCollab_AudioEvent_DesignSpawned":
                    PlayAudio("PlanetCollab_Audio_DesignSpawned", eventData as Transform);
                    break;
                case "PlanetCollab_AudioEvent_Ping":
                    PlayAudio("PlanetCollab_Audio_Ping", eventData as Transform);
                    break;
                case "PlanetCollab_AudioEvent_ContextWheelShow":
                    PlayAudio("PlanetCollab_Audio_ContextWheelShow", eventData as Transform);
                    break;
                case "PlanetCollab_AudioEvent_UIClick":
                    PlayAudio("PlanetCollab_Audio_UIClick");
                    break;
                case "PlanetCollab_AudioEvent_UIConfirm":
                    PlayAudio("PlanetCollab_Audio_UIConfirm");
                    break;
                case "PlanetCollab_AudioEvent_UIBack":
                    PlayAudio("PlanetCollab_Audio_UIBack");
                    break;
                case "PlanetCollab_AudioEvent_UIShow":
                    PlayAudio("PlanetCollab_Audio_UIShow");
                    break;
                case "PlanetCollab_AudioEvent_Dispose":
                    DisposeLoopingAudio(eventData as string);
                    break;
                case "PlanetCollab_MasterVolumeSettingChange":
                    // The cast unboxes, so eventData must be a boxed float; a boxed int or other
                    // type throws InvalidCastException.
                    HandleMixerChanges("SubMasterVolume", (float)eventData);
                    break;
                case "PlanetCollab_BackgroundVolumeSettingChange":
                    HandleMixerChanges("BackgroundVolume", (float)eventData);
                    break;
                case "PlanetCollab_SFXVolumeSettingChange":
                    HandleMixerChanges("SFXVolume", (float)eventData);
                    break;
                case "PlanetCollab_NarrativeVolumeSettingChange":
                    HandleMixerChanges("NarrativeVolume", (float)eventData);
                    break;
            }
        }

        private void PlayAudio(string audioKey, object eventData = null)
        {
            // The checks return before Instantiate, so an unmapped key creates no player.
            if(_audioEventDictionary == null) return;
            if(_audioEventDictionary.Count == 0) return;
            if(!_audioEventDictionary.ContainsKey(audioKey)) return;
            
            var player = Instantiate(_audioPlayerPrefab, transform);
            if (eventData is CustomEventData data)
            {
                // Any earlier player under the same key is destroyed first. This also keeps
                // Dictionary.Add below from throwing on a duplicate key.
                if (_loopingAudioLibrary.ContainsKey(data.CustomStringData))
                {
                    DisposeLoopingAudio(data.CustomStringData);
                }

                // GenericData that is not a Transform reaches FireEvent as null.
                player.FireEvent(_audioEventDictionary[audioKey], data.GenericData as Transform);

                _loopingAudioLibrary.Add(data.CustomStringData, player);
            }
            else if (eventData is Transform sourceTransform)
            {
                player.FireEvent(_audioEventDictionary[audioKey], sourceTransform);
            }
            else if (eventData == null)
            {
                player.FireEvent(_audioEventDictionary[audioKey],null);
            }
        }

        /// <summary>
        /// An unknown key does nothing, so disposing twice is harmless.
        /// </summary>
        public void DisposeLoopingAudio(string key)
        {
            if (_loopingAudioLibrary.ContainsKey(key))
            {
                // Destroying the GameObject removes the player; removing the entry frees the key
                // for the next looping sound.
                Destroy(_loopingAudioLibrary[key].gameObject);
                _loopingAudioLibrary.Remove(key);
            }
        }

        private void HandleMixerChanges(string parameter, float f)
        {
            // The 0 to 100 setting is scaled to 0 to 1 first: 100 gives 0 dB and 50 gives about
            // -6.02 dB.
            _audioMixer.SetFloat(parameter, LinearToDecibel(f / 100f));
        }

        private float LinearToDecibel(float linear)
        {
            // Zero is mapped to -144 dB because Log10(0) would be negative infinity.
            var dB = linear == 0 ? -144.0f : 20.0f * Mathf.Log10(linear);
            return dB;
        }
    }
}
