/*
 * Draws ruler overlays for the selected solid shape or its group: width/height/depth guide lines
 * while scaling, per-axis move deltas or signed world coordinates, and a rotation-angle label
 * while rotating. Event handlers (tool toggle, reference-mode change, selection, drawing state,
 * shape transform) and Update all funnel into RefreshMeasurements, which picks what to show from
 * the reference mode, the drawing state and whether the 3D transform gizmo is dragging. Move and
 * rotation deltas are measured against a baseline snapshot in _tracking, which
 * CacheStableShapeTransform refreshes whenever no drag is under way. Each overlay is one entry of
 * _dimensionLines, indexed by RulerDimensionLineType.
 */
using System;
using System.Collections.Generic;
using Custom.PriorityEventService;
using DG.Tweening;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Core.FSM;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using UnityEngine;

namespace Sketch.Core
{
    /// <summary>
    /// Service for displaying ruler measurement dimensions
    /// Handles width, height, depth measurements and rotation angle display
    /// </summary>
    public class SketchRulerToolService : MonoBehaviour
    {
        /// <summary>
        /// Bounds for ResolveShapeDimensionOffset: the guide-line offset grows at 0.06 per unit of
        /// measured length, never below 0.16 and never above the smaller of 0.32 and the serialized
        /// offset.
        /// </summary>
        private const float ShapeDimensionOffsetMin = 0.16f;
        private const float ShapeDimensionOffsetMax = 0.32f;
        private const float ShapeDimensionOffsetDistanceRatio = 0.06f;
        /// <summary>
        /// Clamp range for the rotation label's downward offset ratio, so the serialized ratio only
        /// takes effect between 1.16 and 1.28 times the bounds radius.
        /// </summary>
        private const float RotationLabelOutsideSphereRatio = 1.16f;
        private const float RotationLabelMaxDownOffsetRatio = 1.28f;
        /// <summary>
        /// Minimum absolute dot product between the view direction and a box axis before the
        /// visible side for that axis may flip; below it the previous sign is kept, so guide lines
        /// don't jump while a face is seen nearly edge-on.
        /// </summary>
        private const float VisibleSideDeadband = 0.08f;

        /// <summary>
        /// The array is indexed by the integer value of RulerDimensionLineType, so inspector order
        /// must follow the enum: width, height, depth, the three movement/coordinate lines, then
        /// rotation. A shorter array or a null entry simply leaves those overlays undrawn.
        /// </summary>
        [Header("Dimension Lines")]
        [SerializeField] private SketchRulerDimensionLine[] _dimensionLines = null; // Array of dimension lines (width=0, height=1, depth=2)

        [Header("Ruler Reference")]
        [Tooltip("Ruler reference mode. Shape shows selected-shape/group measurements and local move deltas. Grid shows signed X/Y/Z coordinates from the sketch grid origin.")]
        [SerializeField] private SketchRulerReferenceMode _referenceMode = SketchRulerReferenceMode.Shape;

        [Header("Axis Colors")]
        [SerializeField] private Color _xAxisColor = new Color(0.937f, 0.215f, 0.258f, 0.8f); // #EF3742
        [SerializeField] private Color _yAxisColor = new Color(0.509f, 0.737f, 0.0f, 0.8f); // #82bc00
        [SerializeField] private Color _zAxisColor = new Color(0.172f, 0.654f, 0.874f, 0.8f); // #2CA7DF

        /// <summary>
        /// Acts only as an upper cap and is itself clamped into 0.16–0.32, so the default 0.55
        /// behaves as 0.32.
        /// </summary>
        [Header("Shape Dimension Display")]
        [Tooltip("Offset distance for shape dimension guide lines to prevent axis labels from overlapping")]
        [SerializeField] private float _shapeDimensionOffset = 0.55f; // Offset distance for guide lines

        /// <summary>
        /// Compared in degrees against Quaternion.Angle between the drag-start and current
        /// rotation.
        /// </summary>
        [Header("Rotation Display")]
        [Tooltip("Minimum rotation angle in degrees to show the rotation label")]
        [SerializeField] private float _rotationDisplayThreshold = 0.01f; // Minimum angle to show rotation label
        [Tooltip("Minimum downward offset of the rotation label from the shape center")]
        [SerializeField] private float _rotationLabelMinDownOffset = 0.6f;
        /// <summary>
        /// The value is clamped to 1.16–1.28 in UpdateRotationAngleMeasurement, so the default 1.85
        /// acts as 1.28.
        /// </summary>
        [Tooltip("Downward offset as a ratio of the shape radius (half-extent); use > 1.0 to clear the bounding box")]
        [SerializeField] private float _rotationLabelDownOffsetRatio = 1.85f;
        [Tooltip("Minimum rightward offset of the rotation label from the shape center")]
        [SerializeField] private float _rotationLabelMinRightOffset = 0.04f;
        [Tooltip("Rightward offset as a ratio of the shape radius")]
        [SerializeField] private float _rotationLabelRightOffsetRatio = 0.08f;

        /// <summary>
        /// The underlying values 0–6 double as indices into _dimensionLines; MovementX/Y/Z are
        /// reused for the signed grid coordinates in Grid mode.
        /// </summary>
        private enum RulerDimensionLineType
        {
            Width,
            Height,
            Depth,
            MovementX,
            MovementY,
            MovementZ,
            Rotation
        }

        /// <summary>
        /// Changed only in SetCameraReference, which also re-resolves _stereoTransformGizmo and
        /// pushes the camera to every dimension line.
        /// </summary>
        private Camera _currentDrawCam;
        /// <summary>
        /// Gizmo found on the draw camera; used by Get3DTransformGizmo only when
        /// SketchCameraManager has no gizmo to offer.
        /// </summary>
        private TransformGizmo3D _stereoTransformGizmo;
        private SolidShape _measuredShape;
        private List<SolidShape> _groupShapes; // All shapes in the selection group (empty for single shape)

        /// <summary>
        /// _isActive mirrors the ruler tool toggle. The two flags below remember the previous frame
        /// so Update recomputes only when needed and hides overlays once rather than every frame.
        /// </summary>
        private bool _isActive = false;
        private bool _wasDisplayingRuler;
        private bool _wasTransforming;

