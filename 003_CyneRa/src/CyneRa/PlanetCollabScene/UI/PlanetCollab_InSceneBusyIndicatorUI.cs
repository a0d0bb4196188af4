/*
 * Shows a world-space busy indicator that pops in with a scale tween, turns toward a camera every
 * frame and can close itself after a delay. SetData must run first: it accepts a two-element tuple
 * of an InSceneUIRequest carrying InSceneBusyIndicatorInfo and a Camera, and stores the camera
 * used by LateUpdate. Start subscribes to the tweener's forward-finish event and shows the
 * indicator; each time that tween finishes, the shaker plays and a coroutine counts frame time up
 * to _autoCloseDelayTime before hiding through the same tweener. HideUI cancels any running
 * countdown before hiding.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.FishNetModule.Common;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// Payload stored in the request's customData; its flags are ints, and isAutoClose is the only
    /// one read here, where nonzero means close automatically.
    /// </summary>
    [System.Serializable]
    public class InSceneBusyIndicatorInfo
    {
        public int networkId;
        public int emoteIndex;
        public int isAutoClose;
        public int isShowOrHide;
    }
    public class PlanetCollab_InSceneBusyIndicatorUI : MonoBehaviour, PlanetCollab_ISceneUI
    {
        [Header("Components")]
        [SerializeField] private MMScaleShaker _scaleShaker;
        [SerializeField] private GameObjectScaleTweener _tweener;
        [SerializeField] private DataBlackboard _externalDataBlackboard;

        [SerializeField] private Transform _backgroundImage;
        [SerializeField, InspectorReadOnly] private Camera _trackingCamera;
        [SerializeField] private bool _autoFaceCamera = true;
        [SerializeField] private bool _horizontalRotateOnly = true;
        [SerializeField] private bool _enableAutoClose = true;
        [SerializeField] private float _autoCloseDelayTime = 5f;

        [Header("Settings")]
        [SerializeField] private bool _enableLogs;
        [SerializeField, InspectorReadOnly] private FN_ClientNetworkObject _remotePlayerObject;
        [SerializeField, InspectorReadOnly] private InSceneBusyIndicatorInfo _busyIndicatoInfo;
        [SerializeField, InspectorReadOnly] private float _autoCloseTimer;

        private Coroutine _autoCloseCoroutine;

        public bool IsValid => this != null && gameObject != null;
        /// <summary>
        /// Null when this object has no transform or no parent, otherwise the parent GameObject.
        /// </summary>
        public GameObject TrackingParent => transform == null ? null :
            transform.parent == null ? null : transform.parent.gameObject;
        public bool IsSingleton => true;
        public string GetUIType => "PlanetCollab_InSceneBusyIndicatorUI";

        void Start()
        {
            _tweener.OnForwardTweenFinished -= HandleOnForwardTweenFinish;
            _tweener.OnForwardTweenFinished += HandleOnForwardTweenFinish;
            _tweener.ShowUI();
        }
        private void LateUpdate()
        {
            AutoFaceCamera();
        }

        public bool SetData(object data)
        {
            // Any payload that is not exactly a two-element tuple of request and camera is refused
            // with false, leaving the previous data in place.
            if (data is not ITuple { Length: 2 } tuple 
                || tuple[0] is not InSceneUIRequest inSceneUIRequest 
                || tuple[1] is not Camera camera) return false;
            if (inSceneUIRequest.customData is not InSceneBusyIndicatorInfo inSceneBusyIndicatorInfo) return false;
            if (camera == null) return false;
            _busyIndicatoInfo = inSceneBusyIndicatorInfo;
            _trackingCamera = camera;
            // A nonzero isAutoClose turns auto-close on and zero turns it off, overriding whatever
            // the Inspector set.
            _enableAutoClose = _busyIndicatoInfo.isAutoClose == 0 ? false : true;
            return true;
        }

        private void AutoFaceCamera()
        {
            if (!_autoFaceCamera) return; 
            // LookRotation points the forward axis at the camera; the next step keeps yaw only, or
            // yaw and pitch, so the indicator never rolls.
            Vector3 directionToCamera = (_trackingCamera.transform.position - transform.position).normalized;
            transform.rotation = Quaternion.LookRotation(directionToCamera);
            if (_horizontalRotateOnly)
                transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
            else
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0f);
            if (_backgroundImage != null)
            {
                // Half the camera's height above the indicator, clamped to [-0.2, 0]: a camera 1
                // above gives 0.5, clamped to 0; 0.3 below gives -0.15; 1 below gives -0.5,
                // clamped to -0.2.
                var zOffSet = Mathf.Clamp((_trackingCamera.transform.position.y - transform.position.y) * 0.5f, -0.2f, 0f);
                Vector3 localPosition = _backgroundImage.localPosition;
                localPosition.z = zOffSet;
                _backgroundImage.localPosition = localPosition;
            }
        }
        /// <summary>
        /// Stopping the old coroutine and zeroing the timer means a new countdown always waits the
        /// full delay from zero.
        /// </summary>
        private void ResetAutoCloseTimer()
        {
            if (_autoCloseCoroutine != null)
            {
                StopCoroutine(_autoCloseCoroutine);
                _autoCloseCoroutine = null;
            }
            _autoCloseTimer = 0f;
        }

        private bool CanAutoClose()
        {
            return _enableAutoClose && IsValid && IsSingleton;
        }

        private void StartAutoCloseTimer()
        {
            if (!CanAutoClose()) return;
            _autoCloseCoroutine = StartCoroutine(WaitUntilAutoClose(_autoCloseDelayTime));
        }

        /// <summary>
        /// Skips one frame, then adds deltaTime each frame until the total reaches delayTime; at 60
        /// fps a delay of 5 takes about 300 frames. If the component becomes invalid first it exits
        /// without hiding.
        /// </summary>
        private IEnumerator WaitUntilAutoClose(float delayTime)
        {
            yield return null;
            while (true)
            {
                if (!IsValid) yield break;
                _autoCloseTimer+=Time.deltaTime;
                if (_autoCloseTimer >= delayTime) break;
                yield return null;
            }
            _tweener.HideUI();
        }

        /// <summary>
        /// Runs after every forward tween, so each show restarts the countdown from zero instead of
        /// carrying over an earlier one.
        /// </summary>
        private void HandleOnForwardTweenFinish(GameObjectScaleTweener targetTweener)
        {
            _scaleShaker.Play();
            ResetAutoCloseTimer();
            StartAutoCloseTimer();
        }

        public void HideUI(bool instant)
        {
            ResetAutoCloseTimer();
            _tweener.HideUI();
        }
    }
}
