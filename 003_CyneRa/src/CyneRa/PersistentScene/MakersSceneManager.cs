/*
 * Turns open, unload and set-active event requests into asynchronous scene operations run as MEC
 * coroutines. It tracks each scene's state in _openedScenes, which moves through NotInitialized,
 * Loading, Loaded, Unloading and back to NotInitialized. ValidateSceneLoadingStatus gates every
 * move, so duplicate or out-of-order requests are dropped. Loads broadcast progress and can hold
 * scene activation while a progress screen is shown. Both loads and unloads raise completion
 * events when they finish. Awake builds the config lookup, subscribes, and then records the scenes
 * that are already open.
 */
using System.Collections.Generic;
namespace CyneRa.PersistentScene
{
    using Custom.PriorityEventService;
    using CyneRa.Common;
    using CyneRa.Utilities;
    using MEC;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class MakersSceneManager : MonoBehaviour
    {
        [Header("Configs")]
        [SerializeField] List<SceneConfigScriptable> _localSceneAssets;

        /// <summary>
        /// Keyed by sceneName. Null entries are skipped, and when two configs share a name the
        /// first one is kept.
        /// </summary>
        public Dictionary<string, SceneConfigScriptable> CandidateSceneDictionary = new Dictionary<string, SceneConfigScriptable>();

        /// <summary>
        /// A scene is added on its first status change or during the initial sync, and entries are
        /// never removed.
        /// </summary>
        private Dictionary<string, SceneStatusInfo> _openedScenes = new Dictionary<string, SceneStatusInfo>(); // Holds the status of every known scene

        /// <summary>
        /// Tracks only the current Single-mode load; additive loads are not tracked.
        /// </summary>
        private CoroutineHandle _sceneLoadHandle;

        void Awake()
        {
            LoadScenesToDictionary();
            InitListeners(true);
            // Marks scenes that are already open, such as the one holding this object, as Loaded,
            // so later open requests for them are refused.
            SyncSceneStatus();
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        void LoadScenesToDictionary()
        {
            CandidateSceneDictionary.Clear();

            for (int i = 0; i < _localSceneAssets.Count; i++)
            {
                if (_localSceneAssets[i] == null) continue;

                if (!CandidateSceneDictionary.ContainsKey(_localSceneAssets[i].sceneName))
                {
                    CandidateSceneDictionary.Add(_localSceneAssets[i].sceneName, _localSceneAssets[i]);
                }
            }
        }

        void InitListeners(bool isAdd)
        {
            // Removing before adding keeps repeated calls from registering twice. Passing false
            // only removes the listeners.
            ME_EventService.RemoveListener(EventName.ME_TryOpenScene, OnSceneSwitchEventNotified);
            ME_EventService.RemoveListener(EventName.ME_TryUnloadScene, OnUnloadSceneEventNotified);
            ME_EventService.RemoveListener(EventName.ME_TrySetActiveScene, OnSetActiveSceneEventNotified);

            if (isAdd == true)
            {
                ME_EventService.AddListener(EventName.ME_TryOpenScene, OnSceneSwitchEventNotified);
                ME_EventService.AddListener(EventName.ME_TryUnloadScene, OnUnloadSceneEventNotified);
                ME_EventService.AddListener(EventName.ME_TrySetActiveScene, OnSetActiveSceneEventNotified);
            }
        }

        //Notified by the Persistent Scene Controller to open a scene
        void OnSceneSwitchEventNotified(CustomEventData receivedData)
        {
            if (receivedData == null) return;
            if (receivedData.GenericData == null) return;
            // Payloads of any other type are ignored without a log.
            if (receivedData.GenericData is not SceneChangeConfig) return;

            var sceneChangeConfig = receivedData.GenericData as SceneChangeConfig;
            LoadScene(sceneChangeConfig);
        }

        void LoadScene(SceneChangeConfig sceneChangeConfig)
        {
            if (!ValidateSceneLoadingStatus(sceneChangeConfig.sceneName, SceneStatusType.Loading)) return; //Don't proceed if its already loading or loaded
            if (sceneChangeConfig.sceneLoadMode == LoadSceneMode.Single && Timing.IsRunning(_sceneLoadHandle)) return; //Don't proceed while another Single load is running

            // The status is set before the coroutine starts, so a second request for the same
            // scene in the same frame fails the Loading check.
            SetSceneLoadingStatus(sceneChangeConfig.sceneName, SceneStatusType.Loading);

            switch (sceneChangeConfig.sceneLoadMode)
            {
                case LoadSceneMode.Single:
                    {
                        // Only one Single-mode load runs at a time; a request made while one is
                        // running is dropped above, before its scene is marked Loading.
                        _sceneLoadHandle = Timing.RunCoroutineSingleton(_LoadScene(sceneChangeConfig), _sceneLoadHandle, SingletonBehavior.Abort);
                        break;
                    }

                case LoadSceneMode.Additive:
                    {
                        // Additive loads are not serialized, so several can run at once.
                        Timing.RunCoroutine(_LoadScene(sceneChangeConfig));
                        break;
                    }
            }
        }

        IEnumerator<float> _LoadScene(SceneChangeConfig sceneChangeConfig)
        {
            if (sceneChangeConfig.showProgress == true)
            {
                ME_EventService.TriggerEvent(EventName.ME_ShowLoadProgressScreen, new CustomEventData(sceneChangeConfig.sceneName)); //Notify to show the progress screen
            }

            // When a progress screen is requested, it is shown for a frame before the load starts.
            yield return Timing.WaitForOneFrame;

            AsyncOperation tempAsyncLoader = SceneManager.LoadSceneAsync(sceneChangeConfig.sceneName, sceneChangeConfig.sceneLoadMode);
            // While activation is held, Unity stops progress at 0.9 and isDone stays false, so the
            // loop below decides when the scene activates.
            tempAsyncLoader.allowSceneActivation = !sceneChangeConfig.showProgress;

            while (!tempAsyncLoader.isDone)
            {
                var changeProgressData = new CustomEventData
                {
                    CustomStringData = sceneChangeConfig.sceneName,
                    CustomFloatData = tempAsyncLoader.progress,
                };
                ME_EventService.TriggerEvent(EventName.ME_SceneLoadingProgressChange, changeProgressData); //Notify the progress change

                yield return Timing.WaitForOneFrame;

                // With a progress screen, each pass that sees 0.9 or more waits 0.5 s, re-sends
                // the progress and waits another 0.5 s before allowing activation. The bar
                // therefore shows near-full for about a second.
                if (tempAsyncLoader.progress >= 0.9f) // allow scene activation after 90% load, and 10% will be loaded when scene activation is triggered
                {
                    if (sceneChangeConfig.showProgress == true)
                    {
                        yield return Timing.WaitForSeconds(0.5f);
                        changeProgressData = new CustomEventData
                        {
                            CustomStringData = sceneChangeConfig.sceneName,
                            CustomFloatData = tempAsyncLoader.progress,
                        };
                        ME_EventService.TriggerEvent(EventName.ME_SceneLoadingProgressChange, changeProgressData); //Notify the progress change
                        yield return Timing.WaitForSeconds(0.5f);
                    }

                    tempAsyncLoader.allowSceneActivation = true;
                }
            }

            // This runs only after isDone, when the scene is valid to activate.
            if (sceneChangeConfig.isActiveScene == true)
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneChangeConfig.sceneName));

            // The status is set before the completion event, so listeners already see the scene as
            // Loaded.
            SetSceneLoadingStatus(sceneChangeConfig.sceneName, SceneStatusType.Loaded);

            ME_EventService.TriggerEvent(EventName.ME_SceneLoadComplete, new CustomEventData(sceneChangeConfig.sceneName)); //Notify Scene load complete event
        }

