/*
 * Opens the planet collaboration scene additively over the legacy home scene, hides the legacy
 * world while it is up, and restores it afterwards. Entering runs InitModule, the fade callback, a
 * scene-open event, the load-complete listener, a one-second Invoke and then PostInitModule.
 * Leaving runs DisposeModule, an unload event and the unload-complete listener, which restores the
 * legacy objects and clears blackboard data. Both listeners remove themselves once their own scene
 * name arrives. The cached fader, the saved legacy states and the entry path tie the two halves
 * together. Separately, a home-to-planet portal is shown to admins and teachers.
 */
using Custom;
using Custom.Editor;
using Custom.PriorityEventService;
using DarkTonic.MasterAudio;
using CyneRa.Common;
using CyneRa.Common.CameraEffect;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene;
using CyneRa.Utilities;
using NodeCanvas.Framework;
using UnityEngine.SceneManagement;
using Sketch.Core;
using UniTaskScheduler = Cysharp.Threading.Tasks.UniTaskScheduler;
using Object = UnityEngine.Object;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using UnityEngine;

namespace CyneRa.Common
{
    public class PlanetCollabModuleLoader : SubModuleLoaderBase
    {
        /// <summary>
        /// Returned by GetLoaderName and sent as the string payload of the submodule initialized
        /// and disposed events.
        /// </summary>
        public const string StateName = "PlanetCollabModuleLoader";
        [Header("Components")]
        [SerializeField] private GlobalBlackboard _globalBlackboard;
        
        [Header("Runtime Datas")]
        [InspectorReadOnly][SerializeField] private StringToBoolSerializableDictionary _legacySystemStatusDict = new StringToBoolSerializableDictionary();

        /// <summary>
        /// Handle to the fade started by InitModule; reused after loading so the same spawned
        /// effect runs again in reverse instead of spawning a new one.
        /// </summary>
        private ScreenEffectData _cachedFaderData;
        /// <summary>
        /// True from PostInitModule until disposal starts; together with _isLoading it decides
        /// whether Update keeps refreshing the blackboard flags.
        /// </summary>
        private bool _moduleLoaded;
        /// <summary>
        /// Set in InitModule and cleared in PostInitModule, covering the fade, the scene load and
        /// the one-second delay.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Entry path passed to InitModule; compared on exit to decide whether the
        /// challenge-completion branch runs.
        /// </summary>
        private string _cachedPlanetModuleEnterPath = string.Empty;
        /// <summary>
        /// Found once and cached, because FindObjectOfType skips inactive objects and this loader
        /// deactivates the target.
        /// </summary>
        private AudioListenerTarget _cacheAudioListenerTarget;

        #region Admin/Teacher Only
        [Header("Admin/Teacher Only")]
        [SerializeField] private GameObject _homeToPlanetPortalTemplate;
        
        /// <summary>
        /// Instance of the portal template, created on first show and afterwards only toggled.
        /// </summary>
        private GameObject _homeToPlanetPortal;
        
        #endregion
        
        public override string GetLoaderName() => StateName;
        
        public override void InitModule(object data)
        {
			// Only a string payload counts as an entry path; null or any other type resets it to
			// empty, so a path from an earlier visit cannot trigger the challenge branch on exit.
			if (data != null && data is string targetPlanetModuleEnterPath)
			{
				_cachedPlanetModuleEnterPath = targetPlanetModuleEnterPath;
			}
			else
			{
				_cachedPlanetModuleEnterPath = string.Empty;
			}

			_isLoading = true;
            _globalBlackboard.SetVariableValue("ME_PlanetModuleLoadingStatus", true); //! Legacy -> Planet, UI Component need to know Module is loading -> enable loading screen
            // The scene is opened only from the completion callback of this 0.5 second fade, so
            // loading starts after the fade has finished.
            _cachedFaderData = GlobalCameraEffectManager.TriggerEffect(CameraEffectType.GenericFadeInOnly, 0.5f, false, 0, null, null, OnInitModuleFadeComplete);
        }

        public override void DisposeModule(object data)
        {
            OnDisposeModule(); 
        }

        private void OnInitModuleFadeComplete()
        {
            // Additive mode keeps the legacy scene loaded; by the constructor's argument order,
            // progress display is off and the loaded scene becomes active.
            var eventData = new CustomEventData(new SceneChangeConfig("Maker3D_PlanetCollabScene", LoadSceneMode.Additive, false, true));
            
            // Removing before adding leaves exactly one subscription if another load starts before
            // the first one completes.
            ME_EventService.RemoveListener("ME_SceneLoadComplete", OnSceneLoadCompleteNotified);
            ME_EventService.AddListener("ME_SceneLoadComplete", OnSceneLoadCompleteNotified);
            ME_EventService.TriggerEvent("ME_TryOpenScene", eventData);
        }