        // Track transform changes (position/rotation only)
        private RulerTransformTracking _tracking;

        /// <summary>
        /// Last chosen visible side per bounds axis (+1 or -1), kept between calls so the deadband
        /// in ResolveVisibleSideSign can hold the previous choice; they start on the positive side.
        /// </summary>
        private float _visibleSideSignRight = 1f;
        private float _visibleSideSignUp = 1f;
        private float _visibleSideSignForward = 1f;

        /// <summary>
        /// Picks up a selection that already exists, resolves the camera, and hides every line so
        /// nothing shows before the tool is switched on.
        /// </summary>
        private void Awake()
        {
            SyncCurrentSelection();
            SetCameraReference();
            HideAllDimensions();
        }

        private void OnEnable()
        {
            SyncCurrentSelection();
            RegisterEventListeners();
        }

        /// <summary>
        /// While active and displaying, measurements are recomputed only when a gizmo exists, a
        /// gizmo existed last frame, or this is the first displaying frame; otherwise the overlays
        /// stay as drawn and OnMeasuredShapeTransformChanged keeps them current.
        /// </summary>
        private void Update()
        {
            if (!_isActive)
            {
                if (_wasDisplayingRuler)
                {
                    HideMeasurements();
                }
                return;
            }

            SetCameraReference();

            // Ruler just stopped applying (state, selection or target changed): snapshot the
            // current transform as the baseline unless a drag is in progress.
            if (!ShouldDisplayRulerForCurrentState())
            {
                if (_wasDisplayingRuler && _measuredShape != null && !IsAny3DTransformGizmoDragging())
                {
                    CacheStableShapeTransform();
                }

                // Nothing was shown last frame, so there is nothing to hide; this avoids calling
                // HideMeasurements every frame.
                if (!_wasDisplayingRuler && !_wasTransforming)
                {
                    return;
                }

                _wasDisplayingRuler = false;
                _wasTransforming = false;
                HideMeasurements();
                return;
            }

            bool isAnyGizmoActive = IsAny3DTransformGizmoActive();
            // Example: no gizmo, already displaying, not transforming last frame gives false, so
            // the frame returns without work; the frame after a gizmo disappears still refreshes
            // once because _wasTransforming was true.
            bool shouldUpdateMeasurements = isAnyGizmoActive || _wasTransforming || !_wasDisplayingRuler;
            _wasTransforming = isAnyGizmoActive;
            _wasDisplayingRuler = true;

            if (!shouldUpdateMeasurements)
            {
                return;
            }

            RefreshMeasurements();
        }

        /// <summary>
        /// Clears _isActive before hiding so no later callback redraws; the tool must be toggled on
        /// again through the event after re-enabling.
        /// </summary>
        private void OnDisable()
        {
            UnregisterEventListeners();
            UnsubscribeMeasuredShapeTransform();
            _isActive = false;
            HideMeasurements();
        }

        private void OnDestroy()
        {
            UnregisterEventListeners();
            UnsubscribeMeasuredShapeTransform();
        }

        /// <summary>
        /// Removing before adding keeps OnEnable idempotent, so repeated enables never leave
        /// duplicate handlers.
        /// </summary>
        private void RegisterEventListeners()
        {
            SketchEventService.RemoveListener("SketchEvent_RulerToolActiveChanged", OnRulerToolActiveChanged);
            SketchEventService.AddListener("SketchEvent_RulerToolActiveChanged", OnRulerToolActiveChanged, 0);
            SketchEventService.RemoveListener("SketchEvent_RulerCoordinateSpaceChanged", OnRulerReferenceModeChanged);
            SketchEventService.AddListener("SketchEvent_RulerCoordinateSpaceChanged", OnRulerReferenceModeChanged, 0);
            VisualEntity.OnSelectionChanged -= OnRulerSelectionChanged;
            VisualEntity.OnSelectionChanged += OnRulerSelectionChanged;
            SketchDrawingState.OnStateChanged -= OnRulerStateChanged;
            SketchDrawingState.OnStateChanged += OnRulerStateChanged;
        }

        private void UnregisterEventListeners()
        {
            SketchEventService.RemoveListener("SketchEvent_RulerToolActiveChanged", OnRulerToolActiveChanged);
            SketchEventService.RemoveListener("SketchEvent_RulerCoordinateSpaceChanged", OnRulerReferenceModeChanged);
            VisualEntity.OnSelectionChanged -= OnRulerSelectionChanged;
            SketchDrawingState.OnStateChanged -= OnRulerStateChanged;
        }

        /// <summary>
        /// Resetting both flags makes the next displaying frame in Update treat itself as a first
        /// frame and recompute.
        /// </summary>
        private void HideMeasurements()
        {
            _wasDisplayingRuler = false;
            _wasTransforming = false;
            HideAllDimensions();
            _tracking.ClearVisuals();
        }

        private void OnRulerToolActiveChanged(CustomEventData data)
        {
            SyncCurrentSelection();
            SetCameraReference();
            // A null payload switches the ruler off.
            SetActive(data != null && data.CustomBoolData);
        }

        private void OnRulerReferenceModeChanged(CustomEventData data)
        {
            // The integer payload is cast to the enum without range checks; a null payload yields
            // value 0.
            SketchRulerReferenceMode nextMode = (SketchRulerReferenceMode)(data == null ? 0 : data.CustomIntData);
            if (_referenceMode == nextMode)
            {
                return;
            }

            _referenceMode = nextMode;
            // Hide and re-snapshot the baseline so move deltas after the switch start from the
            // current placement.
            HideMeasurements();

            if (_measuredShape != null)
            {
                CacheStableShapeTransform();
            }

            if (_isActive)
            {
                RefreshMeasurements();
            }
        }

        private void OnRulerStateChanged(SketchStateType toState)
        {
            if (!_isActive)
            {
                return;
            }

            // Checks DrawingManager's current state rather than the passed state value.
            if (!CanDisplayRuler(DrawingManager.CurrentSketchState))
            {
                HideMeasurements();
                return;
            }

            RefreshMeasurements();
        }

