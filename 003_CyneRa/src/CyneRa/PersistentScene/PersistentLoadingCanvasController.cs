/*
 * Shows this canvas when a progress screen is requested and remembers which scene asked for it.
 * When that scene's load completes, it hides the canvas after one second. Listeners go through the
 * static event service and are added before the object deactivates itself, so they keep working
 * while the canvas is hidden.
 */
namespace CyneRa.PersistentScene
{
    using Custom.PriorityEventService;
    using CyneRa.Utilities;
    using MEC;
    using System.Collections.Generic;
    using UnityEngine;

    public class PersistentLoadingCanvasController : MonoBehaviour
    {
        string _loadingSceneName;

        CoroutineHandle _delayCanvasEnableCoroutine;

        void Awake()
        {
            InitListeners(true);

            //Hide Loading View on initialization
            this.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            InitListeners(false);
        }

        void InitListeners(bool isAdd)
        {
            ME_EventService.RemoveListener(EventName.ME_ShowLoadProgressScreen, OnShowProgressScreenNotified);
            ME_EventService.RemoveListener(EventName.ME_SceneLoadComplete, OnSceneLoadCompleteNotified);

            if (isAdd == true)
            {
                ME_EventService.AddListener(EventName.ME_ShowLoadProgressScreen, OnShowProgressScreenNotified);
                ME_EventService.AddListener(EventName.ME_SceneLoadComplete, OnSceneLoadCompleteNotified);
            }
        }

        void OnShowProgressScreenNotified(CustomEventData receivedData)
        {
            // Only one scene owns the screen at a time, and other requests are ignored until that
            // scene completes.
            if (!string.IsNullOrEmpty(_loadingSceneName)) return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData)) return;

            // Cancels a pending hide, so a load that starts within the one-second delay keeps the
            // canvas visible.
            Timing.KillCoroutines(_delayCanvasEnableCoroutine);
            this.gameObject.SetActive(true);

            _loadingSceneName = receivedData.CustomStringData;
        }

        void OnSceneLoadCompleteNotified(CustomEventData receivedData)
        {
            if (string.IsNullOrEmpty(_loadingSceneName)) return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData)) return;
            if (_loadingSceneName != receivedData.CustomStringData) return;

            _loadingSceneName = string.Empty;
            // With Abort, a hide already pending is kept and no second one starts.
            _delayCanvasEnableCoroutine = Timing.RunCoroutineSingleton(_DelayCanvasToggle(), _delayCanvasEnableCoroutine, SingletonBehavior.Abort);
        }

        /// <summary>
        /// The only call passes no argument, so it always hides the canvas.
        /// </summary>
        IEnumerator<float> _DelayCanvasToggle(bool setActive = false)
        {
            yield return Timing.WaitForSeconds(1);

            // The owning scene is cleared when the load completes, so a new request in between
            // is accepted and stops this hide.
            _loadingSceneName = string.Empty;
            this.gameObject.SetActive(setActive);
        }
    }
}
