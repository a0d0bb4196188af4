/*
 * Throttles the loading of planet design objects and tracks them in three stages: queued
 * (`_queuedDesignsToLoad`), loading (`_designsInLoad`) and instantiated (`_runtimeDesigns`).
 * External events drive the flow. A queue-in-load event adds a request, `Update` moves at most one
 * request into loading per tick and notifies that object that it may build, and a displayed or
 * disposed event frees its loading slot. Spawn requests instantiate the display template and
 * register it in `_runtimeDesigns`, whose change listener republishes a snapshot to the shared
 * blackboard. The number of parallel loads is fixed in `Awake` from the device memory tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Custom.Editor;
using Custom.Observables;
using CyneRa.Common;
using CyneRa.Common.DataModels;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.DataCaching;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// Works through the event notifier and data blackboard inherited from
    /// `PlanetCollabEventBehaviour`, and reacts to event names in `OnExternalEventListener`.
    /// </summary>
    public class PlanetCollabDesignManager : PlanetCollabEventBehaviour
    {
        [Tooltip("We only handle the request queue every X secs")]
        [SerializeField] private float _requestHandleGapTime = 1.0f;
        [Header("Settings")]
        [Tooltip("The template design display FSM prefab.")]
        [SerializeField] private GameObject _designDisplayTemplate;
        /// <summary>
        /// The scale and focus-distance values below are not read by this class. They are published
        /// to the blackboard in `InitDataBlackboard`, and all but `_standardScale` can be replaced
        /// from config in `ValidateSettingByConfig`.
        /// </summary>
        [SerializeField] private float _designNormalizeScale = 5f;
        [SerializeField] private float _designMinScale = 0.05f;
        [SerializeField] private float _designMaxScale = 10f;
        [SerializeField] private float _standardScale = 0.1f;
        [SerializeField] private float _designFocusDistance = 5f;
        /// <summary>
        /// Used in `Awake` to pick a memory tier and published under
        /// `PlanetCollab_DeviceMemoryTable`, so it must be assigned or `Awake` will fail.
        /// </summary>
        [SerializeField] private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;
        
        [Header("Runtime Datas")]
        [Tooltip("Stores all planet collab designs to be loaded in the future.")]
        [SerializeField][InspectorReadOnly] private Dictionary<string, InternalLoadingRequestInfo> _queuedDesignsToLoad = new Dictionary<string, InternalLoadingRequestInfo>();
        [Tooltip("Stores all planet collab designs currently in loading.")]
        [SerializeField][InspectorReadOnly] private Dictionary<string, InternalLoadingRequestInfo> _designsInLoad = new Dictionary<string, InternalLoadingRequestInfo>();
        [Tooltip("Stores all instantiated and loaded planet collab designs.")]
        [SerializeField][InspectorReadOnly] private ObservableDictionary<string, PlanetDesignObject> _runtimeDesigns = new ObservableDictionary<string, PlanetDesignObject>();

        [Tooltip("This value is the maximum number of parallol design loading.")]
        [SerializeField][InspectorReadOnly] private int _numOfDesignsToLoadParallol = 1;

        private float _requestHandleTimer;

        protected override void Awake()
        {
            // The base call runs first so the inherited notifier and blackboard are available to
            // the two setup steps that follow.
            base.Awake();
            InitDataBlackboard();
            ApplyLoadingSetupBasedOnHardwareScore();
        }

        private void Update()
        {
            // Accumulates frame time and resets to zero instead of subtracting the gap, so any
            // overshoot is dropped. With a gap of 1.0 and a frame time of 0.016, the queue is
            // processed about every 63 frames.
            _requestHandleTimer += Time.deltaTime;
            if (_requestHandleTimer < _requestHandleGapTime) return;
            _requestHandleTimer = 0;
            ProcessPlanetDesignLoadingQueue();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            PlanetDesignObject.VisibleDesignObjects.Clear();
        }
        
        /// <summary>
        /// Promotes at most one queued request per call. The whole queue drains over several ticks
        /// even when many slots are free.
        /// </summary>
        private void ProcessPlanetDesignLoadingQueue()
        {
            if (_queuedDesignsToLoad == null) return;
            if (_queuedDesignsToLoad.Count == 0) return;
            // Example: with a limit of 2 and two designs already loading, nothing is promoted
            // until a displayed or disposed event removes one of them.
            if (_designsInLoad.Count >= _numOfDesignsToLoadParallol) return;

            // The keys are copied before walking the queue. The candidate is whichever entry the
            // dictionary enumerates first, and `requestTime` is not consulted.
            var _latestQueueKeyList = new List<string>(_queuedDesignsToLoad.Keys);
            var _currentDesignsOfLoadingList = new List<string>(_designsInLoad.Values.Select(x => x.designId));
            
            InternalLoadingRequestInfo _findInfo = null;
            foreach (var iPlanetDesignObjectId in _latestQueueKeyList)
            {
                var _info = _queuedDesignsToLoad[iPlanetDesignObjectId];
                // Skips a request whose design id matches one already loading, so two objects of
                // the same design do not load at once. The skipped entry stays queued for a later
                // tick.
                if (_currentDesignsOfLoadingList.Contains(_info.designId)) continue;
                _findInfo = _info;
                break;
            }

            // When every queued entry shares a design with one in load, nothing moves this tick.
            if (_findInfo == null) return;
            _queuedDesignsToLoad.Remove(_findInfo.planetDesignObjectId);
            _designsInLoad.Add(_findInfo.planetDesignObjectId, _findInfo);
            // The entry stays in `_designsInLoad` after this notification until
            // `Event_OnPlanetObjectDisplayed` or `Event_OnPlanetObjectDisposed` arrives for the
            // same id.
            _externalEventNotifier.NotifyEvent("Event_OnAllowPlanetObjectToBuild", _findInfo.planetDesignObjectId);
        }

        private void ApplyLoadingSetupBasedOnHardwareScore()
        {
            // Maps the memory tier to a parallel load count: up to 2GB gives 1, 4GB gives 2, 6GB
            // gives 4 and 8GB gives 8. Any other result falls to the default of 10.
            switch (PlanetCollabDataCachingHelper.GetDeviceMemoryScore(in _deviceMemorySizeTable.MemorySizeToIntSerializableDictionary, _deviceMemorySizeTable.isDebugMode))
            {
                case DeviceMemorySizeType.BelowOrEqual_1GB:
                case DeviceMemorySizeType.BelowOrEqual_2GB:
                    _numOfDesignsToLoadParallol = 1;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_4GB:
                    _numOfDesignsToLoadParallol = 2;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_6GB:
                    _numOfDesignsToLoadParallol = 4;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_8GB:
                    _numOfDesignsToLoadParallol = 8;
                    break;
                default:
                    _numOfDesignsToLoadParallol = 10;
                    break;
            }
        }

        protected override void InitListeners(bool isAdd)
        {
            base.InitListeners(isAdd);
            
            // Always unsubscribes before the optional subscribe, so repeated calls with `isAdd`
            // true leave exactly one subscription.
            _runtimeDesigns.OnItemsChanged -= OnRuntimeDesignChangeListener;
            if (isAdd) _runtimeDesigns.OnItemsChanged += OnRuntimeDesignChangeListener;
        }
        
        private void InitDataBlackboard()
        {
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignNormalizeScale", _designNormalizeScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignMinScale", _designMinScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignMaxScale", _designMaxScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignStandardScale", _standardScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignFocusDistance", _designFocusDistance);
            _externalDataBlackboard.TryAddData("PlanetCollab_DeviceMemoryTable", _deviceMemorySizeTable);
        }

        /// <summary>
        /// Copies the current entries into a fresh dictionary, so the blackboard holds a snapshot
        /// that later changes to `_runtimeDesigns` do not alter.
        /// </summary>
        private void OnRuntimeDesignChangeListener()
        {
            var _currentRuntimeObjects = new Dictionary<string, PlanetDesignObject>();
            var _keys = new List<string>(_runtimeDesigns.Keys);
            foreach (var iKey in _keys)
            {
                if (!_runtimeDesigns.ContainsKey(iKey)) continue;
                var _planetDesignObject = _runtimeDesigns[iKey];
                _currentRuntimeObjects.Add(iKey, _planetDesignObject);
            }
            _externalDataBlackboard.TryAddData("PlanetCollab_ActivePlanetDesignObjects", _currentRuntimeObjects);
        }
        
        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            switch (eventName)
            {
                // Only swaps the blackboard scale settings for config values. No designs are
                // loaded here.
                case "PlanetCollab_OnPreloadPlanetDesigns":
                    ValidateSettingByConfig();
                    break;
                case "PlanetCollab_TrySpawnPlanetDesignObject":
                    OnRequestDesignDisplayListener(eventData);
                    break;
                case "PlanetCollab_TryRemovePlanetDesignSceneObject":
                    OnRequestRemoveDesignListener(eventData);
                    break;
                case "PlanetCollab_TryUpdatePlanetDesignSceneObject":
                    OnUpdateDesignObjectListener(eventData);
                    break;
                // A reaction change is handled the same way as a direct update, by resyncing the
                // matching object with the incoming design info.
                case "PlanetCollab_OnPlanetDesignReactionChanged":
                    OnUpdateDesignObjectListener(eventData);
                    break;
                case "Event_OnPlanetObjectDisposed":
                    OnPlanetObjectDisposed(eventData);
                    break;
                case "Event_OnPlanetObjectDisplayed":
                    OnHandlePlanetObjectDisplayed(eventData);
                    break;
                case "PlanetCollab_OnPlanetDesignQueueInLoad":
                    OnHandlePlanetDesignQueueInLoad(eventData);
                    break;
                case "PlanetCollab_OnPlanetDesignObjectSelected":
                    OnHandlePlanetDesignObjectSelect(true, eventData);
                    break;
                case "PlanetCollab_OnPlanetDesignObjectUnSelected":
                    OnHandlePlanetDesignObjectSelect(false, eventData);
                    break;
            }
        }

        /// <summary>
        /// A selected object is set visible and an unselected one invisible. Any payload that is
        /// not a `PlanetDesignObject` is ignored.
        /// </summary>
        private void OnHandlePlanetDesignObjectSelect(bool isSelect, object eventData)
        {
            if (eventData == null) return;
            if (!(eventData is PlanetDesignObject)) return;
            
            var _designObject = eventData as PlanetDesignObject;
            if (_designObject == null) return;
            _designObject.SetVisibleStatus(isSelect ? LODRuntimeDisplayState.Visible : LODRuntimeDisplayState.Invisible);
        }
        
        private void OnHandlePlanetObjectDisplayed(object eventData)
        {
            if (eventData == null) return;
            
            //pass in planet design id.
            var _newSceneId = eventData as string;
            if (_newSceneId == null) return;
            
            // The counts are read before the displayed id leaves `_designsInLoad`, so the second
            // number still includes that entry. For example, 3 runtime, 1 loading and 2 queued
            // sends (3, 3).
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnDisplayedPlanetObjectChanged", (_runtimeDesigns.Count, _designsInLoad.Count + _queuedDesignsToLoad.Count));
            // Removing the entry frees its loading slot, letting the next `Update` tick promote
            // another request.
            _designsInLoad.Remove(_newSceneId);
        }

        private void OnHandlePlanetDesignQueueInLoad(object eventData)
        {
            if (eventData == null) return;

            // The payload must be a two-element tuple of strings, in the order (planet design
            // object id, design id), such as ("obj-1", "d-7"). Any other shape is ignored.
            if (!(eventData is ITuple { Length: 2 } _tupleData 
                  && _tupleData[0] is string _newPlanetDesignObjectId 
                  && _tupleData[1] is string _newDesignId)) return;
            
            if (_queuedDesignsToLoad.ContainsKey(_newPlanetDesignObjectId)) return;
            if (_queuedDesignsToLoad.ContainsKey(_newDesignId)) return;
            // A request that is already loading is taken out of the loading set and queued again,
            // which frees its slot until it is promoted once more.
            if (_designsInLoad.ContainsKey(_newPlanetDesignObjectId)) _designsInLoad.Remove(_newPlanetDesignObjectId);
            // The design id is stored alongside the object id so the queue processor can avoid
            // loading two objects of the same design at once.
            _queuedDesignsToLoad.Add(_newPlanetDesignObjectId, new InternalLoadingRequestInfo
            {
                planetDesignObjectId = _newPlanetDesignObjectId, designId = _newDesignId,
                requestTime = DateTime.Now
            });
        }

        /// <summary>
        /// Spawns one display object per request id. A request id already in `_runtimeDesigns` is
        /// ignored, so duplicate spawn events have no effect.
        /// </summary>
        private void OnRequestDesignDisplayListener(object eventData)
        {
            if (eventData == null) return;
            if (!(eventData is PlanetDesignDisplayRequest)) return;
            if (_designDisplayTemplate == null) return;

            var _reqData = eventData as PlanetDesignDisplayRequest;
            if (string.IsNullOrEmpty(_reqData.requestId)) return;
            if (string.IsNullOrEmpty(_reqData.designInfoId)) return;
            if (_runtimeDesigns.ContainsKey(_reqData.requestId)) return;

            PlanetDesignInfo _designInfo = null;
            // `PlanetCollab_CurrentPlanetDesigns` must already be on the blackboard, or the
            // request is dropped with an error log.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetDesigns", out var _designInfoList))
            {
                Debug.LogError("[PlanetCollabDesignManager]: latest planet design list not found...");
                return;
            }
            
            // Assumes the stored value is a `Dictionary<string, PlanetDesignInfo>` keyed by
            // request id. With any other type the `as` cast gives null and the next line throws.
            var _designInfoDict = _designInfoList as Dictionary<string, PlanetDesignInfo>;
            if (!_designInfoDict.ContainsKey(_reqData.requestId))
            {
                //if designInfo is not in the latest updated cached dict anymore, but it is a local add request
                //we reconstruct a new planet design info for it, this must be an user generated design.
                if (_reqData.initState == "PlanetDesignObject_RequestAdd")
                {
                    if (!_externalDataBlackboard.TryGetData("PlanetCollab_ME_UserId", out var _userId))
                    {
                        Debug.LogError("[PlanetCollabDesignManager]: UserID not found...");
                        return;
                    }

                    // Unboxing cast: the blackboard value must be a boxed int, otherwise this
                    // throws `InvalidCastException`.
                    var _uid = (int)_userId;
                    // The rebuilt info reuses the request's id, transform and design ids, and
                    // starts reaction counts 0 through 5 at zero.
                    _designInfo = new PlanetDesignInfo
                    {
                        planetDesignUID = _reqData.requestId,
                        planetDesignId = _reqData.planetDesignId,
                        designId = _reqData.designInfoId,
                        Position = _reqData.targetWorldPos,
                        rotation = _reqData.targetWorldRot,
                        scale = _reqData.targetScale,
                        createdByUserID = _uid.ToString(),
                        emoteReactions = new Dictionary<int, int>
                        {
                            {0, 0},
                            {1, 0},
                            {2, 0},
                            {3, 0},
                            {4, 0},
                            {5, 0},
                        }
                    };
                }
                else
                {
                    Debug.LogError("[PlanetCollabDesignManager]: planet design info data not found...");
                    return;
                }
            }
            else
            {
                _designInfo = _designInfoDict[_reqData.requestId];
            }
            
            // The new object is parented under this manager, and the request's position, rotation
            // and scale are applied as local values relative to it.
            var _newDesignObject = Instantiate(_designDisplayTemplate, transform);
            _newDesignObject.transform.localPosition = _reqData.targetWorldPos;
            _newDesignObject.transform.localRotation = _reqData.targetWorldRot;
            _newDesignObject.transform.localScale = _reqData.targetScale;
            
            var _designObject = _newDesignObject.GetComponent<PlanetDesignObject>();
            // The object gets the same notifier and blackboard this manager uses, so its own
            // events come back through `OnExternalEventListener`.
            _designObject.InitObject(_designInfo, _externalEventNotifier, _externalDataBlackboard);
            // Any other `initState` leaves the object initialised, but neither loading process is
            // started.
            switch (_reqData.initState)
            {
                case "PlanetDesignObject_Load":
                    _designObject.InitLoadingProcess();
                    break;
                case "PlanetDesignObject_RequestAdd":
                    _designObject.InitAddAndLoadingProcess();
                    break;
            }

            // Registration happens last. A throw in the earlier steps leaves the instantiated
            // object unregistered, and later update, remove and dispose events cannot find it.
            _runtimeDesigns.Add(_reqData.requestId, _designObject);
        }

        private void OnRequestRemoveDesignListener(object eventData)
        {
            // Direct cast: a null payload becomes null and returns on the next check, but a
            // non-string payload throws `InvalidCastException`.
            var _requestId = (string) eventData;
            if (string.IsNullOrEmpty(_requestId)) return;

            if (!_runtimeDesigns.ContainsKey(_requestId)) return;
            var _removeDesignObject = _runtimeDesigns[_requestId];
            // The world position is captured before `AutoDispose` runs, so the removal event can
            // still report where the object stood.
            var _worldPos = _removeDesignObject.transform.position;
            _runtimeDesigns.Remove(_requestId);
            _removeDesignObject.AutoDispose(false);
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignSceneObjectRemoved",(_requestId, _worldPos));
        }

        private void OnPlanetObjectDisposed(object eventData)
        {
            if (eventData == null) return;
            var _disposeDesignObject = eventData as PlanetDesignObject;
            // Uses Unity's object truth test, which also rejects an object that has already been
            // destroyed, not just a null reference.
            if (!_disposeDesignObject) return;
            
            // The object's `planetDesignUID` is used as the key for all three collections. This
            // only finds the entries when it equals the id they were added under.
            var _requestId = _disposeDesignObject.PlanetDesignInfo.planetDesignUID;
            var _worldPos = _disposeDesignObject.transform.position;
            if (_queuedDesignsToLoad.ContainsKey(_requestId)) _queuedDesignsToLoad.Remove(_requestId);
            if (_designsInLoad.ContainsKey(_requestId)) _designsInLoad.Remove(_requestId);
            if (_runtimeDesigns.ContainsKey(_requestId)) _runtimeDesigns.Remove(_requestId);
            
            // Destroys the GameObject after it leaves every collection, then reports the disposal
            // and counts taken after removal. For example, 2 runtime, 0 loading and 1 queued sends
            // (2, 1).
            Destroy(_disposeDesignObject.gameObject);
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignSceneObjectDisposed", (_requestId, _worldPos));
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnDisplayedPlanetObjectChanged", (_runtimeDesigns.Count, _designsInLoad.Count + _queuedDesignsToLoad.Count));
        }

        private void OnUpdateDesignObjectListener(object eventData)
        {
            if (eventData == null) return;
            if (!(eventData is PlanetDesignInfo)) return;

            var _designInfo = eventData as PlanetDesignInfo;
            if (_designInfo == null) return;
            // Updates apply only to objects already spawned. An update that arrives before the
            // spawn request is logged and dropped.
            if (!_runtimeDesigns.ContainsKey(_designInfo.planetDesignUID))
            {
                Debug.LogError($"[PlanetCollabDesignManager]: planet design {_designInfo.planetDesignUID} not found, updating process skipped...");
                return;
            }
            
            var _runtimeDesign = _runtimeDesigns[_designInfo.planetDesignUID];
            _runtimeDesign.SyncPlanetDesignData(_designInfo, true, false);
            // The updated object itself is sent as the event payload, not the incoming info.
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignSceneObjectUpdated", _runtimeDesign);
        }

        private void ValidateSettingByConfig()
        {
            // Does nothing when no config is on the blackboard, leaving the inspector values from
            // `InitDataBlackboard` in place. Assumes the stored value is a
            // `PlanetCollabConfigSettings`.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var _settings)) return;
            var _configSettings = _settings as PlanetCollabConfigSettings;
            // Writes to the same keys `InitDataBlackboard` used. Standard scale and the memory
            // table are not part of the config.
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignNormalizeScale", _configSettings.DesignSetting_DesignNormalizeScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignMinScale", _configSettings.DesignSetting_DesignMinScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignMaxScale", _configSettings.DesignSetting_DesignMaxScale);
            _externalDataBlackboard.TryAddData("PlanetCollab_DesignFocusDistance", _configSettings.DesignSetting_DesignFocusDistance);
        }

        /// <summary>
        /// One queued or loading request. `requestTime` is set when the request is queued but is
        /// not read anywhere in this class.
        /// </summary>
        private class InternalLoadingRequestInfo
        {
            public string planetDesignObjectId;
            public string designId;
            public DateTime requestTime;
        }
    }
}
