/*
 * Plays one MMF_Player feedback at this object's position when a named event from an assigned
 * notifier arrives carrying this object's own Transform. The subscription is added in Start and
 * removed in OnDestroy, so events raised before Start are not seen.
 */
using MoreMountains.Feedbacks;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.GameFeelSystem
{
    public class PlanetCollabGameFeelAgent : MonoBehaviour
    {
        #region Serialize Field

        // Components
        [Header("Components")]
        [SerializeField] private EventNotifier _mmEventNotifier;

        // Settings
        [Header("Settings")]
        [Tooltip("The event key to listener, when it triggers, this component will play the feedback.")]
        [SerializeField] private string _localEventKey;
        [Tooltip("The feedback to trigger when the condition met.")]
        [SerializeField] private MMF_Player _feedbackToPlay;

        #endregion

        #region Unity Func

        #region Lifecycle
        private void Start()
        {
            InitListener(true);
        }
        private void OnDestroy()
        {
            InitListener(false);
        }
        #endregion

        #endregion

        #region Init

        private void InitListener(bool isAdd)
        {
            // Unsubscribing first keeps at most one subscription, so calling this with true twice
            // cannot make the feedback play twice for one event.
            _mmEventNotifier.OnEventNotified -= OnMMEventListener;

            if (isAdd)
            {
                _mmEventNotifier.OnEventNotified += OnMMEventListener;
            }
        }

        #endregion

        #region Handle

        protected void OnMMEventListener(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;
            if (eventName != _localEventKey) return;
            Transform point = eventData as Transform;
            if (point == null) return;
            // Many agents can share one notifier and event key, because only the agent whose
            // transform is the payload plays.
            if (point != transform) return;

            // Plays at intensity 1 with attenuation off, at the emitting transform's current
            // position.
            _feedbackToPlay.PlayFeedbacks(point.position, 1, false);
        }

        #endregion
    }
}
