/*
 * Animates a fill image to follow the load progress of one scene. A show-progress event resets the
 * fill to zero and claims the named scene. Each progress event for that scene restarts a 0.5 s
 * tween from the current fill toward the new value. Completion releases the claim so later
 * progress is ignored, and disabling the object stops any tween that is running.
 */
namespace CyneRa.PersistentScene
{
    using Custom.PriorityEventService;
    using CyneRa.Utilities;
    using MEC;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class PersistentLoadingViewUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] Image _loadingProgressFillImage;

        [Header("Settings")]
        [SerializeField] bool _isDebugMode;

        string _loadingSceneName;

        CoroutineHandle _tweenFillCoroutine;

        private void Awake()
        {
            ResetComponents();

            InitListeners(true);
        }

        /// <summary>
        /// Stops the fill where it is when the view becomes inactive.
        /// </summary>
        private void OnDisable()
        {
            Timing.KillCoroutines(_tweenFillCoroutine);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        /// <summary>
        /// The tween is killed first so it cannot overwrite the zeroed fill on its next frame.
        /// </summary>
        void ResetComponents()
        {
            Timing.KillCoroutines(_tweenFillCoroutine); //kill any incompleted tween

            if (_loadingProgressFillImage != null)
            {
                _loadingProgressFillImage.fillAmount = 0;
            }
        }

        void InitListeners(bool isAdd)
        {
            ME_EventService.RemoveListener(EventName.ME_ShowLoadProgressScreen, OnShowSceneLoadProgressNotified);
            ME_EventService.RemoveListener(EventName.ME_SceneLoadComplete, OnSceneLoadCompleteNotified);
            ME_EventService.RemoveListener(EventName.ME_SceneLoadingProgressChange, OnProgressEventNotified);

            if (isAdd == true)
            {
                ME_EventService.AddListener(EventName.ME_ShowLoadProgressScreen, OnShowSceneLoadProgressNotified);
                ME_EventService.AddListener(EventName.ME_SceneLoadComplete, OnSceneLoadCompleteNotified);
                ME_EventService.AddListener(EventName.ME_SceneLoadingProgressChange, OnProgressEventNotified);
            }
        }

        #region Event Listener
        void OnShowSceneLoadProgressNotified(CustomEventData receivedData)
        {
            // The first requesting scene owns the bar until its completion event arrives.
            if (!string.IsNullOrEmpty(_loadingSceneName)) return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData)) return;

            ResetComponents();
            _loadingSceneName = receivedData.CustomStringData;
        }

        void OnSceneLoadCompleteNotified(CustomEventData receivedData)
        {
            if (string.IsNullOrEmpty(_loadingSceneName)) return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData)) return;
            if (_loadingSceneName != receivedData.CustomStringData) return;

            _loadingSceneName = string.Empty;//No need to wait further
        }

        void OnProgressEventNotified(CustomEventData receivedData)
        {
            // Progress from other loads, such as additive scenes opened without a progress screen,
            // does not move this bar.
            if (string.IsNullOrEmpty(receivedData.CustomStringData)) return;
            if (string.IsNullOrEmpty(_loadingSceneName)) return;
            if (_loadingSceneName != receivedData.CustomStringData) return;

            // Overwrite stops the running tween and starts from the current fill. Example: at 0.3
            // mid-tween, a new value of 0.6 tweens from 0.3 to 0.6, so the bar never jumps back to
            // an older start.
            _tweenFillCoroutine = Timing.RunCoroutineSingleton(_TweenProgressFill(receivedData), _tweenFillCoroutine, SingletonBehavior.Overwrite);
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// The tween is linear over 0.5 s of scaled time. Example: from 0.2 to 0.9 the difference
        /// is 0.7, so after 0.25 s the fill is 0.2 + 0.7 × 0.5 = 0.55. Equal start and end values
        /// still take 0.5 s.
        /// </summary>
        IEnumerator<float> _TweenProgressFill(CustomEventData receivedData)
        {
            float tempTimer = 0;
            float progress = 0;

            float fillStartValue = Mathf.Clamp(_loadingProgressFillImage.fillAmount, 0f, 1f);
            float fillEndValue = Mathf.Clamp(receivedData.CustomFloatData, 0f, 1f);
            float fillDiffValue = fillEndValue - fillStartValue;

            while (progress < 1)
            {
                tempTimer += Time.deltaTime;
                progress = Mathf.Clamp01(tempTimer / 0.5f);

                float t = fillStartValue + (fillDiffValue * progress);

                _loadingProgressFillImage.fillAmount = t;

                yield return Timing.WaitForOneFrame;
            }

            // Sets the exact clamped target once the loop ends.
            _loadingProgressFillImage.fillAmount = fillEndValue;
        }
        #endregion
    }
}
