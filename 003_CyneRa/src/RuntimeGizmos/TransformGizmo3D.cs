/*
 * Runs a camera-mounted 3D gizmo that moves, scales and rotates the selected shapes inside an
 * oriented bounding box fitted around them. SetNearAxis picks what lies under the mouse: move
 * arrows and scale cubes through physics colliders, bounds faces through a ray-box slab test, and
 * rotate rings through screen-space distance. SetLines rebuilds all handle geometry from the
 * current bounds frame, and SubmitGizmoGeometry draws it with base, hover or selected colours.
 * SetLines also fills the handle infos and ring hit lines that collider syncing and hit testing
 * read later, so a drawing pass must run before either one sees current data. On press, the
 * TransformSelected coroutine captures the start pivot, the bounds frame and per-target snapshots,
 * then feeds each frame's drag-plane hit to the move, scale or rotate routine until release, when
 * it posts an undo/redo command group and resets the shared state.
 */
using System.Collections;
using System.Collections.Generic;
using CommandUndoRedo;
using Custom.ContextWheel;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// Unity adds a Camera if the GameObject lacks one. Inside this class, transform is that
    /// object's transform, and the code uses it for the free-drag plane normal and the uniform
    /// scale direction.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class TransformGizmo3D : TransformGizmo
    {
        /// <summary>
        /// Set by ApplyHandleTag when the mouse ray hits a move-arrow collider, and reset at the
        /// start of every SetNearAxis. IsAxisHighlighted uses it so that hovering a bounds face on
        /// the same axis does not light the arrow.
        /// </summary>
        private bool moveArrowHoverActive;
        /// <summary>
        /// Same role as moveArrowHoverActive, but for scale cube and neck colliders.
        /// </summary>
        private bool scaleHandleHoverActive;
        /// <summary>
        /// Arrow length from the last AddMoveHandles call. SyncMoveArrowColliders divides it by
        /// MoveArrowLengthMultiplier to get the collider scale; while it is still 0, every arrow
        /// collider stays disabled.
        /// </summary>
        private float moveArrowLengthCached;
        /// <summary>
        /// Neck offset from the last AddScaleHandles call. While it is 0 or less,
        /// SyncScaleColliders disables the neck capsules.
        /// </summary>
        private float scaleNeckOutwardOffsetCached;
        /// <summary>
        /// Visual neck width from the last AddScaleHandles call; half of it becomes the capsule
        /// radius.
        /// </summary>
        private float scaleNeckWidthCached;
        /// <summary>
        /// True only during a free (Axis.Any) rotate drag. AddRotateHandles then empties
        /// rotateRingHitLines after building them, so the rings are drawn but cannot be hit until
        /// the drag ends and the flag is cleared.
        /// </summary>
        private bool suppressRotateRingHitboxes;
        /// <summary>
        /// Bounds face under the mouse, set by TrySetInteriorTransformSelection and reset to
        /// default (IsValid false) at the start of SetNearAxis. It fixes the origin of the move
        /// drag plane and which face quad gets tinted.
        /// </summary>
        private BoundsFaceInfo highlightedInteriorFace;
        /// <summary>
        /// These three fields hold a snapshot of the bounds frame taken when a move drag starts.
        /// GetCurrentVisualBoundsHandleFrame translates the snapshot by the pivot's travel, so the
        /// handles slide with the drag instead of being refitted every frame.
        /// </summary>
        private bool hasFrozenMoveHandleFrame;
        private BoundsHandleFrame frozenMoveHandleFrame;
        private Vector3 frozenMoveHandlePivot;
        /// <summary>
        /// Set only by TryPickupUnselectedTarget. It makes TransformSelected wait for a real drag
        /// before moving, skip the undo entry when nothing moved, and clear the selection
        /// afterwards.
        /// </summary>
        private bool _isPickupDrag;
        /// <summary>
        /// Static toggles shared by every instance. Symmetrical scale keeps the centre or pivot
        /// fixed instead of the opposite face; the uniform handle mode scales all axes from the
        /// cube handles.
        /// </summary>
        public static bool UseSymmetricalScale { get; set; }
        public static bool UseUniformScaleHandle { get; set; }
        public Axis ActiveAxis => nearAxis;
        public float ActiveMoveAxisSign => activeMoveAxisSign;

        /// <summary>
        /// Convenience overload that discards the three frame directions.
        /// </summary>
        public bool TryGetCurrentBoundsHandleInfo(out Vector3 dimensions, out Vector3 center)
        {
            return TryGetCurrentBoundsHandleInfo(out dimensions, out center, out _, out _, out _);
        }

        /// <summary>
        /// Reports the size, centre and axes of the current bounds frame, without the surface lift.
        /// It returns false and leaves the defaults (zero size and centre, world axes) when there
        /// is no main target.
        /// </summary>
        public bool TryGetCurrentBoundsHandleInfo(
            out Vector3 dimensions,
            out Vector3 center,
            out Vector3 right,
            out Vector3 up,
            out Vector3 forward)
        {
            dimensions = Vector3.zero;
            center = Vector3.zero;
            right = Vector3.right;
            up = Vector3.up;
            forward = Vector3.forward;
            if (MainTargetRoot == null) return false;

            // Pivot and axes are refreshed only while idle. During a drag, SetPivotPointOffset
            // keeps moving the pivot and DoMovementTransform reads PivotPoint minus the start
            // pivot, so recomputing it here would discard that travel.
            if (!IsTransforming)
            {
                SetPivotPoint();
                SetAxisInfo();
            }

            var frame = CalculateBoundsHandleFrame(false);
            dimensions = new Vector3(frame.SizeX, frame.SizeY, frame.SizeZ);
            center = frame.Center;
            right = frame.XDirection;
            up = frame.YDirection;
            forward = frame.ZDirection;
            return true;
        }

        public static bool AllowPopupPatternCenterUsage { get; set; }

        /// <summary>
        /// Visible and hittable only in the three 3D shape edit states and AddText, unless the
        /// static override is on. SyncGizmoColliders also checks this, so colliders switch off
        /// outside these states.
        /// </summary>
        protected override bool CanDraw
        {
            get
            {
                if (AllowPopupPatternCenterUsage) return true;

                var patternEdit = DrawingManager.CurrentSketchState;
                return patternEdit is SketchStateType.Move3DShape or SketchStateType.Rotate3DShape or
                    SketchStateType.Scale3DShape or SketchStateType.AddText;
            }
        }

        /// <summary>
        /// Most of these values are multiplied by GetGizmoSizeBasis, so the gizmo grows with the
        /// selection. For example, with a basis of 8, the line width is 0.0026 × 8 ≈ 0.021.
        /// </summary>
        [Header("Gizmo3D Settings - Overall")]
        [SerializeField]
        private float BoundsLineWidthMultiplier = 0.0026f;
        [SerializeField]
        private float BoundsHandleSizeMultiplier = 0.026f;
        [SerializeField]
        private float MinHalfExtentMultiplier = 0.06f;
        [SerializeField]
        private float HandleHitPaddingMultiplier = 0.016f;
        [SerializeField]
        private float RotateRingWidthMultiplier = 2.1f;
        [SerializeField]
        private float ScaleHandleSizeMultiplier = 0.58f;

        /// <summary>
        /// AddMoveHandles places each move handle at a distance of basis × this × 0.35. With a
        /// basis of 8 that is 8 × 0.08 × 0.35 ≈ 0.224.
        /// </summary>
        [SerializeField]
        private float EdgeHandleOffsetMultiplier = 0.08f;
        /// <summary>
        /// Distance by which the frame pivot is lifted along the sketch surface's up vector, when
        /// CalculateBoundsHandleFrame is asked for the surface offset.
        /// </summary>
        [SerializeField]
        private float SurfacePlaneLiftDistance = 0.01f;
        [SerializeField]
        private float InteriorFaceHighlightOpacity = 0.24f;
        /// <summary>
        /// GetGizmoSizeBasis returns the average bounds size times this ratio, never below
        /// GizmoMinWorldSize. A 1×2×3 box averages 2 and gives 8; a 0.01 box gives 0.04, which is
        /// raised to 0.15.
        /// </summary>
        [SerializeField]
        private float GizmoSizeBoundsRatio = 4.0f;
        [SerializeField]
        private float GizmoMinWorldSize = 0.15f;


        [Header("Gizmo3D Settings - Move")]
        [SerializeField]
        private float MoveArrowLengthMultiplier = 3.4f;
        [SerializeField]
        private float MoveArrowWidthMultiplier = 0.13f;
        [SerializeField]
        private float MoveArrowHeadSizeMultiplier = 0.6f;
        /// <summary>
        /// Geometry buffers that SetLines clears and refills every pass; SubmitGizmoGeometry draws
        /// them.
        /// </summary>
        private readonly AxisVectors moveHandleArrowLines = new AxisVectors();
        private readonly AxisVectors moveHandleArrowHeads = new AxisVectors();
        private readonly AxisVectors scaleHandleGripLines = new AxisVectors();
        private readonly List<Vector3> interiorFaceHighlight = new List<Vector3>();
        private readonly List<Vector3> rotateSphereFillTriangles = new List<Vector3>();
        /// <summary>
        /// Rotate ring segments stored as start/end pairs. TrySetRotateSelection projects them to
        /// the screen to measure how far the mouse is from each ring.
        /// </summary>
        private readonly AxisVectors rotateRingHitLines = new AxisVectors();
        /// <summary>
        /// Handle infos indexed 0 = X, 1 = Y, 2 = Z, written by AddMoveHandles and AddScaleHandles.
        /// Collider syncing reads them to place colliders, and GetScaleHandleCenter reads the scale
        /// set.
        /// </summary>
        private readonly HandleSquareInfo[] moveHandleInfos = new HandleSquareInfo[3];
        private readonly HandleSquareInfo[] scaleHandleInfos = new HandleSquareInfo[3];
        /// <summary>
        /// Side (+1 or -1) of the move arrow under the mouse, taken from the collider tag. During
        /// an axis drag it pins the dragged handle to that side; it returns to 1 on the next hover
        /// and at drag end.
        /// </summary>
        private float activeMoveAxisSign = 1f;

        [Header("Gizmo3D Settings - Rotation")]
        [SerializeField]
        private float RotateSphereHitPaddingPixels = 16f;
        /// <summary>
        /// Bounds for the ring pick threshold in pixels; GetRotateRingHitThreshold clamps into this
        /// range.
        /// </summary>
        [SerializeField]
        private float RotateRingMinHitPixels = 36f;
        [SerializeField]
        private float RotateRingMaxHitPixels = 72f;
        /// <summary>
        /// Offset, as a fraction of ring radius, passed to the arc visibility test that decides
        /// which ring segments are drawn.
        /// </summary>
        [SerializeField]
        private float RotateArcVisibilityCutoff = 0.02f;
        private static readonly Color RotateSphereColor = new Color(0.34f, 0.36f, 0.39f, 0.32f);

        [Header("Gizmo3D Settings - Scale")]
        [SerializeField]
        private float ScaleLineLengthMultiplier = 1.15f;
        [SerializeField]
        private float ScaleNeckWidthMultiplier = 0.08f;
        [SerializeField]
        private float ScaleHeadSizeMultiplier = 0.6f;
        /// <summary>
        /// Which side of the box (+1 or -1) each axis's handle sits on, as chosen by
        /// RefreshVisibleFaceSigns. They are not refreshed during a drag, so handles do not hop
        /// sides while the box moves.
        /// </summary>
        private float visibleFaceSignX = 1f;
        private float visibleFaceSignY = 1f;
        private float visibleFaceSignZ = 1f;
        /// <summary>
        /// Axis that points most nearly along the view direction; InvalidateHandleForHiddenAxis
        /// drops that axis's handle.
        /// </summary>
        Axis hiddenForwardAxis;

        const int AxisCount = 3;

        /// <summary>
        /// Maps the inherited sketch mode to a transform kind; any other mode falls back to Move.
        /// </summary>
        protected override TransformType TransformType
        {
            get
            {
                return mode switch
                {
                    SketchStateType.Move3DShape => TransformType.Move,
                    SketchStateType.Scale3DShape => TransformType.Scale,
                    SketchStateType.Rotate3DShape => TransformType.Rotate,
                    _ => TransformType.Move
                };
            }
        }

        /// <summary>
        /// Cancels any pending pivot-refresh coroutine before starting a new one, so repeated
        /// enables leave at most one running.
        /// </summary>
        public override void OnEnable()
        {
            if (forceUpdatePivotCoroutine != null)
            {
                StopCoroutine(forceUpdatePivotCoroutine);
                forceUpdatePivotCoroutine = null;
            }

            forceUpdatePivotCoroutine = StartCoroutine(ForceUpdatePivotPointAtEndOfFrame());

        }

        protected override bool DrawHandleZAxis => true;

        protected override bool DrawHandlePlanes => true;

        /// <summary>
        /// Makes the base class hit-test in LateUpdate.
        /// </summary>
        protected override bool HitTestInLateUpdate => true;

        /// <summary>
        /// Collider syncing is delegated to SyncGizmoColliders, which builds the colliders on first
        /// use.
        /// </summary>
        protected override void SyncColliders()
        {
            SyncGizmoColliders();
        }

        /// <summary>
        /// Runs the base teardown, then destroys the collider hierarchy and the arrow mesh that
        /// this class created.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            DestroyGizmoColliders();
        }

        /// <summary>
        /// Coroutine that drives one drag from press to release. It captures start values once,
        /// applies per-frame changes from the mouse's hit on a drag plane, and on release records
        /// an undo group and restores shared flags.
        /// </summary>
        protected override IEnumerator TransformSelected(TransformType transType)
        {
            IsTransforming = true;

            // A pickup drag starts on a shape that was not selected. It only becomes a transform
            // once the mouse travels more than 6 pixels from the press point.
            if (_isPickupDrag)
            {
                Vector2 pickupMouseDown = Input.mousePosition;
                bool draggedPastThreshold = false;

                while (!Input.GetMouseButtonUp(0))
                {
                    if (Vector2.Distance(
                            Input.mousePosition,
                            pickupMouseDown
                        ) >
                        6f)
                    {
                        draggedPastThreshold = true;
                        break;
                    }

                    yield return null;
                }

                // Released before the 6-pixel threshold: the drag is abandoned with no change and
                // no undo entry. The picked shapes stay selected, and the axis selection is
                // cleared.
                if (!draggedPastThreshold)
                {
                    _isPickupDrag = false;

                    IsTransforming = false;
                    SetTranslatingAxis(TransformType, Axis.None, Axis.None);
                    yield break;
                }
            }

            // Other context-wheel and shape hover interactions are switched off for the drag and
            // restored after release.
            GenericContextWheelInteractable.AllowInteractable = false;
            SketchSolidInteractable.AllowHovering = false;

            TotalScaleAmount = 0f;
            TotalRotationAmount = Quaternion.identity;
            // Free rotation hides ring hit lines for the whole drag. Clearing them here covers the
            // frame before the next SetLines.
            suppressRotateRingHitboxes = transType == TransformType.Rotate && nearAxis == Axis.Any;
            if (suppressRotateRingHitboxes)
                rotateRingHitLines.Clear();

            var originalPivot = PivotPoint;
            // Freezes the handle layout for move drags so the visual frame only translates.
            if (transType == TransformType.Move)
                FreezeMoveHandleFrame(originalPivot);
            // Both frames are computed without the surface lift, so scale and rotate pivots sit on
            // the true bounds.
            var originalBoundsFrame = transType is TransformType.Scale or TransformType.Rotate
                ? CalculateBoundsHandleFrame(false)
                : default;
            var originalScaleBoundsFrame = transType == TransformType.Scale
                ? CalculateBoundsHandleFrame(false)
                : default;
            // When several roots rotate together they turn about the bounds centre; a single root
            // turns about the gizmo pivot.
            var rotatePivotPoint = transType == TransformType.Rotate && targetRootsOrdered.Count > 1
                ? originalBoundsFrame.Center
                : originalPivot;
            var interactionPivot = transType == TransformType.Rotate
                ? rotatePivotPoint
                : originalPivot;
            // A face drag (HasTranslatingAxisPlane) moves in the plane whose normal is the face
            // axis. Other drags use a plane through the pivot facing this camera, and
            // projectedAxis is the axis flattened onto that plane so screen motion can be measured
            // along it.
            var axis = GetNearAxisDirection(out var otherAxis1, out var otherAxis2);
            var planeNormal = HasTranslatingAxisPlane
                ? axis
                : (transform.position - interactionPivot).normalized;
            var projectedAxis = Vector3.ProjectOnPlane(axis, planeNormal).normalized;
            // The handle's world centre, whether the grabbed face is on the + or - side, and the
            // opposite-face anchor are all fixed at drag start, so they do not follow the shape
            // while it scales.
            var scaleHandleCenter = transType == TransformType.Scale
                ? GetScaleHandleCenter(originalPivot, axis)
                : Vector3.zero;
            var scaleAnchorPoint = transType == TransformType.Scale
                ? GetScaleAnchorPoint(originalBoundsFrame, scaleHandleCenter, originalPivot)
                : originalPivot;
            var usesGroupScaleBounds = transType == TransformType.Scale && targetRootsOrdered.Count > 1;
            // Scale pivot choice. Dragging one axis without symmetry pins the opposite face
            // (scaleAnchorPoint); uniform or symmetric drags use the bounds centre for groups and
            // the gizmo pivot for a single root.
            var scalePivotPoint = transType == TransformType.Scale
                ? usesGroupScaleBounds
                    ? nearAxis != Axis.Any && !UseSymmetricalScale
                        ? scaleAnchorPoint
                        : originalBoundsFrame.Center
                    : nearAxis != Axis.Any && !UseSymmetricalScale
                        ? scaleAnchorPoint
                        : originalPivot
                : originalPivot;
            var scaleHandleFaceSign = transType == TransformType.Scale
                ? GetScaleHandleFaceSign(originalBoundsFrame, scaleHandleCenter, axis, originalPivot)
                : 0f;
            // Snapshots each root's position, rotation, scale and, for single-face drags, its
            // pinned face point. DoScaleTransform rebuilds every frame from these snapshots
            // instead of compounding changes.
            var scaleStartStates = transType == TransformType.Scale
                ? CaptureScaleStartStates(originalBoundsFrame, scaleHandleFaceSign)
                : null;
            var initialUniformScaleDirection = Vector3.zero;
            var movementPlaneOrigin = originalPivot;
            var initialPlaneMousePosition = Vector3.zero;

            // For face drags the plane passes through the hovered face centre, not the pivot, so
            // the plane sits where the user actually clicked. Vector3.zero is treated as "no
            // intersection" throughout, so a zero result falls back to the pivot plane.
            if (transType == TransformType.Move && HasTranslatingAxisPlane)
            {
                movementPlaneOrigin = GetMovementPlaneOrigin(
                    CalculateBoundsHandleFrame(),
                    originalPivot);
                initialPlaneMousePosition = Geometry.LinePlaneIntersect(
                    MouseRay.origin,
                    MouseRay.direction,
                    movementPlaneOrigin,
                    planeNormal
                );
                if (initialPlaneMousePosition == Vector3.zero)
                {
                    initialPlaneMousePosition = Geometry.LinePlaneIntersect(
                        MouseRay.origin,
                        MouseRay.direction,
                        originalPivot,
                        planeNormal
                    );
                }
            }

            // Snap accumulators are returned by the Do* methods and passed back in on the next
            // frame, carrying remainders that have not yet reached a full snap step.
            var currentSnapMovementAmount = Vector3.zero;
            var currentSnapRotationAmount = 0f;
            var currentSnapScaleAmount = 0f;
            var initialMousePosition = Vector3.zero;
            var hasInitialMousePosition = false;
            var previousMousePos = Vector3.zero;
            // Fetched before any change is applied. After release, StoreNewTransformValues is
            // called on each one and the set is posted as a single group.
            var transformCommands = GetTransformCommands();

            while (!Input.GetMouseButtonUp(0))
            {
                var ray = MouseRay;
                // Must match the plane used for initialPlaneMousePosition, otherwise absolute
                // face-drag offsets would mix two planes.
                var dragPlaneOrigin = transType == TransformType.Move && HasTranslatingAxisPlane
                    ? movementPlaneOrigin
                    : interactionPivot;
                var mousePosition = Geometry.LinePlaneIntersect(
                    ray.origin,
                    ray.direction,
                    dragPlaneOrigin,
                    planeNormal
                );
                // The first non-zero hit becomes the reference for absolute snapping and for the
                // uniform scale direction.
                if (!hasInitialMousePosition && mousePosition != Vector3.zero)
                {
                    initialMousePosition = mousePosition;
                    hasInitialMousePosition = true;
                }

                // Snapping applies only to axis drags, when snapping is on globally or Left Ctrl
                // is held.
                bool isSnapping = CanSnapCurrentDrag() &&
                    (SnapEnabled || Input.GetKey(KeyCode.LeftControl));
                // Nothing is applied until two consecutive frames have valid hits. The first loop
                // pass only records previousMousePos, and a missed plane hit skips the frame.
                if (previousMousePos != Vector3.zero && mousePosition != Vector3.zero)
                {
                    switch (transType)
                    {
                        case TransformType.Move:
                            currentSnapMovementAmount = DoMovementTransform(
                                mousePosition,
                                previousMousePos,
                                initialMousePosition,
                                hasInitialMousePosition,
                                axis,
                                projectedAxis,
                                otherAxis1,
                                otherAxis2,
                                originalPivot,
                                initialPlaneMousePosition,
                                isSnapping,
                                currentSnapMovementAmount
                            );
                            break;
                        case TransformType.Scale:
                            // The uniform scale direction is fixed once per drag, from pivot to
                            // the first mouse hit. Fallbacks are the pivot-to-handle direction and
                            // then the camera's right vector, so a zero offset never produces a
                            // zero direction.
                            if (UseUniformScaleHandle && initialUniformScaleDirection == Vector3.zero)
                            {
                                var initialUniformScaleOffset = hasInitialMousePosition
                                    ? initialMousePosition - originalPivot
                                    : mousePosition - originalPivot;
                                if (initialUniformScaleOffset.sqrMagnitude > Mathf.Epsilon)
                                {
                                    initialUniformScaleDirection = initialUniformScaleOffset.normalized;
                                }
                                else
                                {
                                    var fallbackUniformScaleDirection = scaleHandleCenter - originalPivot;
                                    initialUniformScaleDirection = fallbackUniformScaleDirection.sqrMagnitude > Mathf.Epsilon
                                        ? fallbackUniformScaleDirection.normalized
                                        : MyCamera.transform.right;
                                }
                            }
                            currentSnapScaleAmount = DoScaleTransform(
                                mousePosition,
                                previousMousePos,
                                initialMousePosition,
                                hasInitialMousePosition,
                                axis,
                                projectedAxis,
                                planeNormal,
                                scaleHandleCenter,
                                scalePivotPoint,
                                originalPivot,
                                originalBoundsFrame,
                                originalScaleBoundsFrame,
                                scaleHandleFaceSign,
                                scaleStartStates,
                                initialUniformScaleDirection,
                                isSnapping,
                                currentSnapScaleAmount
                            );
                            break;
                        case TransformType.Rotate:
                            currentSnapRotationAmount = DoRotationTransform(
                                mousePosition,
                                previousMousePos,
                                axis,
                                rotatePivotPoint,
                                planeNormal,
                                isSnapping,
                                currentSnapRotationAmount
                            );
                            break;
                    }
                }

                previousMousePos = mousePosition;
                yield return null;
            }

            // A pickup counts as a move only if the pivot travelled more than Mathf.Epsilon. A
            // pickup that ends where it started records nothing, while normal drags always record
            // a group.
            var pickup = _isPickupDrag;
            var isPickupMove = pickup && (this.PivotPoint - originalPivot).sqrMagnitude > Mathf.Epsilon;

            if (!pickup || isPickupMove)
            {
                foreach (var command in transformCommands)
                    ((TransformCommand)command).StoreNewTransformValues();

                var commandGroup = new CommandGroup();
                commandGroup.Set(transformCommands);
                TransformGizmo.onCommandGroupAdded?.Invoke(commandGroup);
            }

            // Resets the per-drag state that SetLines, hit testing and colouring read, so the next
            // hover starts clean.
            TotalRotationAmount = Quaternion.identity;
            TotalScaleAmount = 0f;
            suppressRotateRingHitboxes = false;
            activeMoveAxisSign = 1f;
            hasFrozenMoveHandleFrame = false;

            IsTransforming = false;
            GenericContextWheelInteractable.AllowInteractable = true;
            SketchSolidInteractable.AllowHovering = true;

            // Stamps the frame on which the drag ended into the inherited _lastTransformEndFrame
            // field.
            _lastTransformEndFrame = Time.frameCount;

            SetTranslatingAxis(TransformType, Axis.None, Axis.None);

            // A picked-up shape is deselected again after the drag.
            if (pickup)
                ClearTargets(doHistoryStep: false);

            _isPickupDrag = false;

            // Rebuilds pivot, axes and geometry so the next frame draws from the final positions.
            SetPivotPoint();
            SetAxisInfo();
            SetLines();
        }

        /// <summary>
        /// Plane drags never snap, because isSnapping in TransformSelected requires this to return
        /// true.
        /// </summary>
        private bool CanSnapCurrentDrag()
        {
            return !HasTranslatingAxisPlane;
        }

        private void FreezeMoveHandleFrame(Vector3 originalPivot)
        {
            frozenMoveHandleFrame = CalculateBoundsHandleFrame();
            frozenMoveHandlePivot = originalPivot;
            hasFrozenMoveHandleFrame = true;
        }

        /// <summary>
        /// Outside a move drag this is the live frame. During a move drag it is the frozen frame
        /// shifted by the pivot's travel; for example, a pivot moved by (1,0,0) shifts the frozen
        /// pivot by (1,0,0), with size and axes unchanged.
        /// </summary>
        private BoundsHandleFrame GetCurrentVisualBoundsHandleFrame()
        {
            if (!IsTransforming || !hasFrozenMoveHandleFrame)
                return CalculateBoundsHandleFrame();

            var frame = frozenMoveHandleFrame;
            frame.Pivot += PivotPoint - frozenMoveHandlePivot;
            return frame;
        }

        protected sealed override TransformSpace GetTransformSpace()
        {
            return TransformSpace.Local;
        }

        /// <summary>
        /// If the target has a child named "PivotPoint", the rotation is handed to DrawingManager
        /// around that child's position and true is returned. Otherwise it returns false and the
        /// caller handles the rotation.
        /// </summary>
        protected override bool TrySetRotationWithSpecialPivot(Transform target, Vector3 rotationAxis, float rotateAmount)
        {
            var specialPivot = target.Find("PivotPoint");
            if (specialPivot != null)
                DrawingManager.SetShapeRotParent(target, target.localRotation, specialPivot.position, rotationAxis, rotateAmount);

            return specialPivot != null;
        }

        /// <summary>
        /// Computes this frame's world offset, applies it to every root and to the pivot, and
        /// returns the snap remainder for the next call. Face drags use absolute offsets from the
        /// drag start; axis drags use per-frame deltas along the axis.
        /// </summary>
        private Vector3 DoMovementTransform(
            Vector3 mousePosition,
            Vector3 previousMousePosition,
            Vector3 initialMousePosition,
            bool hasInitialMousePosition,
            Vector3 axis,
            Vector3 projectedAxis,
            Vector3 otherAxis1,
            Vector3 otherAxis2,
            Vector3 originalPivot,
            Vector3 initialPlaneMousePosition,
            bool isSnapping,
            Vector3 currentSnapMovementAmount
        )
        {
            var biggestDistance = 0f;
            var movement = Vector3.zero;

            if (HasTranslatingAxisPlane)
            {
                if (initialPlaneMousePosition == Vector3.zero)
                {
                    movement = mousePosition - previousMousePosition;
                }
                else
                {
                    // Absolute offset minus the distance already applied (PivotPoint minus
                    // originalPivot), so rounding never builds up. Example: the mouse is 0.5 from
                    // the start hit and the pivot has already moved 0.3, so this frame moves 0.2.
                    var absoluteMovement = mousePosition - initialPlaneMousePosition;
                    if (isSnapping && MovementSnap > 0f)
                    {
                        // The planar offset is split along the two in-plane axes and each part is
                        // snapped on its own.
                        var planarX = absoluteMovement.MagnitudeInDirection(otherAxis1, true);
                        var planarY = absoluteMovement.MagnitudeInDirection(otherAxis2, true);

                        var snappedX = CalculateSnapAmount(
                            MovementSnap,
                            planarX,
                            out _
                        );
                        var snappedY = CalculateSnapAmount(
                            MovementSnap,
                            planarY,
                            out _
                        );

                        absoluteMovement = otherAxis1 * snappedX + otherAxis2 * snappedY;
                    }

                    movement = absoluteMovement - (PivotPoint - originalPivot);
                }
            }
            else
            {
                var movementOnAxis = mousePosition -
                    previousMousePosition; // To find out the direction of the mouse movement on the plane of translation.
                var distance = movementOnAxis.MagnitudeInDirection(projectedAxis, true) *
                               1f; // Since movementOnAxis is just a direction (unit vector) we need to know how far the mouse moved in magnitude.
                movement = axis * distance;
            }

            if (isSnapping && MovementSnap > 0f)
            {
                if (HasTranslatingAxisPlane && initialPlaneMousePosition != Vector3.zero)
                {
                    // The planar movement is already snapped from the drag start,
                    // so no accumulated remainder is carried over.
                    currentSnapMovementAmount = Vector3.zero;
                }
                else if (!HasTranslatingAxisPlane && hasInitialMousePosition)
                {
                    // Absolute axis snapping: the distance from the first hit along the axis is
                    // snapped, then the distance already moved is subtracted. Example: if the
                    // snapped value is 0.5 and the pivot is already 0.25 along the axis, this
                    // frame moves 0.25.
                    var initialDistance = (mousePosition - initialMousePosition)
                        .MagnitudeInDirection(projectedAxis, true) * 1f;
                    var absoluteSnapDistance = CalculateSnapAmount(
                        MovementSnap,
                        initialDistance,
                        out _
                    );
                    var currentDistance = (PivotPoint - originalPivot)
                        .MagnitudeInDirection(axis, true);
                    movement = axis * (absoluteSnapDistance - currentDistance);
                    currentSnapMovementAmount = Vector3.zero;
                }
                else
                {
                    // Incremental snapping when no start reference exists: the delta is banked,
                    // and only whole snap steps are released. The leftover stays in the returned
                    // accumulator.
                    currentSnapMovementAmount += movement;
                    movement = Vector3.zero;

                    if (HasTranslatingAxisPlane)
                    {
                        var planarX = currentSnapMovementAmount.MagnitudeInDirection(otherAxis1, true);
                        var planarY = currentSnapMovementAmount.MagnitudeInDirection(otherAxis2, true);
                        var snappedX = CalculateSnapAmount(
                            MovementSnap,
                            planarX,
                            out _
                        );
                        var snappedY = CalculateSnapAmount(
                            MovementSnap,
                            planarY,
                            out _
                        );

                        if (snappedX != 0f)
                        {
                            var snappedVector = otherAxis1 * snappedX;
                            movement += snappedVector;
                            currentSnapMovementAmount -= snappedVector;
                        }

                        if (snappedY != 0f)
                        {
                            var snappedVector = otherAxis2 * snappedY;
                            movement += snappedVector;
                            currentSnapMovementAmount -= snappedVector;
                        }
                    }
                    else
                    {
                        // Along an axis, the banked vector's length is snapped and applied along
                        // its own direction, and the leftover length is kept in the same
                        // direction.
                        biggestDistance = CalculateSnapAmount(
                            MovementSnap,
                            currentSnapMovementAmount.magnitude,
                            out var leftOverDistance
                        );
                        if (biggestDistance != 0f)
                        {
                            movement = currentSnapMovementAmount.normalized * biggestDistance;
                            currentSnapMovementAmount = currentSnapMovementAmount.normalized * leftOverDistance;
                        }
                    }
                }
            }

            // Each root and the pivot receive the same world offset, so the pivot keeps its
            // position relative to the selection.
            foreach (var transform in targetRootsOrdered)
                ApplyMovementTransform(transform, movement);

            SetPivotPointOffset(movement);
            return currentSnapMovementAmount;
        }

        /// <summary>
        /// World-space translation, so the offset is not rotated by the target's own orientation.
        /// </summary>
        protected override void ApplyMovementTransform(Transform target, Vector3 delta)
        {
            target.Translate(delta, Space.World);
        }

        /// <summary>
        /// Turns mouse travel into a size change TotalScaleAmount, clamps it so the shape keeps a
        /// minimum size, and rebuilds every root from its start snapshot at that size. It returns
        /// the snap remainder for the next frame.
        /// </summary>
        private float DoScaleTransform(
            Vector3 mousePosition,
            Vector3 previousMousePosition,
            Vector3 initialMousePosition,
            bool hasInitialMousePosition,
            Vector3 axis,
            Vector3 projectedAxis,
            Vector3 planeNormal,
            Vector3 scaleHandleCenter,
            Vector3 scalePivotPoint,
            Vector3 originalPivot,
            BoundsHandleFrame originalBoundsFrame,
            BoundsHandleFrame originalScaleBoundsFrame,
            float scaleHandleFaceSign,
            ScaleTransformStartState[] scaleStartStates,
            Vector3 initialUniformScaleDirection,
            bool isSnapping,
            float currentSnapScaleAmount
        )
        {
            var scaleDirection = projectedAxis;
            if (nearAxis == Axis.Any)
            {
                scaleDirection = transform.right;
            }
            else
            {
                // For one axis, growth is measured along the on-plane direction from pivot to
                // handle, so dragging outward enlarges from whichever side the handle sits on. If
                // that direction is degenerate, projectedAxis is used.
                var handleCenterDirection = Vector3.ProjectOnPlane(scaleHandleCenter - originalPivot, planeNormal);
                if (handleCenterDirection.sqrMagnitude > Mathf.Epsilon)
                {
                    scaleDirection = handleCenterDirection.normalized;
                }
            }

            var deltaSize = nearAxis == Axis.Any
                ? (mousePosition - previousMousePosition).MagnitudeInDirection(initialUniformScaleDirection, true) * ScaleSpeedMultiplier
                : (mousePosition - previousMousePosition).MagnitudeInDirection(scaleDirection, true) *
                  ScaleSpeedMultiplier;
            // TotalScaleAmount is a size change in world units from the drag start. The clamp
            // functions map a ratio back with ratio × size − size, so an amount of 0 means the
            // original size.
            var desiredTotalScaleAmount = TotalScaleAmount + deltaSize;
            if (isSnapping && ScaleSnap > 0f)
            {
                // With a start hit, the amount is snapped from the total mouse travel since the
                // start and the frame delta is rederived from it, so the accumulator is not
                // needed.
                if (hasInitialMousePosition)
                {
                    var cumulativeDistance = nearAxis == Axis.Any
                        ? (mousePosition - initialMousePosition)
                            .MagnitudeInDirection(initialUniformScaleDirection, true) * ScaleSpeedMultiplier
                        : (mousePosition - initialMousePosition).MagnitudeInDirection(scaleDirection, true) *
                          ScaleSpeedMultiplier;
                    desiredTotalScaleAmount = TransformGizmo
                        .CalculateSnapAmount(ScaleSnap, cumulativeDistance, out _);
                    deltaSize = desiredTotalScaleAmount - TotalScaleAmount;
                    currentSnapScaleAmount = 0f;
                }
                else
                {
                    // Without a start hit, whole snap steps come from the banked amount; below one
                    // step the total stays unchanged.
                    currentSnapScaleAmount += deltaSize;
                    deltaSize = 0f;
                    var snapped = TransformGizmo
                        .CalculateSnapAmount(ScaleSnap, currentSnapScaleAmount, out var leftOverAmount);
                    if (snapped != 0f)
                    {
                        deltaSize = snapped;
                        currentSnapScaleAmount = leftOverAmount;
                        desiredTotalScaleAmount = TotalScaleAmount + deltaSize;
                    }
                    else
                    {
                        desiredTotalScaleAmount = TotalScaleAmount;
                    }
                }
            }

            // Local space is always used here (GetTransformSpace is sealed to Local), so
            // single-axis drags express the world axis in the main root's local frame.
            var scaleAxis = GetTransformSpace() == TransformSpace.Local && nearAxis != Axis.Any
                ? MainTargetRoot.InverseTransformDirection(axis)
                : axis;
            var usesGroupScaleBounds = targetRootsOrdered.Count > 1;
            // Single-face scaling applies only to one root dragged on one axis without symmetry,
            // and only when a face side was found.
            var usesSingleFaceScale = !usesGroupScaleBounds &&
                nearAxis != Axis.Any &&
                !UseSymmetricalScale &&
                Mathf.Abs(scaleHandleFaceSign) > Mathf.Epsilon;
            var desiredBeforeClamp = desiredTotalScaleAmount;
            var groupSizeClamped = false;
            if (usesGroupScaleBounds)
            {
                // Group clamp; groupSizeClamped is true only when the clamp raised the value. If
                // the clamped value also equals the current total, nothing changes this frame and
                // the method returns early.
                desiredTotalScaleAmount = ClampGroupDesiredTotalScaleAmount(
                    originalScaleBoundsFrame,
                    desiredTotalScaleAmount
                );
                groupSizeClamped = desiredBeforeClamp < desiredTotalScaleAmount;
                if (groupSizeClamped &&
                    Mathf.Approximately(TotalScaleAmount, desiredTotalScaleAmount))
                    return currentSnapScaleAmount;
            }
            else if (targetRootsOrdered.Count == 1
                && scaleStartStates != null
                && scaleStartStates.Length > 0)
            {
                var singleTarget = targetRootsOrdered[0];
                if (singleTarget != null && TryGetTargetLocalBounds(singleTarget, out var singleStartBounds))
                {
                    var singleStartState = scaleStartStates[0];
                    desiredTotalScaleAmount = ClampSingleShapeDesiredTotalScaleAmount(
                        desiredTotalScaleAmount,
                        singleStartState.LocalScale,
                        singleStartBounds,
                        scaleAxis
                    );

                    if (!Mathf.Approximately(desiredBeforeClamp, desiredTotalScaleAmount) &&
                        Mathf.Approximately(TotalScaleAmount, desiredTotalScaleAmount))
                        return currentSnapScaleAmount;
                }
            }

            var scaleFactor = usesGroupScaleBounds
                ? GetGroupScaleFactor(originalScaleBoundsFrame, desiredTotalScaleAmount)
                : Vector3.one;
            // A group factor of 0 or below on any axis would collapse or invert the group, so the
            // frame is skipped.
            if (usesGroupScaleBounds && (scaleFactor.x <= 0f || scaleFactor.y <= 0f || scaleFactor.z <= 0f))
                return currentSnapScaleAmount;

            for (var targetIndex = 0; targetIndex < targetRootsOrdered.Count; targetIndex++)
            {
                var target = targetRootsOrdered[targetIndex];
                if (target == null) continue;
                if (scaleStartStates == null || targetIndex >= scaleStartStates.Length) continue;

                // Every frame each root first returns to its snapshot and then the full scale is
                // applied again, so results depend only on the start state and the current total.
                var startState = scaleStartStates[targetIndex];
                target.position = startState.Position;
                target.localRotation = startState.LocalRotation;
                target.localScale = startState.LocalScale;

                if (usesGroupScaleBounds)
                {
                    ApplyGroupScaleFromStart(
                        target,
                        startState,
                        originalScaleBoundsFrame,
                        scalePivotPoint,
                        scaleFactor);
                    continue;
                }

                Vector3 scaleAmount;
                if (nearAxis == Axis.Any)
                {
                    // Uniform single-root scaling multiplies the start scale by the size ratio of
                    // the largest bounds dimension.
                    var uniformRatio = TransformGizmo3DHelper.GetScaledSizeRatio(
                        GetGroupScaleReferenceSize(originalScaleBoundsFrame),
                        desiredTotalScaleAmount
                    );
                    scaleAmount = startState.LocalScale * uniformRatio;
                }
                else
                {
                    // One-axis scaling converts the size change into a scale change per local axis
                    // through the mesh bounds. Without bounds, the local axis times the amount is
                    // added to the scale directly.
                    var scaleSizeDelta = TryGetTargetLocalBounds(target, out var startLocalBounds)
                        ? GetSingleShapeAxisScaleAmount(startLocalBounds, scaleAxis, desiredTotalScaleAmount)
                        : scaleAxis * desiredTotalScaleAmount;
                    scaleAmount = startState.LocalScale + scaleSizeDelta;
                }

                // Prevent scaling to negative values.
                if (scaleAmount.x < 0 || scaleAmount.y < 0 || scaleAmount.z < 0)
                    break;
                // Single-face mode sets the scale and then moves the root so the opposite face
                // stays where it was at drag start. Otherwise the root scales about
                // scalePivotPoint.
                if (usesSingleFaceScale)
                    ApplySingleFaceScaleFromStart(target, startState, scaleAmount);
                else
                    target.SetScaleFrom(scalePivotPoint, scaleAmount);
            }

            // After a group scale the refit bounds can put the anchor face off the pivot, so every
            // root is shifted back. This is skipped when the clamp fired.
            if (usesGroupScaleBounds && !groupSizeClamped)
                CorrectGroupScaleAnchor(originalBoundsFrame, scalePivotPoint);

            TotalScaleAmount = desiredTotalScaleAmount;

            return currentSnapScaleAmount;
        }

        /// <summary>
        /// Builds one snapshot per root; null roots leave a default entry. For single-axis,
        /// non-symmetric drags with mesh bounds, it also records the face opposite the dragged one,
        /// in local and world space, as the point to keep fixed.
        /// </summary>
        private ScaleTransformStartState[] CaptureScaleStartStates(
            BoundsHandleFrame frame,
            float draggedFaceSign
        )
        {
            var startStates = new ScaleTransformStartState[targetRootsOrdered.Count];
            for (var i = 0; i < targetRootsOrdered.Count; i++)
            {
                var target = targetRootsOrdered[i];
                if (target == null) continue;

                var startState = new ScaleTransformStartState
                {
                    Position = target.position,
                    LocalRotation = target.localRotation,
                    LocalScale = target.localScale
                };

                if (nearAxis != Axis.Any &&
                    !UseSymmetricalScale &&
                    Mathf.Abs(draggedFaceSign) > Mathf.Epsilon &&
                    TryGetTargetLocalBounds(target, out var localBounds))
                {
                    var localAxis = nearAxis;
                    // The pinned face is on the side opposite the dragged face. For groups the
                    // gizmo axis is mapped to the root's own local axis, and the sign is flipped
                    // if that local axis points the other way.
                    var localFaceSign = -Mathf.Sign(draggedFaceSign);
                    if (targetRootsOrdered.Count > 1)
                    {
                        localAxis = TransformGizmo3DHelper.GetTargetLocalAxis(
                            target,
                            frame,
                            nearAxis,
                            out var mappedSign
                        );
                        localFaceSign *= mappedSign;
                    }

                    var localPinnedFacePoint = TransformGizmo3DHelper.GetLocalBoundsFaceCenter(
                        localBounds,
                        localAxis,
                        localFaceSign
                    );
                    startState.LocalPinnedFacePoint = localPinnedFacePoint;
                    startState.WorldPinnedFacePoint = target.TransformPoint(localPinnedFacePoint);
                    startState.HasPinnedFacePoint = true;
                }

                startStates[i] = startState;
            }

            return startStates;
        }

        /// <summary>
        /// Scale is set first because the helper places the root from its scaled pinned point.
        /// </summary>
        private void ApplySingleFaceScaleFromStart(Transform target, ScaleTransformStartState startState, Vector3 targetScale)
        {
            target.localScale = targetScale;
            TransformGizmo3DHelper.ApplyScalePinnedFaceFromStart(target, startState);
        }

        /// <summary>
        /// The rotation comes from the snapshot. The scale factor is remapped onto the root's local
        /// axis, and the start position is scaled about the pivot inside the original frame, so
        /// roots spread apart or together with the group.
        /// </summary>
        private void ApplyGroupScaleFromStart(
            Transform target,
            ScaleTransformStartState startState,
            BoundsHandleFrame frame,
            Vector3 scalePivotPoint,
            Vector3 groupScaleFactor)
        {
            target.localRotation = startState.LocalRotation;
            var targetScaleFactor = GetTargetGroupScaleFactor(target, frame, groupScaleFactor);
            target.localScale = Vector3.Scale(startState.LocalScale, targetScaleFactor);
            target.position = TransformGizmo3DHelper.ScalePointInFrame(
                startState.Position,
                scalePivotPoint,
                frame,
                groupScaleFactor
            );
        }

        /// <summary>
        /// Refits the bounds after a group scale and finds where the matching anchor now lies. The
        /// difference back to the intended pivot is added to every root. Shifts with a squared
        /// length of 1e-7 or less (about 0.0003 units) are ignored.
        /// </summary>
        private void CorrectGroupScaleAnchor(
            BoundsHandleFrame originalFrame,
            Vector3 fallbackScalePivotPoint)
        {
            var actualFrame = CalculateBoundsHandleFrame(false);
            var expectedScalePivotPoint = GetMatchingGroupScaleAnchor(
                originalFrame,
                actualFrame,
                fallbackScalePivotPoint
            );
            var anchorCorrection = fallbackScalePivotPoint - expectedScalePivotPoint;
            if (anchorCorrection.sqrMagnitude <= 1e-7f)
                return;

            for (var i = 0; i < targetRootsOrdered.Count; i++)
            {
                var target = targetRootsOrdered[i];
                if (target == null) continue;

                target.position += anchorCorrection;
            }
        }

        /// <summary>
        /// Returns the point on the refitted bounds that corresponds to the original anchor.
        /// Uniform or symmetric drags use the centre; one-axis drags take the same min or max side
        /// on which the pivot lay in the original frame. Example: a pivot at the original MinX maps
        /// to the new MinX.
        /// </summary>
        private Vector3 GetMatchingGroupScaleAnchor(
            BoundsHandleFrame originalFrame,
            BoundsHandleFrame actualFrame,
            Vector3 fallbackScalePivotPoint)
        {
            if (nearAxis == Axis.Any || UseSymmetricalScale)
                return actualFrame.Center;

            var localScalePivotPoint = TransformGizmo3DHelper.ToFrameLocal(fallbackScalePivotPoint, originalFrame);
            var originalCenterX = (originalFrame.MinX + originalFrame.MaxX) * 0.5f;
            var originalCenterY = (originalFrame.MinY + originalFrame.MaxY) * 0.5f;
            var originalCenterZ = (originalFrame.MinZ + originalFrame.MaxZ) * 0.5f;
            var currentCenterX = (actualFrame.MinX + actualFrame.MaxX) * 0.5f;
            var currentCenterY = (actualFrame.MinY + actualFrame.MaxY) * 0.5f;
            var currentCenterZ = (actualFrame.MinZ + actualFrame.MaxZ) * 0.5f;

            return nearAxis switch
            {
                Axis.X => actualFrame.Point(
                    localScalePivotPoint.x <= originalCenterX ? actualFrame.MinX : actualFrame.MaxX,
                    currentCenterY,
                    currentCenterZ),
                Axis.Y => actualFrame.Point(
                    currentCenterX,
                    localScalePivotPoint.y <= originalCenterY ? actualFrame.MinY : actualFrame.MaxY,
                    currentCenterZ),
                Axis.Z => actualFrame.Point(
                    currentCenterX,
                    currentCenterY,
                    localScalePivotPoint.z <= originalCenterZ ? actualFrame.MinZ : actualFrame.MaxZ),
                _ => actualFrame.Center
            };
        }

        /// <summary>
        /// Uniform drags give every root the full group factor. One-axis drags move the factor for
        /// that axis onto whichever local axis of the root lines up with it, leaving 1 on the
        /// others.
        /// </summary>
        private Vector3 GetTargetGroupScaleFactor(
            Transform target,
            BoundsHandleFrame frame,
            Vector3 groupScaleFactor)
        {
            if (nearAxis == Axis.Any)
                return groupScaleFactor;

            var localAxis = TransformGizmo3DHelper.GetTargetLocalAxis(target, frame, nearAxis, out var sign);
            var axisFactor = TransformGizmo3DHelper.GetAxisValue(groupScaleFactor, nearAxis);
            var targetScaleFactor = Vector3.one;
            switch (localAxis)
            {
                case Axis.X:
                    targetScaleFactor.x = axisFactor;
                    break;
                case Axis.Y:
                    targetScaleFactor.y = axisFactor;
                    break;
                case Axis.Z:
                    targetScaleFactor.z = axisFactor;
                    break;
            }

            return targetScaleFactor;
        }

        /// <summary>
        /// Converts the total size change into per-axis multipliers. Uniform drags scale all three
        /// by the ratio of the reference size; one-axis drags change only that axis and leave 1
        /// elsewhere.
        /// </summary>
        private Vector3 GetGroupScaleFactor(BoundsHandleFrame frame, float desiredTotalScaleAmount)
        {
            if (nearAxis == Axis.Any)
            {
                var uniformRatio = TransformGizmo3DHelper.GetScaledSizeRatio(
                    GetGroupScaleReferenceSize(frame),
                    desiredTotalScaleAmount
                );
                return Vector3.one * uniformRatio;
            }

            var groupScaleFactor = Vector3.one;
            switch (nearAxis)
            {
                case Axis.X:
                    groupScaleFactor.x = TransformGizmo3DHelper.GetScaledSizeRatio(frame.SizeX, desiredTotalScaleAmount);
                    break;
                case Axis.Y:
                    groupScaleFactor.y = TransformGizmo3DHelper.GetScaledSizeRatio(frame.SizeY, desiredTotalScaleAmount);
                    break;
                case Axis.Z:
                    groupScaleFactor.z = TransformGizmo3DHelper.GetScaledSizeRatio(frame.SizeZ, desiredTotalScaleAmount);
                    break;
            }

            return groupScaleFactor;
        }

        /// <summary>
        /// One axis uses its own size; uniform uses the largest of the three.
        /// </summary>
        private float GetGroupScaleReferenceSize(BoundsHandleFrame frame)
        {
            return nearAxis switch
            {
                Axis.X => frame.SizeX,
                Axis.Y => frame.SizeY,
                Axis.Z => frame.SizeZ,
                _ => Mathf.Max(frame.SizeX, Mathf.Max(frame.SizeY, frame.SizeZ))
            };
        }

        /// <summary>
        /// Keeps the group's ratio at or above the helper's minimum factor and returns it as a size
        /// change. A zero reference returns 0, meaning no change. Example: reference 2, desired
        /// ratio 0.05, minimum 0.2 gives 0.2 × 2 − 2 = −1.6.
        /// </summary>
        private float ClampGroupDesiredTotalScaleAmount(BoundsHandleFrame frame, float desiredTotalScaleAmount)
        {
            var referenceSize = GetGroupScaleReferenceSize(frame);
            if (referenceSize <= Mathf.Epsilon)
                return 0f;

            var minDesiredTotalScaleAmount = TransformGizmo3DHelper.GetScaledSizeRatio(
                referenceSize,
                desiredTotalScaleAmount
            );
            // For uniform drags the largest per-axis minimum wins, so no axis shrinks past its own
            // limit.
            var minimumScaleFactor = nearAxis == Axis.Any
                ? Mathf.Max(
                    TransformGizmo3DHelper.GetMinimumGroupScaleFactor(frame.SizeX),
                    Mathf.Max(
                        TransformGizmo3DHelper.GetMinimumGroupScaleFactor(frame.SizeY),
                        TransformGizmo3DHelper.GetMinimumGroupScaleFactor(frame.SizeZ)))
                : TransformGizmo3DHelper.GetMinimumGroupScaleFactor(referenceSize);
            var minDesiredAmountForGroup = Mathf.Max(
                minDesiredTotalScaleAmount,
                minimumScaleFactor
            );
            return (minDesiredAmountForGroup * referenceSize) - referenceSize;
        }

        /// <summary>
        /// Limits a single root's total so its scaled local size stays at least 0.1 on each
        /// affected axis. Uniform drags go through the largest scaled dimension; one-axis drags
        /// derive bounds from the scale change produced per unit of amount.
        /// </summary>
        private float ClampSingleShapeDesiredTotalScaleAmount(
            float desiredTotalScaleAmount,
            Vector3 startLocalScale,
            Bounds localBounds,
            Vector3 localAxis)
        {
            var localSize = localBounds.size;
            if (nearAxis == Axis.Any)
            {
                // Only axes already at 0.1 or more set a minimum ratio, 0.1 / scaled size.
                // Example: scaled sizes 2 and 0.5 give 0.05 and 0.2, so the ratio cannot fall
                // below 0.2; smaller axes are not limited.
                var largestScaledAxis = 0f;
                var minDesiredTotalScaleAmount = 0f;
                for (int axisIndex = 0; axisIndex < AxisCount; axisIndex++)
                {
                    var scaledAxisSize = localSize[axisIndex] * Mathf.Abs(startLocalScale[axisIndex]);
                    if (scaledAxisSize <= Mathf.Epsilon)
                        continue;

                    largestScaledAxis = Mathf.Max(largestScaledAxis, scaledAxisSize);
                    if (scaledAxisSize >= 0.1f)
                    {
                        minDesiredTotalScaleAmount = Mathf.Max(
                            minDesiredTotalScaleAmount,
                            0.1f / scaledAxisSize
                        );
                    }
                }

                if (largestScaledAxis <= Mathf.Epsilon)
                    return desiredTotalScaleAmount;

                var proportionalMinAmount = TransformGizmo3DHelper.GetScaledSizeRatio(
                    largestScaledAxis,
                    desiredTotalScaleAmount
                );
                var minDesiredAmount = Mathf.Max(proportionalMinAmount, minDesiredTotalScaleAmount);

                return (minDesiredAmount * largestScaledAxis) - largestScaledAxis;
            }

            // Scale change per local axis for an amount of 1. Axes whose change is at most 10% of
            // the largest are skipped, so slightly tilted axes do not dominate the limit.
            var startDelta = GetSingleShapeAxisScaleAmount(localBounds, localAxis, 1f);
            var result = desiredTotalScaleAmount;
            var epsilon = Mathf.Epsilon;
            var minAbsDeltaRelativeToMax = 0f;

            if (nearAxis != Axis.Any)
            {
                var maxAbsDelta = 0f;
                for (int axisIndex = 0; axisIndex < AxisCount; axisIndex++)
                    maxAbsDelta = Mathf.Max(maxAbsDelta, Mathf.Abs(startDelta[axisIndex]));

                minAbsDeltaRelativeToMax = maxAbsDelta * 0.1f;
            }

            for (int axisIndex = 0; axisIndex < AxisCount; axisIndex++)
            {
                var delta = startDelta[axisIndex];
                if (Mathf.Abs(delta) <= Mathf.Max(epsilon, minAbsDeltaRelativeToMax))
                    continue;

                var size = localSize[axisIndex];
                if (size <= epsilon)
                    continue;

                var startScale = startLocalScale[axisIndex];
                if (Mathf.Abs(startScale) <= epsilon)
                    continue;

                var scaleSign = Mathf.Sign(startScale);
                // This is the scale change that would bring |scale| × size to 0.1; dividing by the
                // per-unit change turns it into a limit on the amount. Example: size 1, scale 1,
                // per-unit change 1 gives −0.9, so the amount cannot go below −0.9 (scale 0.1).
                var maxAmountToMinimum = 0.1f / size - Mathf.Abs(startScale);
                var signedDelta = scaleSign * delta;
                // With a positive signed change, the limit is a floor; with a negative one,
                // shrinking happens as the amount grows, so the limit becomes a ceiling.
                if (signedDelta > 0f)
                {
                    var maxAllowedAmount = maxAmountToMinimum / signedDelta;
                    if (result < maxAllowedAmount)
                        result = maxAllowedAmount;
                }
                else
                {
                    var maxAllowedAmount = maxAmountToMinimum / signedDelta;
                    if (result > maxAllowedAmount)
                        result = maxAllowedAmount;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a size change along a local direction into a scale change: component ×
        /// sizeDelta / local size. Example: axis (1,0,0), size 2, sizeDelta 0.5 gives +0.25 on x.
        /// Zero components and flat axes stay 0.
        /// </summary>
        private static Vector3 GetSingleShapeAxisScaleAmount(Bounds localBounds, Vector3 localAxis, float sizeDelta)
        {
            var localSize = localBounds.size;
            var scaleAmount = Vector3.zero;
            for (int axisIndex = 0; axisIndex < AxisCount; axisIndex++)
            {
                if (Mathf.Abs(localAxis[axisIndex]) <= Mathf.Epsilon)
                    continue;

                if (localSize[axisIndex] <= Mathf.Epsilon)
                    continue;

                scaleAmount[axisIndex] = localAxis[axisIndex] * sizeDelta / localSize[axisIndex];
            }

            return scaleAmount;
        }

        /// <summary>
        /// Prefers the handle drawn for the near axis. Otherwise it uses a point half the size
        /// basis out from the pivot along the axis, or the pivot itself when the axis is zero.
        /// </summary>
        private Vector3 GetScaleHandleCenter(Vector3 originalPivot, Vector3 axis)
        {
            for (int i = 0; i < scaleHandleInfos.Length; i++)
            {
                var handleInfo = scaleHandleInfos[i];
                if (handleInfo.IsValid && handleInfo.Axis == nearAxis)
                    return handleInfo.Center;
            }

            if (axis == Vector3.zero)
                return originalPivot;

            return originalPivot + axis.normalized * (GetGizmoSizeBasis() * 0.5f);
        }

        /// <summary>
        /// Returns whether the grabbed handle lies on the + or - side of the frame axis, judged
        /// from pivot to handle. If that offset is perpendicular to the axis, the drag axis's own
        /// direction decides. None and Any give 0.
        /// </summary>
        private float GetScaleHandleFaceSign(
            BoundsHandleFrame frame,
            Vector3 scaleHandleCenter,
            Vector3 axis,
            Vector3 originalPivot
        )
        {
            if (nearAxis == Axis.None)
                return 0f;

            var handleCenterOffset = scaleHandleCenter - originalPivot;
            var faceSign = nearAxis switch
            {
                Axis.X => Mathf.Sign(Vector3.Dot(handleCenterOffset, frame.XDirection)),
                Axis.Y => Mathf.Sign(Vector3.Dot(handleCenterOffset, frame.YDirection)),
                Axis.Z => Mathf.Sign(Vector3.Dot(handleCenterOffset, frame.ZDirection)),
                _ => 0f
            };
            if (Mathf.Abs(faceSign) > Mathf.Epsilon)
                return faceSign;

            return nearAxis switch
            {
                Axis.X => Mathf.Sign(Vector3.Dot(axis, frame.XDirection)),
                Axis.Y => Mathf.Sign(Vector3.Dot(axis, frame.YDirection)),
                Axis.Z => Mathf.Sign(Vector3.Dot(axis, frame.ZDirection)),
                _ => 0f
            };
        }

        /// <summary>
        /// Local mesh bounds, from the PolytopeShape cache first and then a MeshFilter's shared
        /// mesh. It returns false for roots with neither, and callers then fall back to simpler
        /// scaling.
        /// </summary>
        private bool TryGetTargetLocalBounds(Transform target, out Bounds localBounds)
        {
            if (target.TryGetComponent<PolytopeShape>(out var polytopeShape) &&
                polytopeShape.AttachedMeshFilter != null &&
                polytopeShape.AttachedMeshFilter.sharedMesh != null)
            {
                localBounds = polytopeShape.meshBounds;
                return true;
            }

            if (target.TryGetComponent<MeshFilter>(out var meshFilter) && meshFilter.sharedMesh != null)
            {
                localBounds = meshFilter.sharedMesh.bounds;
                return true;
            }

            localBounds = default;
            return false;
        }

        /// <summary>
        /// Face opposite the handle, centred on the other two axes. A handle on the + side (dot ≥
        /// 0) anchors the Min face; uniform drags keep the pivot.
        /// </summary>
        private Vector3 GetScaleAnchorPoint(
            BoundsHandleFrame frame,
            Vector3 scaleHandleCenter,
            Vector3 originalPivot
        )
        {
            var centerX = (frame.MinX + frame.MaxX) * 0.5f;
            var centerY = (frame.MinY + frame.MaxY) * 0.5f;
            var centerZ = (frame.MinZ + frame.MaxZ) * 0.5f;
            var handleCenterOffset = scaleHandleCenter - originalPivot;

            return nearAxis switch
            {
                Axis.X => frame.Point(
                    Vector3.Dot(handleCenterOffset, frame.XDirection) >= 0f ? frame.MinX : frame.MaxX,
                    centerY,
                    centerZ
                ),
                Axis.Y => frame.Point(
                    centerX,
                    Vector3.Dot(handleCenterOffset, frame.YDirection) >= 0f ? frame.MinY : frame.MaxY,
                    centerZ
                ),
                Axis.Z => frame.Point(
                    centerX,
                    centerY,
                    Vector3.Dot(handleCenterOffset, frame.ZDirection) >= 0f ? frame.MinZ : frame.MaxZ
                ),
                _ => originalPivot
            };
        }

        /// <summary>
        /// Size reference for all gizmo dimensions, derived from the unlifted bounds frame.
        /// </summary>
        private float GetGizmoSizeBasis()
        {
            var frame = CalculateBoundsHandleFrame(false);
            var averageSize = (frame.SizeX + frame.SizeY + frame.SizeZ) / 3f;
            return Mathf.Max(averageSize * GizmoSizeBoundsRatio, GizmoMinWorldSize);
        }

        /// <summary>
        /// Fits one box to all roots along the gizmo's axis directions. Mins start at
        /// float.MaxValue and maxes at float.MinValue, so the first encapsulated value replaces
        /// them. Each root contributes mesh bounds, else renderer world bounds, else its position.
        /// </summary>
        private BoundsHandleFrame CalculateBoundsHandleFrame(bool applySurfaceOffset = true)
        {
            var surfaceOffset = applySurfaceOffset
                ? GetGizmoSurfaceOffset()
                : Vector3.zero;
            var frame = new BoundsHandleFrame
            {
                Pivot = PivotPoint + surfaceOffset,
                XDirection = axisInfo.xDirection.normalized,
                YDirection = axisInfo.yDirection.normalized,
                ZDirection = axisInfo.zDirection.normalized,
                MinX = float.MaxValue,
                MaxX = float.MinValue,
                MinY = float.MaxValue,
                MaxY = float.MinValue,
                MinZ = float.MaxValue,
                MaxZ = float.MinValue
            };

            var hasRenderableTargets = false;

            foreach (var target in targetRootsOrdered)
            {
                if (target == null) continue;

                if (target.TryGetComponent<PolytopeShape>(out var polytopeShape) &&
                    polytopeShape.AttachedMeshFilter != null &&
                    polytopeShape.AttachedMeshFilter.sharedMesh != null)
                {
                    TransformGizmo3DHelper.EncapsulateLocalBounds(
                        target,
                        polytopeShape.meshBounds,
                        ref frame,
                        ref hasRenderableTargets
                    );
                }
                else if (target.TryGetComponent<MeshFilter>(out var meshFilter) && meshFilter.sharedMesh != null)
                {
                    TransformGizmo3DHelper.EncapsulateLocalBounds(
                        target,
                        meshFilter.sharedMesh.bounds,
                        ref frame,
                        ref hasRenderableTargets
                    );
                }
                else if (target.TryGetComponent<Renderer>(out var renderer))
                {
                    TransformGizmo3DHelper.EncapsulateWorldBounds(
                        renderer.bounds,
                        ref frame,
                        ref hasRenderableTargets
                    );
                }
                else
                {
                    TransformGizmo3DHelper.EncapsulatePoint(
                        target.position,
                        ref frame,
                        ref hasRenderableTargets
                    );
                }
            }

            // If no root reported bounds, a cube of ±fallbackExtent in frame coordinates is
            // returned so the gizmo still has a size.
            if (!hasRenderableTargets)
            {
                var fallbackExtent = Mathf.Max(0.1f, GetDistanceMultiplier() * MinHalfExtentMultiplier);
                frame.MinX = frame.MinY = frame.MinZ = -fallbackExtent;
                frame.MaxX = frame.MaxY = frame.MaxZ = fallbackExtent;
                return frame;
            }

            return frame;
        }

        /// <summary>
        /// Returns no lift when there is no current sketch surface.
        /// </summary>
        private Vector3 GetGizmoSurfaceOffset()
        {
            var surface = DrawingManager.CurrentSketchSurface;
            if (surface == null || surface.transform == null)
                return Vector3.zero;

            return surface.transform.up.normalized * SurfacePlaneLiftDistance;
        }

        /// <summary>
        /// -1 means not built yet. After building, it holds the "ManipulationControls" layer index,
        /// or stays negative if that layer does not exist.
        /// </summary>
        private int gizmoColliderLayer = -1;
        private int gizmoLayerMask;
        private bool collidersBuilt;
        private Transform colliderRoot;
        private Mesh unitArrowMesh;
        /// <summary>
        /// One collider and tag per axis, indexed like the handle info arrays.
        /// </summary>
        private readonly MeshCollider[] moveArrowColliders = new MeshCollider[AxisCount];
        private readonly GizmoHandleTag[] moveArrowTags = new GizmoHandleTag[AxisCount];
        private readonly BoxCollider[] scaleCubeColliders = new BoxCollider[AxisCount];
        private readonly GizmoHandleTag[] scaleCubeTags = new GizmoHandleTag[AxisCount];
        private readonly CapsuleCollider[] scaleNeckColliders = new CapsuleCollider[AxisCount];
        private readonly GizmoHandleTag[] scaleNeckTags = new GizmoHandleTag[AxisCount];

        /// <summary>
        /// Builds colliders on first access so raycasts use a valid mask. If the layer is missing,
        /// the mask is 0 and raycasts hit nothing.
        /// </summary>
        private int GizmoLayerMask
        {
            get
            {
                EnsureCollidersBuilt();
                return gizmoLayerMask;
            }
        }

        /// <summary>
        /// Runs its body once per component lifetime, until DestroyGizmoColliders resets the flag.
        /// The root starts inactive, and SyncGizmoColliders switches it on only when handles should
        /// be hittable.
        /// </summary>
        private void EnsureCollidersBuilt()
        {
            if (collidersBuilt)
                return;

            gizmoColliderLayer = LayerMask.NameToLayer("ManipulationControls");
            // Without the layer no colliders are created, but the state is still marked built so
            // the lookup is not repeated. colliderRoot stays null, so syncing returns early.
            if (gizmoColliderLayer < 0)
            {
                gizmoLayerMask = 0;
                collidersBuilt = true;
                return;
            }

            gizmoLayerMask = 1 << gizmoColliderLayer;
            var rootObj = new GameObject("GizmoColliders") { layer = gizmoColliderLayer };
            colliderRoot = rootObj.transform;
            rootObj.SetActive(false);

            unitArrowMesh = BuildUnitArrowMesh();

            for (int i = 0; i < AxisCount; i++)
            {
                moveArrowColliders[i] = CreateMeshHandle("MoveArrow", GizmoHandleKind.MoveArrow, unitArrowMesh, out moveArrowTags[i]);
                scaleCubeColliders[i] = CreateBoxHandle("ScaleCube", GizmoHandleKind.ScaleCube, out scaleCubeTags[i]);
                scaleNeckColliders[i] = CreateCapsuleHandle("ScaleNeck", GizmoHandleKind.ScaleNeck, out scaleNeckTags[i]);
            }

            collidersBuilt = true;
        }

        // Unit-scale mesh of one move-arrow handle pointing along +Z, starting at the origin.
        private Mesh BuildUnitArrowMesh()
        {
            // Dimensions use the raw multipliers. With the defaults, the shaft is 3.4 × 0.62 =
            // 2.108 long, the head is 1.2 long and the tip sits at 3.308. Scaling the mesh by
            // handleSize gives the same products AddMoveHandles uses.
            float shaftLength = MoveArrowLengthMultiplier * 0.62f;
            float halfWidth = MoveArrowWidthMultiplier;
            float headHalfWidth = MoveArrowHeadSizeMultiplier * 0.5f;
            float headLength = MoveArrowHeadSizeMultiplier * 2f;
            float tipZ = shaftLength + headLength;

            var vertices = new Vector3[]
            {
                // 0-3: shaft bottom square (4 corners)
                new Vector3(-halfWidth, -halfWidth, 0f),
                new Vector3( halfWidth, -halfWidth, 0f),
                new Vector3( halfWidth,  halfWidth, 0f),
                new Vector3(-halfWidth,  halfWidth, 0f),
                // 4-7: shaft/head interface square (4 corners)
                new Vector3(-halfWidth, -halfWidth, shaftLength),
                new Vector3( halfWidth, -halfWidth, shaftLength),
                new Vector3( halfWidth,  halfWidth, shaftLength),
                new Vector3(-halfWidth,  halfWidth, shaftLength),
                // 8-11: head base square (4 corners)
                new Vector3(-headHalfWidth, -headHalfWidth, shaftLength),
                new Vector3( headHalfWidth, -headHalfWidth, shaftLength),
                new Vector3( headHalfWidth,  headHalfWidth, shaftLength),
                new Vector3(-headHalfWidth,  headHalfWidth, shaftLength),
                // 12: tip apex
                new Vector3(0f, 0f, tipZ)
            };

            // Eighteen triangles: a closed box for the shaft, a square base under the head, and
            // four sides meeting at the apex.
            var triangles = new int[]
            {
                // shaft bottom cap (faces -Z)
                0, 2, 1, 0, 3, 2,
                // shaft top cap and 4 sides
                4, 5, 6, 4, 6, 7,
                0, 1, 5, 0, 5, 4,
                2, 3, 7, 2, 7, 6,
                1, 2, 6, 1, 6, 5,
                3, 0, 4, 3, 4, 7,
                // head cap (faces -Z)
                8, 10, 9, 8, 11, 10,
                // head side faces (to apex)
                8, 9, 12,
                9, 10, 12,
                10, 11, 12,
                11, 8, 12
            };

            var mesh = new Mesh { name = "GizmoUnitArrow" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Each handle is a child of the inactive root on the gizmo layer, with a tag that carries
        /// its kind. Axis and sign are filled in later by the sync methods.
        /// </summary>
        private MeshCollider CreateMeshHandle(
            string name, GizmoHandleKind kind, Mesh sharedMesh, out GizmoHandleTag tag)
        {
            var child = new GameObject(name) { layer = gizmoColliderLayer };
            child.transform.SetParent(colliderRoot, false);
            var mc = child.AddComponent<MeshCollider>();
            // Non-convex, so the collider matches the thin arrow shape exactly for raycasts.
            mc.convex = false;
            mc.sharedMesh = sharedMesh;
            tag = child.AddComponent<GizmoHandleTag>();
            tag.Kind = kind;
            return mc;
        }

        private CapsuleCollider CreateCapsuleHandle(string name, GizmoHandleKind kind, out GizmoHandleTag tag)
        {
            var child = new GameObject(name) { layer = gizmoColliderLayer };
            child.transform.SetParent(colliderRoot, false);
            var capsule = child.AddComponent<CapsuleCollider>();
            capsule.direction = 2; // Local Z.
            tag = child.AddComponent<GizmoHandleTag>();
            tag.Kind = kind;
            return capsule;
        }

        private BoxCollider CreateBoxHandle(string name, GizmoHandleKind kind, out GizmoHandleTag tag)
        {
            var child = new GameObject(name) { layer = gizmoColliderLayer };
            child.transform.SetParent(colliderRoot, false);
            var box = child.AddComponent<BoxCollider>();
            tag = child.AddComponent<GizmoHandleTag>();
            tag.Kind = kind;
            return box;
        }

        /// <summary>
        /// Colliders are active only when the gizmo draws, a target exists, no drag is running, and
        /// the mode is move or scale. Rotate uses screen-space tests instead. Only the active
        /// mode's set is enabled.
        /// </summary>
        private void SyncGizmoColliders()
        {
            EnsureCollidersBuilt();
            if (colliderRoot == null) return;

            bool shouldEnable = CanDraw
                && MainTargetRoot != null
                && !IsTransforming
                && (TransformType == TransformType.Move || TransformType == TransformType.Scale);

            if (!shouldEnable)
            {
                if (colliderRoot.gameObject.activeSelf) colliderRoot.gameObject.SetActive(false);
                return;
            }

            if (!colliderRoot.gameObject.activeSelf) colliderRoot.gameObject.SetActive(true);

            bool moveMode = TransformType == TransformType.Move;
            SyncMoveArrowColliders(moveMode);
            SyncScaleColliders(!moveMode);
        }

        private void SyncMoveArrowColliders(bool enable)
        {
            // The unit arrow was built from the multipliers, so this ratio equals handleSize. A
            // zero multiplier gives 0, and every arrow collider is disabled.
            float unitLengthScale = MoveArrowLengthMultiplier > Mathf.Epsilon
                ? moveArrowLengthCached / MoveArrowLengthMultiplier
                : 0f;

            for (int i = 0; i < AxisCount; i++)
            {
                var mc = moveArrowColliders[i];
                var handle = moveHandleInfos[i];

                if (!enable || !handle.IsValid || unitLengthScale <= Mathf.Epsilon)
                {
                    if (mc.enabled) mc.enabled = false;
                    continue;
                }

                // Collider +Z follows the handle's forward direction, matching the unit mesh's +Z
                // arrow.
                var t = mc.transform;
                t.SetPositionAndRotation(handle.Center, Quaternion.LookRotation(handle.Forward, handle.Up));
                t.localScale = Vector3.one * unitLengthScale;

                if (!mc.enabled) mc.enabled = true;
                moveArrowTags[i].Axis = handle.Axis;
                // The tag stores which side the arrow points to, which becomes activeMoveAxisSign
                // on hover.
                moveArrowTags[i].AxisSign = GetHandleAxisSign(handle);
            }
        }

        private void SyncScaleColliders(bool enable)
        {
            for (int i = 0; i < AxisCount; i++)
            {
                var handle = scaleHandleInfos[i];
                var box = scaleCubeColliders[i];
                var capsule = scaleNeckColliders[i];

                if (!enable || !handle.IsValid)
                {
                    if (box.enabled) box.enabled = false;
                    if (capsule.enabled) capsule.enabled = false;
                    continue;
                }

                // The box sits on the handle centre, sized to the drawn cube (twice the helper's
                // half size).
                box.transform.SetPositionAndRotation(handle.Center, Quaternion.LookRotation(handle.Forward, handle.Up));
                box.size = Vector3.one * (TransformGizmo3DHelper.GetScaleHandleVisualCubeHalfSize(handle) * 2f);
                if (!box.enabled) box.enabled = true;
                scaleCubeTags[i].Axis = handle.Axis;

                // The neck capsule runs along the centreline the helper computes from the cached
                // offset, with a radius of half the cached neck width.
                if (scaleNeckOutwardOffsetCached > Mathf.Epsilon)
                {
                    TransformGizmo3DHelper.GetScaleNeckCenterline(
                        handle,
                        scaleNeckOutwardOffsetCached,
                        out var neckStart,
                        out var neckEnd
                    );
                    var neckRadius = scaleNeckWidthCached * 0.5f;

                    PlaceCapsule(capsule, neckStart, neckEnd, handle.Forward, neckRadius);
                    scaleNeckTags[i].Axis = handle.Axis;
                }
                else if (capsule.enabled)
                {
                    capsule.enabled = false;
                }
            }
        }

        /// <summary>
        /// Centres the capsule between the two points and aims its Z along forward. Height is never
        /// less than the diameter, because Unity's capsule height includes both end caps.
        /// </summary>
        private static void PlaceCapsule(CapsuleCollider capsule, Vector3 start, Vector3 end, Vector3 forward, float radius)
        {
            var segment = end - start;
            var length = segment.magnitude;

            capsule.transform.SetPositionAndRotation((start + end) * 0.5f, Quaternion.LookRotation(forward));
            capsule.height = Mathf.Max(length, radius * 2f);
            capsule.radius = radius;

            if (!capsule.enabled) capsule.enabled = true;
        }

        /// <summary>
        /// Destroys the collider hierarchy and the arrow mesh, and resets the flag so a later
        /// access would build them again.
        /// </summary>
        private void DestroyGizmoColliders()
        {
            if (colliderRoot != null)
            {
                Object.Destroy(colliderRoot.gameObject);
                colliderRoot = null;
            }

            if (unitArrowMesh != null)
            {
                Object.Destroy(unitArrowMesh);
                unitArrowMesh = null;
            }

            collidersBuilt = false;
        }

        /// <summary>
        /// Picks the hovered handle, and does nothing during a drag so the grabbed axis stays
        /// fixed. It clears the selection, sign, hover flags and face first. Move and scale check
        /// colliders first and then box faces; a face hover always selects a planar move, even in
        /// scale mode. Rotate uses ring and sphere tests.
        /// </summary>
        protected override void SetNearAxis()
        {
            if (IsTransforming)
                return;

            SetTranslatingAxis(TransformType, Axis.None, Axis.None);
            activeMoveAxisSign = 1f;
            moveArrowHoverActive = false;
            scaleHandleHoverActive = false;
            highlightedInteriorFace = default;
            if (MainTargetRoot == null)
                return;

            switch (TransformType)
            {
                case TransformType.Move:
                case TransformType.Scale:
                    {
                        if (TrySetHandleColliderSelection())
                            return;

                        if (nearAxis == Axis.None)
                            TrySetInteriorTransformSelection(TransformType.Move);
                        break;
                    }
                case TransformType.Rotate:
                    {
                        var rotateFrame = CalculateBoundsHandleFrame();
                        var rotateHitDistance = (BoundsHandleSizeMultiplier + HandleHitPaddingMultiplier) *
                            GetGizmoSizeBasis();
                        TrySetRotateSelection(rotateFrame, rotateHitDistance);
                        break;
                    }
            }
        }

        /// <summary>
        /// Nearest hit on the gizmo layer. It is rejected when the collider has no tag, or when an
        /// unselected shape lies in front of the handle.
        /// </summary>
        private bool TrySetHandleColliderSelection()
        {
            if (!Physics.Raycast(MouseRay, out var hit, Mathf.Infinity, GizmoLayerMask))
                return false;

            if (!hit.collider.TryGetComponent<GizmoHandleTag>(out var tag))
                return false;

            if (IsForegroundShapeBlocking(hit.distance))
                return false;

            ApplyHandleTag(tag);
            return true;
        }

        private void ApplyHandleTag(GizmoHandleTag tag)
        {
            switch (tag.Kind)
            {
                case GizmoHandleKind.MoveArrow:
                    moveArrowHoverActive = true;
                    activeMoveAxisSign = tag.AxisSign;
                    SetTranslatingAxis(TransformType.Move, tag.Axis, Axis.None);
                    break;
                case GizmoHandleKind.ScaleCube:
                case GizmoHandleKind.ScaleNeck:
                    scaleHandleHoverActive = true;
                    SetTranslatingAxis(TransformType.Scale, tag.Axis, Axis.None);
                    break;
            }
        }

        /// <summary>
        /// Hovering a box face selects the face axis as both translating axes, and
        /// TransformSelected then treats that drag as planar. A shape in front cancels the hover
        /// and clears the face.
        /// </summary>
        private bool TrySetInteriorTransformSelection(TransformType type)
        {
            var frame = CalculateBoundsHandleFrame();
            if (!TryGetHoveredBoundsFace(frame, out highlightedInteriorFace, out var hitDistance))
                return false;

            if (IsForegroundShapeBlocking(hitDistance))
            {
                highlightedInteriorFace = default;
                return false;
            }

            SetTranslatingAxis(type, highlightedInteriorFace.Axis, highlightedInteriorFace.Axis);
            return true;
        }

        /// <summary>
        /// Lets a move drag start on an unselected solid. The solid's whole group replaces the
        /// selection, a bounds face under the mouse must be found, and the pickup flag is set. Any
        /// failure after clearing leaves the selection empty and returns false.
        /// </summary>
        protected override bool TryPickupUnselectedTarget()
        {
            _isPickupDrag = false;

            if (TransformType != TransformType.Move)
                return false;

            // Only detect shape solids — ignore the gizmo's own colliders, selection UI,
            // and anything else on the "3DScene" layer that isn't a SolidShape.
            var shapeSolidLayerMask = LayerMask.GetMask("3DScene");
            if (!Physics.Raycast(MouseRay, out var hit, Mathf.Infinity, shapeSolidLayerMask))
                return false;

            if (!hit.collider.CompareTag("SplineSolid"))
                return false;

            var solid = hit.collider.GetComponentInParent<SolidShape>();
            if (solid == null || solid.IsSelected)
                return false;

            // Snapshot the group before ClearTargets — once the gizmo empties, there
            // is no selected solid to expand from afterward. AddTarget joins groups,
            // so add the full group rather than just the clicked solid.
            List<SolidShape> groupShapes = SketchGroupHelper.GetShapesIncludingGroup(solid);

            // Clear the existing selection, then add the picked group in its place.
            ClearTargets(doHistoryStep: false);
            foreach (var shape in groupShapes)
            {
                if (shape == null) continue;
                AddTarget(shape.transform, doHistoryStep: false);
            }
            if (MainTargetRoot == null)
                return false;

            SetPivotPoint();
            SetAxisInfo();

            if (!TrySetInteriorTransformSelection(TransformType.Move))
            {
                ClearTargets(doHistoryStep: false);
                return false;
            }

            _isPickupDrag = true;
            return true;
        }

        /// <summary>
        /// +1 or -1 depending on whether the handle faces along or against its axis. Perpendicular
        /// or invalid handles report +1.
        /// </summary>
        private float GetHandleAxisSign(HandleSquareInfo handleInfo)
        {
            if (!handleInfo.IsValid)
                return 1f;

            var alignment = handleInfo.Axis switch
            {
                Axis.X => Mathf.Sign(Vector3.Dot(handleInfo.Forward, axisInfo.xDirection)),
                Axis.Y => Mathf.Sign(Vector3.Dot(handleInfo.Forward, axisInfo.yDirection)),
                Axis.Z => Mathf.Sign(Vector3.Dot(handleInfo.Forward, axisInfo.zDirection)),
                _ => 1f
            };
            return Mathf.Approximately(alignment, 0f) ? 1f : alignment;
        }

        /// <summary>
        /// Slab test of the mouse ray against the frame box in frame-local coordinates, one axis at
        /// a time through the helper. It fails when the slabs do not overlap ahead of the camera.
        /// It reports the entering face, or the helper's secondary face when the camera starts
        /// inside the box.
        /// </summary>
        private bool TryGetHoveredBoundsFace(
            BoundsHandleFrame frame,
            out BoundsFaceInfo faceInfo,
            out float hitDistance
        )
        {
            faceInfo = default;
            hitDistance = 0f;

            var ray = MouseRay;
            var localOrigin = TransformGizmo3DHelper.ToFrameLocal(ray.origin, frame);
            var localDirection = TransformGizmo3DHelper.ToFrameLocalDirection(ray.direction, frame);
            var tMin = float.NegativeInfinity;
            var tMax = float.PositiveInfinity;

            var primaryAxis = Axis.None;
            var primarySign = 0f;
            var secondaryAxis = Axis.None;
            var secondarySign = 0f;

            if (!TransformGizmo3DHelper.TryIntersectAxisSlab(
                    localOrigin.x,
                    localDirection.x,
                    frame.MinX,
                    frame.MaxX,
                    Axis.X,
                    ref tMin,
                    ref tMax,
                    ref primaryAxis,
                    ref primarySign,
                    ref secondaryAxis,
                    ref secondarySign
                ))
                return false;

            if (!TransformGizmo3DHelper.TryIntersectAxisSlab(
                    localOrigin.y,
                    localDirection.y,
                    frame.MinY,
                    frame.MaxY,
                    Axis.Y,
                    ref tMin,
                    ref tMax,
                    ref primaryAxis,
                    ref primarySign,
                    ref secondaryAxis,
                    ref secondarySign
                ))
                return false;

            if (!TransformGizmo3DHelper.TryIntersectAxisSlab(
                    localOrigin.z,
                    localDirection.z,
                    frame.MinZ,
                    frame.MaxZ,
                    Axis.Z,
                    ref tMin,
                    ref tMax,
                    ref primaryAxis,
                    ref primarySign,
                    ref secondaryAxis,
                    ref secondarySign
                ))
                return false;

            // No overlap, or the box lies entirely behind the ray origin.
            if (tMax < Mathf.Max(tMin, 0f))
                return false;

            var faceAxis = primaryAxis;
            var faceSign = primarySign;

            if (tMin < 0f || faceAxis == Axis.None)
            {
                faceAxis = secondaryAxis;
                faceSign = secondarySign;
            }

            if (faceAxis == Axis.None)
                return false;

            // Distance along the ray at which the bounds are first hit (clamped to the
            // camera when the camera sits inside the bounds). Compared against gizmo
            // hit distances to decide which one is closer.
            hitDistance = Mathf.Max(tMin, 0f);

            faceInfo = new BoundsFaceInfo
            {
                Axis = faceAxis,
                AxisSign = faceSign,
                IsValid = true
            };
            return true;
        }

        /// <summary>
        /// Tag list for PhysicsHelper, and the depth margin a shape must lead by to count as in
        /// front.
        /// </summary>
        private static readonly List<string> SolidShapeTagList = new List<string> { "SplineSolid" };
        private const float ForegroundShapeDepthEpsilon = 0.01f;
        /// <summary>
        /// True only when an unselected shape that is not a gizmo target is hit more than 0.01
        /// closer than the gizmo hit. Selected shapes and targets never block their own handles.
        /// </summary>
        private bool IsForegroundShapeBlocking(float gizmoHitDistance)
        {
            if (!PhysicsHelper.RaycastDidHitAny(MouseRay, SolidShapeTagList, out var hit))
                return false;

            if (hit.distance >= gizmoHitDistance - ForegroundShapeDepthEpsilon)
                return false;

            var solidShape = hit.collider.GetComponentInParent<SolidShape>();
            if (solidShape == null || solidShape.IsSelected)
                return false;

            if (ContainsTarget(solidShape.transform))
                return false;

            return true;
        }

        /// <summary>
        /// The nearest ring wins if it is within the pixel threshold, with ties going to X, then Y,
        /// then Z. Empty hit lists return float.MaxValue and never win, which is how suppressed
        /// rings stay unselectable.
        /// </summary>
        private bool TrySetRotateSelection(BoundsHandleFrame frame, float hitDistance)
        {
            var lineThreshold = GetRotateRingHitThreshold(hitDistance);
            var xCenterDistance = ClosestDistanceFromMouseToLineSegmentPairs(rotateRingHitLines.x);
            var yCenterDistance = ClosestDistanceFromMouseToLineSegmentPairs(rotateRingHitLines.y);
            var zCenterDistance = ClosestDistanceFromMouseToLineSegmentPairs(rotateRingHitLines.z);
            var boundsRadius = TransformGizmo3DHelper.GetRotateRadius(frame);

            if (xCenterDistance <= lineThreshold &&
                xCenterDistance <= yCenterDistance &&
                xCenterDistance <= zCenterDistance)
            {
                SetTranslatingAxis(TransformType.Rotate, Axis.X, Axis.None);
                return true;
            }

            if (yCenterDistance <= lineThreshold &&
                yCenterDistance <= xCenterDistance &&
                yCenterDistance <= zCenterDistance)
            {
                SetTranslatingAxis(TransformType.Rotate, Axis.Y, Axis.None);
                return true;
            }

            if (zCenterDistance <= lineThreshold &&
                zCenterDistance <= xCenterDistance &&
                zCenterDistance <= yCenterDistance)
            {
                SetTranslatingAxis(TransformType.Rotate, Axis.Z, Axis.None);
                return true;
            }

            // Grabbing anywhere inside the sphere's screen silhouette selects free rotation.
            // Only reached when no ring is within the hit threshold, so ring clicks win.
            if (TryGetProjectedCircle(frame.Center, boundsRadius, out var projectedCenter, out var projectedRadius)
                && Vector2.Distance(Input.mousePosition, projectedCenter)
                <= projectedRadius + RotateSphereHitPaddingPixels)
            {
                SetTranslatingAxis(TransformType.Rotate, Axis.Any, Axis.None);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Base screen threshold widened by 1.35 and clamped. Example: 20 px becomes 27, which is
        /// raised to the 36 px minimum.
        /// </summary>
        private float GetRotateRingHitThreshold(float hitDistance)
        {
            return Mathf.Clamp(
                GetScreenHitThreshold(hitDistance) * 1.35f,
                RotateRingMinHitPixels,
                RotateRingMaxHitPixels
            );
        }

        // Screen-space center and silhouette radius of a world-space sphere.
        private bool TryGetProjectedCircle(
            Vector3 center,
            float radius,
            out Vector2 screenCenter,
            out float projectedRadius)
        {
            projectedRadius = 0f;
            if (!TryProjectToScreen(center, out screenCenter))
                return false;

            var cameraRight = MyCamera.transform.right;
            if (!TryProjectToScreen(center + cameraRight * radius, out var silhouetteEdge))
                return false;

            projectedRadius = Vector2.Distance(screenCenter, silhouetteEdge);
            return projectedRadius > Mathf.Epsilon;
        }

        /// <summary>
        /// Centre of the hovered face; +1 uses Max, otherwise Min. Without a valid face, the
        /// fallback pivot is returned.
        /// </summary>
        private Vector3 GetMovementPlaneOrigin(BoundsHandleFrame frame, Vector3 fallbackPivot)
        {
            if (!highlightedInteriorFace.IsValid)
                return fallbackPivot;

            var centerX = (frame.MinX + frame.MaxX) * 0.5f;
            var centerY = (frame.MinY + frame.MaxY) * 0.5f;
            var centerZ = (frame.MinZ + frame.MaxZ) * 0.5f;
            return highlightedInteriorFace.Axis switch
            {
                Axis.X => frame.Point(
                    highlightedInteriorFace.AxisSign > 0f ? frame.MaxX : frame.MinX,
                    centerY,
                    centerZ
                ),
                Axis.Y => frame.Point(
                    centerX,
                    highlightedInteriorFace.AxisSign > 0f ? frame.MaxY : frame.MinY,
                    centerZ
                ),
                Axis.Z => frame.Point(
                    centerX,
                    centerY,
                    highlightedInteriorFace.AxisSign > 0f ? frame.MaxZ : frame.MinZ
                ),
                _ => fallbackPivot
            };
        }

        /// <summary>
        /// Points are read as start/end pairs, the order AddRotateArc adds them. Pairs with an
        /// endpoint that cannot be projected are skipped, and an odd trailing point is ignored.
        /// </summary>
        private float ClosestDistanceFromMouseToLineSegmentPairs(IReadOnlyList<Vector3> linePoints)
        {
            var threshold = float.MaxValue;
            var mousePosition = (Vector2)Input.mousePosition;
            for (var i = 0; i + 1 < linePoints.Count; i += 2)
            {
                if (!TryProjectToScreen(linePoints[i], out var segmentStart) ||
                    !TryProjectToScreen(linePoints[i + 1], out var segmentEnd))
                    continue;

                var dist = DistancePointToSegment(
                    mousePosition,
                    segmentStart,
                    segmentEnd
                );
                if (dist < threshold)
                    threshold = dist;
            }

            return threshold;
        }

        /// <summary>
        /// Picks each axis's handle side from its dot with the direction toward the viewer and
        /// marks the axis most aligned with the view as hidden. It does nothing during a drag so
        /// handles keep their sides.
        /// </summary>
        private void RefreshVisibleFaceSigns(BoundsHandleFrame frame)
        {
            if (IsTransforming)
                return;

            var cameraTransform = MyCamera.transform;
            var cameraForward = -cameraTransform.forward;
            var dotX = Vector3.Dot(frame.XDirection, cameraForward);
            var dotY = Vector3.Dot(frame.YDirection, cameraForward);
            var dotZ = Vector3.Dot(frame.ZDirection, cameraForward);

            visibleFaceSignX = TransformGizmo3DHelper.GetVisibleFaceSign(dotX);
            visibleFaceSignY = TransformGizmo3DHelper.GetVisibleFaceSign(dotY);
            visibleFaceSignZ = TransformGizmo3DHelper.GetVisibleFaceSign(dotZ);

            hiddenForwardAxis = GetMostForwardFacingAxis(Mathf.Abs(dotX), Mathf.Abs(dotY), Mathf.Abs(dotZ));
        }

        /// <summary>
        /// Ties resolve toward X, then Y.
        /// </summary>
        private static Axis GetMostForwardFacingAxis(float absDotX, float absDotY, float absDotZ)
        {
            if (absDotX >= absDotY && absDotX >= absDotZ) return Axis.X;
            if (absDotY >= absDotZ) return Axis.Y;
            return Axis.Z;
        }

        /// <summary>
        /// The hidden axis's handle would point at or away from the camera, so it is marked
        /// invalid. Drawing skips it, and the sync methods disable its collider.
        /// </summary>
        private void InvalidateHandleForHiddenAxis(
            ref HandleSquareInfo x,
            ref HandleSquareInfo y,
            ref HandleSquareInfo z)
        {
            switch (hiddenForwardAxis)
            {
                case Axis.X: x.IsValid = false; break;
                case Axis.Y: y.IsValid = false; break;
                case Axis.Z: z.IsValid = false; break;
            }
        }

        /// <summary>
        /// Each axis's quads start at the pivot, using the other two axes for their width.
        /// </summary>
        protected sealed override void AddHandleLineQuads(float xLineLength, float yLineLength, float zLineLength, float lineWidth)
        {
            TransformGizmoDrawing.AddQuads(PivotPoint, axisInfo.xDirection, axisInfo.yDirection, axisInfo.zDirection, xLineLength, lineWidth, handleLines.x);
            TransformGizmoDrawing.AddQuads(PivotPoint, axisInfo.yDirection, axisInfo.xDirection, axisInfo.zDirection, yLineLength, lineWidth, handleLines.y);
            TransformGizmoDrawing.AddQuads(PivotPoint, axisInfo.zDirection, axisInfo.xDirection, axisInfo.yDirection, zLineLength, lineWidth, handleLines.z);
        }

        /// <summary>
        /// Rebuilds everything from scratch: every buffer and handle info is cleared first, and all
        /// stay empty when there is no target. Non-rotate modes add the face tint and the twelve
        /// box edges, then the mode's own handles.
        /// </summary>
        protected override void SetLines()
        {
            handleLines.Clear();
            handlePlanes.Clear();
            handleTriangles.Clear();
            handleSquares.Clear();
            circlesLines.Clear();
            moveHandleArrowLines.Clear();
            moveHandleArrowHeads.Clear();
            scaleHandleGripLines.Clear();
            interiorFaceHighlight.Clear();
            rotateSphereFillTriangles.Clear();
            rotateRingHitLines.Clear();
            TransformGizmo3DHelper.ClearHandleInfos(moveHandleInfos);
            TransformGizmo3DHelper.ClearHandleInfos(scaleHandleInfos);

            if (MainTargetRoot == null)
                return;

            var frame = GetCurrentVisualBoundsHandleFrame();
            var gizmoSizeBasis = GetGizmoSizeBasis();
            var lineWidth = BoundsLineWidthMultiplier * gizmoSizeBasis;
            var handleSize = BoundsHandleSizeMultiplier * gizmoSizeBasis;

            if (TransformType != TransformType.Rotate)
            {
                AddInteriorFaceHighlight(frame);
                AddBoundsEdges(handleLines, frame, lineWidth);
            }

            switch (TransformType)
            {
                case TransformType.Move:
                    AddMoveHandles(frame, handleSize);
                    break;
                case TransformType.Scale:
                    AddScaleHandles(frame, handleSize);
                    break;
                case TransformType.Rotate:
                    AddRotateSphere(frame);
                    AddRotateHandles(frame, lineWidth);
                    break;
            }
        }

        /// <summary>
        /// Draw order and colours per mode. Box edges and the face tint are drawn for move and
        /// scale, the opaque sphere disc for rotate, then the mode's handles.
        /// </summary>
        protected override void SubmitGizmoGeometry()
        {
            if (TransformType != TransformType.Rotate)
            {
                SubmitFaceHighlightMesh(interiorFaceHighlight, transparency: true, GetInteriorFaceHighlightColor());

                SubmitMesh(handleLines.x, transparency: true, GetBoundsEdgeColor(Axis.X));
                SubmitMesh(handleLines.y, transparency: true, GetBoundsEdgeColor(Axis.Y));
                SubmitMesh(handleLines.z, transparency: true, GetBoundsEdgeColor(Axis.Z));
            }
            else
            {
                SubmitMesh(rotateSphereFillTriangles, transparency: false, RotateSphereColor);
            }

            if (TransformType == TransformType.Move)
            {
                SubmitMesh(moveHandleArrowLines.x, transparency: true, GetHandleBorderColor(Axis.X));
                SubmitMesh(moveHandleArrowLines.y, transparency: true, GetHandleBorderColor(Axis.Y));
                SubmitMesh(moveHandleArrowLines.z, transparency: true, GetHandleBorderColor(Axis.Z));

                SubmitMesh(moveHandleArrowHeads.x, transparency: false, GetHandleFillColor(Axis.X));
                SubmitMesh(moveHandleArrowHeads.y, transparency: false, GetHandleFillColor(Axis.Y));
                SubmitMesh(moveHandleArrowHeads.z, transparency: false, GetHandleFillColor(Axis.Z));
            }
            else if (TransformType == TransformType.Scale)
            {
                SubmitMesh(handleSquares.x, transparency: true, GetHandleFillColor(Axis.X));
                SubmitMesh(handleSquares.y, transparency: true, GetHandleFillColor(Axis.Y));
                SubmitMesh(handleSquares.z, transparency: true, GetHandleFillColor(Axis.Z));

                SubmitMesh(scaleHandleGripLines.x, transparency: true, GetScaleGripColor(Axis.X));
                SubmitMesh(scaleHandleGripLines.y, transparency: true, GetScaleGripColor(Axis.Y));
                SubmitMesh(scaleHandleGripLines.z, transparency: true, GetScaleGripColor(Axis.Z));
            }
            else if (TransformType == TransformType.Rotate)
            {
                SubmitMesh(circlesLines.x, transparency: true, GetRotateHandleColor(Axis.X));
                SubmitMesh(circlesLines.y, transparency: true, GetRotateHandleColor(Axis.Y));
                SubmitMesh(circlesLines.z, transparency: true, GetRotateHandleColor(Axis.Z));
            }
        }

        /// <summary>
        /// Four edges parallel to each axis, one for each min/max combination of the other two
        /// axes.
        /// </summary>
        private void AddBoundsEdges(
            AxisVectors axisVectors,
            BoundsHandleFrame frame,
            float lineWidth
        )
        {
            TransformGizmo3DHelper.AddXAxisEdge(axisVectors.x, frame, frame.MinY, frame.MinZ, lineWidth);
            TransformGizmo3DHelper.AddXAxisEdge(axisVectors.x, frame, frame.MinY, frame.MaxZ, lineWidth);
            TransformGizmo3DHelper.AddXAxisEdge(axisVectors.x, frame, frame.MaxY, frame.MinZ, lineWidth);
            TransformGizmo3DHelper.AddXAxisEdge(axisVectors.x, frame, frame.MaxY, frame.MaxZ, lineWidth);

            TransformGizmo3DHelper.AddYAxisEdge(axisVectors.y, frame, frame.MinX, frame.MinZ, lineWidth);
            TransformGizmo3DHelper.AddYAxisEdge(axisVectors.y, frame, frame.MinX, frame.MaxZ, lineWidth);
            TransformGizmo3DHelper.AddYAxisEdge(axisVectors.y, frame, frame.MaxX, frame.MinZ, lineWidth);
            TransformGizmo3DHelper.AddYAxisEdge(axisVectors.y, frame, frame.MaxX, frame.MaxZ, lineWidth);

            TransformGizmo3DHelper.AddZAxisEdge(axisVectors.z, frame, frame.MinX, frame.MinY, lineWidth);
            TransformGizmo3DHelper.AddZAxisEdge(axisVectors.z, frame, frame.MinX, frame.MaxY, lineWidth);
            TransformGizmo3DHelper.AddZAxisEdge(axisVectors.z, frame, frame.MaxX, frame.MinY, lineWidth);
            TransformGizmo3DHelper.AddZAxisEdge(axisVectors.z, frame, frame.MaxX, frame.MaxY, lineWidth);
        }

        /// <summary>
        /// Places one move handle per axis just outside the visible face. It caches the arrow
        /// length for collider syncing, drops the hidden axis, and stores the infos before drawing
        /// arrows from them.
        /// </summary>
        private void AddMoveHandles(
            BoundsHandleFrame frame,
            float handleSize
        )
        {
            RefreshVisibleFaceSigns(frame);

            var visibleX = visibleFaceSignX;
            var visibleY = visibleFaceSignY;
            var visibleZ = visibleFaceSignZ;
            ApplyActiveMoveHandleSign(ref visibleX, ref visibleY, ref visibleZ);

            var distance = GetGizmoSizeBasis() * EdgeHandleOffsetMultiplier * 0.35f;

            var moveHandleSize = handleSize * 0.72f;
            var moveArrowLength = handleSize * MoveArrowLengthMultiplier;
            var moveArrowWidth = handleSize * MoveArrowWidthMultiplier;
            var moveArrowHeadSize = handleSize * MoveArrowHeadSizeMultiplier;

            moveArrowLengthCached = moveArrowLength;

            var xHandle = TransformGizmo3DHelper.CreateAxisFaceHandleSquare(
                frame,
                Axis.X,
                visibleX,
                distance,
                moveHandleSize
            );
            var yHandle = TransformGizmo3DHelper.CreateAxisFaceHandleSquare(
                frame,
                Axis.Y,
                visibleY,
                distance,
                moveHandleSize
            );
            var zHandle = TransformGizmo3DHelper.CreateAxisFaceHandleSquare(
                frame,
                Axis.Z,
                visibleZ,
                distance,
                moveHandleSize
            );

            InvalidateHandleForHiddenAxis(ref xHandle, ref yHandle, ref zHandle);

            moveHandleInfos[0] = xHandle;
            moveHandleInfos[1] = yHandle;
            moveHandleInfos[2] = zHandle;

            TransformGizmo3DHelper.AddMoveArrow(
                moveHandleArrowLines.x,
                moveHandleArrowHeads.x,
                xHandle,
                moveArrowLength,
                moveArrowWidth,
                moveArrowHeadSize
            );
            TransformGizmo3DHelper.AddMoveArrow(
                moveHandleArrowLines.y,
                moveHandleArrowHeads.y,
                yHandle,
                moveArrowLength,
                moveArrowWidth,
                moveArrowHeadSize
            );
            TransformGizmo3DHelper.AddMoveArrow(
                moveHandleArrowLines.z,
                moveHandleArrowHeads.z,
                zHandle,
                moveArrowLength,
                moveArrowWidth,
                moveArrowHeadSize
            );
        }

        /// <summary>
        /// Builds the scale handles from the visible signs of all three axes, with the uniform flag
        /// passed through. It drops the hidden axis, stores the infos, caches the neck size for the
        /// capsules, then adds neck, cube and grip line for each handle.
        /// </summary>
        private void AddScaleHandles(
            BoundsHandleFrame frame,
            float handleSize
        )
        {
            RefreshVisibleFaceSigns(frame);

            var visibleX = visibleFaceSignX;
            var visibleY = visibleFaceSignY;
            var visibleZ = visibleFaceSignZ;
            var neckOutwardOffset = handleSize * ScaleLineLengthMultiplier;
            var handleVisualSize = handleSize * ScaleHandleSizeMultiplier;
            var handleHeadSize = handleVisualSize * ScaleHeadSizeMultiplier;

            var xHandle = TransformGizmo3DHelper.CreateScaleHandleSquare(
                frame,
                Axis.X,
                visibleX,
                visibleY,
                visibleZ,
                neckOutwardOffset,
                handleHeadSize,
                UseUniformScaleHandle
            );
            var yHandle = TransformGizmo3DHelper.CreateScaleHandleSquare(
                frame,
                Axis.Y,
                visibleX,
                visibleY,
                visibleZ,
                neckOutwardOffset,
                handleHeadSize,
                UseUniformScaleHandle
            );
            var zHandle = TransformGizmo3DHelper.CreateScaleHandleSquare(
                frame,
                Axis.Z,
                visibleX,
                visibleY,
                visibleZ,
                neckOutwardOffset,
                handleHeadSize,
                UseUniformScaleHandle
            );

            InvalidateHandleForHiddenAxis(ref xHandle, ref yHandle, ref zHandle);

            scaleHandleInfos[0] = xHandle;
            scaleHandleInfos[1] = yHandle;
            scaleHandleInfos[2] = zHandle;

            var visualNeckWidth = handleVisualSize * ScaleNeckWidthMultiplier;
            scaleNeckOutwardOffsetCached = neckOutwardOffset;
            scaleNeckWidthCached = visualNeckWidth;

            TransformGizmo3DHelper.AddHandleNeck(
                handleSquares.x,
                xHandle,
                neckOutwardOffset,
                visualNeckWidth
            );
            TransformGizmo3DHelper.AddHandleNeck(
                handleSquares.y,
                yHandle,
                neckOutwardOffset,
                visualNeckWidth
            );
            TransformGizmo3DHelper.AddHandleNeck(
                handleSquares.z,
                zHandle,
                neckOutwardOffset,
                visualNeckWidth
            );
            TransformGizmo3DHelper.AddHandleSquare(handleSquares.x, xHandle);
            TransformGizmo3DHelper.AddHandleSquare(handleSquares.y, yHandle);
            TransformGizmo3DHelper.AddHandleSquare(handleSquares.z, zHandle);

            var gripOffset = handleVisualSize * 0.12f;
            TransformGizmo3DHelper.AddHandleGripLine(
                scaleHandleGripLines.x,
                xHandle,
                neckOutwardOffset,
                gripOffset
            );
            TransformGizmo3DHelper.AddHandleGripLine(
                scaleHandleGripLines.y,
                yHandle,
                neckOutwardOffset,
                gripOffset
            );
            TransformGizmo3DHelper.AddHandleGripLine(
                scaleHandleGripLines.z,
                zHandle,
                neckOutwardOffset,
                gripOffset
            );

        }

        /// <summary>
        /// During an axis drag, forces the dragged handle onto the side of the arrow that was
        /// grabbed. Face drags and idle states keep the signs from RefreshVisibleFaceSigns.
        /// </summary>
        private void ApplyActiveMoveHandleSign(
            ref float visibleX,
            ref float visibleY,
            ref float visibleZ
        )
        {
            if (!IsTransforming || HasTranslatingAxisPlane)
                return;

            switch (nearAxis)
            {
                case Axis.X:
                    visibleX = activeMoveAxisSign;
                    break;
                case Axis.Y:
                    visibleY = activeMoveAxisSign;
                    break;
                case Axis.Z:
                    visibleZ = activeMoveAxisSign;
                    break;
            }
        }

        /// <summary>
        /// Draws three rings of 72 segments on a shared radius around the frame centre. The ring
        /// width is at least one bounds-line width at the current size basis.
        /// </summary>
        private void AddRotateHandles(BoundsHandleFrame frame, float lineWidth)
        {
            var ringWidth = Mathf.Max(
                lineWidth * RotateRingWidthMultiplier,
                BoundsLineWidthMultiplier * GetGizmoSizeBasis()
            );
            var rotateRadius = TransformGizmo3DHelper.GetRotateRadius(frame);
            const int circleDetail = 72;

            AddRotateArc(
                frame.XDirection,
                frame.Center,
                rotateRadius,
                ringWidth,
                circlesLines.x,
                rotateRingHitLines.x,
                circleDetail
            );
            AddRotateArc(
                frame.YDirection,
                frame.Center,
                rotateRadius,
                ringWidth,
                circlesLines.y,
                rotateRingHitLines.y,
                circleDetail
            );
            AddRotateArc(
                frame.ZDirection,
                frame.Center,
                rotateRadius,
                ringWidth,
                circlesLines.z,
                rotateRingHitLines.z,
                circleDetail
            );

            if (suppressRotateRingHitboxes)
            {
                rotateRingHitLines.Clear();
                return;
            }

        }

        /// <summary>
        /// An opaque disc at the frame centre facing the camera, with a fallback to camera forward
        /// when the two points coincide.
        /// </summary>
        private void AddRotateSphere(BoundsHandleFrame frame)
        {
            var radius = TransformGizmo3DHelper.GetRotateRadius(frame);

            var toCamera = (frame.Center - MyCamera.transform.position).normalized;
            if (toCamera.sqrMagnitude <= Mathf.Epsilon)
                toCamera = MyCamera.transform.forward;

            TransformGizmoDrawing.AddFilledCircle(
                toCamera,
                frame.Center,
                radius,
                rotateSphereFillTriangles,
                circleDetail: 96
            );
        }

        private void AddRotateArc(
            Vector3 axisDirection,
            Vector3 pivotPoint,
            float radius,
            float handleWidth,
            List<Vector3> quadResults,
            List<Vector3> hitResults,
            int circleDetail
        )
        {
            // Builds a basis around the axis. middleDir is the halfway slerp from the axis to its
            // opposite, which the code uses as a perpendicular of length radius, and otherDir
            // completes it through a cross product. Indices 0–2, 4–6 and 8–10 fill the matrix's
            // first three columns.
            var zAxis = axisDirection.normalized * radius;
            var middleDir = Vector3.Slerp(zAxis, -zAxis, 0.5f);
            var otherDir = Vector3.Cross(zAxis, middleDir).normalized * radius;

            var rotationMatrix = new Matrix4x4();
            rotationMatrix[0] = otherDir.x;
            rotationMatrix[1] = otherDir.y;
            rotationMatrix[2] = otherDir.z;
            rotationMatrix[4] = zAxis.x;
            rotationMatrix[5] = zAxis.y;
            rotationMatrix[6] = zAxis.z;
            rotationMatrix[8] = middleDir.x;
            rotationMatrix[9] = middleDir.y;
            rotationMatrix[10] = middleDir.z;

            // Local (cos, 0, sin) maps to otherDir × cos + middleDir × sin, giving a circle of the
            // given radius in the plane perpendicular to the axis. Steps are 360 / 72 = 5 degrees.
            var lineStart = pivotPoint + rotationMatrix.MultiplyPoint3x4(new Vector3(1, 0, 0));
            var stepSize = 360f / circleDetail;

            var pivotToCamera = (MyCamera.transform.position - pivotPoint).normalized;
            var visibilityPlaneOffset = radius * RotateArcVisibilityCutoff;
            for (int i = 1; i <= circleDetail; i++)
            {
                var lineEnd = new Vector3(
                    Mathf.Cos(i * stepSize * Mathf.Deg2Rad),
                    0,
                    Mathf.Sin(i * stepSize * Mathf.Deg2Rad)
                );
                lineEnd = pivotPoint + rotationMatrix.MultiplyPoint3x4(lineEnd);

                var arcMidpoint = (lineStart + lineEnd) * 0.5f;
                // A segment is kept only if both ends and its midpoint pass the visibility test.
                // Otherwise the walk moves on without drawing it or adding hit points.
                if (!TransformGizmo3DHelper.IsRotateArcPointVisible(
                        lineStart,
                        pivotPoint,
                        pivotToCamera,
                        visibilityPlaneOffset
                    ) ||
                    !TransformGizmo3DHelper.IsRotateArcPointVisible(
                        lineEnd,
                        pivotPoint,
                        pivotToCamera,
                        visibilityPlaneOffset
                    ) ||
                    !TransformGizmo3DHelper.IsRotateArcPointVisible(
                        arcMidpoint,
                        pivotPoint,
                        pivotToCamera,
                        visibilityPlaneOffset
                    ))
                {
                    lineStart = lineEnd;
                    continue;
                }

                var outwardDirection = (arcMidpoint - pivotPoint).normalized;
                TransformGizmoDrawing.AddQuads(
                    lineStart,
                    lineEnd,
                    outwardDirection,
                    axisDirection,
                    handleWidth,
                    quadResults
                );
                // Only drawn segments become hit pairs, so hidden parts of a ring cannot be
                // grabbed.
                hitResults.Add(lineStart);
                hitResults.Add(lineEnd);
                lineStart = lineEnd;
            }
        }

        /// <summary>
        /// Tints the hovered face with a quad spanning the whole face. It is pushed 0.0001 toward
        /// the box interior, along the face axis times its sign.
        /// </summary>
        private void AddInteriorFaceHighlight(BoundsHandleFrame frame)
        {
            if (!highlightedInteriorFace.IsValid)
                return;

            var centerX = (frame.MinX + frame.MaxX) * 0.5f;
            var centerY = (frame.MinY + frame.MaxY) * 0.5f;
            var centerZ = (frame.MinZ + frame.MaxZ) * 0.5f;

            switch (highlightedInteriorFace.Axis)
            {
                case Axis.X:
                    TransformGizmo3DHelper.AddFaceQuad(
                        interiorFaceHighlight,
                        frame.Point(
                            highlightedInteriorFace.AxisSign > 0f
                                ? frame.MaxX
                                : frame.MinX,
                            centerY,
                            centerZ
                        ) - frame.XDirection * highlightedInteriorFace.AxisSign * 0.0001f,
                        frame.ZDirection,
                        frame.SizeZ * 0.5f,
                        frame.YDirection,
                        frame.SizeY * 0.5f
                    );
                    break;
                case Axis.Y:
                    TransformGizmo3DHelper.AddFaceQuad(
                        interiorFaceHighlight,
                        frame.Point(
                            centerX,
                            highlightedInteriorFace.AxisSign > 0f
                                ? frame.MaxY
                                : frame.MinY,
                            centerZ
                        ) - frame.YDirection * highlightedInteriorFace.AxisSign * 0.0001f,
                        frame.XDirection,
                        frame.SizeX * 0.5f,
                        frame.ZDirection,
                        frame.SizeZ * 0.5f
                    );
                    break;
                case Axis.Z:
                    TransformGizmo3DHelper.AddFaceQuad(
                        interiorFaceHighlight,
                        frame.Point(
                            centerX,
                            centerY,
                            highlightedInteriorFace.AxisSign > 0f
                                ? frame.MaxZ
                                : frame.MinZ
                        ) - frame.ZDirection * highlightedInteriorFace.AxisSign * 0.0001f,
                        frame.XDirection,
                        frame.SizeX * 0.5f,
                        frame.YDirection,
                        frame.SizeY * 0.5f
                    );
                    break;
            }
        }

        /// <summary>
        /// Highlighted axes use the selected colour while dragging and the hover colour otherwise.
        /// Others blend the base colour toward white.
        /// </summary>
        private UnityEngine.Color GetHandleFillColor(Axis axis)
        {
            if (IsAxisHighlighted(axis))
                return IsTransforming
                    ? Colors.GetSelectedColor(axis)
                    : Colors.GetHoverColor(axis);

            return TransformGizmo3DHelper.BlendColor(
                GetBaseAxisColor(axis),
                Color.white,
                0.15f,
                1.0f
            );
        }

        private UnityEngine.Color GetHandleBorderColor(Axis axis)
        {
            if (IsAxisHighlighted(axis))
                return IsTransforming
                    ? Colors.GetSelectedColor(axis)
                    : Colors.GetHoverColor(axis);

            return TransformGizmo3DHelper.BlendColor(
                GetBaseAxisColor(axis),
                Color.white,
                0.18f,
                1.0f
            );
        }

        /// <summary>
        /// Grip lines take the same highlight logic and are then darkened 24% toward black so they
        /// stand out on the cube.
        /// </summary>
        private Color GetScaleGripColor(Axis axis)
        {
            var baseColor = IsAxisHighlighted(axis)
                ? IsTransforming
                    ? Colors.GetSelectedColor(axis)
                    : Colors.GetHoverColor(axis)
                : GetBaseAxisColor(axis);

            return TransformGizmo3DHelper.BlendColor(baseColor, Color.black, 0.24f, 1f);
        }

        /// <summary>
        /// Box edges stay neutral grey and become fully opaque only when their axis is highlighted.
        /// </summary>
        private Color GetBoundsEdgeColor(Axis axis)
        {
            return new Color(0.22f, 0.22f, 0.22f, IsAxisHighlighted(axis) ? 1.0f : 0.95f);
        }

        /// <summary>
        /// Rings highlight on nearAxis alone; they have no hover flags.
        /// </summary>
        private Color GetRotateHandleColor(Axis axis)
        {
            if (nearAxis == axis)
                return IsTransforming
                    ? Colors.GetSelectedColor(axis)
                    : Colors.GetHoverColor(axis);

            return TransformGizmo3DHelper.BlendColor(
                GetBaseAxisColor(axis),
                Color.white,
                0.18f,
                0.95f
            );
        }

        /// <summary>
        /// The tint is transparent without a hovered face, and its alpha is always
        /// InteriorFaceHighlightOpacity.
        /// </summary>
        private Color GetInteriorFaceHighlightColor()
        {
            if (!highlightedInteriorFace.IsValid)
                return Color.clear;

            var axis = highlightedInteriorFace.Axis;
            var baseColor = nearAxis == axis
                ? IsTransforming
                    ? Colors.GetSelectedColor(axis)
                    : Colors.GetHoverColor(axis)
                : GetBaseAxisColor(axis);
            baseColor.a = InteriorFaceHighlightOpacity;
            return baseColor;
        }

        /// <summary>
        /// In uniform scale mode Any lights every handle. Otherwise the axis must match, and move
        /// or scale handles light only on a collider hover or during an axis drag. Face-plane drags
        /// leave arrows and cubes unlit.
        /// </summary>
        private bool IsAxisHighlighted(Axis axis)
        {
            // In uniform scale mode, nearAxis == Axis.Any represents all cube handles.
            if (TransformType == TransformType.Scale && UseUniformScaleHandle && nearAxis == Axis.Any)
            {
                return axis == Axis.X || axis == Axis.Y || axis == Axis.Z || axis == Axis.Any;
            }

            if (nearAxis != axis)
                return false;

            switch (TransformType)
            {
                case TransformType.Move:
                    return moveArrowHoverActive || (IsTransforming && !HasTranslatingAxisPlane);
                case TransformType.Scale:
                    return scaleHandleHoverActive || (IsTransforming && !HasTranslatingAxisPlane);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Axis.None and Axis.Any fall back to the shared base colour.
        /// </summary>
        private Color GetBaseAxisColor(Axis axis)
        {
            return axis switch
            {
                Axis.X => Colors.XColorBase,
                Axis.Y => Colors.YColorBase,
                Axis.Z => Colors.ZColorBase,
                _ => Colors.AllColorBase
            };
        }
    }
}
