/*
 * Lets a scene object raise one configured audio event on the shared notifier, using the event
 * names the audio handler listens for. It fires automatically on Awake or OnEnable when the
 * matching flag is set, or on demand through FireEvent. The overloads carry no data, a source
 * Transform, or CustomEventData for a looping sound. DisposeEvent sends the key of a looping sound
 * to be destroyed.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.AudioSystem
{
    public class PlanetCollab_AudioEventEmitter : MonoBehaviour
    {
        [Header("Audio Event To Fire")]
        [SerializeField]
        private AudioEvents _eventToFire;
        [SerializeField]
        private EventNotifier _externalEventNotifier;

        [SerializeField]
        private bool _fireOnAwake;
        [SerializeField]
        private bool _fireOnEnable;

        /// <summary>
        /// OnEnable runs on every activation, so this refires each time the object is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            if (_fireOnEnable)
            {
                FireEvent();
            }
        }

        /// <summary>
        /// Unity calls Awake before the first OnEnable, so with both flags set the first activation
        /// fires twice.
        /// </summary>
        private void Awake()
        {
            if (_fireOnAwake)
            {
                FireEvent();
            }
        }

        public void FireEvent()
        {
            _externalEventNotifier.NotifyEvent(AudioEnumTranslate(_eventToFire), null);
        }

        public void FireEvent(Transform t)
        {
            _externalEventNotifier.NotifyEvent(AudioEnumTranslate(_eventToFire), t);
        }

        /// <summary>
        /// The handler stores this as a looping sound under eventData.CustomStringData; pass that
        /// same string to DisposeEvent to stop it.
        /// </summary>
        public void FireEvent(CustomEventData eventData)
        {
            _externalEventNotifier.NotifyEvent(AudioEnumTranslate(_eventToFire), eventData);
        }

        public void DisposeEvent(string key)
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_AudioEvent_Dispose", key);
        }

        /// <summary>
        /// Only the values listed here produce a name the handler's switch recognises.
        /// </summary>
        private string AudioEnumTranslate(AudioEvents ae)
        {
            switch (ae)
            {
                case AudioEvents.UIClick:
                    return "PlanetCollab_AudioEvent_UIClick";
                case AudioEvents.UIConfirm:
                    return "PlanetCollab_AudioEvent_UIConfirm";
                case AudioEvents.UIBack:
                    return "PlanetCollab_AudioEvent_UIBack";
                case AudioEvents.UIShow:
                    return "PlanetCollab_AudioEvent_UIShow";
                case AudioEvents.DesignSpawning:
                    return "PlanetCollab_AudioEvent_DesignSpawning";
                case AudioEvents.DesignSpawned:
                    return "PlanetCollab_AudioEvent_DesignSpawned";
                case AudioEvents.Ping:
                    return "PlanetCollab_AudioEvent_Ping";
                default:
                    return "";
            }
        }
    }
}