        private void OnRulerSelectionChanged(VisualEntity entity, bool selected)
        {
            if (entity == null)
            {
                return;
            }

            if (selected && entity is SolidShape selectedSolid)
            {
                // Selecting any solid replaces the measured shape, even if another one is still
                // selected.
                SetMeasuredShape(selectedSolid);

                if (_isActive && CanDisplayRuler(DrawingManager.CurrentSketchState))
                {
                    SetCameraReference();
                    // Hiding clears _wasDisplayingRuler, which forces the next Update to redraw
                    // for the new shape.
                    HideMeasurements();
                }

                return;
            }

            // Deselection of anything other than the measured shape is ignored.
            if (entity != _measuredShape)
            {
                return;
            }

            // Dropping the shape also ends any move/rotate tracking, so a later drag starts from a
            // fresh snapshot.
            UnsubscribeMeasuredShapeTransform();
            _measuredShape = null;
            _groupShapes = null;
            _tracking.StopTransformTracking();

            if (_isActive)
            {
                HideMeasurements();
            }
        }

        private void SetActive(bool isActive)
        {
            // Re-sending the current state still refreshes when active, so the event can be used
            // to force a redraw.
            if (_isActive == isActive)
            {
                if (_isActive)
                {
                    RefreshMeasurements();
                }

                return;
            }

            _isActive = isActive;

            if (!_isActive)
            {
                HideMeasurements();
                return;
            }

            if (_measuredShape != null)
            {
                // Group membership is rebuilt on activation, so group changes made while the ruler
                // was off are picked up.
                _groupShapes = SketchGroupHelper.GetShapesIncludingGroup(_measuredShape);
                CacheStableShapeTransform();
            }

            RefreshMeasurements();
        }

        /// <summary>
        /// Only fills an empty measured shape, from the first selected solid interactable; an
        /// existing measured shape is kept.
        /// </summary>
        private void SyncCurrentSelection()
        {
            if (_measuredShape != null)
            {
                return;
            }

            if (SketchInteractableSelection.Instance == null)
            {
                return;
            }

            if (!SketchInteractableSelection.Instance.TryGetFirstOfType(out SketchSolidInteractable firstSelectedInteractable))
            {
                return;
            }

            if (firstSelectedInteractable != null && firstSelectedInteractable.parentSolidShape != null)
            {
                SetMeasuredShape(firstSelectedInteractable.parentSolidShape);
            }
        }

        private void SetMeasuredShape(SolidShape solid)
        {
            // Unsubscribing from the previous shape first stops its transform events from reaching
            // this service after the swap.
            UnsubscribeMeasuredShapeTransform();
            _measuredShape = solid;
            _groupShapes = SketchGroupHelper.GetShapesIncludingGroup(solid);
            SubscribeMeasuredShapeTransform();
            // The baseline is taken at selection time, so the first drag measures from where the
            // shape was selected.
            CacheStableShapeTransform();
        }

        private void SubscribeMeasuredShapeTransform()
        {
            if (_measuredShape == null)
            {
                return;
            }

            _measuredShape.OnSolidShapeTransformChanged -= OnMeasuredShapeTransformChanged;
            _measuredShape.OnSolidShapeTransformChanged += OnMeasuredShapeTransformChanged;
        }

        private void UnsubscribeMeasuredShapeTransform()
        {
            if (_measuredShape == null)
            {
                return;
            }

            _measuredShape.OnSolidShapeTransformChanged -= OnMeasuredShapeTransformChanged;
        }

        /// <summary>
        /// Covers transform changes made outside a gizmo drag, which Update would otherwise not
        /// redraw.
        /// </summary>
        private void OnMeasuredShapeTransformChanged(SolidShape shape)
        {
            if (!_isActive)
            {
                return;
            }

            if (!CanDisplayRuler(DrawingManager.CurrentSketchState))
            {
                return;
            }

            // During an active gizmo drag the measurements are refreshed every frame
            // from Update(), so they are not refreshed a second time here.
            if (IsAny3DTransformGizmoDragging())
            {
                return;
            }

            RefreshMeasurements();
        }

        private void RefreshMeasurements()
        {
            if (!ShouldDisplayRulerForCurrentState())
            {
                HideMeasurements();
                return;
            }

            // Lazily fills the group list if it was cleared by deselection and not rebuilt.
            if (_groupShapes == null)
            {
                _groupShapes = SketchGroupHelper.GetShapesIncludingGroup(_measuredShape);
            }

            bool isAnyGizmoDragging = IsAny3DTransformGizmoDragging();
            bool is3DMoving = DrawingManager.CurrentSketchState == SketchStateType.Move3DShape && isAnyGizmoDragging;
            bool is3DRotating = DrawingManager.CurrentSketchState == SketchStateType.Rotate3DShape && isAnyGizmoDragging;

            // Grid mode only takes over in Idle and Move3DShape; in Rotate3DShape and Scale3DShape
            // the shape-mode path below runs instead.
            bool showGridCoordinates = _referenceMode == SketchRulerReferenceMode.Grid &&
                                       IsGridCoordinateState(DrawingManager.CurrentSketchState);
            if (showGridCoordinates)
            {
                HideShapeDimensionsOnly();
                HideDimension(RulerDimensionLineType.Rotation);
                DisplayGridCoordinates();

                // Keeps the baseline current outside drags so switching back to Shape mode
                // measures from here.
                if (!isAnyGizmoDragging)
                {
                    CacheStableShapeTransform();
                }

                return;
            }

            // During move/rotation, hide only the width/height/depth guide lines.
            if (is3DMoving || is3DRotating)
            {
                HideShapeDimensionsOnly();
            }
            else if (DrawingManager.CurrentSketchState == SketchStateType.Scale3DShape)
            {
                DisplayShapeDimensions();
            }
            else
            {
                HideShapeDimensionsOnly();
            }

            // Both are always called; each hides its own overlays when its drag is not active.
            UpdateMoveDistanceMeasurement();
            UpdateRotationAngleMeasurement();
        }

