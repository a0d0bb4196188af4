/*
 * Drives one planet design through loading as a state. On Enter it either asks the wider scene for
 * a place in the load queue and waits for a matching Event_OnAllowPlanetObjectToBuild, or starts
 * at once, creating a DesignDisplayFSM loader that builds a standalone LOD object on an invisible
 * layer. The loader's completion hands over a DesignDisplayLOD_Runtime whose mesh-loaded or
 * respawn events decide what comes next: success reparents the LOD under the parent root and
 * finishes the state, while failures retry in place a few times and then go back to the queue.
 * Execute watches a per-attempt timeout and, for newly added designs, holds completion until a
 * minimum transition time has passed. _queueState, the attempt counter, the timers and the local
 * blackboard keys DataKey_DesignDisplayFSM, DataKey_LODObject and DataKey_DesignInfo are the state
 * these callbacks share.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Custom.Editor;
using System.Collections.Generic;
using CyneRa.PlanetCollabScene.PlanetParticleSystem;
using CyneRa.Common;
using Obvious.Soap;
using CyneRa.Legacy;

using SDebug = UnityEngine.Debug;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    // Load action handling.
    public class PlanetDesignObject_Load : PlanetDesignObject_Base
    {
        // ----------------------------------------------------------------
        // Public Constants and Fields
        // ----------------------------------------------------------------
        public const string StateName = nameof(PlanetDesignObject_Load);

        // ----------------------------------------------------------------
        // Inspector Values
        // ----------------------------------------------------------------
        [Header("Settings")]
        [SerializeField] private LayerMask _invisibleLayer;
        /// <summary>
        /// Counts in-place retries. While _currentAttempt is below this value, a failed LOD reloads
        /// straight away. At or above it, a failure sends the design back to the waiting queue.
        /// With 2, attempts 0 and 1 retry locally and the third failure requeues.
        /// </summary>
        [Tooltip("The minimum number of loading attempts.")]
        [SerializeField] private int _maxAttemptTime = 2;
        /// <summary>
        /// Seconds one loading cycle may run before Execute treats it as timed out. Each timeout
        /// adds 15 to this value, and once it reaches 300 the design is dropped. Starting from 30,
        /// that happens on the 18th timeout (30 + 15 × 18 = 300). Neither Enter nor Dispose sets it
        /// back.
        /// </summary>
        [SerializeField] private float _maxLoadingTime = 30.0f;
        /// <summary>
        /// Seconds a newly added design must spend in this state, counted by _transitionTimer from
        /// the first Execute, before it may complete, even if the LOD is ready sooner.
        /// </summary>
        [SerializeField] private float _minTransitionTime = 3.0f;

        [Header("Design Components")]
        [SerializeField] private GameObject _designDisplayFSMTemplate;

        /// <summary>
        /// Read from DataKey_ObjectRoot; a ready LOD's parent is moved under this object.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private GameObject _parentRootObject;
        /// <summary>
        /// _particleRequestId is set once the loading particle has been requested, and its presence
        /// blocks a second request. Exit passes it on through DataKey_ActiveVFXKeys.
        /// </summary>
        [Header("Runtime Datas")]
        [InspectorReadOnly]
        [SerializeField] private string _particleRequestId;
        /// <summary>
        /// Read from DataKey_IsRequestAdd. When true, the loading particle plays and completion
        /// waits for _minTransitionTime instead of happening as soon as the LOD is ready.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private bool _isNewAddedDesign;
        /// <summary>
        /// Accumulates Time.deltaTime only while _isNewAddedDesign is true, and is reset only in
        /// Dispose.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private float _transitionTimer = 0.0f;
        /// <summary>
        /// Set once the LOD has been reparented; HandleMinimumTransition needs it before it can
        /// complete the state.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private bool _designLoadReady;

        /// <summary>
        /// Number of in-place retries used, compared against _maxAttemptTime. It is reset to 0 on
        /// Enter and whenever the design is requeued.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private int _currentAttempt;
        /// <summary>
        /// Time spent in the current loading cycle. It advances only while _queueState is IsLoading
        /// and returns to 0 on Enter, on each timeout and on requeue.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private float _currentLoadingTimer;
        /// <summary>
        /// The LOD whose events are currently subscribed. It is cleared on failure or timeout so
        /// that a late callback from a discarded LOD finds no handlers.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField] private DesignDisplayLOD_Runtime _loadedRuntimeLOD;

        /// <summary>
        /// Moves Initialized → WaitingForConfirm → Confirmed → IsLoading → Loaded, or ends in
        /// ErrorOut after too many timeouts. Only IsLoading enables the timeout check in Execute.
        /// </summary>
        [SerializeField] private PlanetDesignObjectLoadingStateQueueType _queueState;

        // ----------------------------------------------------------------
        // Unity's Built-Ins and Custom Logics
        // ----------------------------------------------------------------
        public override string GetStateName => StateName;

        /// <summary>
        /// Counters are reset and the parent root and new-design flag are parsed ahead of
        /// base.Enter. A loader left in the blackboard by an interrupted attempt is then unloaded
        /// and destroyed, so a fresh loader does not sit beside an old one.
        /// </summary>
        public override void Enter(object dataObj)
        {
            SDebug.Log("[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_Load</color>");

            _currentAttempt = 0;
            _currentLoadingTimer = 0.0f;
            ParseExternalComponents();
            base.Enter(dataObj);

            // Clean out the residue, in case the design load had been interrupted.
            CleanUpDesignDisplayFSM();

            // Check the queue settings.
            if (_queueState == PlanetDesignObjectLoadingStateQueueType.Initialized)
            {
                // The first entry after construction or Dispose asks the scene for a queue slot
                // and waits. Loading then starts from OnHandleAllowPlanetObjectToBuild once the
                // matching uid is confirmed.
                _queueState = PlanetDesignObjectLoadingStateQueueType.WaitingForConfirm;
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignQueueInLoad", (_planetDesignInfo.planetDesignUID, _planetDesignInfo.designId));
            }
            else
            {
                // For any other queue state the confirmation step is skipped, and the loader is
                // created through the base's DelayInitProcess.
                DelayInitProcess(InitDesignLoadingProcess);
            }

            // Handle VFX.
            if (_isNewAddedDesign)
            {
                // The request is made at most once while _particleRequestId is set; see
                // PlayDesignLoadingFX.
                PlayDesignLoadingFX();
            }
        }

        /// <summary>
        /// Because of the &amp;&amp; order, ValidateLoadingTimeOut, and with it the loading timer,
        /// only advances while _queueState is IsLoading. A frame that times out returns before the
        /// minimum-transition check runs.
        /// </summary>
        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            // Validate the current loading progression, if timed-out, loading failed, return the design back to the waiting queue.
            if (_queueState == PlanetDesignObjectLoadingStateQueueType.IsLoading && ValidateLoadingTimeOut())
            {
                // The latest loading has timed-out, reset components and return.
                SDebug.LogError($"[PlanetDesignObject]: | {_planetDesignInfo.planetDesignUID} | loading timed-out, request back to queue...");

                // Unregister from the loaded lod events, in case the loader was so slow to respond that another reload process was initiated.
                if (_loadedRuntimeLOD != null)
                {
                    // Every LOD handler that could be attached is removed, because which respawn
                    // handler was subscribed depends on the attempt count at completion.
                    _loadedRuntimeLOD.OnLODMeshLoaded -= OnLODObjectReady;
                    _loadedRuntimeLOD.OnRequestRespawn -= OnLODLoadingFailed;
                    _loadedRuntimeLOD.OnRequestRespawn -= OnLODFailedAndRequestToRespawn;
                    // Destroys the LOD's parent root, the same object that OnLODObjectReady would
                    // otherwise have reparented.
                    DestroyRuntimeLODRoot(_loadedRuntimeLOD);
                    _loadedRuntimeLOD = null;
                    _localDataBlackBoard.TryRemoveData("DataKey_LODObject");
                }

                // Check the attempt and extend the allowed max loading time, out of attempts, these design will not be loaded.
                _maxLoadingTime += 15.0f;
                // The limit grows with every timeout, and reaching 300 gives up on the design
                // instead of requeueing it.
                if (_maxLoadingTime >= 300.0f)
                {
                    // No need to reload these designs.
                    SDebug.LogError($"[PlanetDesignObject]: | {_planetDesignInfo.planetDesignUID} | timed out multiple times, skip and not to load...");

                    // Clear loader.
                    CleanUpDesignDisplayFSM();

                    // Set queue.
                    _queueState = PlanetDesignObjectLoadingStateQueueType.ErrorOut;

                    // Reports failure to the local state machine while the queue state stays
                    // ErrorOut, which also keeps the timeout check off.
                    _localEventNotifier.NotifyEvent("OnStateComplete", false);
                    return;
                }

                // Clear loader.
                CleanUpDesignDisplayFSM();

                // Trigger reload.
                RequestBackToWaitingQueue();

                // RequestBackToWaitingQueue has set WaitingForConfirm, so no timeout is counted
                // until a new confirmation restarts loading.
                return;
            }


            // Only reached on frames without a timeout.
            HandleMinimumTransition();
        }

        /// <summary>
        /// Exit hands the particle id over to the blackboard instead of disposing the effect here.
        /// </summary>
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            PostHandleDesignLoadingFX();
        }

        /// <summary>
        /// Resetting _queueState to Initialized makes the next Enter wait for queue confirmation
        /// again. _maxLoadingTime and _particleRequestId are not reset here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _designLoadReady = false;
            _transitionTimer = 0.0f;

            _planetDesignInfo = null;
            _externalEventNotifier = null;
            _externalDataBlackboard = null;
            _parentRootObject = null;

            _currentAttempt = 0;
            _currentLoadingTimer = 0.0f;
            _loadedRuntimeLOD = null;
            _queueState = PlanetDesignObjectLoadingStateQueueType.Initialized;
        }

        // ----------------------------------------------------------------
        // Main Methods 
        // ----------------------------------------------------------------
        // External Components.
        protected override void ParseExternalComponents()
        {
            base.ParseExternalComponents();

            // Parse parent root.
            if (!_localDataBlackBoard.TryGetData("DataKey_ObjectRoot", out var dataObj))
            {
                // On this early return, _isNewAddedDesign and _parentRootObject keep whatever
                // values they held before.
                SDebug.LogError("[PlanetDesignObject_Load]: unable to parse planet design data...");
                return;
            }

            // Parse new design flag.
            if (!_localDataBlackBoard.TryGetData("DataKey_IsRequestAdd", out var dataFlagValue))
            {
                _isNewAddedDesign = false;
            }
            else
            {
                // The stored value must be a bool; the unboxing cast throws otherwise.
                _isNewAddedDesign = (bool)dataFlagValue;
            }

            // Becomes null when the stored root is not a GameObject.
            _parentRootObject = dataObj as GameObject;
        }

        // Events.
        protected override void InitEventListeners(bool isAdd)
        {
            // Unregister events.
            _localEventNotifier.OnEventNotified -= OnEventNotified;
            _externalEventNotifier.OnEventNotified -= OnExtEventNotified;

            // Both handlers are removed before any are added, so two calls with true still leave
            // one subscription each, and a call with false only detaches.
            if (isAdd)
            {
                // Register events.
                _localEventNotifier.OnEventNotified += OnEventNotified;
                _externalEventNotifier.OnEventNotified += OnExtEventNotified;
            }
        }

        private void OnExtEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            switch (eventName)
            {
                case "Event_OnAllowPlanetObjectToBuild":
                    OnHandleAllowPlanetObjectToBuild(eventData);
                    break;

                // Asks for the loading particle again; PlayDesignLoadingFX ignores the request if
                // one was already made.
                case "PlanetCollab_TriggerLoadingDoneCutscene":
                    PlayDesignLoadingFX();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The confirmation arrives as a string uid and is acted on only when it equals this
        /// design's planetDesignUID. Confirmations meant for other designs pass through untouched.
        /// </summary>
        private void OnHandleAllowPlanetObjectToBuild(object eventData)
        {
            /// Nest loading process, after confirmation was recieved.

            if (eventData is not string uid)
            {
                return;
            }

            if (_planetDesignInfo.planetDesignUID != uid)
            {
                return;
            }

            /// Update the queue state.
            _queueState = PlanetDesignObjectLoadingStateQueueType.Confirmed;

            SDebug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>start to load planet design = {uid}</color>");

            /// Delay to create the display FSM.
            DelayInitProcess(InitDesignLoadingProcess);
        }

        // Designs.
        private void CleanUpDesignDisplayFSM()
        {
            if (!_localDataBlackBoard.TryGetData("DataKey_DesignDisplayFSM", out var fsmDataObj))
            {
                // Fsm component not yet parsed, skip.
                return;
            }

            if (fsmDataObj is not DesignDisplayFSM designDisplayFSM)
            {
                return;
            }

            // Catches a DesignDisplayFSM that Unity has already destroyed: the is-pattern tests
            // only for a real null, while Unity's overloaded == also treats destroyed objects as
            // null.
            if (designDisplayFSM == null)
            {
                return;
            }

            // The loader unloads before its GameObject is destroyed, and the blackboard entry is
            // then removed so a later cleanup finds nothing to act on.
            designDisplayFSM.UnloadDesign();

            Object.Destroy(designDisplayFSM.gameObject);
            _localDataBlackBoard.TryRemoveData("DataKey_DesignDisplayFSM");
        }

        #region -- Loading Event Process --
        /// <summary>
        /// Creates the loader as a child of this object, posed from the design info's local
        /// position, rotation and scale. It is stored under DataKey_DesignDisplayFSM for
        /// CleanUpDesignDisplayFSM, then asked to load on the invisible layer with a standalone LOD
        /// and collision enabled.
        /// </summary>
        private void InitDesignLoadingProcess()
        {
            // Continue to load.
            _queueState = PlanetDesignObjectLoadingStateQueueType.IsLoading;

            var lodDisplayFSMObject = Instantiate(_designDisplayFSMTemplate, transform);
            lodDisplayFSMObject.transform.localPosition = _planetDesignInfo.Position;
            lodDisplayFSMObject.transform.localRotation = _planetDesignInfo.rotation;
            lodDisplayFSMObject.transform.localScale = _planetDesignInfo.scale;

            // Register loader events.
            var lodDisplayFSM = lodDisplayFSMObject.GetComponent<DesignDisplayFSM>();
            // Removing before adding keeps exactly one subscription per handler on this loader.
            lodDisplayFSM.OnStandaloneLODCreated -= OnDesignDisplayLoadingComplete;
            lodDisplayFSM.OnStandaloneLODCreated += OnDesignDisplayLoadingComplete;

            lodDisplayFSM.OnThrowError -= OnDesignDisplayThrownError;
            lodDisplayFSM.OnThrowError += OnDesignDisplayThrownError;

            _localDataBlackBoard.TryAddData("DataKey_DesignDisplayFSM", lodDisplayFSM);

            // Initiate loading.
            lodDisplayFSM.LoadDesign
            (
                _planetDesignInfo.planetDesignUID,
                _planetDesignInfo.designId,
                new DesignDisplayFSMSettings
                {
                    layer = _invisibleLayer,
                    standaloneLOD = true,
                    enableCollision = true
                }
            );
        }

        /// <summary>
        /// Any null or empty input returns silently and leaves the state in IsLoading, so only the
        /// timeout ends a stalled attempt. A request id that differs from planetDesignUID fails the
        /// state. On a match, the design info and result object go to the blackboard and the LOD's
        /// events are wired according to _currentAttempt.
        /// </summary>
        private void OnDesignDisplayLoadingComplete(DesignDisplayFSM caller, GameObject resultLODObject)
        {
            if (caller == null)
            {
                return;
            }

            if (resultLODObject == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(caller.DesignId))
            {
                return;
            }

            if (string.IsNullOrEmpty(caller.RequestId))
            {
                return;
            }
            
            if (_planetDesignInfo == null)
            {
                return;
            }

            SDebug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>OnDesignDisplayLoadingComplete = {caller.RequestId}</color>");

            // Only the creation event is detached here; the error subscription is left in place.
            caller.OnStandaloneLODCreated -= OnDesignDisplayLoadingComplete;

            if (_planetDesignInfo.planetDesignUID != caller.RequestId)
            {
                SDebug.LogError("[PlanetDesignObject_Load]: unable to match caller to a request...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }

            // Design display info.
            var designInfo = caller.GetDataFromBlackboard("DesignDisplayFSM_DesignInfo") as DesignInfo;
            if (designInfo == null)
            {
                SDebug.LogError("[PlanetDesignObject_Load]: unble to get design info from the loader...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }
            _localDataBlackBoard.TryAddData("DataKey_DesignInfo", designInfo);

            // Store the resultant object.
            _localDataBlackBoard.TryAddData("DataKey_LODObject", resultLODObject);

            // Searches the whole result hierarchy for the runtime LOD, whose events rather than
            // the loader's now decide between success and retry.
            _loadedRuntimeLOD = resultLODObject.GetComponentInChildren<DesignDisplayLOD_Runtime>();

            // Check over the current attempt.
            if (_currentAttempt < _maxAttemptTime)
            {
                // Reregister invocation.
                _loadedRuntimeLOD.OnLODMeshLoaded -= OnLODObjectReady;
                // Below the limit, a respawn request retries locally through OnLODLoadingFailed.
                _loadedRuntimeLOD.OnLODMeshLoaded += OnLODObjectReady;

                _loadedRuntimeLOD.OnRequestRespawn -= OnLODLoadingFailed;
                _loadedRuntimeLOD.OnRequestRespawn += OnLODLoadingFailed;
            }
            else
            {
                // Out of attempts, register so we would move to next spawn even if this one failed.
                _loadedRuntimeLOD.OnLODMeshLoaded -= OnLODObjectReady;
                // At or over the limit, a respawn request goes through
                // OnLODFailedAndRequestToRespawn, which requeues the design instead of retrying.
                _loadedRuntimeLOD.OnLODMeshLoaded += OnLODObjectReady;

                _loadedRuntimeLOD.OnRequestRespawn -= OnLODFailedAndRequestToRespawn;
                _loadedRuntimeLOD.OnRequestRespawn += OnLODFailedAndRequestToRespawn;
            }
        }

        #region -- LOD Event Process --
        /// <summary>
        /// On success, every LOD handler is detached and the loader removed. The LOD's parent is
        /// then moved under _parentRootObject with an identity local transform, so the final pose
        /// comes from the parent root.
        /// </summary>
        private void OnLODObjectReady(DesignDisplayLOD_Runtime lodObjectRuntime)
        {
            if (lodObjectRuntime == null)
            {
                return;
            }

            SDebug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>OnLODObjectReady = {_planetDesignInfo.planetDesignUID}</color>");

            lodObjectRuntime.OnLODMeshLoaded -= OnLODObjectReady;
            lodObjectRuntime.OnRequestRespawn -= OnLODLoadingFailed;
            lodObjectRuntime.OnRequestRespawn -= OnLODFailedAndRequestToRespawn;

            // Clean out the display FSM component.
            CleanUpDesignDisplayFSM();

            // Parse the gameobject.
            var lodTemplateParent = lodObjectRuntime.transform.parent; 
            // Requires _parentRootObject, which is parsed from DataKey_ObjectRoot.
            lodTemplateParent.transform.parent = _parentRootObject.transform;
            lodTemplateParent.transform.localPosition = Vector3.zero;
            lodTemplateParent.transform.localRotation = Quaternion.identity;
            lodTemplateParent.transform.localScale = Vector3.one;

            _designLoadReady = true;

            // Leaving IsLoading stops the timeout check. A new design completes later in
            // HandleMinimumTransition instead of here.
            _queueState = PlanetDesignObjectLoadingStateQueueType.Loaded;

            // Current design was noticed by the local / remote player, dont trigger cutscene.
            if (!_isNewAddedDesign)
            {
                // Finalize the loading.
                ProceedToNextState();
            }
        }

        /// <summary>
        /// Handles an in-place retry: the attempt is counted, the loader and the failed LOD root
        /// are torn down, DataKey_LODObject is cleared, and a fresh InitDesignLoadingProcess is
        /// scheduled without going through the queue. _currentLoadingTimer is not reset here, so
        /// one timeout window covers all in-place retries.
        /// </summary>
        private void OnLODLoadingFailed(DesignDisplayLOD_Runtime lodObjectRuntime)
        {
            if (lodObjectRuntime == null)
            {
                return;
            }

            SDebug.LogError($"[{nameof(PlanetDesignObject)}]: | {_planetDesignInfo.planetDesignUID} | LOD load failed, _currentAttempt = {_currentAttempt}");

            lodObjectRuntime.OnLODMeshLoaded -= OnLODObjectReady;
            lodObjectRuntime.OnRequestRespawn -= OnLODLoadingFailed;
            lodObjectRuntime.OnRequestRespawn -= OnLODFailedAndRequestToRespawn;

            _currentAttempt++;
            
            // Clear loader.
            CleanUpDesignDisplayFSM();

            // This is a failed LOD, nullify the runtime reference.
            _loadedRuntimeLOD = null;
            _localDataBlackBoard.TryRemoveData("DataKey_LODObject");

            // Destroy the LOD object.
            DestroyRuntimeLODRoot(lodObjectRuntime);

            // Delay the reload process.
            DelayInitProcess(InitDesignLoadingProcess);
        }

        /// <summary>
        /// Performs the same teardown as OnLODLoadingFailed, but schedules
        /// RequestBackToWaitingQueue, which zeroes the attempt count and waits for a new
        /// confirmation.
        /// </summary>
        private void OnLODFailedAndRequestToRespawn(DesignDisplayLOD_Runtime lodObjectRuntime)
        {
            if (lodObjectRuntime == null)
            {
                return;
            }

            SDebug.LogError($"[{nameof(PlanetDesignObject)}]: | {_planetDesignInfo.planetDesignUID} | LOD load failed, request to respawn...");

            lodObjectRuntime.OnLODMeshLoaded -= OnLODObjectReady;
            lodObjectRuntime.OnRequestRespawn -= OnLODLoadingFailed;
            lodObjectRuntime.OnRequestRespawn -= OnLODFailedAndRequestToRespawn;

            _currentAttempt++;

            // Clear loader.
            CleanUpDesignDisplayFSM();

            // This is a failed LOD, nullify the runtime reference.
            _loadedRuntimeLOD = null;
            _localDataBlackBoard.TryRemoveData("DataKey_LODObject");

            // Destroy the LOD object.
            DestroyRuntimeLODRoot(lodObjectRuntime);

            // Delay the reload process.
            DelayInitProcess(RequestBackToWaitingQueue);
        }

        /// <summary>
        /// The runtime component sits under a template parent, so destroying that parent removes
        /// the whole LOD. When there is no parent, the component's own GameObject is destroyed
        /// instead.
        /// </summary>
        private void DestroyRuntimeLODRoot(DesignDisplayLOD_Runtime lodObjectRuntime)
        {
            if (lodObjectRuntime == null)
            {
                return;
            }

            Object.Destroy(lodObjectRuntime.transform.parent != null
                ? lodObjectRuntime.transform.parent.gameObject
                : lodObjectRuntime.gameObject);
        }
        #endregion

        /// <summary>
        /// Restarts the queue cycle: the attempt count and loading timer go to 0, and the scene is
        /// notified with the same (planetDesignUID, designId) pair as on the first Enter.
        /// </summary>
        private void RequestBackToWaitingQueue()
        {
            // Initiate reloading.
            _currentAttempt = 0;
            _currentLoadingTimer = 0.0f;

            _queueState = PlanetDesignObjectLoadingStateQueueType.WaitingForConfirm;
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignQueueInLoad", 
                (_planetDesignInfo.planetDesignUID, _planetDesignInfo.designId));
        }

        /// <summary>
        /// Reached either directly from OnLODObjectReady or from HandleMinimumTransition. The
        /// spawned object is announced externally first, and then the local state completes with
        /// true.
        /// </summary>
        private void ProceedToNextState()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignSceneObjectSpawned", gameObject);       // Notify parent planet wrapper, bubble up the info.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        /// <summary>
        /// A loader error ends the state with false at once, with no retry and no change to
        /// _queueState.
        /// </summary>
        private void OnDesignDisplayThrownError(DesignDisplayFSM caller)
        {
            caller.OnThrowError -= OnDesignDisplayThrownError;

            SDebug.LogError($"[PlanetDesignObject_Load]: design {caller.DesignId} loading failed...");
            _localEventNotifier.NotifyEvent("OnStateComplete", false);
        }
        #endregion

        #region -- VFX Method --
        /// <summary>
        /// Requests the loading particle at the current world position. The id doubles as a played
        /// flag, so Enter and the cutscene event together produce a single request while it is set.
        /// </summary>
        private void PlayDesignLoadingFX()
        {
            if (string.IsNullOrEmpty(_particleRequestId) == false)
            {
                // Loading FX has been played.
                return;
            }

            _particleRequestId = System.Guid.NewGuid().ToString();

            // Request to generate particles.
            _externalEventNotifier.NotifyEvent("RequestToSpawnParticle", new ParticleGenerateRequest
            {
                requestId = _particleRequestId,
                particleName = "ParticleName_LoadDesign",
                position = new Vector3(transform.position.x, transform.position.y, transform.position.z),
                rotation = Quaternion.identity
            });
        }

        /// <summary>
        /// Adds the particle id to the HashSet under DataKey_ActiveVFXKeys, creating a new set when
        /// that key is absent.
        /// </summary>
        private void PostHandleDesignLoadingFX()
        {
            if (string.IsNullOrEmpty(_particleRequestId))
            {
                // In case it is error out, doesnt have the request id.
                return;
            }

            // Collect particle request datas.
            HashSet<string> activeVfxKeys = new HashSet<string>();
            if (_localDataBlackBoard.TryGetData("DataKey_ActiveVFXKeys", out var dataObj))
            {
                activeVfxKeys = dataObj as HashSet<string>;
            }
            activeVfxKeys.Add(_particleRequestId);

            _localDataBlackBoard.TryAddData("DataKey_ActiveVFXKeys", activeVfxKeys);
        }
        #endregion

        // Cutscene.
        private void HandleMinimumTransition()
        {
            // Make sure this is the new added planet.
            if (!_isNewAddedDesign)
            {
                return;
            }

            // The timer runs from the first Execute, alongside loading. With 3 s, a LOD ready at
            // 1.2 s completes at 3 s, while one ready at 5 s completes on the next frame.
            _transitionTimer += Time.deltaTime;

            // Check for Design Display objects.
            if (_designLoadReady == false)
            {
                return;
            }

            // Its time to break out of the loop.
            if (_transitionTimer < _minTransitionTime)
            {
                return;
            }

            ProceedToNextState();
        }

        // Loading validation.
        private bool ValidateLoadingTimeOut()
        {
            // Returns true once per _maxLoadingTime seconds of IsLoading frames, then resets the
            // timer so counting starts again from 0. At 30 s and 60 fps, that is about the 1800th
            // frame.
            _currentLoadingTimer += Time.deltaTime;
            if (_currentLoadingTimer < _maxLoadingTime)
            {
                return false;
            }

            _currentLoadingTimer = 0.0f;
            return true;
        }
    }
}
