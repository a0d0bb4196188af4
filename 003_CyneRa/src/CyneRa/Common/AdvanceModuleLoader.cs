/*
 * Opens an additive advance-module scene when a sub-module is initialized, waits for that scene's
 * load-complete event, and then runs one of three loading modes chosen by the passed config. The
 * config and the mode used for loading are kept in fields between the asynchronous steps, so
 * InitModule has to run before DisposeModule for teardown to follow the same mode. Disposal
 * reverses the work for that mode, sets the splash scene active, requests the scene unload, and,
 * once the unload is confirmed, announces disposal, unloads unused assets and forces a garbage
 * collection.
 */
using CyneRa.Legacy;
using CyneRa.Utilities;
using Sketch.Core;
using Custom;
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyneRa.Common
{
    public class AdvanceModuleLoader : SubModuleLoaderBase
    {
        /// <summary>
        /// Returned by GetLoaderName and sent as the payload of the initialized and disposed
        /// events, so listeners can tell which loader finished.
        /// </summary>
        public const string StateName = "AdvanceModuleLoader";
        [SerializeField] private AdvanceModuleConfig _localModuleConfig;
        /// <summary>
        /// Captured at init and written back into the dispose config, so teardown takes the branch
        /// matching how the module was loaded, then reset to None.
        /// </summary>
        private AdvanceModuleMode _currentLoadingMode;


        public override string GetLoaderName()
        {
            return StateName;
        }

        public AdvanceModuleConfig LocalModuleConfig => _localModuleConfig;


        public override void InitModule(object data)
        {
            // Null or non-AdvanceModuleConfig data aborts before the UI is blocked or a scene is
            // requested; on success the field holds the config that the later callbacks read.
            if (!AdvanceModuleConfigValidation(data, out _localModuleConfig))
                return;
            _currentLoadingMode = _localModuleConfig.moduleMode;
            // The blocker stays on through the whole asynchronous load and is only turned off in
            // DisposeModule.
            UserSettings.Instance.uiBlocker.SetActive(true);


            CustomEventData sceneConfigData = new CustomEventData(new SceneChangeConfig(
                "Maker3D_AdvanceModuleScene",
                LoadSceneMode.Additive, false, true));

            // Removing before adding leaves a single subscription if InitModule is called again
            // before the scene finishes loading.
            ME_EventService.RemoveListener("ME_SceneLoadComplete", OnSceneLoadCompleteNotified);
            ME_EventService.AddListener("ME_SceneLoadComplete", OnSceneLoadCompleteNotified);
            ME_EventService.TriggerEvent("ME_TryOpenScene", sceneConfigData);
        }


        public override void DisposeModule(object data)
        {
            // The config passed at dispose replaces the one stored at init, so its callbacks and
            // allowSave flag drive the teardown.
            if (!AdvanceModuleConfigValidation(data, out _localModuleConfig))
                return;
            UserSettings.Instance.uiBlocker.SetActive(false);
            PostDisposeModule(_localModuleConfig);
        }

        private void OnSceneLoadCompleteNotified(CustomEventData receivedData)
        {
            if (receivedData == null)
                return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData))
                return;

            string loadedSceneName = receivedData.CustomStringData;
            // Load events for any other scene are ignored, so only this module's scene starts
            // PostInitModule.
            if (loadedSceneName != "Maker3D_AdvanceModuleScene")
                return;
            // Cancelling any pending call first means repeated load-complete notifications
            // collapse into one PostInitModule, run 0.5 s after the last one.
            CancelInvoke(nameof(PostInitModule));
            Invoke(nameof(PostInitModule), 0.5f);
        }

        private void PostInitModule()
        {
            CanvasRuntimeShapeHelper.UseAdvancedModuleTextSettings = true;
            _localModuleConfig.preProcessAction?.Invoke(null);

            switch (_localModuleConfig.moduleMode)
            {
                case AdvanceModuleMode.SnapshotMode:

                    // Snapshot flow: load the design in the background, switch to the stereo
                    // camera, capture a snapshot and pass the texture result to postProcessAction
                    // before reporting initialization.
                    DrawingManager.ConfigureSketchModular(true, SketchModularEntryType.FromExistingDesign);
                    DrawingManager.LoadDesignInBackground(_localModuleConfig.targetDesign, result =>
                    {
                        SketchCameraManager.Instance.ToggleSketchModularCamSystem(
                            true,
                            SketchModuleCamType.StereoCamera);

                        DrawingManager.Instance.GetAndSaveSketchSnapshot(texResult =>
                        {
                            _localModuleConfig.postProcessAction?.Invoke(texResult);
                            FinalizeModuleLoaderAndReset(true);
                        }, true, false);
                    });
                    
                    break;

                case AdvanceModuleMode.LoadInBackground:
                    // Background load only, with no camera or sketch-modular setup; the load
                    // result itself goes to postProcessAction.
                    DrawingManager.LoadDesignInBackground(_localModuleConfig.targetDesign, loadResult =>
                    {
                        _localModuleConfig.postProcessAction?.Invoke(loadResult);
                        FinalizeModuleLoaderAndReset(true);
                    });
                    break;
                
                case AdvanceModuleMode.Default:
                // Any unlisted mode value takes the full interactive path using the config's own
                // entry type.
                default:

                    DrawingManager.ConfigureSketchModular(true, _localModuleConfig.entryType);
                    DrawingManager.ToggleSketchModular(true, _localModuleConfig.targetDesign, () =>
                    {
                        _localModuleConfig.postProcessAction?.Invoke(null);
                        FinalizeModuleLoaderAndReset(true);
                    },true);
                    break;
            }
        }

        /// <summary>
        /// Every branch ends in FinalizeModuleLoaderAndReset(false), which starts the scene unload,
        /// either directly or inside the ToggleSketchModular callback.
        /// </summary>
        private void PostDisposeModule(AdvanceModuleConfig tempAdvanceModuleConfig)
        {
            CanvasRuntimeShapeHelper.UseAdvancedModuleTextSettings = false;
            tempAdvanceModuleConfig.preProcessAction?.Invoke(null);
            // Read before the switch so the closing callback can pass it to ToggleSketchModular.
            bool tempAllowSave = tempAdvanceModuleConfig.allowSave;
            // For example, loading in SnapshotMode and disposing with a config that says Default
            // still runs the camera and design cleanup branch, because the stored mode overwrites
            // it here.
            tempAdvanceModuleConfig.moduleMode = _currentLoadingMode;
            switch (tempAdvanceModuleConfig.moduleMode)
            {
                case AdvanceModuleMode.SnapshotMode:
                case AdvanceModuleMode.LoadInBackground:
                    SketchCameraManager.Instance.ToggleSketchModularCamSystem(false, SketchModuleCamType.Initialized);
                    DrawingManager.CleanUpLoadedDesign();
                    DrawingManager.ConfigureSketchModular(false, SketchModularEntryType.None);
                    tempAdvanceModuleConfig.postProcessAction?.Invoke(null);
                    FinalizeModuleLoaderAndReset(false);
                    break;

                default:
                    // If the sketch module is not active there is nothing to close, so the
                    // callback and unload run at once.
                    if (DrawingManager.IsAdvanceModuleActive)
                    {
                        DrawingManager.ToggleSketchModular(false, null, () =>
                        {
                            DrawingManager.ConfigureSketchModular(false, SketchModularEntryType.None);
                            tempAdvanceModuleConfig.postProcessAction?.Invoke(null);
                            FinalizeModuleLoaderAndReset(false);
                        }, tempAllowSave);
                    }
                    else
                    {
                        tempAdvanceModuleConfig.postProcessAction?.Invoke(null);
                        FinalizeModuleLoaderAndReset(false);
                    }
                    break;
            }
            // This runs straight after the switch, so it can happen before the asynchronous
            // ToggleSketchModular callback fires.
            _currentLoadingMode = AdvanceModuleMode.None;
        }
        
        /// <summary>
        /// Returns true only for a non-null AdvanceModuleConfig; otherwise the out value is null.
        /// </summary>
        private bool AdvanceModuleConfigValidation(object data, out AdvanceModuleConfig configData)
        {
            configData = null;
            
            if (data == null) return false;

            configData = data as AdvanceModuleConfig;
            if (configData == null) return false;
            return true;
        }
        
        // --- HELPER FUNCTIONS ---
        
        private void FinalizeModuleLoaderAndReset(bool isLoading)
        {
            // Loading announces the module as initialized and drops the load listener; disposing
            // starts the scene unload instead, and the disposed event waits for the unload to be
            // confirmed.
            if (isLoading)
            {
                ME_EventService.TriggerEvent("ME_OnSubModuleInitialized", new CustomEventData(StateName));
                ME_EventService.RemoveListener("ME_SceneLoadComplete", OnSceneLoadCompleteNotified);
            }
            else
            {
                ME_EventService.RemoveListener("ME_UnloadSceneComplete", ReleaseResourcesAfterSceneUnloaded);
                // The listener is subscribed before the unload is triggered so a completion raised
                // during the trigger call is not missed.
                ME_EventService.AddListener("ME_UnloadSceneComplete", ReleaseResourcesAfterSceneUnloaded);
                
                CustomEventData sceneConfigData = new CustomEventData("Maker3D_AdvanceModuleScene");
                
                // The splash scene is made active first, so the scene being unloaded is not the
                // active scene.
                ME_EventService.TriggerEvent("ME_TrySetActiveScene", new CustomEventData("M3DSplashAnim"));
                ME_EventService.TriggerEvent("ME_TryUnloadScene", sceneConfigData);
            }
            // Cleared in both paths; a later call that skips validation would find the config
            // null.
            _localModuleConfig = null;
        }
        
        private void ReleaseResourcesAfterSceneUnloaded(CustomEventData receivedData)
        {
            if (receivedData == null)
                return;
            if (string.IsNullOrEmpty(receivedData.CustomStringData))
                return;

            string loadedSceneName = receivedData.CustomStringData;
            if (loadedSceneName != "Maker3D_AdvanceModuleScene")
                return;
            
            // One-shot: the listener unsubscribes itself once its scene's unload is confirmed.
            ME_EventService.RemoveListener("ME_UnloadSceneComplete", ReleaseResourcesAfterSceneUnloaded);
            ME_EventService.TriggerEvent("ME_OnSubModuleDisposed", new CustomEventData(StateName));
            // Runs after the scene is gone, so assets referenced only by that scene can be
            // released before the collection.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
    
}