        void OnUnloadSceneEventNotified(CustomEventData receivedData)
        {
            // Only the listed names can be unloaded. Any other name logs an error and changes
            // nothing.
            switch (receivedData.CustomStringData)
            {
                case "M3DSplashAnim":
                case "Maker3DStart":
                case "Maker3DEditor":
                case "Maker3D_SplashOnlyScene":
                case "Maker3D_PlanetCollabScene":
                case "Maker3D_AdvanceModuleScene":
                case "Maker3D_PersistentDataScene":
                    UnloadScene(receivedData.CustomStringData);
                    break;

                default:
                    Debug.LogError("MakersSceneManager Error: scene name not found...");
                    break;
            }
        }

        void UnloadScene(string sceneName)
        {
            // Only Loaded scenes pass, so a scene that is still loading or already unloading is
            // ignored.
            if (!ValidateSceneLoadingStatus(sceneName, SceneStatusType.Unloading)) return; //Don't proceed unless it is loaded

            SetSceneLoadingStatus(sceneName, SceneStatusType.Unloading);

            Timing.RunCoroutine(_UnloadScene(sceneName));
        }

        IEnumerator<float> _UnloadScene(string sceneName)
        {
            yield return Timing.WaitUntilDone(SceneManager.UnloadSceneAsync(sceneName));

            // Returning to NotInitialized lets the same scene be opened again later.
            SetSceneLoadingStatus(sceneName, SceneStatusType.NotInitialized);

            ME_EventService.TriggerEvent(EventName.ME_UnloadSceneComplete, new CustomEventData(sceneName)); //Notify Scene Unload complete event
        }