        private void OnSceneLoadCompleteNotified(CustomEventData receivedData)
        {
            if (receivedData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(receivedData.CustomStringData))
            {
                return;
            }

            // The completion event is shared by every scene load, so other scenes are ignored and
            // the listener stays subscribed until this scene reports.
            if (receivedData.CustomStringData != "Maker3D_PlanetCollabScene")
            {
                return;
            }

            ME_EventService.RemoveListener("ME_SceneLoadComplete", OnSceneLoadCompleteNotified);
            // CancelInvoke first so repeated notifications cannot schedule the delayed step twice;
            // the sub-systems are set up one second after the scene reports loaded.
            CancelInvoke(nameof(DelayAndInitPlanetSubSystems));
            Invoke(nameof(DelayAndInitPlanetSubSystems), 1f);
        }

        private void DelayAndInitPlanetSubSystems()
        {
            // Rewinds the cached fade and reverses its direction so the spawned object plays the
            // opposite fade. Setting destroyWhenCompleted lets that object go away when this run
            // ends. This relies on the InitModule fade having spawned an object with a
            // CameraFadeEffect.
            CameraFadeEffect faderObject = _cachedFaderData.spawnedEffectObject.GetComponent<CameraFadeEffect>();

            _cachedFaderData.currentRunningTime = 0f;
            _cachedFaderData.hasCompleted = false;
            _cachedFaderData.destroyWhenCompleted = true;
            
            faderObject.ReverseType();
            faderObject.ResetEffect();
            
            PostInitModule();
        }

        private void PostInitModule()
        {
            // Blackboard flags are refreshed and the legacy objects hidden before the initialized
            // events fire, so listeners already see the planet state.
            UpdateLegacyPropValues();
            ToggleLegacyComponents(false);
            
            ME_EventService.TriggerEvent("ME_OnSubModuleInitialized", new CustomEventData(StateName));
            PlanetCollabEventService.TriggerEvent("PlanetCollab_OnInit", new CustomEventData("CustomData"));

            // From here Update keeps mirroring the login and connectivity flags until disposal
            // begins.
            _moduleLoaded = true;
            _isLoading = false;

			// Frees assets left unreferenced after the scene switch, then forces a garbage
			// collection.
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}

        private void OnDisposeModule()
        {
            _moduleLoaded = false;

			// This fade is not kept or awaited; unloading is requested immediately after it
			// starts.
			GlobalCameraEffectManager.TriggerEffect(CameraEffectType.GenericFadeInOut, 0.5f, true, 0, null, null, null);

			// Remove then add, so a repeated dispose keeps a single unload listener.
			ME_EventService.RemoveListener("ME_UnloadSceneComplete", OnSceneUnloadCompleted);
            ME_EventService.AddListener("ME_UnloadSceneComplete", OnSceneUnloadCompleted);
            
            //! Set active scene
            ME_EventService.TriggerEvent("ME_TrySetActiveScene", new CustomEventData("M3DSplashAnim"));
            
            //! Start unload scene
            var eventData = new CustomEventData("Maker3D_PlanetCollabScene");
            // Unload is requested after the active scene has been moved to M3DSplashAnim, so the
            // planet scene is not the active scene while it unloads.
            ME_EventService.TriggerEvent("ME_TryUnloadScene", eventData);
        }

        private void OnSceneUnloadCompleted(CustomEventData receivedData)
        {
            if (receivedData == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(receivedData.CustomStringData))
            {
                return;
            }

            // Other scenes unloading through the same event are ignored; the listener stays until
            // this scene reports.
            if (receivedData.CustomStringData != "Maker3D_PlanetCollabScene")
            {
                return;
            }

            ME_EventService.RemoveListener("ME_UnloadSceneComplete", OnSceneUnloadCompleted);
            // Disposal is announced first; assets are freed, legacy objects restored and
            // blackboard data cleared afterwards.
            ME_EventService.TriggerEvent("ME_OnSubModuleDisposed", new CustomEventData(StateName));

            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            // The restore runs before CleanUpExternalDatas, so the challenge branch reads
            // ME_PlanetTargetChallengeCourse from _globalBlackboard before a variable of that name
            // is removed from the CyneRaBlackBoard blackboard.
            ToggleLegacyComponents(true);
            CleanUpExternalDatas();
            _globalBlackboard.SetVariableValue("ME_PlanetModuleLoadingStatus", false);
        }
        