        private void DisplayShapeDimensions()
        {
            if (_measuredShape == null)
            {
                return;
            }

            // Fails when no frame could be built or every size is at most 0.001.
            if (!TryGetRulerBoundsFrame(out Vector3 center, out Vector3 right, out Vector3 up, out Vector3 forward, out float width, out float height, out float depth, out float hx, out float hy, out float hz))
            {
                HideShapeDimensionsOnly();
                return;
            }

            // Without a camera the diagonal view direction gives positive dot products on all
            // three axes, so every visible side resolves to +1.
            Transform cameraTransform = _currentDrawCam != null ? _currentDrawCam.transform : null;
            Vector3 viewDirection = cameraTransform != null
                ? (cameraTransform.position - center).normalized
                : (right + up + forward).normalized;

            // Example: dot 0.05 is inside the 0.08 deadband and keeps the previous sign; dot -0.3
            // flips the side to -1.
            _visibleSideSignRight = ResolveVisibleSideSign(Vector3.Dot(viewDirection, right), _visibleSideSignRight);
            _visibleSideSignUp = ResolveVisibleSideSign(Vector3.Dot(viewDirection, up), _visibleSideSignUp);
            _visibleSideSignForward = ResolveVisibleSideSign(Vector3.Dot(viewDirection, forward), _visibleSideSignForward);

            Vector3 axisRight = right * _visibleSideSignRight;
            Vector3 axisUp = up * _visibleSideSignUp;
            Vector3 axisForward = forward * _visibleSideSignForward;

            // Width is measured along the visible bottom-front edge, parallel to local X.
            Vector3 widthBottomCenter = center + axisForward * hz - axisUp * hy;
            // Each edge center is shifted by half-extents along the sign-adjusted axes, so every
            // guide line sits on a box edge chosen relative to the camera; the width line, for
            // instance, lies on the camera-facing forward side and the opposite up side.
            Vector3 heightFrontCenter = center + axisForward * hz - axisRight * hx;
            Vector3 depthTopCenter = center + axisUp * hy + axisRight * hx;

            // Endpoints use the unsigned axes, so each line runs from the negative to the positive
            // end of its axis whichever edge was picked, with length width, height or depth.
            Vector3 widthStart = widthBottomCenter - right * hx;
            Vector3 widthEnd = widthBottomCenter + right * hx;
            Vector3 heightStart = heightFrontCenter - up * hy;
            Vector3 heightEnd = heightFrontCenter + up * hy;
            Vector3 depthStart = depthTopCenter - forward * hz;
            Vector3 depthEnd = depthTopCenter + forward * hz;

            // Each offset direction points away from the box along the side the line was placed
            // on, pushing labels outward.
            UpdateShapeAxisLine(RulerDimensionLineType.Width, true, widthStart, widthEnd, width, _measuredShape.transform, _xAxisColor, -axisUp);
            UpdateShapeAxisLine(RulerDimensionLineType.Height, true, heightStart, heightEnd, height, _measuredShape.transform, _yAxisColor, -axisRight);
            UpdateShapeAxisLine(RulerDimensionLineType.Depth, true, depthStart, depthEnd, depth, _measuredShape.transform, _zAxisColor, axisUp);
        }

        private void UpdateMoveDistanceMeasurement()
        {
            if (_measuredShape == null)
            {
                return;
            }

            // Movement is measured only while the gizmo is actually dragging in Move3DShape.
            bool is3DMoving = DrawingManager.CurrentSketchState == SketchStateType.Move3DShape && IsAny3DTransformGizmoDragging();
            if (!is3DMoving)
            {
                _tracking.IsMoving = false;
                HideMovementDimensions();

                // Outside a move drag the baseline is refreshed, so the next drag measures from
                // the current position.
                if (DrawingManager.CurrentSketchState != SketchStateType.Move3DShape || !IsAny3DTransformGizmoDragging())
                {
                    CacheStableShapeTransform();
                }

                return;
            }

            int shapeId = _measuredShape.GetInstanceID();
            Vector3 currentPosition = GetMeasuredWorldCenter();

            // A new drag, or a drag on a different shape, starts from the stored baseline when it
            // belongs to this shape, otherwise from the current center, which shows zero until the
            // shape moves.
            if (!_tracking.IsMoving || _tracking.MoveShapeId != shapeId)
            {
                _tracking.MoveShapeId = shapeId;
                _tracking.MoveStartPosition = _tracking.LastStableShapeId == shapeId ? _tracking.LastStablePosition : currentPosition;
                _tracking.IsMoving = true;
            }

            // Deltas of 0.001 world units or less are treated as no movement.
            if (Vector3.Distance(_tracking.MoveStartPosition, currentPosition) <= 0.001f)
            {
                HideMovementDimensions();
                return;
            }

            // Lines face the camera when one exists, otherwise the shape.
            Transform referenceTransform = _currentDrawCam != null ? _currentDrawCam.transform : _measuredShape.transform;
            UpdateMovementDecomposed(_tracking.MoveStartPosition, currentPosition, referenceTransform);
        }

        private void DisplayGridCoordinates()
        {
            if (_measuredShape == null)
            {
                return;
            }

            // Values are the world-space coordinates of the shape or group center.
            Vector3 measuredWorldCenter = GetMeasuredWorldCenter();
            Transform referenceTransform = _currentDrawCam != null ? _currentDrawCam.transform : _measuredShape.transform;
            // Each line runs from the center to the point where one coordinate is zero. Example:
            // center (2, -1, 0.5) gives an X line of length 2 labelled 2 ending at (0, -1, 0.5)
            // and a Y line labelled -1; a coordinate near 0 hides its line.
            UpdateCoordinateAxisLine(RulerDimensionLineType.MovementX, measuredWorldCenter.x, measuredWorldCenter, measuredWorldCenter - new Vector3(measuredWorldCenter.x, 0.0f, 0.0f), referenceTransform, _xAxisColor);
            UpdateCoordinateAxisLine(RulerDimensionLineType.MovementY, measuredWorldCenter.y, measuredWorldCenter, measuredWorldCenter - new Vector3(0.0f, measuredWorldCenter.y, 0.0f), referenceTransform, _yAxisColor);
            UpdateCoordinateAxisLine(RulerDimensionLineType.MovementZ, measuredWorldCenter.z, measuredWorldCenter, measuredWorldCenter - new Vector3(0.0f, 0.0f, measuredWorldCenter.z), referenceTransform, _zAxisColor);
        }

