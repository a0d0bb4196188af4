/*
 * Plays one audio event through the AudioSource on its own GameObject. FireEvent copies the
 * event's clip, mixer group and jittered volume and pitch into the source, moves the object to the
 * given transform for positional events, then starts playback. For a non-looping event it also
 * starts AutoDestroyPlayer, which polls every half second and destroys the whole GameObject once
 * the source stops, so such a player is used once.
 */
using System.Collections;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.AudioSystem
{
    [RequireComponent(typeof(AudioSource))]
    public class PlanetCollabAudioPlayer : MonoBehaviour
    {
        /// <summary>
        /// RequireComponent makes sure an AudioSource exists but does not fill this field, so it
        /// must be assigned.
        /// </summary>
        [SerializeField] private AudioSource _audioSource;
        
        private WaitForSeconds checkTime = new WaitForSeconds(0.5f);

        public void FireEvent(PlanetCollabAudioEvent audioEvent, Transform sourceTransform = null)
        {
            _audioSource.clip = audioEvent.audioClip;
            _audioSource.outputAudioMixerGroup = audioEvent.mixerGroup;
            _audioSource.volume = audioEvent.volumeBaseLevel + Random.Range(-audioEvent.volumeJitter, audioEvent.volumeJitter);
            _audioSource.pitch = audioEvent.pitchBaseLevel + Random.Range(-audioEvent.pitchJitter, audioEvent.pitchJitter);

            // For a non-positional event, or when no sourceTransform is given, the spatial
            // settings and the position stay as they were.
            if (audioEvent.positionalAudio && sourceTransform != null)
            {
                _audioSource.spatialize = true;
                _audioSource.spatialBlend = 1f;
                this.transform.position = sourceTransform.position;
            }

            if (audioEvent.loopingAudio)
            {
                _audioSource.loop = true;
                _audioSource.Play();
            }
            else
            {
                _audioSource.Play();
                StartCoroutine(AutoDestroyPlayer());
            }
        }

        public IEnumerator AutoDestroyPlayer()
        {
            while (_audioSource.isPlaying)
            {
                yield return checkTime;
            }
            Destroy(gameObject);
        }
    }
}
