/*
 * Runs a view-cube widget by listening to a ColliderListener for pointer down, up and drag and
 * turning them into a small press, drag and release state machine. A press becomes Dragging once
 * held for the drag trigger time, and a release after either a press or a drag resets the state to
 * None. Each physics step also copies a follow camera's local pose onto the camera that renders
 * the cube. The latest PointerEventData, a static IsInteracting flag and a single static Instance
 * are exposed to other code.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Custom.Tool
{
    public class CustomViewCubeManager : MonoBehaviour
    {
        public static CustomViewCubeManager Instance;

        [Header("Settings")]
        [SerializeField] protected float _dragTriggerTime = 0.3f;
        [SerializeField] protected float _lerpTime = 0.5f;

        [Header("Internal Components")]
        [SerializeField] protected Camera _viewCubeFollowCamera;
        [SerializeField] protected Camera _viewCubeVisualCamera;
        [SerializeField] protected Transform _viewCubeVisualRoot;
        [SerializeField] protected ColliderListener _colliderListener;

        protected float _dragTriggerTimer = 0;
        protected ViewCubePointerStatusType _userActionStatus;
        protected ViewCubePointerStatusType _lastActionStatus;
        public PointerEventData UserActionPointerData { get; protected set; }

        /// <summary>
        /// Each assignment pushes the previous value into LastActionStatus, even when the new value
        /// equals the old one; HandleDraggingAndReset reads this history.
        /// </summary>
        public ViewCubePointerStatusType UserActionStatus
            { get => this._userActionStatus; set
            {
                LastActionStatus = this._userActionStatus;
                this._userActionStatus = value;
            }
        }
        public ViewCubePointerStatusType LastActionStatus { get => this._lastActionStatus; set => this._lastActionStatus = value; }

        public static bool IsInteracting { get; private set; }

        protected void Awake()
        {
            // Destroy(this) removes only this component, leaving its GameObject and other
            // components in place.
            if (Instance != null)
            {
                Destroy(this);

                return;
            }

            Instance = this;
        }

        protected void Start()
        {
            InitComponents();
        }

        /// <summary>
        /// Order matters: the status can turn into Dragging before the release check reads
        /// LastActionStatus in the same step.
        /// </summary>
        protected void FixedUpdate()
        {
            HandleUserActionStatus();
            HandleDraggingAndReset();
            SyncCameraViewToViewCube();
        }
        private void OnDestroy()
        {
            CleanUp();
        }

        protected virtual void InitComponents()
        {
            // Removing before adding keeps a handler from being subscribed twice if InitComponents
            // runs again.
            this._colliderListener.OnPointerUpAction -= this.OnPointerUpListener;
            this._colliderListener.OnPointerUpAction += this.OnPointerUpListener;

            this._colliderListener.OnPointerDownAction -= this.OnPointerDownListener;
            this._colliderListener.OnPointerDownAction += this.OnPointerDownListener;

            this._colliderListener.OnDragAction -= this.OnDragListener;
            this._colliderListener.OnDragAction += this.OnDragListener;
        }

        protected virtual void CleanUp() 
        {
            this._colliderListener.OnPointerUpAction -= this.OnPointerUpListener;
            this._colliderListener.OnPointerDownAction -= this.OnPointerDownListener;
            this._colliderListener.OnDragAction -= this.OnDragListener;
            this.UserActionPointerData = null;
        }

        protected virtual void SyncCameraViewToViewCube()
        {
            if (this._viewCubeFollowCamera != null)
            {
                // Only local position and rotation are copied, so the two cameras match relative
                // to their own parents.
                this._viewCubeVisualCamera.transform.localPosition = this._viewCubeFollowCamera.transform.localPosition;
                this._viewCubeVisualCamera.transform.localRotation = this._viewCubeFollowCamera.transform.localRotation;
            }
        }

        protected void SetFollowCam(Camera cam)
        {
            this._viewCubeFollowCamera = cam;
        }

        protected ViewCubeFaceType GetHitFace(Vector3 raycastHitNormal)
        {
            var toLocalNormal = this._viewCubeVisualRoot.InverseTransformVector(raycastHitNormal);
            // Subtracting the root's up in local space shifts the normals so the top face maps to
            // zero: with an unscaled, unrotated root, a downward normal (0,-1,0) minus (0,1,0)
            // gives (0,-2,0), which is Bot.
            var localNormal = toLocalNormal - this._viewCubeVisualRoot.InverseTransformVector(this._viewCubeVisualRoot.up);
            // InverseTransformVector divides by the root's scale, so multiplying by localScale.x
            // restores unit length when that scale is uniform.
            localNormal *= this._viewCubeVisualRoot.localScale.x;

            // Unity's Vector3 equality tolerates tiny floating-point error; a normal matching none
            // of the six offsets returns None.
            if (localNormal == new Vector3(0f, -1f, -1f))
            {
                return ViewCubeFaceType.Left;
            }
            else if (localNormal == new Vector3(0f, -1f, 1f))
            {
                return ViewCubeFaceType.Right;
            }
            else if (localNormal == new Vector3(0f, 0f, 0f))
            {
                return ViewCubeFaceType.Top;
            }
            else if (localNormal == new Vector3(0f, -2f, 0f))
            {
                return ViewCubeFaceType.Bot;
            }
            else if (localNormal == new Vector3(-1f, -1f, 0f))
            {
                return ViewCubeFaceType.Back;
            }
            else if (localNormal == new Vector3(1f, -1f, 0f))
            {
                return ViewCubeFaceType.Front;
            }

            return ViewCubeFaceType.None;
        }

        protected virtual void HandleUserActionStatus()
        {
            if (this.UserActionStatus == ViewCubePointerStatusType.PointerDown)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed timestep: with the default
                // 0.02 s and a 0.3 s trigger, a held press becomes Dragging after about 15 steps.
                this._dragTriggerTimer += Time.deltaTime;

                if (this._dragTriggerTimer >= this._dragTriggerTime)
                {
                    this.UserActionStatus = ViewCubePointerStatusType.Dragging;
                }
            }
            else
            {
                this._dragTriggerTimer = 0;
            }
        }

        protected virtual void HandleDraggingAndReset()
        {
            // Both branches reset to None, so a release ends the gesture whether or not the hold
            // reached the drag threshold.
            if (this.UserActionStatus == ViewCubePointerStatusType.PointerUp && this.LastActionStatus == ViewCubePointerStatusType.Dragging)
            {
                this.UserActionStatus = ViewCubePointerStatusType.None;
            }
            else if (this.UserActionStatus == ViewCubePointerStatusType.PointerUp && this.LastActionStatus == ViewCubePointerStatusType.PointerDown)
            {
                this.UserActionStatus = ViewCubePointerStatusType.None;
            }
        }

        protected virtual void OnPointerUpListener(PointerEventData eData)
        {   
            this.UserActionStatus = ViewCubePointerStatusType.PointerUp;
            this.UserActionPointerData = eData;

            // IsInteracting is static, so it reflects the last press or release received by any
            // instance.
            IsInteracting = false;
        }

        protected virtual void OnPointerDownListener(PointerEventData eData)
        {
            this.UserActionStatus = ViewCubePointerStatusType.PointerDown;
            this.UserActionPointerData = eData;

            IsInteracting = true;
        }

        protected virtual void OnDragListener(PointerEventData eData)
        {
            // Drag only updates the pointer data; the Dragging status comes from the hold timer,
            // not from this callback.
            this.UserActionPointerData = eData;
        }
    }
}
