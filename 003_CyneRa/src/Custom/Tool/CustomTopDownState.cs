using System;
using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// An orthographic camera looking down on the scene: the camera root pans in the camera's
    /// right/up plane, zooms by changing the orthographic size (towards the mouse point with
    /// zoomToMouse), can scroll at the screen edges, follows a target, animates to a focus point and
    /// size (double click), and is kept inside its bounds and on its dolly rail.
    /// </summary>
    public class CustomTopDownState : CustomCameraState
    {
        public new CustomTopDownSettingProfile SettingProfile { get; protected set; }

        /// <summary>
        /// Called with the new orthographic size whenever a zoom changes it.
        /// </summary>
        public Action<float> OnZoomChange;

        public bool IsZoomFocusing { get; protected set; }
        public bool IsZoomMoving { get; protected set; }
        public float ZoomFocusSize { get; protected set; }
        public Vector3 ZoomFocusPosition { get; protected set; }

        /// <summary>
        /// Where the camera root stood when the state was entered; Dispose returns there.
        /// </summary>
        public Vector3 ResetPosition { get; protected set; }

        /// <summary>
        /// When set, the camera root glides over this transform (keeping its height).
        /// </summary>
        protected Transform snapTarget;

        private Vector3 _previousMousePosition;

        public new float DeltaTime => SettingProfile.UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

        public override void Enter(object dataObj)
        {
            SettingProfile = dataObj as CustomTopDownSettingProfile;
            base.SettingProfile = SettingProfile;
            SettingProfile.targetCamera.orthographic = true;
            ResetPosition = SettingProfile.targetCameraRoot.position;
            ZoomFocusPosition = ResetPosition;
            ZoomFocusSize = SettingProfile.targetCamera.orthographicSize;
            _previousMousePosition = Input.mousePosition;
        }

        public override void Execute(object dataObj)
        {
            HandleCameraMovePosition();
        }

        public override void Exit(object dataObj)
        {
            IsZoomFocusing = false;
            IsZoomMoving = false;
        }

        /// <summary>
        /// Glides back to where the state began, at the zoomed-out size.
        /// </summary>
        public override void Dispose()
        {
            snapTarget = null;
            ZoomFocusPosition = ResetPosition;
            ZoomFocusSize = SettingProfile.DCZoomTargetOut;
            IsZoomMoving = true;
            IsZoomFocusing = true;
        }

        /// <summary>
        /// One frame of camera movement: mouse drag (left button) and keyboard panning, edge
        /// scrolling, wheel zoom, following, the focus animation, then the bounds and the rail.
        /// </summary>
        protected virtual void HandleCameraMovePosition()
        {
            Vector3 mousePosition = Input.mousePosition;
            if (SettingProfile.dragEnabled && Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0))
            {
                PanControl(mousePosition - _previousMousePosition);
            }
            _previousMousePosition = mousePosition;

            if (SettingProfile.keyboardInput)
            {
                Vector2 keys = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
                if (keys != Vector2.zero) PanControl(-keys * 10f);
            }

            if (SettingProfile.enableEdgeMove && SettingProfile.edgeBoundary > 0)
            {
                EdgeScroll();
            }

            if (SettingProfile.zoomEnabled)
            {
                ZoomControl();
            }

            if (snapTarget != null)
            {
                ConformToSnapTarget();
            }
            else if (SettingProfile.followTarget != null)
            {
                SettingProfile.targetCameraRoot.position = Vector3.Lerp(SettingProfile.targetCameraRoot.position, SettingProfile.followTarget.transform.position + SettingProfile.offset, SettingProfile.lerpSpeed);
            }

            if (SettingProfile.DCTranslate || SettingProfile.DCZoom)
            {
                ZoomTarget();
            }

            if (SettingProfile.clampCamera)
            {
                CameraClamp();
            }

            if (SettingProfile.dollyRail != null)
            {
                StickToDollyRail();
            }
        }

        /// <summary>
        /// Moves the root by a screen-space delta times dragSpeed (negative: the scene follows the
        /// pointer), scaled by the zoom when linkedZoomDrag.
        /// </summary>
        protected void PanControl(Vector2 screenDelta)
        {
            float speed = SettingProfile.dragSpeed;
            if (SettingProfile.linkedZoomDrag)
            {
                speed *= SettingProfile.targetCamera.orthographicSize * 0.1f;
            }
            Transform cam = SettingProfile.targetCamera.transform;
            SettingProfile.targetCameraRoot.position += (cam.right * screenDelta.x + cam.up * screenDelta.y) * speed;
        }

        protected void EdgeScroll()
        {
            Vector3 mouse = Input.mousePosition;
            Vector2 direction = Vector2.zero;
            if (mouse.x <= SettingProfile.edgeBoundary) direction.x = -1f;
            else if (mouse.x >= Screen.width - SettingProfile.edgeBoundary) direction.x = 1f;
            if (mouse.y <= SettingProfile.edgeBoundary) direction.y = -1f;
            else if (mouse.y >= Screen.height - SettingProfile.edgeBoundary) direction.y = 1f;
            if (direction == Vector2.zero) return;

            Transform cam = SettingProfile.targetCamera.transform;
            float step = SettingProfile.edgeSpeed * SettingProfile.targetCamera.orthographicSize * DeltaTime;
            SettingProfile.targetCameraRoot.position += (cam.right * direction.x + cam.up * direction.y) * step;
        }

        protected void ZoomControl()
        {
            float scroll = Input.mouseScrollDelta.y;
            if (Mathf.Approximately(scroll, 0f)) return;
            Vector3 towards = SettingProfile.targetCamera.ScreenToWorldPoint(Input.mousePosition);
            ZoomOrthoCamera(towards, -scroll * SettingProfile.zoomStepSize);
            OnZoomChange?.Invoke(SettingProfile.targetCamera.orthographicSize);
        }

        /// <summary>
        /// Adds amount to the orthographic size (clamped to minZoom..maxZoom); with zoomToMouse the
        /// root moves so that zoomTowards keeps its place on screen.
        /// </summary>
        protected void ZoomOrthoCamera(Vector3 zoomTowards, float amount)
        {
            Camera camera = SettingProfile.targetCamera;
            float oldSize = camera.orthographicSize;
            float newSize = Mathf.Clamp(oldSize + amount, SettingProfile.minZoom, SettingProfile.maxZoom);
            if (SettingProfile.zoomToMouse && oldSize > 0f)
            {
                Vector3 toPoint = Vector3.ProjectOnPlane(zoomTowards - SettingProfile.targetCameraRoot.position, camera.transform.forward);
                SettingProfile.targetCameraRoot.position += toPoint * (1f - newSize / oldSize);
            }
            camera.orthographicSize = newSize;
        }

        protected void ConformToSnapTarget()
        {
            Vector3 root = SettingProfile.targetCameraRoot.position;
            Vector3 target = new Vector3(snapTarget.position.x, root.y, snapTarget.position.z);
            SettingProfile.targetCameraRoot.position = Vector3.Lerp(root, target, SettingProfile.lerpSpeed);
        }

        /// <summary>
        /// Steps the focus animation: the root towards ZoomFocusPosition (DCTranslate) and the size
        /// towards ZoomFocusSize (DCZoom); it ends when both have arrived.
        /// </summary>
        protected void ZoomTarget()
        {
            if (!IsZoomFocusing) return;
            Camera camera = SettingProfile.targetCamera;
            bool moved = true;
            bool zoomed = true;

            if (SettingProfile.DCTranslate && IsZoomMoving)
            {
                Vector3 root = SettingProfile.targetCameraRoot.position;
                SettingProfile.targetCameraRoot.position = Vector3.Lerp(root, ZoomFocusPosition, SettingProfile.DCZoomTranslateSpeed);
                moved = Vector3.Distance(SettingProfile.targetCameraRoot.position, ZoomFocusPosition) < 0.01f;
                if (moved) SettingProfile.targetCameraRoot.position = ZoomFocusPosition;
            }

            if (SettingProfile.DCZoom)
            {
                float size = Mathf.Lerp(camera.orthographicSize, ZoomFocusSize, SettingProfile.DCZoomSpeed);
                zoomed = Mathf.Abs(size - ZoomFocusSize) < 0.01f;
                camera.orthographicSize = zoomed ? ZoomFocusSize : size;
                OnZoomChange?.Invoke(camera.orthographicSize);
            }

            if (moved && zoomed)
            {
                IsZoomFocusing = false;
                IsZoomMoving = false;
            }
        }

        /// <summary>
        /// Keeps the root's x and z inside the bounds rectangle.
        /// </summary>
        protected void CameraClamp()
        {
            CameraBounds bounds = SettingProfile.bounds;
            if (bounds == null) return;
            Vector3 root = SettingProfile.targetCameraRoot.position;
            root.x = Mathf.Clamp(root.x, Mathf.Min(bounds.pointa.x, bounds.pointb.x), Mathf.Max(bounds.pointa.x, bounds.pointb.x));
            root.z = Mathf.Clamp(root.z, Mathf.Min(bounds.pointa.z, bounds.pointb.z), Mathf.Max(bounds.pointa.z, bounds.pointb.z));
            SettingProfile.targetCameraRoot.position = root;
        }

        protected void StickToDollyRail()
        {
            Vector3 root = SettingProfile.targetCameraRoot.position;
            Vector3 onTrack = SettingProfile.dollyRail.getPositionOnTrack(root);
            SettingProfile.targetCameraRoot.position = new Vector3(onTrack.x, root.y, onTrack.z);
        }
    }
}
