/*
 * Builds and drives the outfit-loading state machine for one avatar. Awake builds the states,
 * subscribes to events and, one second later, enters the Idle state and optionally starts a load.
 * LoadOutfit resets the local blackboard, rebuilds the states and writes the ID, scene references
 * and settings under fixed string keys, then raises "OutfitLoader_Event_InitLoad". The states read
 * those keys through OutfitLoaderHelper and report back with "OnStateComplete" events. When the
 * load-finish event arrives, OnOutfitCreated is raised with the current target ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using DataModel;
using UnityEngine;

namespace CyneRa.Common.OutfitLoader
{
    /// <summary>
    /// Per-load overrides passed to LoadOutfit; the whole object is stored in the blackboard under
    /// "OutfitLoader_Settings", and a non-null avatar root or renderer also replaces the FSM's own
    /// references.
    /// </summary>
    public class OutfitLoaderFSMSettings
    {
        public Transform avatarRootToLoadOutfit;
        public SkinnedMeshRenderer avatarSkinnedMeshRenderer;
        public bool disableCustomOutfit;
        public List<MeshType> disableSelectedMeshTypesLoad;
        public LayerMask _loadingVisibilityLayer;
        public LayerMask _avatarRenderLayer;
    }

    public class OutfitLoaderFSM : CustomStateQueueGeneric
    {
        #region Inspector

        [Header("Components")]
        [SerializeField] private Transform _avatarRoot;
        [SerializeField] private SkinnedMeshRenderer _baseSkinnedMeshRenderer;
        [SerializeField] private GameObject _designDisplayFSMTemplate;
        [SerializeField] private OutfitPartKeys_Scriptable _outfitPartKeysTemplate;
        [SerializeField] protected MeshTypeToStringSerializableDictionary _meshTypeToStringDict;


        [Header("Settings")]
        [SerializeField] protected bool _autoLoadAtStart;
        [SerializeField] protected string _targetOutfitID;
        [SerializeField] protected bool _enableRandomOutfit = true;
        [SerializeField] protected int _minLoadPartCountToActiveRandomOutfit = 2;

        [Header("Testing")]
        [SerializeField] private string _outfitIDToTest;

        #endregion

        #region Working Variables

        /// <summary>
        /// Inspector mirror of CurrentState, refreshed on every ChangeState; it is null while the
        /// current state is not an OutfitLoaderState_Base.
        /// </summary>
        [InspectorReadOnly, SerializeField] private OutfitLoaderState_Base _currentOutfitLoaderState;
        /// <summary>
        /// Replaced wholesale by LoadOutfit when non-null settings are passed, so values set here
        /// only apply until then.
        /// </summary>
        [Header("Runtime")]
        [SerializeField]
        private OutfitLoaderFSMSettings _settings = new OutfitLoaderFSMSettings();

        /// <summary>
        /// Instance created from _outfitPartKeysTemplate on the first load and reused afterwards,
        /// so runtime edits never touch the template asset.
        /// </summary>
        [InspectorReadOnly, SerializeField] private OutfitPartKeys_Scriptable _outfitPartKeys_Runtime;



        /// <summary>
        /// Receives this loader and _targetOutfitID at the time the finish event arrives, not
        /// necessarily the ID the load started with.
        /// </summary>
        public Action<OutfitLoaderFSM, string> OnOutfitCreated;
        #endregion

        #region Nativefunction

        /// <summary>
        /// If InitStates fails, listeners are never registered and the Idle state is never entered,
        /// so LoadOutfit events go unhandled.
        /// </summary>
        protected virtual void Awake()
        {
            if (!InitStates())
            {
                Debug.Log("<color=blue>[OutfitLoaderFSM]</color> <color=red>InitStates: Fail</color>");
                return;
            }

            Debug.Log("<color=blue>[OutfitLoaderFSM]</color> <color=green>InitStates: Success</color>");

            InitListeners(true);
            // Entering Idle is postponed by one second through Invoke, so a LoadOutfit call in
            // that window runs before any state is active.
            Invoke(nameof(DelayInitDefaultState), 1);
        }

        private void OnDestroy()
        {
            InitListeners(false);
            CleanUpBlackBoard();
        }

        private void DelayInitDefaultState()
        {
            // States are looked up by their StateName constant, so each state class must keep its
            // own distinct name.
            ChangeState(_runtimeStateDictionary[OutfitLoaderState_Idle.StateName], null, null);

            if (_autoLoadAtStart)
            {
                LoadOutfit();
            }
        }

        public override void ChangeState(CustomEventStateGeneric newState, object exitData, object enterData,
            bool isParentNotChange = false)
        {
            base.ChangeState(newState, exitData, enterData);
            // The `as` cast leaves the mirror null for any state outside the
            // OutfitLoaderState_Base hierarchy.
            _currentOutfitLoaderState = CurrentState as OutfitLoaderState_Base;
        }

        #endregion

        #region CustomFunction

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            if (string.IsNullOrEmpty(eventName)) return;

            // The other events are handled only by the base class; this name is the single event
            // the FSM reacts to itself.
            if (eventName == "OutfitLoader_Event_OnOutfitLoadFinish")
            {
                OnOutfitCreated?.Invoke(this, _targetOutfitID);
            }
        }

        private void InitDefaultBlackBoardDatas()
        {
            // Creates the runtime copy only once, so part-to-transform mappings gathered in
            // earlier loads stay on the same object.
            if (_outfitPartKeys_Runtime == null)
            {
                _outfitPartKeys_Runtime = Instantiate(_outfitPartKeysTemplate);
            }
            // These keys must match the strings OutfitLoaderHelper.GetDefaultRuntimeReferences
            // reads; it checks seven of them and fails the state when any is missing.
            _localDataBlackBoard.TryAddData("OutfitLoader_OutfitId", _targetOutfitID);
            _localDataBlackBoard.TryAddData("OutfitLoader_OutfitPartKeysScriptable",
                _outfitPartKeys_Runtime);
            _localDataBlackBoard.TryAddData("OutfitLoader_MeshTypeToStringDictionary",
                _meshTypeToStringDict);
            _localDataBlackBoard.TryAddData("OutfitLoader_BaseSkinnedMeshRenderer",
                _baseSkinnedMeshRenderer);
            _localDataBlackBoard.TryAddData("OutfitLoader_AvatarRootTransform", _avatarRoot);
            _localDataBlackBoard.TryAddData("OutfitLoader_DesignDisplayFSMTemplate",
                _designDisplayFSMTemplate);
            _localDataBlackBoard.TryAddData("OutfitLoader_Settings", _settings);
            _localDataBlackBoard.TryAddData("OutfitLoader_EnableRandomOutfit", _enableRandomOutfit);
            _localDataBlackBoard.TryAddData("OutfitLoader_MinLoadPartCountToActiveRandomOutfit",
                _minLoadPartCountToActiveRandomOutfit);
        }

        /// <summary>
        /// An empty outfitID keeps the previous target: LoadOutfit("A") followed by LoadOutfit()
        /// loads "A" again, while a first call with no ID does nothing.
        /// </summary>
        public void LoadOutfit(string outfitID = "", OutfitLoaderFSMSettings newSettings = null)
        {
            if (!string.IsNullOrEmpty(outfitID))
            {
                _targetOutfitID = outfitID;
            }

            if (string.IsNullOrEmpty(_targetOutfitID)) return;
            if (newSettings != null)
            {
                _settings = newSettings;
                if (_settings.avatarRootToLoadOutfit != null)
                {
                    _avatarRoot = _settings.avatarRootToLoadOutfit;
                }

                if (_settings.avatarSkinnedMeshRenderer != null)
                {
                    _baseSkinnedMeshRenderer = _settings.avatarSkinnedMeshRenderer;
                }
            }

            // The blackboard is cleared and the states rebuilt before the new data is written, so
            // no state sees values from the previous load.
            CleanUpBlackBoard();
            InitStates();

            InitDefaultBlackBoardDatas();
            // The Idle state answers this event with a successful "OnStateComplete".
            _localEventNotifier.NotifyEvent("OutfitLoader_Event_InitLoad", null);
        }

        public void ReloadOutfit()
        {
            // Reloading needs an ID from an earlier LoadOutfit; without a blackboard or without
            // the ID key it does nothing.
            if (_localDataBlackBoard == null) return;

            if (!_localDataBlackBoard.TryGetData("OutfitLoader_OutfitId", out object outfitIDObj))
            {
                return;
            }

            string id = (string)outfitIDObj;
            UnloadOutfit();
            LoadOutfit(id);
        }

        public void UnloadOutfit()
        {
            // Requests the Dispose state by name through an event rather than calling ChangeState
            // directly.
            _localEventNotifier.NotifyEvent("OnTryChangeState",
                OutfitLoaderState_Dispose.StateName);
        }


        /// <summary>
        /// Hides an avatar part: the mesh type is mapped to its part name, that name is looked up
        /// in the runtime part keys, and the matching transform is deactivated; a missing mapping
        /// or part only logs an error.
        /// </summary>
        public void HideTargetRoot(MeshType meshType)
        {
            if (!_meshTypeToStringDict.ContainsKey(meshType))
            {
                Debug.LogError($"[OutfitLoaderFSM]: mesh type {meshType} string not found...");
                return;
            }

            string targetMeshTypeString = _meshTypeToStringDict[meshType];
            if (_outfitPartKeys_Runtime == null ||
                !_outfitPartKeys_Runtime.partNamesToTransformDict.ContainsKey(targetMeshTypeString))
            {
                Debug.LogError($"[OutfitLoaderFSM]: part name ({targetMeshTypeString}) to transform  not found...");
                return;
            }

            // Only the first transform registered under the part name is hidden; any other
            // transform with the same name stays active.
            _outfitPartKeys_Runtime.partNamesToTransformDict[targetMeshTypeString].FirstOrDefault().gameObject
                .SetActive(false);
        }

        [ContextMenu("RunTest_LoadOutfit")]
        public void RunTest_LoadOutfit()
        {
            LoadOutfit(_outfitIDToTest);
        }

        [ContextMenu("RunTest_ReloadOutfit")]
        public void RunTest_ReloadOutfit()
        {
            ReloadOutfit();
        }

        [ContextMenu("RunTest_UnloadOutfit")]
        public void RunTest_UnloadOutfit()
        {
            UnloadOutfit();
        }

        #endregion
    }
}
