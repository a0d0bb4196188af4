/*
 * Relays animation callbacks to the replay system's singleton and plays sounds and child particle
 * effects on this object. None of its methods keep any state of their own.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AnimationEventReceiver : MonoBehaviour
    {
        public void FeedbackOn()
        {
            ReplayManager.Instance.ReplayerUIManager.GetLearnUI().FeedbackOn();
        }

        public void FeedbackFinished()
        {
            ReplayManager.Instance.FeedbackComplete();
        }

        public void TryAgainGoBack()
        {
            ReplayManager.Instance.TryAgainRewindTime();
        }

        public void TryAgainAnimFinished()
        {
            ReplayManager.Instance.TryAgainFeedbackComplete();
        }

        public void DoorClosed()
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("DoorClose");
        }

        /// <summary>
        /// A string like "Hit:Soft" plays group "Hit" with "Soft" passed as the variation name. Any
        /// text after a second colon is ignored. A string without a colon plays the group without
        /// naming a variation.
        /// </summary>
        public void PlaySound(string soundString)
        {
            if(soundString.Contains(":"))
            {
                string[] parts = soundString.Split(':');
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(parts[0], 1, null, 0, parts[1]);
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundString, 1);

            }
        }
        
        public void PlayChildParticle(string particleName)
        {
            // Transform.Find only searches below this object, so a name or path that matches
            // nothing plays nothing.
            var child = this.transform.Find(particleName);
            if (child)
            {
                child.GetComponent<ParticleSystem>().Play();
            }
        }
    }
}