        private void CleanUpExternalDatas()
        {
            // If that blackboard is missing there is nothing to clean, and the method stops
            // without error.
            var blackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
            if (blackboard == null)
            {
                return;
            }
            
            blackboard.RemoveVariable("ME_TargetPlanetCode");
            blackboard.RemoveVariable("ME_PreloadMissionData");
            blackboard.RemoveVariable("ME_PlanetTargetChallengeCourse");
        }
        
        /// <summary>
        /// With true it restores the saved states plus audio and quality settings; with false it
        /// saves the states and then hides everything. Each restore is guarded by ContainsKey, so
        /// only objects saved by an earlier false call are touched.
        /// </summary>
        private void ToggleLegacyComponents(bool to)
        {
            if (to)
            {
                //! Restore original active state
                if (_legacySystemStatusDict.ContainsKey(TODOList.Instance.gameObject.name))
                {
                    TODOList.Instance.gameObject.SetActive(_legacySystemStatusDict[TODOList.Instance.gameObject.name]);
                }
                
                if (_legacySystemStatusDict.ContainsKey(ShapeManager.Instance.gameObject.name))
                {
                    ShapeManager.Instance.gameObject.SetActive(_legacySystemStatusDict[ShapeManager.Instance.gameObject.name]);
                }
                
                if (_legacySystemStatusDict.ContainsKey(ReferenceManagerSplash.Instance.popupHighRoot.parent.gameObject.name))
                {
                    ReferenceManagerSplash.Instance.popupHighRoot.parent.gameObject.SetActive(_legacySystemStatusDict[ReferenceManagerSplash.Instance.popupHighRoot.parent.gameObject.name]);
                }
                
                if (_legacySystemStatusDict.ContainsKey(ReferenceManagerStart.Instance.mainUiRoot.gameObject.name))
                {
                    ReferenceManagerStart.Instance.mainUiRoot.gameObject.SetActive(_legacySystemStatusDict[ReferenceManagerStart.Instance.mainUiRoot.gameObject.name]);
                }

                if (_legacySystemStatusDict.ContainsKey(IsoWorld.Instance.isoWorldRoot.gameObject.name))
                {
                    IsoWorld.Instance.isoWorldRoot.gameObject.SetActive(_legacySystemStatusDict[IsoWorld.Instance.isoWorldRoot.gameObject.name]);
                }

                if (_legacySystemStatusDict.ContainsKey(IsoWorld.Instance.hero.gameObject.name))
                {
                    IsoWorld.Instance.hero.gameObject.SetActive(_legacySystemStatusDict[IsoWorld.Instance.hero.gameObject.name]);
                }

                // Undoes the pause applied on entry; the shadow distance returns to 2250 from the
                // 30 used inside the planet scene.
                MasterAudio.UnpauseEverything();
                QualitySettings.shadowDistance = 2250f;

                //! Bypass Courseware -> Enter Planet -> Exit Planet will choose bypass mode
                if (_cachedPlanetModuleEnterPath == "ME_PlanetEnterFrom_ChallengeCourseCard")
                {
                    // Runs only after entering from a challenge course card. The challenge stored
                    // on the blackboard is completed, the map is centered on it and its path
                    // shown, then activeChallenge is cleared again.
                    ChallengeManager.Instance.ConfigureChallengeTab(false, false, false, ChallengeManager.ChallengeLocation.navigationMap);
                    ChallengeManager.Instance.activeChallenge = _globalBlackboard.GetVariableValue<Challenge>("ME_PlanetTargetChallengeCourse");
                    ChallengeManager.Instance.CompleteActiveChallenge();
                    ChallengeManager.Instance.CenterOnChallengeObject(ChallengeManager.Instance.activeChallenge.id);
                    ChallengeManager.Instance.ShowPathStatus();
                    ChallengeManager.Instance.activeChallenge = null;
                }
                
                // Only levels 0 and 3 can come out: 5 becomes 3, 3 stays 3, and 2 or a missing
                // preference (default 0) becomes 0.
                int nQualityLevel = PlayerPrefs.GetInt("QualityLevel", 0);
				if (nQualityLevel > 3)
					nQualityLevel = 3;
				else if (nQualityLevel < 3)
					nQualityLevel = 0;
				PerfManager.Instance.SetQuality(nQualityLevel);
            }
            else
            {
                // Cleared first so the dictionary holds only this visit's states and the Add calls
                // below do not meet keys from a previous visit.
                _legacySystemStatusDict.Clear();
                
                //! Serialized initial active state
                _legacySystemStatusDict.Add(TODOList.Instance.gameObject.name, TODOList.Instance.gameObject.activeSelf);
                _legacySystemStatusDict.Add(ShapeManager.Instance.gameObject.name, ShapeManager.Instance.gameObject.activeSelf);
                _legacySystemStatusDict.Add(ReferenceManagerSplash.Instance.popupHighRoot.parent.gameObject.name, ReferenceManagerSplash.Instance.popupHighRoot.parent.gameObject.activeSelf);
                _legacySystemStatusDict.Add(ReferenceManagerStart.Instance.mainUiRoot.gameObject.name, ReferenceManagerStart.Instance.mainUiRoot.gameObject.activeSelf);
                _legacySystemStatusDict.Add(IsoWorld.Instance.isoWorldRoot.gameObject.name, IsoWorld.Instance.isoWorldRoot.gameObject.activeSelf);
                _legacySystemStatusDict.Add(IsoWorld.Instance.hero.gameObject.name, IsoWorld.Instance.hero.gameObject.activeSelf);
                
                //! Toggle off on enter module
                TODOList.Instance.gameObject.SetActive(false);
                ShapeManager.Instance.gameObject.SetActive(false);
                ReferenceManagerSplash.Instance.popupHighRoot.parent.gameObject.SetActive(false);
                ReferenceManagerStart.Instance.mainUiRoot.gameObject.SetActive(false);
                IsoWorld.Instance.isoWorldRoot.gameObject.SetActive(false);
                IsoWorld.Instance.hero.SetActive(false);
                
                // A short shadow distance and paused MasterAudio last while the planet scene is
                // open.
                QualitySettings.shadowDistance = 30f;
                MasterAudio.PauseEverything();
            }
            
            // The audio listener target follows the legacy world: off inside the planet scene, on
            // again on return.
            ToggleAudioListenerTarget(to);
        }

