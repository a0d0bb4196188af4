/*
 * Drives planet environment construction as a queue of named states and bridges the local event
 * channel used by those states with an external channel used by the rest of the scene. An external
 * INIT is echoed onto the local channel; there it sets a low-load flag from the device memory
 * score and enters the Init state. The states then report progress, fog, post-processing, failure
 * and completion, which are forwarded outward under external names. Regeneration and custom queues
 * rebuild the runtime queue from state names and restart at its first entry. Start prepares the
 * states, listeners and blackboard, and OnDestroy unloads assets, frees chunk meshes and resets
 * ambient lighting.
 */
using System.Collections.Generic;

using CyneRa.PlanetCollabScene.DataCaching;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;

using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentFSM : CustomStateQueueGeneric
    {
        [Header("Planet Environment Machine")]
        [InspectorReadOnly]
        [SerializeField] private PlanetEnvironmentState _currentState;
        /// <summary>
        /// Blackboard outside this machine; the INIT case reads the device memory table from it.
        /// </summary>
        [SerializeField] private DataBlackboard _externalDataBlackboard;
        /// <summary>
        /// When ticked, Start adds PlanetEnvironmentFSM_StagingMode to the local blackboard, where
        /// the states can read it.
        /// </summary>
        [SerializeField] private bool STAGING_MODE;

        [Header("Custom Queue for regenerating terrain")]
        [SerializeField] private List<CustomEventStateGeneric> _regenerateStateQueue = new List<CustomEventStateGeneric>();
        
        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);
            switch (eventName)
            {
                case "PlanetEnvironmentFSM_INIT":
                    // Forwarded unchanged onto the local channel; the INIT case in OnEventNotified
                    // uses the same payload.
                    _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_INIT", eventData);
                    break;
                case "PlanetEnvironmentFSM_OnGraphicSettingsChange":
                    // eventData must be a boxed bool, otherwise the cast throws.
                    HandleSettingsChanges((bool)eventData);
                    break;
            }
        }

        private void HandleSettingsChanges(bool b)
        {
            
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            switch (eventName)
            {
                //  if building failed,  means the file has issues, probably the possibility of the file is corrupted
                case "PlanetEnvironmentFSM_BuildingFailed":
                    _externalEventNotifier.NotifyEvent("PlanetEnvironmentFSM_BuildingFailed", null);
                    break;
                case "PlanetEnvironmentFSM_OnComplete":
                    _externalEventNotifier.NotifyEvent("PlanetEnvironmentFSM_OnComplete", null);
                    break;
                case "PlanetEnvironmentFSM_SetUpPostProcessing":
                    _externalEventNotifier.NotifyEvent("PlanetCollab_PostProcessing_ProfileChange", eventData);
                    break;
                case "PlanetEnvironmentFSM_SetUpFog":
                    _externalEventNotifier.NotifyEvent("PlanetCollab_FogSetUp", eventData);
                    break;
                case "PlanetEnvironmentFSM_RegenTerrain":
                    PlanetEnvironmentConfig config = eventData as PlanetEnvironmentConfig;
                    // Stored before the queue restarts so the rerun states can read the new
                    // config; a payload that is not a PlanetEnvironmentConfig stores null.
                    _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Config", config);
                    
                    // Clear Queue and re-assign queue for regenerate
                    _runtimeStateQueue.Clear();
                    // Example: a regenerate list of [CustomGenerate, Complete] yields the runtime
                    // instances registered under those two names, in that order; a name with no
                    // runtime entry is dropped.
                    foreach (var queuedState in _regenerateStateQueue)
                    {
                        foreach (var stateEntry in _runtimeStateDictionary)
                        {
                            if (queuedState.GetStateName != stateEntry.Key) continue;
                            _runtimeStateQueue.Add(stateEntry.Value);
                            break;
                        }
                    }
                    // Change state to re-create terrain
                    ChangeState(_runtimeStateQueue[0], null, null);
                    break;
                // Enter certain planetcreationState
                case "PlanetEnvironmentFSM_SetUpNewQueue":
                    // A payload that is not a list of states leaves stateQueue null, and the loop
                    // below throws.
                    List<CustomEventStateGeneric> stateQueue = eventData as List<CustomEventStateGeneric>;
                    // Clear Queue and re-assign queue for regenerate 
                    _runtimeStateQueue.Clear();
                    foreach (var queuedState in stateQueue)
                    {
                        foreach (var stateEntry in _runtimeStateDictionary)
                        {
                            if (queuedState.GetStateName != stateEntry.Key) continue;
                            _runtimeStateQueue.Add(stateEntry.Value);
                            break;
                        }
                    }
                    // Change state to creation
                    ChangeState(_runtimeStateQueue[0], null, null);
                    break;
                case "PlanetCollab_LoadingBarMessage":
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", eventData);
                    break;
                case "PlanetCollab_LoadingBarStepSet":
                    _externalEventNotifier.NotifyEvent("PlanetCollab_LoadingBarStepSet", eventData);
                    break;
                case "PlanetEnvironmentFSM_INIT":
                    // Before INIT, the external blackboard must hold a
                    // MemorySizeToIntSerializableDictionaryScriptable under this key, or the
                    // dereference on the next lines throws.
                    _externalDataBlackboard.TryGetData("PlanetCollab_DeviceMemoryTable", out object memoryTable);
                    var deviceMemoryTable = memoryTable as MemorySizeToIntSerializableDictionaryScriptable;

                    int mem = (int)PlanetCollabDataCachingHelper.GetDeviceMemoryScore(deviceMemoryTable.MemorySizeToIntSerializableDictionary, deviceMemoryTable.isDebugMode);

                    // A score at or below the GOOD level sets the low-load flag to true; any
                    // higher score sets it false.
                    if (mem <= (int)DeviceMemoryStatusLevel.GOOD)
                    {
                        _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_LowLoad", true);
                    }
                    else
                    {
                        _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_LowLoad", false);
                    }
                    // Initialize first state
                    ChangeState(_runtimeStateDictionary["PlanetEnvironmentState_Init"], null, eventData);
                    break;
            }

        }

        public override void ChangeState(CustomEventStateGeneric nextState, object exitData, object enterData, bool isParentNotChange = false)
        {
            // The base call runs first, so CurrentState already holds nextState when it is copied.
            base.ChangeState(nextState, exitData, enterData);
            _currentState = CurrentState as PlanetEnvironmentState;
        }

        private void Start()
        {
            // If state initialisation fails, Start returns before adding listeners, so this
            // machine then reacts to no events.
            bool isInitSuccess = this.InitStates();
            if (!isInitSuccess)
            {
                Debug.Log("<color=blue>[PlanetEnvironmentFSM]</color> <color=red>InitStates: Fail</color>");
                return;
            }
            Debug.Log("<color=blue>[PlanetEnvironmentFSM]</color> <color=green>InitStates: Success</color>");
            // The blackboard is cleared before Root and StagingMode are added, so entries left
            // from an earlier run cannot leak in.
            this.CleanUpBlackBoard();
            InitListeners(true);
            if (STAGING_MODE)
            {
                _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_StagingMode", true);
            }

            // Shares the root transform with the states through the blackboard.
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_Root", this.transform);
        }

        private void OnDestroy()
        {
            InitListeners(false);
            //Clean up everything
            AddressableCommonLoader.UnloadAssets();
            // Detach object from memory
            if(_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_ChunksTransforms", out var transformData))
            {
                var transforms = transformData as List<Transform>;
                foreach (var trans in transforms)
                {
                    var t = (Component) trans;
                    Destroy(t.GetComponent<MeshFilter>().mesh);
                    Destroy(t.GetComponent<MeshCollider>().sharedMesh);
                }
            }
            
            this.CleanUpBlackBoard();
            // Restores flat grey ambient lighting when the machine is destroyed.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.4f, 0.4f, 0.4f);
        }
    }
}
