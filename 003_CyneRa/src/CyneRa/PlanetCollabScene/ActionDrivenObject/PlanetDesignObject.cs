/*
 * A planet design object driven by a queue of named states. InitObject stores the design info and
 * the external notifier and blackboard, copies them onto the local blackboard, and enters
 * PlanetDesignObject_Init. From there InitAddAndLoadingProcess or InitLoadingProcess queue a
 * loading sequence, and from PlanetDesignObject_Display InitRemoveAndDisposingProcess queues
 * removal. States read their inputs from the local blackboard, and the object forwards a disposal
 * event to the external notifier. SyncPlanetDesignData tweens the transform toward updated data,
 * and SubmitChangesToServer raises the current transform as a local event.
 */
using System.Collections.Generic;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using CyneRa.Common;
using CyneRa.Common.DataModels;
using CyneRa.Legacy;
using Obvious.Soap;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject : CustomStateQueueGeneric
    {
        /// <summary>
        /// Static, so a single dictionary is shared by all instances.
        /// </summary>
        public static Dictionary<string, float> VisibleDesignObjects { get; set; } = new Dictionary<string, float>(); 
        
        [Header("Base Components")]
        [SerializeField] protected DataBlackboard _externalDataBlackboard;
        [Header("Planet Design Settings")]
        [SerializeField] private Ease _tweenTransformEaseType = Ease.InOutBack;
        [SerializeField] private float _tweenTransformDuration = 1.5f;
        [Header("Planet Design Runtime Datas")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private PlanetDesignObject_Base _currentDesignObjectState;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private PlanetDesignInfo _planetDesignInfo = default;
        
        public PlanetDesignInfo PlanetDesignInfo => _planetDesignInfo;
        /// <summary>
        /// Read from the local blackboard key "DataKey_DesignInfo". Returns null when the key is
        /// absent or holds another type.
        /// </summary>
        public DesignInfo DesignInfo
        {
            get
            {
                if (!this._localDataBlackBoard.TryGetData("DataKey_DesignInfo", out var data)) return null;
                return data as DesignInfo;
            }
        }
        
        /// <summary>
        /// Kept so a new sync can kill tweens that are still running before it starts its own.
        /// </summary>
        private Tween _cachedTweenPosition;
        private Tween _cachedTweenRotation;
        private Tween _cachedTweenScale;


        private void Awake()
        {
            // If state setup fails, listeners are not registered here.
            if (!InitStates())
            {
                Debug.Log("<color=blue>[PlanetDesignObject]:</color> <color=red>states initialization failed...</color>");
                return;
            }
            Debug.Log("<color=blue>[PlanetDesignObject]:</color> <color=green>states initialization success...</color>");
            InitListeners(true);
        }

        private void OnDestroy()
        {
            InitListeners(false);
            this.CleanUpBlackBoard();
        }

        public override void ChangeState(CustomEventStateGeneric nextState, object exitData, object enterData, bool isParentNotChange = false)
        {
            base.ChangeState(nextState, exitData, enterData, isParentNotChange);
            this._currentDesignObjectState = this.CurrentState as PlanetDesignObject_Base;
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            base.OnEventNotified(eventName, eventData);
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            {
                if (eventName == "Event_OnPlanetObjectDisposed")
                {
                    _externalEventNotifier.NotifyEvent("Event_OnPlanetObjectDisposed", this);
                }
            }
        }
        
        /// <summary>
        /// These are the keys that PlanetDesignObject_Base.ParseExternalComponents reads back when
        /// a state needs its inputs.
        /// </summary>
        private void SyncInitializeDataToLocalBlackboard()
        {
            this._localDataBlackBoard.TryAddData("DataKey_ObjectRoot", base.gameObject);
            this._localDataBlackBoard.TryAddData("DataKey_PlanetDesignInfo", this._planetDesignInfo);
            this._localDataBlackBoard.TryAddData("DataKey_ExternalEventNotifier", this._externalEventNotifier);
            this._localDataBlackBoard.TryAddData("DataKey_ExternalDataBlackboard", this._externalDataBlackboard);
        }
        
        public void InitObject(PlanetDesignInfo planetDesignInfo, EventNotifier externalNotifier, DataBlackboard externalBlackboard)
        {
            this._planetDesignInfo = planetDesignInfo;
            this._externalEventNotifier = externalNotifier;
            this._externalDataBlackboard = externalBlackboard;
            this.InitListeners(true);
            // The blackboard is filled before the Init state is entered, so that state can already
            // read these keys.
            this.SyncInitializeDataToLocalBlackboard();
            this.ChangeState(_runtimeStateDictionary["PlanetDesignObject_Init"], null, null);
        }
        
        public void SubmitChangesToServer()
        {
            // The tuple carries the UID, the numeric ID, the design ID and the current world
            // position, rotation and local scale. int.Parse throws FormatException if
            // planetDesignId is not a whole number.
            this._localEventNotifier.NotifyEvent("Event_TrySubmitPlanetObjectDataChangesToServer", (this._planetDesignInfo.planetDesignUID, int.Parse(this._planetDesignInfo.planetDesignId),_planetDesignInfo.designId, transform.position, transform.rotation, transform.localScale));
        }

        public void SyncPlanetDesignData(PlanetDesignInfo planetDesignInfo, bool forceSyncTransform = false, bool instantSnap = false)
        {
            this._planetDesignInfo = planetDesignInfo;
            // Without forceSyncTransform only the stored data changes and the object stays where
            // it is.
            if (!forceSyncTransform) return;
            // Earlier tweens are killed so two animations do not drive the same transform at once.
            if (_cachedTweenPosition != null) _cachedTweenPosition.Kill();
            if(_cachedTweenRotation != null) _cachedTweenRotation.Kill();
            if(_cachedTweenScale != null) _cachedTweenScale.Kill();
            
            // Each channel tweens over _tweenTransformDuration (1.5 s by default) with the
            // configured easing.
            this._cachedTweenPosition = transform.DOMove(this._planetDesignInfo.Position, this._tweenTransformDuration).SetEase(this._tweenTransformEaseType);
            this._cachedTweenRotation = transform.DORotateQuaternion(this._planetDesignInfo.rotation, this._tweenTransformDuration).SetEase(this._tweenTransformEaseType);
            this._cachedTweenScale = transform.DOScale(this._planetDesignInfo.scale, this._tweenTransformDuration).SetEase(this._tweenTransformEaseType);
        }
        
        [ContextMenu("Add and Load")]
        public void InitAddAndLoadingProcess()
        {
            // Starts only from PlanetDesignObject_Init, with a design info whose designId and
            // planetDesignUID are both non-empty. Otherwise the call does nothing.
            if (this.CurrentState is not PlanetDesignObject_Init) return;
            if (_planetDesignInfo == null) return;
            if (string.IsNullOrEmpty(_planetDesignInfo.designId) || string.IsNullOrEmpty(_planetDesignInfo.planetDesignUID)) return;
            // The queue lists the whole add-and-load sequence in order, and its first entry is
            // also entered directly below.
            this._runtimeStateQueue.Clear();
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_ValidateComplexity"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_RequestAdd"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_Load"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_ConstraintSize"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_SnapPosition"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_SubmitChangeToServer"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_Display"]);
            this.ChangeState(this._runtimeStateDictionary["PlanetDesignObject_ValidateComplexity"], null, null);
        }
        [ContextMenu("Load")]
        public void InitLoadingProcess()
        {
            if (this.CurrentState is not PlanetDesignObject_Init) return;
            if (_planetDesignInfo == null) return;
            if (string.IsNullOrEmpty(_planetDesignInfo.designId) || string.IsNullOrEmpty(_planetDesignInfo.planetDesignUID)) return;
            // This is a shorter sequence of load, constrain size and display. It has no complexity
            // check, add request, snapping or server submit.
            this._runtimeStateQueue.Clear();
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_Load"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_ConstraintSize"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_Display"]);
            this.ChangeState(this._runtimeStateDictionary["PlanetDesignObject_Load"], null, null);
        }
        [ContextMenu("Remove and Dispose")]
        public void InitRemoveAndDisposingProcess()
        {
            // Removal starts only from the Display state and follows the same design info checks
            // as loading.
            if (this.CurrentState is not PlanetDesignObject_Display) return;
            if (_planetDesignInfo == null) return;
            if (string.IsNullOrEmpty(_planetDesignInfo.designId) || string.IsNullOrEmpty(_planetDesignInfo.planetDesignUID)) return;
            this._runtimeStateQueue.Clear();
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_RequestRemove"]);
            this._runtimeStateQueue.Add(this._runtimeStateDictionary["PlanetDesignObject_Dispose"]);
            // false is handed to the RequestRemove state as its enter data.
            this.ChangeState(this._runtimeStateDictionary["PlanetDesignObject_RequestRemove"], null, false);
        }
        [ContextMenu("Dispose")]
        public void AutoDispose(bool instant)
        {
            // There is no state check here. Clearing the queue and entering Dispose directly cuts
            // short any running sequence, and instant is passed to Dispose as enter data.
            if (_planetDesignInfo == null) return;
            if (string.IsNullOrEmpty(_planetDesignInfo.designId) || string.IsNullOrEmpty(_planetDesignInfo.planetDesignUID)) return;
            this._runtimeStateQueue.Clear();
            this.ChangeState(this._runtimeStateDictionary["PlanetDesignObject_Dispose"], null, instant);
        }

        public void SetVisibleStatus(LODRuntimeDisplayState toState)
        {
            // If any piece is missing (no LOD object on the blackboard, a value of another type,
            // or no DesignDisplayLOD_Runtime in its children), the call returns without change.
            if (!this._localDataBlackBoard.TryGetData("DataKey_LODObject", out var data)) return;
            var lodObject = data as GameObject;
            if (lodObject == null) return;
            var lodRuntime = lodObject.GetComponentInChildren<DesignDisplayLOD_Runtime>();
            if (lodRuntime == null) return;
            lodRuntime.ForceDisplayState = toState;
        }
    }
}