        private void UpdateRotationAngleMeasurement()
        {
            if (_measuredShape == null)
            {
                return;
            }

            // Rotation is measured only while the gizmo is dragging in Rotate3DShape.
            bool is3DRotating = DrawingManager.CurrentSketchState == SketchStateType.Rotate3DShape && IsAny3DTransformGizmoDragging();
            if (!is3DRotating)
            {
                _tracking.IsRotating = false;
                HideDimension(RulerDimensionLineType.Rotation);

                // Outside a rotate drag the baseline rotation is refreshed for the next drag.
                if (DrawingManager.CurrentSketchState != SketchStateType.Rotate3DShape || !IsAny3DTransformGizmoDragging())
                {
                    CacheStableShapeTransform();
                }

                return;
            }

            int shapeId = _measuredShape.GetInstanceID();
            Quaternion currentRotation = _measuredShape.transform.rotation;

            if (!_tracking.IsRotating || _tracking.RotateShapeId != shapeId)
            {
                _tracking.RotateShapeId = shapeId;
                // Same rule as movement: baseline rotation if it belongs to this shape, otherwise
                // the current rotation.
                _tracking.RotateStartRotation = _tracking.LastStableShapeId == shapeId ? _tracking.LastStableRotation : _measuredShape.transform.rotation;
                _tracking.IsRotating = true;
            }

            // Angle is unsigned, in degrees from 0 to 180, with no axis information.
            float angle = Quaternion.Angle(_tracking.RotateStartRotation, currentRotation);
            if (angle <= _rotationDisplayThreshold)
            {
                HideDimension(RulerDimensionLineType.Rotation);
                return;
            }

            // Label color follows the gizmo's active axis, defaulting to the X color.
            Color xCol = GetActiveGizmoAxisColor();

            // Group bounds when in a group, scaled local mesh bounds when a single
            // shape is selected.
            Vector3 center;
            float maxDimension;
            float radius;
            // Example: extents (1, 2, 2) give maxDimension 2 and radius 3, the length of the
            // bounds' half-diagonal.
            if (_groupShapes != null && _groupShapes.Count > 1)
            {
                Bounds groupBounds = ComputeGroupWorldBounds();
                center = groupBounds.center;
                maxDimension = Mathf.Max(groupBounds.extents.x, groupBounds.extents.y, groupBounds.extents.z);
                radius = groupBounds.extents.magnitude;
            }
            else
            {
                Bounds localBounds = _measuredShape.meshBounds;
                Transform shapeTransform = _measuredShape.transform;
                Vector3 scale = shapeTransform.lossyScale;
                center = shapeTransform.TransformPoint(localBounds.center);
                Vector3 localDimensions = new Vector3(
                    Mathf.Abs(localBounds.extents.x * scale.x),
                    Mathf.Abs(localBounds.extents.y * scale.y),
                    Mathf.Abs(localBounds.extents.z * scale.z));
                maxDimension = Mathf.Max(localDimensions.x, localDimensions.y, localDimensions.z);
                radius = localDimensions.magnitude;
            }

            // Prefer the camera's horizontal/down directions directly.
            Transform cameraTransform = _currentDrawCam != null ? _currentDrawCam.transform : null;
            Transform shapeTransformForFallback = _measuredShape.transform;
            // Projection onto the view plane removes any forward component; a degenerate result
            // falls back to the shape's right axis.
            Vector3 rotationCenterRightDirection = cameraTransform != null
                ? Vector3.ProjectOnPlane(cameraTransform.right, cameraTransform.forward).normalized
                : Vector3.right;
            if (rotationCenterRightDirection.sqrMagnitude <= 0.0001f)
            {
                rotationCenterRightDirection = shapeTransformForFallback.right;
            }

            Vector3 rotationCenterDownDirection = cameraTransform != null
                ? Vector3.ProjectOnPlane(-cameraTransform.up, cameraTransform.forward).normalized
                : -shapeTransformForFallback.up;
            if (rotationCenterDownDirection.sqrMagnitude <= 0.0001f)
            {
                rotationCenterDownDirection = -shapeTransformForFallback.up;
            }

            // Push the label below the sphere's bottom point. The sphere spans
            // ~radius in every direction, so a ratio > 1.0 keeps the label clear of it
            // regardless of which axis direction is on screen-down.
            float downOffsetRatio = Mathf.Clamp(
                _rotationLabelDownOffsetRatio,
                RotationLabelOutsideSphereRatio,
                RotationLabelMaxDownOffsetRatio);

            // Example with radius 3 and maxDimension 2: ratio 1.85 clamps to 1.28, down offset
            // max(0.6, 3.84) = 3.84, right offset max(0.04, 0.16) = 0.16.
            Vector3 rotationCenter = center
                + rotationCenterDownDirection * Mathf.Max(_rotationLabelMinDownOffset, radius * downOffsetRatio)
                + rotationCenterRightDirection * Mathf.Max(_rotationLabelMinRightOffset, maxDimension * _rotationLabelRightOffsetRatio);
            Transform rotationReferenceTransform = cameraTransform != null ? cameraTransform : shapeTransformForFallback;
            SketchRulerDimensionLine line = GetDimensionLine(RulerDimensionLineType.Rotation);
            if (line == null)
            {
                return;
            }

            // Only the label is shown for rotation, at rotationCenter, facing the reference
            // transform.
            line.UpdateLabelOnly(rotationCenter, rotationReferenceTransform, angle, xCol);
        }

