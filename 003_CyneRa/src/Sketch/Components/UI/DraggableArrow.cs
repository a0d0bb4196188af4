/*
 * Implements a 3D arrow gizmo that the user drags to change a solid shape's extrude height.
 * AttachSolidShape places the arrow just above the shape's top face along the reference surface's
 * up axis, and records the camera distance used for zoom scaling. Each Update, unless the pointer
 * is over UI or a popup is showing, a press on the arrow starts a drag. The drag projects the
 * mouse ray onto a fixed constraint ray, each later frame extrudes the shape by the change in that
 * projection, and release saves the extrude data for undo. IsDragging is cleared in LateUpdate
 * after release, so it stays true for the rest of the release frame.
 */
using Custom.Tool;
using CyneRa.Common;
using Sketch.Core;
using Sketch.Core.FSM;
using Sketch.UI;
using UnityEngine;

namespace Sketch.Components.UI
{
    public class DraggableArrow : MonoBehaviour
    {
        [Header("Components")]
        public MeshRenderer arrow;
        public Color       defaultColor;
        public Color       highlightColor;

        [Tooltip(
            "Distance to lift the gizmo above the top face so it does not intersect the polygon, especially at the initial near-zero extrude height.")]
        [SerializeField] private float _lift   = 0.05f;

        [Tooltip("Extra display multiplier after camera-distance scaling.")]
        [SerializeField] private float _screenSizeMultiplier = 1.25f;

        [Tooltip("Clamp camera-distance scaling so focus changes do not make the gizmo huge.")]
        [SerializeField] private float _minZoomScale = 0.85f;

        [SerializeField] private float _maxZoomScale = 1.10f;

        /// <summary>
        /// Set true only in OnDraggingStart; cleared at once when OnDragging aborts, one LateUpdate
        /// after release, or on disable.
        /// </summary>
        public bool IsDragging { get; private set; } = false;

        /// <summary>
        /// Null until AttachSolidShape runs and again after disable; while null, presses never
        /// start a drag.
        /// </summary>
        private SolidShape _attachedToSolidShape;

        /// <summary>
        /// Raised whenever a drag changes the height and consumed by SaveExtrudeDataAndResetFlag,
        /// so a drag that changed nothing saves nothing and a changed drag saves once.
        /// </summary>
        private bool _needToSaveChangesToUndo;
        private bool _pendingClearIsDragging = false;

        /// <summary>
        /// Captured in OnDraggingStart and kept fixed for the whole drag, so movement is always
        /// measured against the press point.
        /// </summary>
        private float   _dragStartHeight;
        private float   _dragStartMouseProjection;
        private Ray     _dragConstraintRay;

        private Vector3 _baseScale = Vector3.one;
        /// <summary>
        /// Stays -1 until AttachSolidShape finds a camera, which keeps ApplyZoomScale from
        /// rescaling anything before then.
        /// </summary>
        private float   _referenceCameraDistance = -1f;

        private void Start()
        {
            ApplyColor(defaultColor);
            // This is the scale that ApplyZoomScale multiplies, so it must be read before any zoom
            // scaling is applied.
            _baseScale = transform.localScale;
        }

        private void Update()
        {
            // Pointer over UI or an open popup pauses dragging and hover colouring entirely; a
            // release over UI still ends an active drag.
            if (UICanvasHelper.IsPointerOnUI("UI") && !(IsDragging && Input.GetMouseButtonUp(0)))
                return;

            if (PopupGenerator.IsPopupDisplaying)
                return;

            HandleDraggingStatus();
        }

        private void LateUpdate()
        {
            // Deferring the reset here means scripts that check IsDragging later in the release
            // frame's Update still see the drag as active.
            if (_pendingClearIsDragging)
            {
                IsDragging                = false;
                _pendingClearIsDragging   = false;
            }

            // Runs after the drag has moved the arrow in Update, so scaling uses this frame's
            // position.
            ApplyZoomScale();
        }

        private void OnDisable()
        {
            // Saves a pending height change before detaching, so disabling mid-drag still records
            // it for undo.
            SaveExtrudeDataAndResetFlag();

            _attachedToSolidShape   = null;
            IsDragging              = false;
            _pendingClearIsDragging = false;
        }

