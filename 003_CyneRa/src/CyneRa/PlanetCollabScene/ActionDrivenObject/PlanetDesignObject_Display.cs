/*
 * Runs the displayed stage of a planet design object's state machine. On entry it reads the root
 * and LOD objects from the local blackboard, subscribes to the external notifier, and then either
 * plays a spawn animation or moves the LOD hierarchy straight onto the display layer. Each Execute
 * tick competes for a slot in the static PlanetDesignObject.VisibleDesignObjects table, which is
 * keyed by design UID, holds squared distance to the local player, and has a size cap derived from
 * device memory. It also relays design-change submissions and social query replies between the
 * notifiers. Exit and Dispose unsubscribe it, and Dispose also frees its visibility slot.
 */
using CyneRa.Common;
using DG.Tweening;
using Custom.Editor;
using CyneRa.Common.DataModels;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.PlanetParticleSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using CyneRa.PlanetCollabScene.DataCaching;
using CyneRa.PlanetCollabScene.AudioSystem;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_Display : PlanetDesignObject_Base
    {
        #region Unity Defined

        public const string StateName = "PlanetDesignObject_Display";
        
        [Header("Runtime")]
        [InspectorReadOnly, SerializeField]
        protected GameObject _lodObject;
        [InspectorReadOnly, SerializeField]
        DesignDisplayLOD_Runtime _lodRuntime;
        [InspectorReadOnly, SerializeField]
        GameObject _parentRootObject;
        [InspectorReadOnly, SerializeField]
        GameObject _localPlayerObject;

        [Header("Settings")]
        [SerializeField]
        LayerMask _displayLayer;
        [SerializeField]
        float _tweenScaleDuration = .5f;
        [Tooltip("Default is 5, this value will dynamically change based on hardware score and MemorySizeToIntSerializableDictionary")]
        [SerializeField]
        int _maximumAllowedVisibleDesigns = 5;
        [SerializeField]
        MemorySizeToIntSerializableDictionaryScriptable _memorySizeTable;

        [Header("Audio Event Emitter")]
        [SerializeField]
        PlanetCollab_AudioEventEmitter _designSpawnedEventEmitter;

        #endregion
        
        #region Plain Members

        /// <summary>
        /// Set from the blackboard's DataKey_IsRequestAdd flag; true selects the animated spawn
        /// path in Enter.
        /// </summary>
        bool _isNewAddedDesign;

        /// <summary>
        /// Handle to the running spawn tween coroutine, kept so that a restart or Dispose can stop
        /// it first.
        /// </summary>
        Coroutine _displayTweenCoroutine;

        #endregion
        
        #region Implementation

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            Debug.Log($"[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_Display</color>");
            base.Enter(dataObj);
            
            // Parsing must come before the branch below, because both paths use _lodObject, which
            // is only set here.
            ParseExternalComponents();
            InitExternalComponents(isAdd: true);

            // A freshly added design, or one whose blackboard still records VFX keys, gets the
            // animated spawn, which also disposes those leftover effects; any other design is
            // shown at once without animation.
            if (_isNewAddedDesign || _localDataBlackBoard.TryGetData("DataKey_ActiveVFXKeys", out _))
            {
                PlayDesignSpawnFX(target: _lodObject);
            }
            else
            {
                DisplayDesignObjectWithoutAnimation();
            }

            _externalEventNotifier.NotifyEvent("Event_OnPlanetObjectDisplayed", _planetDesignInfo.planetDesignUID);
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);
            // Re-evaluated every tick, so the visible set follows the player as they move.
            EvaluatePlayerVisibleCapacity();
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            
            // Only unsubscribes; this design's entry stays in VisibleDesignObjects until Dispose.
            InitExternalComponents(isAdd: false);
        }

        public override void Dispose()
        {
            base.Dispose();
            
            // The coroutine is stopped first so a pending spawn step cannot run against the
            // references cleared below.
            ResetTweenCoroutine();
            
            InitExternalComponents(isAdd: false);
            
            // Removing the UID frees one slot of the shared cap for other designs; the check
            // guards against the info already being null.
            if (_planetDesignInfo != null)
            {
                PlanetDesignObject.VisibleDesignObjects.Remove(_planetDesignInfo.planetDesignUID);
            }
            
            _externalEventNotifier = null;
            _externalDataBlackboard = null;
            _planetDesignInfo = null;
            _parentRootObject = null;
            _lodObject = null;
        }
        
        #endregion
        
        #region Utility

        protected override void ParseExternalComponents()
        {
            base.ParseExternalComponents();
            
            // If either required key is missing, the method returns early and leaves _lodObject,
            // _lodRuntime and the visible cap unchanged.
            if (!_localDataBlackBoard.TryGetData("DataKey_ObjectRoot", out object objectRoot))
            {
                Debug.LogError($"[PlanetDesignObject_Load]: unable to parse data | DataKey_ObjectRoot |");
                return;
            }
            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object lodObject))
            {
                Debug.LogError($"[PlanetDesignObject_Display]: unable to parse data | DataKey_LODObject |");
                return;
            }
            // A missing flag is treated as an existing design rather than a fresh add.
            if (!_localDataBlackBoard.TryGetData("DataKey_IsRequestAdd", out object isRequestAdd))
            {
                _isNewAddedDesign = false;
            }
            else
            {
                _isNewAddedDesign = (bool) isRequestAdd;
            }

            _lodObject = lodObject as GameObject;
            // The LOD runtime found under the LOD object is what the visibility logic drives
            // through ForceDisplayState.
            _lodRuntime = _lodObject.GetComponentInChildren<DesignDisplayLOD_Runtime>();
            _parentRootObject = objectRoot as GameObject;
            
            EvaluateMaximumVisibleDesignNumber();
        }

        void InitExternalComponents(bool isAdd)
        {
            // Removing the handler before adding it means repeated calls never register it twice,
            // and a call with isAdd false simply detaches it.
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            if (String.IsNullOrEmpty(eventName))
            {
                return;
            }

            // Only the submit event is handled here; every event name has already been passed to
            // the base handler above.
            switch (eventName)
            {
                case "Event_TrySubmitPlanetObjectDataChangesToServer":
                {
                    HandleTrySubmitDataChangesToServer(eventData);
                    break;
                }
            }
        }

        void OnExternalEventNotified(string eventName, object eventData)
        {
            if (String.IsNullOrEmpty(eventName))
            {
                return;
            }
            
            switch (eventName)
            {
                case "SocialQueryEvent_OnQueryReplied":
                {
                    HandleSocialQueryReply(eventData);
                    break;
                }
            }
        }

        void HandleSocialQueryReply(object eventData)
        {
            // Replies are expected as a (requestId, reply data) tuple; any other payload is
            // ignored without a log.
            if (!(eventData is ValueTuple<string, Dictionary<string, object>> data))
            {
                return;
            }

            // The request id is compared with this design's UID, so each design instance only
            // reacts to replies for itself.
            if (data.Item1 != _planetDesignInfo.planetDesignUID)
            {
                return;
            }
            
            HandleUserUpdateDesignActionReply(data.Item1, data.Item2);
        }

        void HandleUserUpdateDesignActionReply(string requestId, Dictionary<string, object> replyDatas)
        {
            // On a valid reply, an RPC tells every other client to refresh the design, and then
            // completion is reported as true; an invalid reply reports false and sends no RPC.
            if (PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
            {
                var designPayload = new PlanetRPC_ContentPayload
                {
                    targetMethod = "PlanetCollab_RPC_OnPlayerUpdateDesign"
                };
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_SendCustomRPC",(designPayload.ToSerializedValue(), RPCTargetType.All_ExcludeSender));
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_OnServerUpdateDesignComplete", (requestId, true));
            }
            else
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_OnServerUpdateDesignComplete", (requestId, false));
            }
        }

        void HandleTrySubmitDataChangesToServer(object eventData)
        {
            // Expects a six-element tuple of string, int, string, Vector3, Quaternion and Vector3;
            // any other shape is logged and dropped.
            if (eventData is not ValueTuple<string, int, string, Vector3, Quaternion, Vector3> designIndex)
            {
                Debug.LogError($"[PlanetDesignObject_Display]: invalid inputs, skipped...");
                return;
            }

            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetSummaryInfo", out object planetInfo))
            {
                Debug.LogError($"[PlanetDesignObject_Display]: current planet summary info not found...");
                return;
            }

            var planetSummaryInfo = planetInfo as PlanetSummaryInfo;

            // Forwards the tuple in its original order but inserts the current planet id as the
            // second element, giving seven values.
            _externalEventNotifier.NotifyEvent("PlanetCollab_Request_AddOrUpdatePlanetDesign",
                (designIndex.Item1, planetSummaryInfo.id, designIndex.Item2, designIndex.Item3, designIndex.Item4, designIndex.Item5, designIndex.Item6));
        }

        void PlayDesignSpawnFX(GameObject target)
        {
            ResetTweenCoroutine();

            // Only one spawn tween runs at a time; a new call cancels any earlier one that is
            // still running.
            _displayTweenCoroutine = StartCoroutine(PlayTweenEffectIEum(target));
        }

        /// <summary>
        /// The frame yields space out the steps. Old VFX are disposed and the target is collapsed
        /// to zero scale before its hierarchy joins the display layer, so it first appears at zero
        /// size and then bounces up to full scale.
        /// </summary>
        IEnumerator PlayTweenEffectIEum(GameObject target)
        {
            yield return null;
            
            CleanUpPreviousVFXs();
            
            target.transform.localScale = Vector3.zero;

            yield return null;
            
            // Applied to the LOD object's parent, the same target the no-animation path uses.
            DesignDisplayFSMHelper.SetNestedLayer(_lodObject.gameObject.transform.parent.gameObject, _displayLayer.value.ToLayer());
            
            yield return null;

            // The particle spawns at this component's own position; its request id is a fresh GUID
            // that is not kept afterwards.
            _externalEventNotifier.NotifyEvent("RequestToSpawnParticle", new ParticleGenerateRequest
            {
                requestId = Guid.NewGuid().ToString(),
                particleName = "ParticleName_LoadDesignComplete",
                position = new Vector3(transform.position.x, transform.position.y, transform.position.z),
                rotation = Quaternion.identity
            });
            // Scale grows from zero to one over _tweenScaleDuration seconds with a bounce ease,
            // which is 0.5 s by default.
            Sequence sequence = DOTween.Sequence();
            sequence
                .Append(target.transform.DOScale(Vector3.one, _tweenScaleDuration)
                    .SetEase(Ease.OutBounce));
            
            sequence.Play();
            
            // The spawn sound fires on the target, and then any spawning audio event name stored
            // on the blackboard is disposed through the same emitter.
            _designSpawnedEventEmitter.FireEvent(target.transform);
            if(_localDataBlackBoard.TryGetData("PlanetCollab_AudioEvent_DesignSpawning", out var audioEvent))
                _designSpawnedEventEmitter.DisposeEvent(audioEvent as string);
        }

        void ResetTweenCoroutine()
        {
            if (_displayTweenCoroutine == null)
            {
                return;
            }

            StopCoroutine(_displayTweenCoroutine);
            _displayTweenCoroutine = null;
        }

        void CleanUpPreviousVFXs()
        {
            // Keys are expected as a HashSet<string>; a missing, wrong-typed or empty set disposes
            // nothing.
            if (!_localDataBlackBoard.TryGetData("DataKey_ActiveVFXKeys", out object requestedKeysObj))
            {
                return;
            }

            var requestedKeys = requestedKeysObj as HashSet<string>;
            if (requestedKeys == null || requestedKeys.Count == 0)
            {
                return;
            }

            foreach (string usedVFXKey in requestedKeys)
            {
                _externalEventNotifier.NotifyEvent("DisposeParticleEffect",new CustomEventData(usedVFXKey));
            }
        }

        void DisplayDesignObjectWithoutAnimation()
        {
            DesignDisplayFSMHelper.SetNestedLayer(_lodObject.gameObject.transform.parent.gameObject, _displayLayer.value.ToLayer());
        }

        /// <summary>
        /// Caches the local player's GameObject from the external blackboard; if the player is
        /// absent, the field stays null and the lookup repeats on the next tick.
        /// </summary>
        void GetLocalPlayerRef()
        {
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_LocalPlayerController", out object result))
            {
                return;
            }

            var localPlayerController = result as PlanetPlayerController;
            _localPlayerObject = localPlayerController.gameObject;
        }

        /// <summary>
        /// Each call refreshes or claims this design's entry in the shared table. When the table is
        /// full, it evicts the farthest entry that is farther away than this design; if no entry is
        /// farther, this design is forced to be culled.
        /// </summary>
        void EvaluatePlayerVisibleCapacity()
        {
            Vector3 playerLocation = Vector3.zero;

            // On the tick that first finds the player, distance is still measured from the world
            // origin; the player's real position is used from the next call onward.
            if (_localPlayerObject == null)
            {
                GetLocalPlayerRef();
            }
            else
            {
                playerLocation = _localPlayerObject.transform.position;
            }
            
            // Detect distance from player
            float distanceFromPlayer = (playerLocation -_parentRootObject.transform.position).sqrMagnitude;
            
            // The design is already visible, so only its stored squared distance is refreshed and
            // any forced cull is lifted.
            if (PlanetDesignObject.VisibleDesignObjects.ContainsKey(_planetDesignInfo.planetDesignUID))
            {
                PlanetDesignObject.VisibleDesignObjects[_planetDesignInfo.planetDesignUID] = distanceFromPlayer;
                if (_lodRuntime.ForceDisplayState == LODRuntimeDisplayState.ForceToBeCulled)
                {
                    _lodRuntime.ForceDisplayState = LODRuntimeDisplayState.None;
                }
            }
            else
            {
                // Check first if current total visible designs is below _maximumAllowedVisibleDesigns
                if (PlanetDesignObject.VisibleDesignObjects.Count < _maximumAllowedVisibleDesigns)
                {
                    PlanetDesignObject.VisibleDesignObjects.Add(_planetDesignInfo.planetDesignUID, distanceFromPlayer);
                    if (_lodRuntime.ForceDisplayState == LODRuntimeDisplayState.ForceToBeCulled)
                    {
                        _lodRuntime.ForceDisplayState = LODRuntimeDisplayState.None;
                    }
                }
                else
                {
                    // Eviction search example: with its own distance 9 and entries A=4, B=16,
                    // C=25, A is skipped as closer, then B and then C become the candidate, so C
                    // is evicted. Entries at an equal distance count as closer, and among equally
                    // far candidates the last one iterated wins.
                    string targetObjectKey = string.Empty;
                    float givenBaseDistance = 0f;
                
                    // Iterate on visible design objects
                    List<string> items = new List<string>(PlanetDesignObject.VisibleDesignObjects.Keys);
                    // Loops over a copied list of keys rather than the live dictionary.
                    foreach (var item in items)
                    {
                        var distance = PlanetDesignObject.VisibleDesignObjects[item];

                        // Skip if current object is closer to target object (current going to display object)
                        if (distance <= distanceFromPlayer)
                        {
                            continue;
                        }
                        
                        // Evaluate all visible design objects to know who is the farthest of all
                        if (distance < givenBaseDistance)
                        {
                            continue;
                        }
                        
                        // Setup
                        givenBaseDistance = distance;
                        targetObjectKey = item;
                    }
                    
                    // An empty key means every visible entry is at least as close as this design.
                    if (string.IsNullOrEmpty(targetObjectKey))
                    {
                        // Cull this design object
                        // When the design result mesh is not loaded yet, don't cull
                        if (_lodRuntime.ForceDisplayState == LODRuntimeDisplayState.None)
                        {
                            _lodRuntime.ForceDisplayState = LODRuntimeDisplayState.ForceToBeCulled;
                        }
                    }
                    else
                    {
                        // The evicted design is not changed here; it competes again on its own
                        // next Execute.
                        PlanetDesignObject.VisibleDesignObjects.Remove(targetObjectKey);
                        PlanetDesignObject.VisibleDesignObjects.Add(_planetDesignInfo.planetDesignUID, distanceFromPlayer);
                        if (_lodRuntime.ForceDisplayState == LODRuntimeDisplayState.ForceToBeCulled)
                        {
                            _lodRuntime.ForceDisplayState = LODRuntimeDisplayState.None;
                        }
                    }
                }
            }
        }

        void EvaluateMaximumVisibleDesignNumber()
        {
            // The initial 1 is always replaced, because every enum value reaches either a case or
            // the default.
            int calculatedMaxDesign = 1;
            DeviceMemorySizeType memoryScore = PlanetCollabDataCachingHelper.GetDeviceMemoryScore(_memorySizeTable.MemorySizeToIntSerializableDictionary, _memorySizeTable.isDebugMode);
            // Devices up to 4GB get a flat 5. Larger tiers multiply the enum's integer value by 5,
            // 7, 10 or 15, so the cap depends on how DeviceMemorySizeType is numbered.
            switch (memoryScore)
            {
                case DeviceMemorySizeType.BelowOrEqual_1GB:
                case DeviceMemorySizeType.BelowOrEqual_2GB:
                case DeviceMemorySizeType.BelowOrEqual_4GB:
                    calculatedMaxDesign = 5;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_6GB:
                    calculatedMaxDesign = (int)memoryScore * 5;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_8GB:
                    calculatedMaxDesign = (int)memoryScore * 7;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_16GB:
                    calculatedMaxDesign = (int)memoryScore * 10;
                    break;
                case DeviceMemorySizeType.Above_16GB:
                default:
                    calculatedMaxDesign = (int)memoryScore * 15;
                    break;
            }

            _maximumAllowedVisibleDesigns = calculatedMaxDesign;
        }
        
        #endregion
    }
}
