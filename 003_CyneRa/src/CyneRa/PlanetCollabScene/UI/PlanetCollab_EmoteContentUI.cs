using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using CyneRa.FishNetModule.Common;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    [System.Serializable]
    public class UIButtonToPlanetCollabEmoteDataDictionary : SerializableDictionaryGeneric<UnityEngine.UI.Button, PlanetCollab_EmoteButtonData>
    { }
    /// <summary>
    /// Emote bubble tab: sends the chosen emote to all clients by RPC and enforces one shared
    /// cooldown across every emote button.
    /// </summary>
    public class PlanetCollab_EmoteContentUI : MonoBehaviour
    {
        // ===== Reference variables
        [Header("Components")]
        [SerializeField] private UIButtonToPlanetCollabEmoteDataDictionary _emoteButtonDict = new UIButtonToPlanetCollabEmoteDataDictionary();
        [SerializeField] private ScrollRect _emoteScrollRect = null;
        [SerializeField] private EventNotifier _externalEventNotifier = null;
        [SerializeField] private DataBlackboard _externalDataBlackBoard = null;
        [SerializeField] private GameObject _disableShield = null;

        // ===== Settings variables
        [Header("Settings")]
        [SerializeField] private float _emoteCoolDown = 3f;

        // ===== Local private vars
        private float _emoteCoolDownTimer = 0; //the remaining time until user can do the emote again
        private UnityEngine.UI.Button _currentCoolingDownButton = null;
        private PlanetCollab_EmoteButtonData _currentCoolingDownData = null;
        private bool _canTriggerEmote = true;
        // ===== Unity functions =====

        /// Awake
        private void Awake()
        {
            InitButtonListener(true);
        }
        /// Start
        private void Start()
        {
            // A short delay resets the scroll again after layout has settled on the first frame;
            // the reset in OnEnable can run before that.
            Invoke(nameof(ResetScrollRectPosition), 0.1f);
        }
        private void OnEnable()
        {
            ResetScrollRectPosition();
        }
        /// Update
        private void Update()
        {
            UpdateEmoteTimer();
        }
        /// OnDestroy
        private void OnDestroy()
        {
            InitButtonListener(false);
        }

        /// Resets scroll valie
        private void ResetScrollRectPosition()
        {
            _emoteScrollRect.horizontalNormalizedPosition = 0;
        }

        /// Init button listener
        private void InitButtonListener(bool isAdd)
        {
            foreach (KeyValuePair<UnityEngine.UI.Button, PlanetCollab_EmoteButtonData> kvp in _emoteButtonDict)
            {
                UnityEngine.UI.Button tempButton = kvp.Key;
                PlanetCollab_EmoteButtonData tempData = kvp.Value;
                tempButton.onClick.RemoveAllListeners();
                if (isAdd)
                {
                    // The lambda captures the per-iteration locals, so each button keeps its own
                    // data.
                    tempButton.onClick.AddListener(() =>
                    {
                        // One flag gates all buttons, so during a cooldown no emote can be sent.
                        if (!_canTriggerEmote)
                        {
                            return;
                        }
                        TriggerLocalPlayerEmoteEvent(tempData.emoteType, tempButton);
                        // Runs after the trigger, which has already cleared the flag; this still
                        // sets the fill and remembers which button to restore.
                        StartButtonCooldown(tempButton);
                    });
                }
            }
        }

        /// <summary>
        /// Shows the cooldown image at full fill and starts the shared timer from zero.
        /// </summary>
        private void StartButtonCooldown(UnityEngine.UI.Button button)
        {
            if (!_emoteButtonDict.TryGetValue(button, out PlanetCollab_EmoteButtonData tempButtonData))
            {
                return;
            }

            tempButtonData.normalImage.gameObject.SetActive(false);
            tempButtonData.cooldownImage.gameObject.SetActive(true);
            tempButtonData.cooldownImage.fillAmount = 1;
            _currentCoolingDownButton = button;
            _currentCoolingDownData = tempButtonData;

            _emoteCoolDownTimer = 0;
            _canTriggerEmote = false;
        }
        /// Updates the cooldown timer
        private void UpdateEmoteTimer()
        {
            if (_canTriggerEmote)
            {
                return;
            }
            _emoteCoolDownTimer += Time.deltaTime;

            //Update the cooldown indicator in UI (button fill amount) to show the player they can't do the emote yet
            if (_currentCoolingDownData.cooldownImage != null)
            {
                // Fill drains from 1 to 0 over the cooldown: with a 3 s cooldown, 1.5 s elapsed
                // gives 0.5.
                float tempFillAmount = 1f - Mathf.Clamp01(_emoteCoolDownTimer / _emoteCoolDown);
                _currentCoolingDownData.cooldownImage.fillAmount = tempFillAmount;
            }

            //Player can use the emote again. reset the cooldown timer
            if (_emoteCoolDownTimer >= _emoteCoolDown)
            {
                _emoteCoolDownTimer = 0;
                _canTriggerEmote = true;

                if(_currentCoolingDownButton != null)
                {
                    _currentCoolingDownData.normalImage.gameObject.SetActive(true);
                    _currentCoolingDownData.cooldownImage.gameObject.SetActive(false);
                }
                _currentCoolingDownButton = null;
            }
        }

        /// Trigger emote event on local avatar
        private void TriggerLocalPlayerEmoteEvent(int emoteIndex, UnityEngine.UI.Button clickedButton)
        {
            // If a cooldown is running, nothing is sent.
            if (!CanPlayerDoEmote())
            {
                return;
            }

            _emoteCoolDownTimer = 0;
            // Cleared before the RPC, so the cooldown still starts if the client id lookup below
            // fails.
            _canTriggerEmote = false;

            // Set button visual the cooldown down in UI (button fill amount) to show the player they can't do the emote yet
            if (_emoteButtonDict.TryGetValue(clickedButton, out PlanetCollab_EmoteButtonData clickedButtonData))
            {
                clickedButtonData.normalImage.gameObject.SetActive(false);
                clickedButtonData.cooldownImage.gameObject.SetActive(true);

                // This is helpful for pure UI button cooldown visual
                StartCoroutine(ResetButtonVisualAfterCooldown(clickedButtonData));
            }
            // Fires custom RPC
            // Get local client Id
            if (!_externalDataBlackBoard.TryGetData("PlanetCollab_LocalFishNetClientId", out object tempLocalClientId))
            {
                Debug.LogError("[PlanetCollab_EmoteContentUI]: local player user Id not found...");
                return;
            }
            InSceneDialogBubbleInfo tempInfo = new InSceneDialogBubbleInfo()
            {
                networkId = (int)tempLocalClientId,
                emoteIndex = emoteIndex
            };
            PlanetRPC_ContentPayload tempPayload = new PlanetRPC_ContentPayload()
            {
                targetMethod = "PlanetCollab_TryDisplayPlayerDialogEmote",
                serializedParameters = JsonConvert.SerializeObject(tempInfo)
            };

            _externalEventNotifier.NotifyEvent(
                "PlanetCollab_UserAction_SendCustomRPC",
                (tempPayload.ToSerializedValue(), RPCTargetType.All_IncludeSender));
        }
        
        /// A Coroutine for button cooldown visual. It's more efficient to trigger a
        /// coroutine per click rather than run the check every Update()
        private IEnumerator ResetButtonVisualAfterCooldown(PlanetCollab_EmoteButtonData data)
        {
            // Waits in scaled time, so pausing time scale also delays the visual reset.
            yield return new WaitForSeconds(_emoteCoolDown);
            data.normalImage.gameObject.SetActive(true);
            data.cooldownImage.gameObject.SetActive(false);
        }

        /// A basic check for firing emote
        private bool CanPlayerDoEmote()
        {
            return _canTriggerEmote;
        }

        /// Switch Can user interact at UI
        public void SetInteractable(bool to)
        {
            _disableShield.SetActive(!to);
        }
    }
}