        private void UpdateMovementDecomposed(Vector3 startPos, Vector3 endPos, Transform referenceTransform)
        {
            // Total displacement since the drag started, in world space.
            Vector3 delta = endPos - startPos;
            Vector3 boundsCenter;
            Vector3 xAxisDirection;
            Vector3 yAxisDirection;
            Vector3 zAxisDirection;
            // Without a bounds frame, lines start at the current center with zero half-extents and
            // use the gizmo or shape axes.
            if (!TryGetRulerBoundsFrame(out boundsCenter, out xAxisDirection, out yAxisDirection, out zAxisDirection, out _, out _, out _, out float rulerHalfX, out float rulerHalfY, out float rulerHalfZ))
            {
                TryGetRulerAxisFrame(out xAxisDirection, out yAxisDirection, out zAxisDirection);
                boundsCenter = endPos;
                rulerHalfX = rulerHalfY = rulerHalfZ = 0.0f;
            }

            // Displacement is decomposed along the frame axes, so a rotated shape reports moves in
            // its own axes.
            float dx = Vector3.Dot(delta, xAxisDirection);
            float dy = Vector3.Dot(delta, yAxisDirection);
            float dz = Vector3.Dot(delta, zAxisDirection);
            float absDx = Mathf.Abs(dx);
            float absDy = Mathf.Abs(dy);
            float absDz = Mathf.Abs(dz);

            // Without movement along an axis, fall back to the side facing the camera.
            Vector3 camDir = _currentDrawCam != null ? (_currentDrawCam.transform.position - boundsCenter).normalized : Vector3.one.normalized;
            // Sign of each component, or the camera-facing side when the component is zero.
            float sx = absDx > Mathf.Epsilon ? Mathf.Sign(dx) : (Vector3.Dot(camDir, xAxisDirection) >= 0 ? 1f : -1f);
            float sy = absDy > Mathf.Epsilon ? Mathf.Sign(dy) : (Vector3.Dot(camDir, yAxisDirection) >= 0 ? 1f : -1f);
            float sz = absDz > Mathf.Epsilon ? Mathf.Sign(dz) : (Vector3.Dot(camDir, zAxisDirection) >= 0 ? 1f : -1f);

            // Each line starts on the trailing face and extends back by the moved distance.
            // Example: dx = 0.3, hx = 0.5 along right: start at center - 0.5·right, end at center
            // - 0.8·right, which is where that face was before the move.
            Vector3 xStart = boundsCenter - sx * xAxisDirection * rulerHalfX;
            Vector3 yStart = boundsCenter - sy * yAxisDirection * rulerHalfY;
            Vector3 zStart = boundsCenter - sz * zAxisDirection * rulerHalfZ;

            Vector3 xEnd = xStart - sx * xAxisDirection * absDx;
            Vector3 yEnd = yStart - sy * yAxisDirection * absDy;
            Vector3 zEnd = zStart - sz * zAxisDirection * absDz;

            // Axes with roughly zero movement are hidden; the label gets the signed component, the
            // line the absolute length.
            UpdateMovementAxisLine(RulerDimensionLineType.MovementX, !Mathf.Approximately(absDx, 0), xStart, xEnd, absDx, referenceTransform, _xAxisColor, dx);
            UpdateMovementAxisLine(RulerDimensionLineType.MovementY, !Mathf.Approximately(absDy, 0), yStart, yEnd, absDy, referenceTransform, _yAxisColor, dy);
            UpdateMovementAxisLine(RulerDimensionLineType.MovementZ, !Mathf.Approximately(absDz, 0), zStart, zEnd, absDz, referenceTransform, _zAxisColor, dz);
        }

        private void UpdateShapeAxisLine(RulerDimensionLineType lineType, bool showLine, Vector3 start, Vector3 end, float distance, Transform referenceTransform, Color axisColor, Vector3 offsetDirection)
        {
            if (!showLine)
            {
                HideDimension(lineType);
                return;
            }

            SketchRulerDimensionLine line = GetDimensionLine(lineType);
            if (line != null)
            {
                // Offset distance scales with the measured length via ResolveShapeDimensionOffset.
                line.UpdateAxisLine(start, end, distance, referenceTransform, ResolveShapeDimensionOffset(distance), 1.0f, axisColor, offsetDirection, false, null, false);
            }
        }

        private void UpdateMovementAxisLine(RulerDimensionLineType lineType, bool showLine, Vector3 start, Vector3 end, float distance, Transform referenceTransform, Color axisColor, float? labelValue = null)
        {
            // Convenience overload with no offset: zero direction and zero distance.
            UpdateMovementAxisLine(lineType, showLine, start, end, distance, referenceTransform, axisColor, labelValue, Vector3.zero, 0.0f);
        }

        /// <summary>
        /// Updates a movement axis line, offset by `offsetDistance` along `offsetDirection`.
        /// </summary>
        private void UpdateMovementAxisLine(RulerDimensionLineType lineType, bool showLine, Vector3 start, Vector3 end, float distance, Transform referenceTransform, Color axisColor, float? labelValue, Vector3 offsetDirection, float offsetDistance)
        {
            if (!showLine)
            {
                HideDimension(lineType);
                return;
            }

            SketchRulerDimensionLine line = GetDimensionLine(lineType);
            if (line != null)
            {
                line.UpdateAxisLine(start, end, distance, referenceTransform, offsetDistance, 1.0f, axisColor, offsetDirection, false, labelValue, true);
            }
        }

        private static float ResolveVisibleSideSign(float dot, float currentSign)
        {
            // Mathf.Sign returns +1 for zero, but a zero dot never gets here because it falls
            // inside the deadband.
            return Mathf.Abs(dot) < VisibleSideDeadband ? currentSign : Mathf.Sign(dot);
        }

        private float ResolveShapeDimensionOffset(float distance)
        {
            // Example: distance 2 gives 0.12, raised to 0.16; distance 4 gives 0.24; distance 10
            // gives 0.6, capped at 0.32 with the default serialized offset.
            float maxOffset = Mathf.Max(ShapeDimensionOffsetMin, Mathf.Min(_shapeDimensionOffset, ShapeDimensionOffsetMax));
            return Mathf.Clamp(distance * ShapeDimensionOffsetDistanceRatio, ShapeDimensionOffsetMin, maxOffset);
        }

        private void UpdateCoordinateAxisLine(RulerDimensionLineType lineType, float coordinateValue, Vector3 start, Vector3 end, Transform referenceTransform, Color axisColor)
        {
            float absoluteValue = Mathf.Abs(coordinateValue);
            UpdateMovementAxisLine(
                lineType,
                !Mathf.Approximately(absoluteValue, 0),
                start,
                end,
                absoluteValue,
                referenceTransform,
                axisColor,
                coordinateValue);
        }