        private void ToggleAudioListenerTarget(bool b)
        {
            if (_cacheAudioListenerTarget == null)
            {
                _cacheAudioListenerTarget = FindObjectOfType<AudioListenerTarget>();
            }

            _cacheAudioListenerTarget.gameObject.SetActive(b);
        }

        private void UpdateLegacyPropValues()
        {
            // Mirrors SocialManager's login and connectivity state into the global blackboard for
            // its readers.
            _globalBlackboard.SetVariableValue("ME_IsLoggedIn", SocialManager.IsLoggedIn);
            _globalBlackboard.SetVariableValue("ME_IsConnectedToInternet", SocialManager.Instance.m_bIsConnectedToInternet);
        }

        private void Update()
        {
            // Refreshes every frame only between InitModule and the start of disposal.
            if(_isLoading||_moduleLoaded)
                UpdateLegacyPropValues();
        }

		private void Start()
		{
			// The static event is unsubscribed before subscribing, which avoids a double handler.
			// The loading status starts out false so the loading screen is not shown at startup.
			IsoWorld.OnHomeWorldVisibilityChanged -= OnHomeWorldVisibilityChangeListener;
			IsoWorld.OnHomeWorldVisibilityChanged += OnHomeWorldVisibilityChangeListener;
			
			_globalBlackboard.SetVariableValue("ME_PlanetModuleLoadingStatus", false);
		}
        
        private void OnDestroy()
        {
            // The event is static and would otherwise keep calling this destroyed loader.
            IsoWorld.OnHomeWorldVisibilityChanged -= OnHomeWorldVisibilityChangeListener;
        }

        #region HomeWorld Change Listener
        private void OnHomeWorldVisibilityChangeListener(bool show)
        {
            // The portal appears only while the home world is shown and the user is an admin or
            // teacher; otherwise an existing portal is hidden.
            bool showEntryForPlanetCollab = SocialManager.Instance.isAdmin || SocialManager.Instance.isTeacher;

            if (!show || !showEntryForPlanetCollab)
			{
				if (_homeToPlanetPortal != null)
					_homeToPlanetPortal.SetActive(false);
			}
            else
            {
                InitializeHomeToPlanetPortal();
            }
        }
        #endregion
        
        #region Create Portal For Teacher/Student
        private void InitializeHomeToPlanetPortal()
        {
            // Created lazily under this loader's transform on first use and reused afterwards.
            if (_homeToPlanetPortal == null)
            {
                //! Instantiate Start Here Portal
                _homeToPlanetPortal = Instantiate(_homeToPlanetPortalTemplate, transform);
            }
            
            _homeToPlanetPortal.SetActive(true);
        }
        #endregion
        
    }
}
