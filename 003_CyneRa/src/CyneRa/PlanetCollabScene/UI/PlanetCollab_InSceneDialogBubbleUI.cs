/*
 * Shows an emote above a tracked object as a camera-facing bubble that pops in, shakes and later
 * hides itself. SetData stores the bubble info and a camera from a (request, camera) tuple, and
 * Start subscribes to the tweener and starts the show tween. When that tween finishes, the shaker
 * plays, the emote object for the stored index is activated, and a coroutine counts elapsed time
 * until it starts the hide tween. LateUpdate turns the bubble toward the stored camera every
 * frame, so that camera has to be set while auto-facing is on.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using Custom.Tool;
using CyneRa.FishNetModule.Common;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_InSceneDialogBubbleUI : MonoBehaviour, PlanetCollab_ISceneUI
    {
        [Header("Components")]
        [SerializeField] private MMScaleShaker _scaleShaker;
        [SerializeField] private GameObjectScaleTweener _tweener;
        [SerializeField] private DataBlackboard _externalDataBlackboard;
        [SerializeField] private Transform _backgroundImage;

        [InspectorReadOnly]
        [SerializeField]
        private Camera _trackingCamera;

        [SerializeField]
        private bool _autoFaceCamera = true;

        [SerializeField]
        private bool _horizontalRotateOnly = true;

        [SerializeField]
        private bool _enableAutoClose = true;

        /// <summary>
        /// Seconds from the end of the show tween to the automatic hide. RefreshLocalUI overwrites
        /// it with 0 when no emote can be shown, and that 0 stays for later runs.
        /// </summary>
        [SerializeField]
        private float _autoCloseDelayTime = 5f;

        [Header("Settings")]
        [SerializeField]
        private bool _enableLogs = false;

        /// <summary>
        /// Maps an emote index to the child object activated for it. An index missing from the map
        /// makes the bubble close almost at once.
        /// </summary>
        [SerializeField]
        private IntToGameobjectSerializableDictionary _emoteDict = new IntToGameobjectSerializableDictionary();

        [InspectorReadOnly]
        [SerializeField]
        private FN_ClientNetworkObject _remotePlayerObject;

        [InspectorReadOnly]
        [SerializeField]
        private InSceneDialogBubbleInfo _dialogEmoteInfo;

        /// <summary>
        /// Elapsed seconds of the current auto-close countdown, shown read-only in the inspector.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private float _autoCloseTimer = 0;

        //data caches
        private Coroutine _autoCloseCoroutine;
        
        public bool IsValid
        {
            get
            {
                // Unity's overloaded null check makes a destroyed bubble report false instead of
                // throwing.
                return this != null && this.gameObject != null;
            }
        }

        /// <summary>
        /// Parent GameObject of the bubble, or null when it has no parent.
        /// </summary>
        public GameObject TrackingParent => this.transform == null ? null : this.transform.parent == null ? null : this.transform.parent.gameObject;

        public bool IsSingleton => true;
        
        public string GetUIType => nameof(PlanetCollab_InSceneDialogBubbleUI);

        private void Start()
        {
            // Removing before adding keeps a single subscription.
            this._tweener.OnForwardTweenFinished -= this.HandleOnForwardTweenFinish;
            this._tweener.OnForwardTweenFinished += this.HandleOnForwardTweenFinish;
            
            this._tweener.ShowUI();
        }

        private void LateUpdate()
        {
            this.AutoFaceCamera();
        }

        public bool SetData(object data)
        {
            if (data == null)
            {
                return false;
            }

            // Only a two-item (InSceneUIRequest, Camera) tuple is accepted. Any other shape
            // returns false.
            if (data is not ITuple tuple || tuple.Length != 2 || tuple[0] is not InSceneUIRequest sceneUIRequest
                || tuple[1] is not Camera candidateTrackingObject)
            {
                return false;
            }

            if (sceneUIRequest.targetObject == null)
            {
                return false;
            }
            
            // The request's custom payload must be dialog bubble info. Otherwise nothing is stored
            // and setup fails.
            if (sceneUIRequest.customData is not InSceneDialogBubbleInfo dialogBubbleInfo)
            {
                return false;
            }

            this._dialogEmoteInfo = dialogBubbleInfo;
            
            this._trackingCamera = candidateTrackingObject;
            
            return true;
        }
        
        private void AutoFaceCamera()
        {
            if (this._autoFaceCamera == false)
            {
                return;
            }

            var dir = (this._trackingCamera.transform.position - this.transform.position).normalized;
            this.transform.rotation = Quaternion.LookRotation(dir);

            // Horizontal-only keeps just the yaw so the bubble stays upright. Otherwise only roll
            // is removed.
            if (this._horizontalRotateOnly)
            {
                this.transform.localEulerAngles = new Vector3(0,this.transform.localEulerAngles.y,0);
            }
            else
            {
                this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, this.transform.localEulerAngles.y,0);
            }
            
            if (this._backgroundImage != null)
            {
                // The background moves along local z by half the camera's height difference,
                // clamped to [-0.2, 0]. A camera 0.3 below gives -0.15, one 1 below gives -0.2,
                // and any camera above gives 0.
                var localPos = this._trackingCamera.transform.position.y - this.transform.position.y;
                var maxPos = 0;
                var minPos = -0.2f;
                var clampPos = Mathf.Clamp(localPos * 0.5f, minPos, maxPos);

                var backgroundPos = this._backgroundImage.localPosition;
                backgroundPos.z = clampPos;
                this._backgroundImage.localPosition = backgroundPos;
            }
        }

        private void RefreshLocalUI()
        {
            bool shouldClosePreview = false;
            
            // Any missing piece (no info, a null or empty map, or an unknown index) counts as
            // nothing to show.
            if (this._dialogEmoteInfo == null)
            {
                shouldClosePreview = true;
            }
            else if (this._emoteDict == null)
            {
                shouldClosePreview = true;
            }
            else if (this._emoteDict.Count == 0)
            {
                shouldClosePreview = true;
            }
            else if (this._emoteDict.ContainsKey(this._dialogEmoteInfo.emoteIndex) == false)
            {
                shouldClosePreview = true;
            }

            if (shouldClosePreview)
            {
                // A zero delay makes the countdown that starts right after this call hide the
                // bubble on its first counted frame.
                this._autoCloseDelayTime = 0;
                return;
            }
            
            // Only the matching emote is activated. Other entries keep whatever active state they
            // already have.
            this._emoteDict[this._dialogEmoteInfo.emoteIndex].SetActive(true);
        }

        private void ResetAutoCloseTimer()
        {
            if (this._autoCloseCoroutine == null)
            {
                return;
            }
            
            this.StopCoroutine(this._autoCloseCoroutine);
            this._autoCloseCoroutine = null;
        }

        private void StartAutoCloseTimer()
        {
            // With auto-close off, the bubble stays shown until something calls HideUI.
            if (this._enableAutoClose == false)
            {
                return;
            }
            
            this._autoCloseTimer = 0;
            // The handle is kept so ResetAutoCloseTimer can cancel this countdown.
            this._autoCloseCoroutine = this.StartCoroutine(this.WaitUntilAutoClose(this._autoCloseDelayTime));
        }

        private IEnumerator WaitUntilAutoClose(float delayTime)
        {
            // The first yield skips the frame the countdown starts in. At 60 fps a 5 s delay
            // therefore ends after about 300 counted frames.
            yield return null;
            
            while (true)
            {
                // _autoCloseTimer is reset when the timer starts, so each run counts from zero.
                this._autoCloseTimer += Time.deltaTime;
                
                if (this._autoCloseTimer >= delayTime)
                {
                    break;
                }
            
                yield return null;
            }

            this._tweener.HideUI();
        }

        private void HandleOnForwardTweenFinish(GameObjectScaleTweener targetTweener)
        {
            this._scaleShaker.Play();
            
            // RefreshLocalUI runs before the timer starts because it may zero the delay that
            // StartAutoCloseTimer passes on.
            this.RefreshLocalUI();
            
            // Stopping any running countdown first means a repeated forward tween restarts the
            // delay instead of running two countdowns.
            this.ResetAutoCloseTimer();
            this.StartAutoCloseTimer();
        }

        public void HideUI(bool instant)
        {
            // Cancels the pending countdown so it cannot start the hide tween a second time.
            this.ResetAutoCloseTimer();
            this._tweener.HideUI();
        }
    }
}