        /// <summary>
        /// Baseline snapshot of center and rotation, tagged with the shape's instance ID so a later
        /// drag only uses it for the same shape.
        /// </summary>
        private void CacheStableShapeTransform()
        {
            if (_measuredShape == null)
            {
                return;
            }

            _tracking.LastStableShapeId = _measuredShape.GetInstanceID();
            _tracking.LastStablePosition = GetMeasuredWorldCenter();
            _tracking.LastStableRotation = _measuredShape.transform.rotation;
        }

        private bool ShouldDisplayRulerForCurrentState()
        {
            // All three must hold: tool on, state in CanDisplayRuler, and the measured shape still
            // selected.
            return _isActive && CanDisplayRuler(DrawingManager.CurrentSketchState) && HasActiveRulerTarget();
        }

        private bool HasActiveRulerTarget()
        {
            return _measuredShape != null && SketchInteractableSelection.Instance != null && _measuredShape.IsSelected;
        }

        private bool IsAny3DTransformGizmoActive()
        {
            // True whenever a gizmo object is available, dragging or not.
            return Get3DTransformGizmo() != null;
        }

        private bool IsAny3DTransformGizmoDragging()
        {
            TransformGizmo3D transformGizmo = Get3DTransformGizmo();
            return transformGizmo != null && transformGizmo.IsTransforming;
        }

        private Color GetActiveGizmoAxisColor()
        {
            TransformGizmo3D transformGizmo = Get3DTransformGizmo();
            if (transformGizmo == null)
            {
                return _xAxisColor;
            }

            switch (transformGizmo.ActiveAxis)
            {
                case Axis.X: return _xAxisColor;
                case Axis.Y: return _yAxisColor;
                case Axis.Z: return _zAxisColor;
                default: return _xAxisColor;
            }
        }

        private TransformGizmo3D Get3DTransformGizmo()
        {
            // SketchCameraManager's gizmo takes precedence; the cached stereo gizmo covers the
            // moment before the manager refreshes after a rig switch.
            if (SketchCameraManager.Instance != null && SketchCameraManager.TransformGizmo3D != null)
            {
                return SketchCameraManager.TransformGizmo3D;
            }

            // Runtime stereo switches the draw-tool camera rig at runtime. If the
            // manager has not refreshed yet, use the camera this service just resolved.
            return _stereoTransformGizmo;
        }

        private static TransformGizmo3D ResolveStereoTransformGizmo(Camera drawCamera)
        {
            if (SketchCameraManager.Instance != null)
            {
                TransformGizmo3D managerGizmo = SketchCameraManager.TransformGizmo3D;
                if (managerGizmo != null)
                {
                    return managerGizmo;
                }
            }

            // Looks for the gizmo component directly on the draw camera's GameObject.
            return drawCamera != null ? drawCamera.GetComponent<TransformGizmo3D>() : null;
        }

        /// <summary>
        /// Returns the combined world-space bounds of the shapes in the selection group.
        /// </summary>
        private Bounds ComputeGroupWorldBounds()
        {
            return SketchGroupHelper.GetCombinedWorldBounds(_groupShapes);
        }

        /// <summary>
        /// Frame source in priority order: gizmo bounds handle, world-axis-aligned group bounds,
        /// then the single shape's mesh bounds scaled into its local axes. Returns true when any
        /// dimension exceeds 0.001; all outputs are defaulted first so callers can use them on
        /// failure.
        /// </summary>
        private bool TryGetRulerBoundsFrame(
            out Vector3 center,
            out Vector3 right,
            out Vector3 up,
            out Vector3 forward,
            out float width,
            out float height,
            out float depth,
            out float hx,
            out float hy,
            out float hz)
        {
            center = Vector3.zero;
            right = Vector3.right;
            up = Vector3.up;
            forward = Vector3.forward;
            width = height = depth = hz = hy = hx = 0.0f;

            TransformGizmo3D transformGizmo = Get3DTransformGizmo();
            if (transformGizmo != null &&
                transformGizmo.TryGetCurrentBoundsHandleInfo(out Vector3 gizmoSize, out center, out right, out up, out forward))
            {
                // Gizmo axes may arrive unnormalized or zero; zero falls back to the world axis.
                right = NormalizeOrFallback(right, Vector3.right);
                up = NormalizeOrFallback(up, Vector3.up);
                forward = NormalizeOrFallback(forward, Vector3.forward);

                width = Mathf.Abs(gizmoSize.x);
                height = Mathf.Abs(gizmoSize.y);
                depth = Mathf.Abs(gizmoSize.z);
                hx = width * 0.5f;
                hy = height * 0.5f;
                hz = depth * 0.5f;
                return width > 0.001f || height > 0.001f || depth > 0.001f;
            }

            if (_measuredShape == null)
            {
                return false;
            }

            // Group bounds are world-aligned, so right/up/forward keep their world-axis defaults.
            if (_groupShapes != null && _groupShapes.Count > 1)
            {
                Bounds groupBounds = ComputeGroupWorldBounds();
                center = groupBounds.center;
                width = groupBounds.size.x;
                height = groupBounds.size.y;
                depth = groupBounds.size.z;
                hx = groupBounds.extents.x;
                hy = groupBounds.extents.y;
                hz = groupBounds.extents.z;
                return width > 0.001f || height > 0.001f || depth > 0.001f;
            }

            Bounds localBounds = _measuredShape.meshBounds;
            Transform shapeTransform = _measuredShape.transform;
            Vector3 lossyScale = shapeTransform.lossyScale;
            center = shapeTransform.TransformPoint(localBounds.center);
            right = NormalizeOrFallback(shapeTransform.right, Vector3.right);
            up = NormalizeOrFallback(shapeTransform.up, Vector3.up);
            forward = NormalizeOrFallback(shapeTransform.forward, Vector3.forward);
            width = Mathf.Abs(localBounds.size.x * lossyScale.x);
            height = Mathf.Abs(localBounds.size.y * lossyScale.y);
            depth = Mathf.Abs(localBounds.size.z * lossyScale.z);
            // Half-extents use the absolute scale so negative scaling doesn't flip them.
            hx = localBounds.extents.x * Mathf.Abs(lossyScale.x);
            hy = localBounds.extents.y * Mathf.Abs(lossyScale.y);
            hz = localBounds.extents.z * Mathf.Abs(lossyScale.z);
            return width > 0.001f || height > 0.001f || depth > 0.001f;
        }