        private void HandleDraggingStatus()
        {
            // At most one of start, finish or continue runs per frame, and any frame with more
            // than one touch skips all three, so multi-touch neither starts nor ends a drag.
            if (!IsDragging && Input.GetMouseButtonDown(0) && Input.touchCount <= 1)
                OnDraggingStart();
            else if (IsDragging && Input.GetMouseButtonUp(0) && Input.touchCount <= 1)
                OnDraggingFinish();
            else if (IsDragging && Input.touchCount <= 1)
                OnDragging();

            HandleHoveringStatus();
        }

        private void HandleHoveringStatus()
        {
            // While dragging, the arrow stays highlighted even if the pointer slides off it;
            // otherwise the highlight follows the raycast.
            if (IsDragging)
            {
                HandlePointerHovering();
                return;
            }

            if (IsArrowUnderPointer())
            {
                HandlePointerHovering();
                return;
            }

            HandlePointerNotHovering();
        }

        private void OnDraggingFinish()
        {
            SaveExtrudeDataAndResetFlag();
            // Only marks the flag; LateUpdate clears it.
            _pendingClearIsDragging = true;
        }

        private void SaveExtrudeDataAndResetFlag()
        {
            if (_needToSaveChangesToUndo)
            {
                _needToSaveChangesToUndo = false;
                if (_attachedToSolidShape != null)
                    _attachedToSolidShape.SaveExtrudeShapeData();
            }
        }

        private void OnDraggingStart()
        {
            if (_attachedToSolidShape == null)
                return;

            if (!IsArrowUnderPointer())
                return;

            // The constraint ray starts below the arrow by height plus lift. For example, height 2
            // and lift 0.05 put its origin 2.05 units back along the axis, so later projections
            // measure height plus lift.
            _dragStartHeight = _attachedToSolidShape.ExtrudedHeight;

            Vector3 extrudeAxis  = _attachedToSolidShape.ExtrudeRefSurfaceTransform.up;
            Vector3 rayOrigin    = transform.position - extrudeAxis * (_dragStartHeight + _lift);
            _dragConstraintRay   = new Ray(rayOrigin, extrudeAxis);
            _dragStartMouseProjection = ProjectMouseOnto(_dragConstraintRay);

            IsDragging = true;
        }

        private void OnDragging()
        {
            // Extruding is refused while the shape has a non-identity local rotation or non-unit
            // local scale: a message popup is queued, the drag ends, and the height-extrude
            // selection is reset.
            if (_attachedToSolidShape.transform.localRotation != Quaternion.identity ||
                _attachedToSolidShape.transform.localScale != Vector3.one)
            {
                var popupData = new SketchMessageInfoContainer
                {
                    TitleTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue("LabelInfo"),
                    BodyTextLocalised  = SmartLocalization.LanguageManager.Instance.GetTextValue(
                        "PopupLabelExtrudeDistance")
                };
                PopupGenerator.QueuePopupWithData("SketchMessagePopup", popupData, 0);
                IsDragging = false;
                ResetSelection();
                return;
            }

            float mouseProjection = ProjectMouseOnto(_dragConstraintRay);

            // Example: start height 1, start projection 3 and current projection 3.4 give 1.4.
            // Dragging far enough back makes the sum negative, which is clamped to 0.01.
            float targetHeight = Mathf.Max(
                _dragStartHeight + (mouseProjection - _dragStartMouseProjection), 0.01f);

            if (!Mathf.Approximately(targetHeight, _attachedToSolidShape.ExtrudedHeight))
            {
                // TryToExtrudeShape takes a change rather than an absolute height, so the gap from
                // the current height is passed.
                float delta = targetHeight - _attachedToSolidShape.ExtrudedHeight;
                _attachedToSolidShape.TryToExtrudeShape(delta, false);
                _needToSaveChangesToUndo = true;
            }

            // Placed from the height the shape actually reports after extruding, not from
            // targetHeight, so the arrow tracks the real top face.
            transform.position = _dragConstraintRay.origin +
                                 _dragConstraintRay.direction *
                                 (_attachedToSolidShape.ExtrudedHeight + _lift);
        }

