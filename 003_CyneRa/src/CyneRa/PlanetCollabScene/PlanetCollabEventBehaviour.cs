/*
 * Keeps a local cache of planet designs in step with the server through a phase machine that
 * Update moves forward by at most one phase per frame. An event queues a sync, which waits a fixed
 * delay and then sends a pull request through the event notifier, tagged with a fresh GUID. It
 * then waits for a social query reply carrying that GUID, or gives up after a timeout. The reply's
 * designs go onto the shared data blackboard and are diffed against the cache into remove, add,
 * update and reaction lists. On the next frame the diff is applied to the cache and an event is
 * raised for each change. The base class subscribes to the notifier in Awake and unsubscribes in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Custom.Editor;
using Custom.PriorityEventService;
using CyneRa.Common.DataModels;
using FishNet;
using FishNet.Transporting;
using FishNet.Connection;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// The phase machine and the preload event both read the blackboard key
    /// "PlanetCollab_CurrentPlanetDesigns", and only the reply handler here writes to it.
    /// </summary>
    public class PlanetCollabDesignRPCHandler : PlanetCollabEventBehaviour
    {
        /// <summary>
        /// Phases advance in declaration order: None is idle, QueueForStart and
        /// RequestingServerData wait on timers, and ServerDataReceived, ComparingChanges and
        /// Completed each last one frame.
        /// </summary>
        private enum DesignSyncingPhaseTpye
        { 
            None,
            QueueForStart,
            ReadyToPullServerData,
            RequestingServerData,
            ServerDataReceived,
            ComparingChanges,
            Completed
        }

        [Header("Settings")]
        [Tooltip("Max waitting time before the syncing process starting.")]
        [SerializeField] private float _maxSyncingQueueTime = 5f;
        [Tooltip("Max waitting time for the planet design data server pull request.")]
        [SerializeField] private float _maxServerPullRequestTime = 30f;

        [Header("Runtime Datas - Basic")]
        [InspectorReadOnly, SerializeField] private Dictionary<string, PlanetDesignInfo> _cachedPlanetDesignList = new();
        /// <summary>
        /// The diff lists are filled by ValidateLocalDesignsWithBlackboardDatas and read by
        /// ApplyPlanetDesignChanges. They stay filled after being applied and are cleared only by
        /// ResetDesignSyncingPhaseValues.
        /// </summary>
        [InspectorReadOnly, SerializeField] private List<string> _localDesignsShouldBeRemoved = new();
        [InspectorReadOnly, SerializeField] private List<PlanetDesignInfo> _localDesignsShouldBeAdded = new();
        [InspectorReadOnly, SerializeField] private List<PlanetDesignInfo> _localDesignsShouldBeUpdated = new();
        /// <summary>
        /// A design can be in this list and the updated list at once. Both steps assign the same
        /// server object to the cache.
        /// </summary>
        [InspectorReadOnly, SerializeField] private List<PlanetDesignInfo> _localDesignsReactionUpdated = new();
        [InspectorReadOnly, SerializeField] private float _syncingQueueTimer;
        [InspectorReadOnly, SerializeField] private float _serverPullRequestTimeOutTimer;

        [Header("Runtime Datas - Loading")]
        [InspectorReadOnly, SerializeField] private string _currentRequestId;
        [InspectorReadOnly, SerializeField] private DesignSyncingPhaseTpye _designSyncingPhase;


        private void Update()
        {
            // Because Update drives the machine, each transition costs a frame, so even a sync
            // with no waiting spans several frames.
            HandleDesignSyncingProcess();
        }

        
        #region Public Method

        
        /// <summary>
        /// Ignored while any phase other than None is active, so repeated triggers during a sync
        /// neither restart it nor reset its timers.
        /// </summary>
        private void TrySyncLatestPlanetDesigns()
        {
            if(_designSyncingPhase != DesignSyncingPhaseTpye.None)
            {
                return;
            }

            ResetDesignSyncingPhaseValues();
            
            _designSyncingPhase = DesignSyncingPhaseTpye.QueueForStart;
        }


        #endregion


        #region Core
        
        
        private void ResetDesignSyncingPhaseValues()
        {
            _syncingQueueTimer = 0;
            _serverPullRequestTimeOutTimer = 0;
            _currentRequestId = string.Empty;

            _localDesignsShouldBeRemoved.Clear();
            _localDesignsShouldBeAdded.Clear();
            _localDesignsShouldBeUpdated.Clear();
            _localDesignsReactionUpdated.Clear();
        }

        /// <summary>
        /// Each case moves at most one step. The waiting cases return early until their timer
        /// expires, and a failed send or a timeout goes straight back to None.
        /// </summary>
        private void HandleDesignSyncingProcess()
        {
            switch (_designSyncingPhase)
            {
                case DesignSyncingPhaseTpye.QueueForStart:

                    if(!WaitBeforeSyncingProcessStart())
                    {
                        return;
                    }

                    _designSyncingPhase = DesignSyncingPhaseTpye.ReadyToPullServerData;

                    break;

                case DesignSyncingPhaseTpye.ReadyToPullServerData:

                    if (SendPlanetDesignsPullRequest())
                    {
                        _designSyncingPhase = DesignSyncingPhaseTpye.RequestingServerData;
                    }
                    else
                    {
                        Debug.LogError($"[PlanetCollabDesignRPCHandler]: failed to send planet design pull request, resetting...");

                        _designSyncingPhase = DesignSyncingPhaseTpye.None;
                    }

                    break;

                case DesignSyncingPhaseTpye.RequestingServerData:

                    if(!ValidateServerRequestTimeOut())
                    {
                        return;
                    }

                    Debug.LogError($"[PlanetCollabDesignRPCHandler]: server request timed out, resetting...");

                    _designSyncingPhase = DesignSyncingPhaseTpye.None;

                    break;

                // Reached only after HandleSocialQueryReply has accepted a matching reply and
                // stored its designs on the blackboard, which the diff reads.
                case DesignSyncingPhaseTpye.ServerDataReceived:

                    ValidateLocalDesignsWithBlackboardDatas();

                    _designSyncingPhase = DesignSyncingPhaseTpye.ComparingChanges;

                    break;

                case DesignSyncingPhaseTpye.ComparingChanges:

                    ApplyPlanetDesignChanges();

                    _designSyncingPhase = DesignSyncingPhaseTpye.Completed;

                    break;

                // Completed is held for one frame, so a sync request that arrives before the next
                // Update is still ignored.
                case DesignSyncingPhaseTpye.Completed:
                    _designSyncingPhase = DesignSyncingPhaseTpye.None;
                    break;
            }
        }

        
        #endregion


        #region Event
        
        
        /// <summary>
        /// Routes notifier events by name after the base call. The preload case needs a bool
        /// payload that is true, and anything else does nothing.
        /// </summary>
        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            switch (eventName)
            {
                case "SocialQueryEvent_OnQueryReplied":
                    HandleSocialQueryReply(eventData);
                    break;
                case "PlanetCollab_OnPreloadPlanetDesigns":

                    if (eventData is not bool)
                    {
                        break;
                    }

                    var isPreloadNeeded = (bool)eventData;

                    if (!isPreloadNeeded)
                    {
                        break;
                    }

                    // Preload skips the server round trip. It diffs against whatever the
                    // blackboard already holds and jumps to ComparingChanges, so the next Update
                    // applies the result. It overrides any phase already in progress.
                    ResetDesignSyncingPhaseValues();

                    ValidateLocalDesignsWithBlackboardDatas();

                    _designSyncingPhase = DesignSyncingPhaseTpye.ComparingChanges;

                    break;

                case "PlanetCollab_TrySyncLatestPlanetDesigns":
                    TrySyncLatestPlanetDesigns();
                    break;

                case "PlanetCollab_RPC_OnPlayerUpdateDesign":
                    HandleOnOtherPlayerUpdateDesign();
                    break;
            }
        }

        
        /// <summary>
        /// Builds the diff. Example: cache {A, B} and server {B, C} with a newer lastUpdatedAt on B
        /// give A removed, C added and B updated. B joins the reaction list only if its
        /// lastReactionChanged is also newer. A value that is not a Dictionary&lt;string,
        /// PlanetDesignInfo&gt; counts as empty, so every cached design is marked for removal. A
        /// missing key logs an error and leaves the lists as they are.
        /// </summary>
        private void ValidateLocalDesignsWithBlackboardDatas()
        {
            if(!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetDesigns", out var currentServerDesigns))
            {
                Debug.LogError($"[PlanetCollabDesignRPCHandler]: current planet design infos not found...");
                return;
            }

            var designDict = currentServerDesigns as Dictionary<string, PlanetDesignInfo>;

            if (designDict == null)
            {
                designDict = new Dictionary<string, PlanetDesignInfo>();
            }

            foreach (var local in new List<string>(_cachedPlanetDesignList.Keys))
            {
                if (!designDict.ContainsKey(local))
                {
                    _localDesignsShouldBeRemoved.Add(local);
                }
            }

            foreach (var serverUID in new List<string>(designDict.Keys))
            {
                var designInfo = designDict[serverUID];

                if (!_cachedPlanetDesignList.ContainsKey(serverUID))
                {
                    _localDesignsShouldBeAdded.Add(designInfo);
                    continue;
                }

                var localDesignInfo = _cachedPlanetDesignList[serverUID];

                // Only a strictly newer server timestamp counts. Equal or older ones leave the
                // local entry unchanged.
                if (System.DateTime.Compare(localDesignInfo.lastUpdatedAt, designInfo.lastUpdatedAt) < 0)
                {
                    _localDesignsShouldBeUpdated.Add(designInfo);
                }

                if (System.DateTime.Compare(localDesignInfo.lastReactionChanged, designInfo.lastReactionChanged) < 0)
                {
                    _localDesignsReactionUpdated.Add(designInfo);
                }
            }
        }

        /// <summary>
        /// Applies the diff in the order remove, add, update, reaction. Each step changes the cache
        /// and notifies the scene through the event notifier.
        /// </summary>
        private void ApplyPlanetDesignChanges()
        {
            foreach (var localDelete in _localDesignsShouldBeRemoved)
            {
                _cachedPlanetDesignList.Remove(localDelete);

                _externalEventNotifier.NotifyEvent("PlanetCollab_TryRemovePlanetDesignSceneObject", localDelete);
            }

            foreach (var localAdd in _localDesignsShouldBeAdded)
            {
                _cachedPlanetDesignList.Add(localAdd.planetDesignUID, localAdd);

                var request = new PlanetDesignDisplayRequest
                {
                    initState = "PlanetDesignObject_Load",
                    requestId = localAdd.planetDesignUID,
                    planetDesignId = localAdd.planetDesignId,
                    designInfoId = localAdd.designId,
                    targetScale = localAdd.scale,
                    targetWorldPos = localAdd.Position,
                    targetWorldRot = localAdd.rotation
                };

                _externalEventNotifier.NotifyEvent("PlanetCollab_TrySpawnPlanetDesignObject", request);
            }

            foreach (var localUpdate in _localDesignsShouldBeUpdated)
            {
                _cachedPlanetDesignList[localUpdate.planetDesignUID] = localUpdate;

                _externalEventNotifier.NotifyEvent("PlanetCollab_TryUpdatePlanetDesignSceneObject", localUpdate);
            }

            if(_localDesignsReactionUpdated != null)
            {
                if(_localDesignsReactionUpdated.Count > 0)
                {
                    foreach (var localUpdate in _localDesignsReactionUpdated)
                    {
                        _cachedPlanetDesignList[localUpdate.planetDesignUID] = localUpdate;
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnPlanetDesignReactionChanged", localUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false, which sends the machine back to None, when no PlanetSummaryInfo is stored
        /// under "PlanetCollab_CurrentPlanetSummaryInfo". Otherwise it stores a new GUID and sends
        /// it with the planet code as a tuple, and the reply must echo that GUID to be accepted.
        /// </summary>
        private bool SendPlanetDesignsPullRequest()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetSummaryInfo", out var currentSummaryData))
            {
                Debug.LogError("[PlanetCollabDesignRPCHandler]: current planet summary info not found...");
                return false;
            }

            var summary = currentSummaryData as PlanetSummaryInfo;

            if(summary == null)
            {
                Debug.LogError($"[PlanetCollabDesignRPCHandler]: current planet summary info not found...");
                return false;
            }

            _currentRequestId = System.Guid.NewGuid().ToString();

            _externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetDesigns", (_currentRequestId,summary.planetCode));

            return true;
        }

        
        /// <summary>
        /// Adds this frame's delta and returns true once the total reaches _maxSyncingQueueTime.
        /// The timer is not reset here, so after expiry it keeps returning true until
        /// ResetDesignSyncingPhaseValues runs.
        /// </summary>
        private bool WaitBeforeSyncingProcessStart()
        {
            _syncingQueueTimer += Time.deltaTime;

            if(_syncingQueueTimer < _maxSyncingQueueTime)
            {
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Uses the same accumulation as the queue wait, against _maxServerPullRequestTime. True
        /// means the request has timed out.
        /// </summary>
        private bool ValidateServerRequestTimeOut()
        {
            _serverPullRequestTimeOutTimer += Time.deltaTime;

            if (_serverPullRequestTimeOutTimer < _maxServerPullRequestTime)
            {
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Raises "PlanetCollab_TrySyncLatestPlanetDesigns" with a null payload through the
        /// notifier instead of calling TrySyncLatestPlanetDesigns directly.
        /// </summary>
        private void HandleOnOtherPlayerUpdateDesign()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_TrySyncLatestPlanetDesigns", null);
        }


        /// <summary>
        /// Returns true only when the reply passes PlanetCollabSocialReplyHelper.IsRequestValid and
        /// parses. When validation fails, planetDesigns stays null.
        /// </summary>
        private bool HandleRequestPlanetDesignsReply(Dictionary<string,object> replyDatas, out Dictionary<string, PlanetDesignInfo> planetDesigns)
        {
            planetDesigns = null;

            if(!PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                Debug.LogError($"[PlanetCollabDesignRPCHandler]: failed to get planet designs data | invalid request reply |");
                return false;
            }

            if(!PlanetDesignInfo.TryParseObjectDatas(in replyDatas, out planetDesigns))
            {
                Debug.LogError($"[PlanetCollabDesignRPCHandler]: failed to get planet designs data | unable to parse data |");
                return false;
            }

            return true;
        }


        private void HandleSocialQueryReply(object eventData)
        {
            // The as-cast gives null unless eventData is a boxed (string, Dictionary<string,
            // object>) tuple. The tuple element names are not checked at runtime.
            var replyData = eventData as (string guid, Dictionary<string, object> data)?;

            if (replyData == null)
            {
                return;
            }

            if (!replyData.HasValue)
            {
                Debug.LogError($"[PlanetCollabDesignRPCHandler]: reply data not found...");
                return;
            }

            if(_currentRequestId != replyData.Value.guid)
            {
                return;
            }

            // A matching reply that fails to parse ends the sync at None at once, without waiting
            // for the timeout.
            if(!HandleRequestPlanetDesignsReply(replyData.Value.data, out var designInfos))
            {
                _designSyncingPhase = DesignSyncingPhaseTpye.None;
                return;
            }

            _designSyncingPhase = DesignSyncingPhaseTpye.ServerDataReceived;

            // ValidateLocalDesignsWithBlackboardDatas reads these designs when Update handles
            // ServerDataReceived.
            _externalDataBlackboard.TryAddData("PlanetCollab_CurrentPlanetDesigns", designInfos);
        }


        #endregion
    }


    /// <summary>
    /// Base for components that listen on a shared EventNotifier and share data through a
    /// DataBlackboard. A subclass that overrides Awake or OnDestroy without calling base skips the
    /// subscription change.
    /// </summary>
    public class PlanetCollabEventBehaviour : MonoBehaviour
    {
        [Header("Event Components")]
        [Tooltip("This scriptable event notifier is used for external event transfering.")]
        [SerializeField] protected EventNotifier _externalEventNotifier;

        [Tooltip("This scriptable data blackboard is used for external data sharing.")]
        [SerializeField] protected DataBlackboard _externalDataBlackboard;

        protected virtual void Awake()
        {
            InitListeners(true);
        }

        protected virtual void OnDestroy()
        {
            InitListeners(false);
        }

        /// <summary>
        /// Unsubscribes first, so calling with true more than once leaves a single subscription,
        /// and calling with false removes it.
        /// </summary>
        protected virtual void InitListeners(bool isAdd)
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventListener;

            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventListener;
            }
        }

        /// <summary>
        /// Empty by default. Subclasses switch on eventName.
        /// </summary>
        protected virtual void OnExternalEventListener(string eventName, object eventData)
        {

        }
    }
}
