/*
 * On Start, walks a configured scene list one entry per frame, sending an open request for each.
 * The splash entry is special: it opens the splash scene additively, and the walk pauses until a
 * splash-complete event clears the wait flag and requests the splash unload. Other entries are not
 * awaited, so their loads overlap with the rest of the walk.
 */
namespace CyneRa.PersistentScene
{
    using Custom.PriorityEventService;
    using CyneRa.Common;
    using CyneRa.Utilities;
    using MEC;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class PersistentSceneController : MonoBehaviour
    {
        [Header("Settings")]
        [Tooltip("The scene loading candidates, once persistent scene loaded, it will load scene from this list 1-by-1.")]
        [SerializeField] List<SceneConfigScriptable> _sceneLoadingQueue;

        /// <summary>
        /// Index of the entry currently being processed.
        /// </summary>
        int _sceneQueueIndex;

        /// <summary>
        /// Set by LoadAndDisplaySplash and cleared by OnSplashSceneComplete. The queue coroutine
        /// polls it every frame.
        /// </summary>
        bool _waitForSceneActionComplete;

        CoroutineHandle _loadSceneQueueCoroutine;

        void Awake()
        {
            InitListeners(true);
        }

        private void Start()
        {
            LoadSceneQueue(0);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        void InitListeners(bool isAdd)
        {
            ME_EventService.RemoveListener(EventName.ME_SplashScenePlayComplete, OnSplashSceneComplete);

            if (isAdd == true)
            {
                ME_EventService.AddListener(EventName.ME_SplashScenePlayComplete, OnSplashSceneComplete);
            }
        }

        void LoadSceneQueue(int startFromIndex)
        {
            if (_sceneLoadingQueue == null) return;
            if (_sceneLoadingQueue.Count == 0) return;

            // With Abort, a call made while the queue is still running does not restart it.
            _loadSceneQueueCoroutine = Timing.RunCoroutineSingleton(_LoadSceneQueue(startFromIndex), _loadSceneQueueCoroutine, SingletonBehavior.Abort);
        }

        IEnumerator<float> _LoadSceneQueue(int startFromIndex)
        {
            _sceneQueueIndex = startFromIndex;

            while (_sceneQueueIndex < _sceneLoadingQueue.Count)
            {
                var toScene = _sceneLoadingQueue[_sceneQueueIndex];

                // The splash is recognised only by this exact scene name.
                if (toScene.sceneName == "Maker3D_SplashOnlyScene")
                {
                    LoadAndDisplaySplash();

                    while (_waitForSceneActionComplete)
                    {
                        yield return Timing.WaitForOneFrame;
                    }
                }
                else
                {
                    var sceneChangeConfig = new CustomEventData(new SceneChangeConfig(toScene.sceneName,
                        toScene.sceneLoadMode,
                        toScene.showLoadingProgress,
                        toScene.setToActiveScene));

                    // The request is fire-and-forget and is not retried. MakersSceneManager drops
                    // it if the scene is not NotInitialized or a Single load is still running, so
                    // a Single entry right after another one is lost unless the earlier load has
                    // finished.
                    ME_EventService.TriggerEvent(EventName.ME_TryOpenScene, sceneChangeConfig);
                }

                _sceneQueueIndex++;


                // This gives a one-frame gap between entries.
                yield return Timing.WaitForOneFrame;

            }
        }

        void LoadAndDisplaySplash()
        {
            _waitForSceneActionComplete = true;

            // The splash always loads additively, without a progress screen, and becomes the
            // active scene, whatever its config entry says.
            var sceneChangeConfig = new CustomEventData(new SceneChangeConfig("Maker3D_SplashOnlyScene", 
                LoadSceneMode.Additive, 
                false, 
                true));

            ME_EventService.TriggerEvent(EventName.ME_TryOpenScene, sceneChangeConfig);
        }

        /// <summary>
        /// The queue resumes on its next frame. The unload only happens if MakersSceneManager
        /// already has the splash marked Loaded.
        /// </summary>
        void OnSplashSceneComplete()
        {
            _waitForSceneActionComplete = false;
            ME_EventService.TriggerEvent(EventName.ME_TryUnloadScene, new CustomEventData("Maker3D_SplashOnlyScene"));
        }
    }
}