        /// <summary>
        /// Same priority as TryGetRulerBoundsFrame but axes only; on false the world axes remain.
        /// </summary>
        private bool TryGetRulerAxisFrame(out Vector3 right, out Vector3 up, out Vector3 forward)
        {
            right = Vector3.right;
            up = Vector3.up;
            forward = Vector3.forward;

            TransformGizmo3D transformGizmo = Get3DTransformGizmo();
            if (transformGizmo != null &&
                transformGizmo.TryGetCurrentBoundsHandleInfo(out _, out _, out right, out up, out forward))
            {
                right = NormalizeOrFallback(right, Vector3.right);
                up = NormalizeOrFallback(up, Vector3.up);
                forward = NormalizeOrFallback(forward, Vector3.forward);
                return true;
            }

            if (_measuredShape == null)
            {
                return false;
            }

            right = NormalizeOrFallback(_measuredShape.transform.right, Vector3.right);
            up = NormalizeOrFallback(_measuredShape.transform.up, Vector3.up);
            forward = NormalizeOrFallback(_measuredShape.transform.forward, Vector3.forward);
            return true;
        }

        private static Vector3 NormalizeOrFallback(Vector3 direction, Vector3 fallback)
        {
            // Vectors with squared length 0.0001 or less (length ≤ 0.01) are replaced by the
            // fallback.
            return direction.sqrMagnitude > 0.0001f ? direction.normalized : fallback;
        }

        private Vector3 GetMeasuredWorldCenter()
        {
            // Groups use the center of the combined bounds; a single shape uses
            // SketchGroupHelper's center.
            if (_groupShapes != null && _groupShapes.Count > 1)
            {
                return ComputeGroupWorldBounds().center;
            }

            return SketchGroupHelper.GetWorldCenterIncludingGroup(_measuredShape);
        }

        private void HideShapeDimensionsOnly()
        {
            HideDimension(RulerDimensionLineType.Width);
            HideDimension(RulerDimensionLineType.Height);
            HideDimension(RulerDimensionLineType.Depth);
        }

        private void HideMovementDimensions()
        {
            HideDimension(RulerDimensionLineType.MovementX);
            HideDimension(RulerDimensionLineType.MovementY);
            HideDimension(RulerDimensionLineType.MovementZ);
        }

        private void HideAllDimensions()
        {
            // Uses SetActive(false) per line; null entries are skipped.
            if (_dimensionLines == null)
            {
                return;
            }

            foreach (SketchRulerDimensionLine line in _dimensionLines)
            {
                if (line != null)
                {
                    line.SetActive(false);
                }
            }
        }

        private void HideDimension(RulerDimensionLineType lineType)
        {
            SketchRulerDimensionLine line = GetDimensionLine(lineType);
            if (line != null)
            {
                line.SetActive(false);
            }
        }

        private SketchRulerDimensionLine GetDimensionLine(RulerDimensionLineType lineType)
        {
            int index = (int)lineType;
            // Indices outside the array return null, so callers skip the line instead of throwing.
            return _dimensionLines != null && index >= 0 && index < _dimensionLines.Length
                ? _dimensionLines[index]
                : null;
        }

        private static bool CanDisplayRuler(SketchStateType state)
        {
            // Ruler only shows in Idle and the three 3D transform states; other states hide it.
            return state == SketchStateType.Idle ||
                   state == SketchStateType.Move3DShape ||
                   state == SketchStateType.Rotate3DShape ||
                   state == SketchStateType.Scale3DShape;
        }

        private static bool IsGridCoordinateState(SketchStateType state)
        {
            return state == SketchStateType.Idle ||
                   state == SketchStateType.Move3DShape;
        }

        /// <summary>
        /// Updates the cached camera reference and propagates it to all dimension lines when it changes
        /// </summary>
        private void SetCameraReference()
        {
            // Work happens only when the camera changes, so calling this every frame is cheap.
            Camera nextCamera = GetCurrentDrawCamera();
            if (_currentDrawCam == nextCamera)
            {
                return;
            }

            _currentDrawCam = nextCamera;
            _stereoTransformGizmo = ResolveStereoTransformGizmo(_currentDrawCam);

            if (_dimensionLines == null)
            {
                return;
            }

            foreach (SketchRulerDimensionLine line in _dimensionLines)
            {
                if (line != null)
                {
                    line.SetCamera(_currentDrawCam);
                }
            }
        }

        /// <summary>
        /// Returns the camera corresponding to the active draw tool mode (stereo, desktop, or fallback)
        /// </summary>
        private static Camera GetCurrentDrawCamera()
        {
            // Fallback chain: Camera.main without a manager, the camera for the active mode,
            // otherwise stereo, sketch, then Camera.main.
            if (SketchCameraManager.Instance == null)
            {
                return Camera.main;
            }

            switch (SketchCameraManager.Instance.CurrentCam)
            {
                case SketchModuleCamType.StereoCamera:
                    return SketchCameraManager.Instance.StereoCamera;
                case SketchModuleCamType.SketchCamera:
                    return SketchCameraManager.Instance.SketchCamera;
                default:
                    if (SketchCameraManager.Instance.StereoCamera != null)
                    {
                        return SketchCameraManager.Instance.StereoCamera;
                    }

                    return SketchCameraManager.Instance.SketchCamera != null
                        ? SketchCameraManager.Instance.SketchCamera
                        : Camera.main;
            }
        }

        private struct RulerTransformTracking
        {
            public Vector3 LastStablePosition;
            public Vector3 MoveStartPosition;
            public Quaternion LastStableRotation;
            public Quaternion RotateStartRotation;
            public int LastStableShapeId;
            public int MoveShapeId;
            public int RotateShapeId;
            public bool IsMoving;
            public bool IsRotating;

            public void StopTransformTracking()
            {
                IsMoving = false;
                IsRotating = false;
            }

            /// <summary>
            /// Only resets the moving and rotating flags; snapshots are kept.
            /// </summary>
            public void ClearVisuals()
            {
                StopTransformTracking();
            }
        }
    }
}