        private void HandlePointerHovering()
        {
            ApplyColor(highlightColor);
        }

        private void HandlePointerNotHovering()
        {
            ApplyColor(defaultColor);
        }

        private void ApplyZoomScale()
        {
            if (_referenceCameraDistance <= 0f)
                return;

            if (SketchCameraManager.Instance == null)
                return;

            Camera cam = SketchCameraManager.Instance.StereoCamera;

            if (cam == null)
                return;

            float currentDistance = Vector3.Distance(
                cam.transform.position,
                transform.position);

            // Example: reference distance 10 and current distance 20 give ratio 2, clamped to
            // 1.10, so scale is base × 1.25 × 1.10. At the attach distance the ratio is 1.
            float zoomScale = Mathf.Clamp(
                currentDistance / _referenceCameraDistance,
                _minZoomScale,
                _maxZoomScale);

            transform.localScale = _baseScale * _screenSizeMultiplier * zoomScale;
        }

        private void ApplyColor(Color c)
        {
            // Renderer.material gives this renderer its own material instance, so recolouring
            // affects only this arrow. The emission colour is set too, so the glow matches.
            Material mat = arrow.material;
            mat.color = c;
            mat.SetColor("_EmissionColor", c);
        }

        private bool IsArrowUnderPointer()
        {
            var cam  = SketchCameraManager.Instance.StereoCamera;
            Ray ray  = cam.ScreenPointToRay(Input.mousePosition);
            int mask = LayerMask.GetMask("3DScene");

            // All hits are checked, not only the nearest, so the arrow counts as under the pointer
            // even when another 3DScene collider is in front of it.
            var hits = Physics.RaycastAll(ray, Mathf.Infinity, mask);

            foreach (var hit in hits)
            {
                if (hit.collider != null && hit.collider.CompareTag("DraggableArrow"))
                    return true;
            }

            return false;
        }

        private float ProjectMouseOnto(Ray constraint)
        {
            var    cam          = SketchCameraManager.Instance.StereoCamera;
            Ray    mouseRay     = cam.ScreenPointToRay(Input.mousePosition);
            Vector3 nearestToCtrl = Math3d.GetNearestPointRayRay(constraint, mouseRay);
            // Ray directions are unit length, so the dot product is the signed distance along the
            // constraint ray from its origin to the point that Math3d.GetNearestPointRayRay
            // returns.
            return Vector3.Dot(nearestToCtrl - constraint.origin, constraint.direction);
        }

        private void ResetSelection()
        {
            var heightExtrudeState =
                DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_HeightExtrude;
            // Acts only when the sketch state machine is in the height-extrude state.
            if (heightExtrudeState == null)
                return;
            heightExtrudeState.ResetSelection();
        }

        public void AttachSolidShape(SolidShape solidShape)
        {
            _attachedToSolidShape = solidShape;

            Vector3 extrudeAxis         = _attachedToSolidShape.ExtrudeRefSurfaceTransform.up;
            float   extrusionAmount     = _attachedToSolidShape.ExtrudedHeight;
            Vector3 worldCenterPosition = _attachedToSolidShape.transform.TransformPoint(_attachedToSolidShape.meshBounds.center);
            // Half the extruded height above the world-space mesh bounds centre is taken as the
            // top face; lift is then added, and the arrow's forward is aimed along the extrude
            // axis.
            Vector3 worldTopPosition    = worldCenterPosition + extrudeAxis * (extrusionAmount * 0.5f);

            transform.position = worldTopPosition + extrudeAxis * _lift;
            transform.LookAt(transform.position + extrudeAxis * 0.2f);

            if (SketchCameraManager.Instance != null && SketchCameraManager.Instance.StereoCamera != null)
            {
                // This distance becomes the reference at which the zoom ratio is 1.
                _referenceCameraDistance = Vector3.Distance(
                    SketchCameraManager.Instance.StereoCamera.transform.position,
                    transform.position);

                ApplyZoomScale();
            }
        }
    }
}