        void OnSetActiveSceneEventNotified(CustomEventData receivedData)
        {
            if (receivedData == null) return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData)) return;

            SetActiveScene(receivedData.CustomStringData);
        }

        void SetActiveScene(string sceneName)
        {
            Scene tempScene = SceneManager.GetSceneByName(sceneName);
            // GetSceneByName gives an invalid scene when the name is not loaded, and then nothing
            // happens.
            if (!tempScene.IsValid()) return;

            SceneManager.SetActiveScene(tempScene);
        }
        #region Scene Status (Makers Runtime Sync)
        /// <summary>
        /// Every known entry is reset to NotInitialized, and then every currently open scene is
        /// marked Loaded, including scenes with no config. Called from Awake, the map is still
        /// empty, so the reset loop does nothing.
        /// </summary>
        void SyncSceneStatus()
        {
            foreach (var kv in _openedScenes)
            {
                kv.Value.SceneStatusType = SceneStatusType.NotInitialized;
            }

            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (_openedScenes.ContainsKey(scene.name))
                {
                    _openedScenes[scene.name].SceneStatusType = SceneStatusType.Loaded;
                }
                else
                {
                    _openedScenes.Add(scene.name, new SceneStatusInfo
                    {
                        SceneName = scene.name,
                        SceneStatusType = SceneStatusType.Loaded
                    });
                }
            }
        }

        /// <summary>
        /// An empty name is ignored. An unknown scene gets a new entry with the target status.
        /// </summary>
        void SetSceneLoadingStatus(string sceneName, SceneStatusType toStatus)
        {
            if (string.IsNullOrEmpty(sceneName)) return;

            if (!_openedScenes.ContainsKey(sceneName))
            {
                _openedScenes.Add(sceneName, new SceneStatusInfo
                {
                    SceneName = sceneName,
                    SceneStatusType = toStatus,
                });

                return;
            }

            _openedScenes[sceneName].SceneStatusType = toStatus;
        }

        /// <summary>
        /// Loading is allowed for unknown or NotInitialized scenes, and Unloading only for Loaded
        /// ones. Any other target returns false. Example: a scene marked Loading refuses a repeat
        /// open.
        /// </summary>
        bool ValidateSceneLoadingStatus(string sceneName, SceneStatusType toStatus)
        {
            if(string.IsNullOrEmpty(sceneName)) return false;

            switch (toStatus)
            {
                case SceneStatusType.Loading:
                    if (!_openedScenes.ContainsKey(sceneName)) return true;
                    if (_openedScenes[sceneName].SceneStatusType == SceneStatusType.NotInitialized) return true;
                    return false;

                case SceneStatusType.Unloading:
                    if (!_openedScenes.ContainsKey(sceneName)) return false;
                    if (_openedScenes[sceneName].SceneStatusType == SceneStatusType.Loaded) return true;
                    return false;

            }

            return false;
        }
        #endregion
    }
}
