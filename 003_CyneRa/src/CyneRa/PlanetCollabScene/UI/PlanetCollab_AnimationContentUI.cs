/*
 * Wires six emote buttons so that each click sends a fixed animation name, such as "Spin" or
 * "Wave", as an event on the external notifier. A shield object can block the panel. Listeners are
 * attached in Awake and removed in OnDestroy through one shared method.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Custom.PriorityEventService;
using Newtonsoft.Json;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AnimationContentUI : MonoBehaviour
    {
        // ===== Reference variables
        [Header("Components")]
        [SerializeField] private EventNotifier _externalEventNotifier = null;
        [SerializeField] private GameObject _disableShield = null;
        [SerializeField] private Button _spinEmote = null;
        [SerializeField] private Button _waveEmote = null;
        [SerializeField] private Button _crossJumpEmote = null;
        [SerializeField] private Button _danceEmote = null;
        [SerializeField] private Button _capoeiraEmote = null;
        [SerializeField] private Button _clapEmote = null;

        // ===== Unity functions =====
        private void Awake()
        {
            InitButtonListener(true);
        }
        private void OnDestroy()
        {
            InitButtonListener(false);
        }
        /// Init button listener
        private void InitButtonListener(bool isAdd)
        {
            // All listeners are cleared first, so calling with true twice never stacks duplicate
            // handlers, and calling with false leaves each button with none.
            _spinEmote.onClick.RemoveAllListeners();
            _waveEmote.onClick.RemoveAllListeners();
            _crossJumpEmote.onClick.RemoveAllListeners();
            _danceEmote.onClick.RemoveAllListeners();
            _capoeiraEmote.onClick.RemoveAllListeners();
            _clapEmote.onClick.RemoveAllListeners();
            if (isAdd)
            {
                _spinEmote.onClick.AddListener(() => { TriggerLocalPlayerAvatarAnimation("Spin"); });
                _waveEmote.onClick.AddListener(() => { TriggerLocalPlayerAvatarAnimation("Wave"); });
                _crossJumpEmote.onClick.AddListener(() => { TriggerLocalPlayerAvatarAnimation("CrossJump"); });
                _danceEmote.onClick.AddListener(() => { TriggerLocalPlayerAvatarAnimation("Dance"); });
                _capoeiraEmote.onClick.AddListener(() => { TriggerLocalPlayerAvatarAnimation("Capoeira"); });
                _clapEmote.onClick.AddListener(() => { TriggerLocalPlayerAvatarAnimation("Clap"); });
            }
        }
        /// Trigger animation event on local player avatar
        private void TriggerLocalPlayerAvatarAnimation(string animationEvent)
        {
            // The animation name is itself the event name and there is no payload, so listeners on
            // the notifier must match these exact strings.
            _externalEventNotifier.NotifyEvent(animationEvent, null);
        }

        /// Switch Can user interact at UI
        public void SetInteractable(bool to)
        {
            // The shield is active exactly when interaction is off: SetInteractable(false) turns
            // it on and true turns it off.
            _disableShield.SetActive(!to);
        }
    }
}
