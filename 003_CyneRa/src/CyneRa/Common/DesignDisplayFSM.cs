using System;
using System.Collections;
using Custom.Editor;
using Custom.Tool;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Displays one design through its queued states (preload, mesh merge, LOD) and tears it down
    /// through the dispose state. The states share the run's data on the local blackboard and
    /// report through the local event notifier.
    /// </summary>
    public class DesignDisplayFSM : CustomStateQueueGeneric
    {
        [Header("Components")]
        [Tooltip("Parent of the design's shapes; created under this object when not set.")]
        [SerializeField] private Transform _designRoot;
        [SerializeField] private Camera _targetCamera;

        [Header("Runtime")]
        [InspectorReadOnly, SerializeField] private string _designId;
        [InspectorReadOnly, SerializeField] private string _requestId;
        [InspectorReadOnly, SerializeField] private DesignDisplayFSMSettings _settings;

        private Coroutine _fillCanvasCoroutine;
        private bool _isCanvasFilled;

        public string DesignId => _designId;
        public string RequestId => _requestId;

        /// <summary>Raised with the LOD object once the standalone LOD has been built.</summary>
        public Action<DesignDisplayFSM, GameObject> OnStandaloneLODCreated;
        /// <summary>Raised with the combined root once the design's meshes have been merged.</summary>
        public Action<DesignDisplayFSM, Transform> OnMeshMergeCompleted;
        /// <summary>Raised when a state of the run fails.</summary>
        public Action<DesignDisplayFSM> OnThrowError;
        /// <summary>Raised when the dispose state has been left.</summary>
        public Action<DesignDisplayFSM> OnDisposed;

        protected virtual void Awake()
        {
            if (!InitStates())
            {
                Debug.LogError("[DesignDisplayFSM]: InitStates failed...");
                return;
            }

            InitListeners(true);
            ChangeToDefaultState();
        }

        protected virtual void OnDestroy()
        {
            if (_localEventNotifier != null)
            {
                InitListeners(false);
            }
            CleanUpBlackBoard();
        }

        /// <summary>
        /// Starts a run: the blackboard is refilled and the first queued state (preload) entered.
        /// </summary>
        public void LoadDesign(string requestId, string designId, DesignDisplayFSMSettings settings)
        {
            if (string.IsNullOrEmpty(designId) || _runtimeStateQueue.Count == 0)
            {
                Debug.LogError("[DesignDisplayFSM]: no design id or no states to run...");
                OnThrowError?.Invoke(this);
                return;
            }

            _requestId = requestId;
            _designId = designId;
            _settings = settings ?? new DesignDisplayFSMSettings();

            if (_designRoot == null)
            {
                _designRoot = new GameObject("DesignRoot").transform;
                _designRoot.SetParent(transform, false);
            }
            _designRoot.gameObject.SetActive(true);

            CleanUpBlackBoard();
            StopFillCanvas();
            _localDataBlackBoard.TryAddData(DesignDisplayFSMConstants.DesignDisplayFSM_DesignId, _designId);
            _localDataBlackBoard.TryAddData(DesignDisplayFSMConstants.DesignDisplayFSM_Settings, _settings);
            _localDataBlackBoard.TryAddData(DesignDisplayFSMConstants.DesignDisplayFSM_Root, transform);
            _localDataBlackBoard.TryAddData(DesignDisplayFSMConstants.DesignDisplayFSM_DesignRoot, _designRoot);
            _localDataBlackBoard.TryAddData(DesignDisplayFSMConstants.DesignDisplayFSM_TargetCamera, _targetCamera);

            ChangeState(_runtimeStateQueue[0], null, null);
        }

        /// <summary>What the run keeps on its local blackboard under the key, or null.</summary>
        public object GetDataFromBlackboard(string key)
        {
            if (_localDataBlackBoard == null || string.IsNullOrEmpty(key)) return null;
            return _localDataBlackBoard.TryGetData(key, out var data) ? data : null;
        }

        /// <summary>
        /// Tears the current design down through the dispose state, which returns to idle.
        /// </summary>
        public void UnloadDesign()
        {
            if (!_runtimeStateDictionary.ContainsKey(DesignDisplayState_Dispose.StateName))
            {
                return;
            }

            var disposeState = _runtimeStateDictionary[DesignDisplayState_Dispose.StateName];
            if (CurrentState == disposeState)
            {
                return;
            }

            StopFillCanvas();

            ChangeState(disposeState, null, null);
        }

        private void ChangeToDefaultState()
        {
            if (_defaultStateTemplate != null && _runtimeStateDictionary.ContainsKey(_defaultStateTemplate.GetStateName))
            {
                ChangeState(_runtimeStateDictionary[_defaultStateTemplate.GetStateName], null, null);
            }
        }

        private IEnumerator FillCanvasThenComplete(Custom.Tool.CustomEventStateGeneric preloadState)
        {
            var canvas = GetDataFromBlackboard(DesignDisplayFSMConstants.DesignDisplayFSM_ShapeCanvas) as Legacy.ShapeCanvas;
            var design = GetDataFromBlackboard(DesignDisplayFSMConstants.DesignDisplayFSM_DesignInfo) as Legacy.DesignInfo;
            // (Without forceRegenerate the combiner reuses its earlier result and needs no shapes.)
            if (canvas != null && design != null && _settings.forceRegenerate)
            {
                // Kept for the dispose state, which puts the design back as it was before the canvas used it.
                _localDataBlackBoard.TryAddData(DesignDisplayFSMConstants.DesignDisplayFSM_SerializedDesignInfo, design.Serialize());
                yield return canvas.FillCanvasAndGoToEditor(_designRoot.gameObject, gameObject, false, design, _settings.enableCollision);
            }

            _fillCanvasCoroutine = null;
            if (CurrentState != preloadState)
            {
                yield break;
            }

            _isCanvasFilled = true;
            _localEventNotifier.NotifyEvent(OnStateComplete, canvas != null && design != null);
        }

        /// <summary>The server's reply about the canvas's missing meshes (sent here as the fetch's caller): each mesh's data is fetched into the canvas.</summary>
        public void HandleReplies(System.Collections.Generic.Dictionary<string, object> aData)
        {
            var canvas = GetDataFromBlackboard(DesignDisplayFSMConstants.DesignDisplayFSM_ShapeCanvas) as Legacy.ShapeCanvas;
            if ((string)aData["request_type"] != "GetMissingMeshes" || canvas == null || !aData.ContainsKey("meshes")) return;
            foreach (var mesh in (System.Collections.Generic.Dictionary<string, object>[])aData["meshes"])
                Legacy.SocialManager.Instance.GetFile((string)mesh["MeshUID"], (string)mesh["data_url"], "", false, false, false, false, canvas);
        }

        private void StopFillCanvas()
        {
            if (_fillCanvasCoroutine != null)
            {
                StopCoroutine(_fillCanvasCoroutine);
                _fillCanvasCoroutine = null;
            }
            _isCanvasFilled = false;
        }

        protected override void OnEventNotified(string eventName, object eventData)
        {
            if (eventName == OnStateComplete && eventData is bool isSuccess)
            {
                // The preload leaves the design on the canvas; its shapes are built under the design root
                // (missing meshes fetched first) before the queue goes on to the mesh combiner.
                if (isSuccess && !_isCanvasFilled && CurrentState is DesignDisplayState_Preload)
                {
                    if (_fillCanvasCoroutine == null) _fillCanvasCoroutine = StartCoroutine(FillCanvasThenComplete(CurrentState));
                    return;
                }
                bool wasLastQueuedState = isSuccess && CurrentState != null && GetNextRuntimeState() == null
                                          && _runtimeStateQueue.Contains(CurrentState);
                base.OnEventNotified(eventName, eventData);

                if (!isSuccess)
                {
                    OnThrowError?.Invoke(this);
                }
                else if (wasLastQueuedState)
                {
                    _settings?.onSequenceCompleteAction?.Invoke();
                }
                return;
            }

            base.OnEventNotified(eventName, eventData);

            switch (eventName)
            {
                case DesignDisplayFSMConstants.DesignDisplayFSMEvent_OnStandaloneLODCreated:
                    OnStandaloneLODCreated?.Invoke(this, eventData as GameObject);
                    break;
                case DesignDisplayFSMConstants.DesignDisplayFSMEvent_OnMeshMergeCompleted:
                    OnMeshMergeCompleted?.Invoke(this, eventData as Transform);
                    break;
                case DesignDisplayFSMConstants.DesignDisplayFSMEvent_ErrorThrown:
                    OnThrowError?.Invoke(this);
                    break;
                case DesignDisplayFSMConstants.DesignDisplayFSMEvent_OnDisposed:
                    OnDisposed?.Invoke(this);
                    break;
            }
        }
    }
}
