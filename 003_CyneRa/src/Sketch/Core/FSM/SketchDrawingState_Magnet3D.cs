/*
 * Runs the magnet tool, which snaps a source shape and the rest of its group onto a surface picked
 * by a second tap. A tap on a solid shape, or a selection event from elsewhere, sets the source,
 * spawns an indicator at the attachment point and moves the step from SelectingShape to
 * SelectingTarget. Later taps on the source move the indicator. A tap on any other surface, or on
 * the ground plane within range, calls ExecuteMagnet. That method rotates and moves every selected
 * shape so the indicator meets the target, records undo and hands the selection on through
 * CompleteToolToMoveState.
 */
using System.Collections.Generic;
using System.Linq;
using Custom.ContextWheel;
using DataModel;
using CyneRa.Common;
using Sketch.Components;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Core.FSM
{
    /// <summary>
    /// Magnet 3D State: Snap Shape-to-Shape Orientation.
    /// </summary>
    public class SketchDrawingState_Magnet3D : SketchDrawingState_3DBaseState
    {
        /// <summary>
        /// Static events: subscribers hear every change of the selection step and of the snap-point
        /// mode.
        /// </summary>
        public static System.Action<SketchDrawingMagnetStateType> OnMagnetStateChanged;
        public static System.Action<SnapPointMode> OnSnapPointModeChanged;

        private static SketchDrawingMagnetStateType _magnetSelectionState;
        /// <summary>
        /// Static, so every instance shares this step. The setter raises OnMagnetStateChanged on
        /// every assignment, even an unchanged one, unlike CurrentSnapPointMode.
        /// </summary>
        public static SketchDrawingMagnetStateType MagnetSelectionState
        {
            get => _magnetSelectionState;
            private set
            {
                _magnetSelectionState = value;
                OnMagnetStateChanged?.Invoke(_magnetSelectionState);
            }
        }

        // --- Properties ---
        private GameObject _indicatorPrefab;
        private GameObject _indicatorGO;
        private Transform _indicatorTransform;

        private SolidShape _selectedShape; // The source object (first anchor)
        /// <summary>
        /// Holds the source shape plus its group members from SketchGroupHelper, and all of them
        /// move together in ExecuteMagnet. It is null while no source is chosen.
        /// </summary>
        private List<SolidShape> _selectedShapes;
        /// <summary>
        /// Offset along the target normal that is added to the landing point. SetMagnetDistance
        /// keeps it in [-100, 100], and each reset sets it back to 0.
        /// </summary>
        private float _magnetDistance;
        private SnapPointMode _snapPointMode;
        /// <summary>
        /// Set on press and cleared once the pointer strays more than TapDistanceThresholdPixels
        /// from _pressStartScreenPos or a second touch appears. A release counts as a tap only
        /// while it is still set.
        /// </summary>
        private bool _trackingPotentialTap;
        private Vector2 _pressStartScreenPos;
        private const float TapDistanceThresholdPixels = 12f;
        /// <summary>
        /// Small lift along the normal so the indicator sits just off the surface instead of inside
        /// it.
        /// </summary>
        private const float IndicatorSurfaceOffset = 0.001f;
        /// <summary>
        /// The indicator's world size is the group's largest bounds side times 0.6, clamped to
        /// [1.5, 6]; see ApplyIndicatorScale.
        /// </summary>
        private const float IndicatorScaleFromBounds = 0.6f;
        private const float IndicatorMinScale = 1.5f;
        private const float IndicatorMaxScale = 6f;
        /// <summary>
        /// Ground-plane taps count only within 50 units of the source on the XZ plane; height is
        /// ignored.
        /// </summary>
        private const float MaxGroundSnapXZDistance = 50f;

        public override string TutorialKey => "3DTool_Magnet";

        public SnapPointMode CurrentSnapPointMode
        {
            get => _snapPointMode;
            private set
            {
                if (_snapPointMode == value) return;
                _snapPointMode = value;
                OnSnapPointModeChanged?.Invoke(_snapPointMode);
            }
        }

        public SketchDrawingState_Magnet3D(SketchStateType _nextState, GameObject indicatorPrefab)
            : base(_nextState)
        {
            StateType = SketchStateType.Magnet3DShape;
            _indicatorPrefab = indicatorPrefab;
        }

        /// <summary>
        /// Clears any earlier selection before base.Enter runs. It removes the listener before
        /// adding it, so a repeated Enter never leaves two subscriptions.
        /// </summary>
        public override void Enter()
        {
            PolytopeShape.Deselect();

            // Context-wheel interaction stays off while the tool is active, and CleanUpState turns
            // it back on.
            GenericContextWheelInteractable.AllowInteractable = false;

            _magnetDistance = 0f;
            _selectedShape = null;
            _selectedShapes = null;
            _trackingPotentialTap = false;
            CurrentSnapPointMode = SnapPointMode.FaceCenter;
            MagnetSelectionState = SketchDrawingMagnetStateType.SelectingShape;

            base.Enter();
            
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            VisualEntity.OnSelectionChanged += OnShapeSelectedListener;
            
            PlayFirstTimeTutorialVideo();
        }

        /// <summary>
        /// Turns a short press-and-release into a single tap and dispatches it by step. Example: a
        /// press at (100,100) and a release at (108,106) are 10 px apart, within 12, so it counts
        /// as a tap. A drag to (120,100) is 20 px and is dropped.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (UICanvasHelper.IsPointerOnUI()) return;
            // More than one touch cancels any pending tap, so two-finger gestures never select.
            if (Input.touchCount > 1)
            {
                _trackingPotentialTap = false;
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                _trackingPotentialTap = true;
                _pressStartScreenPos = Input.mousePosition;
            }
            else if (_trackingPotentialTap && Input.GetMouseButton(0))
            {
                if (Vector2.Distance(Input.mousePosition, _pressStartScreenPos) > TapDistanceThresholdPixels)
                {
                    _trackingPotentialTap = false;
                }
            }

            // Nothing more happens until the button is released. The tap flag is used up on that
            // frame whether or not the tap was valid.
            if (!Input.GetMouseButtonUp(0))
            {
                return;
            }

            bool isValidTap = _trackingPotentialTap;
            _trackingPotentialTap = false;

            if (!isValidTap)
            {
                return;
            }

            // A tap on empty space can leave the tool only while choosing the source. In
            // SelectingTarget, empty space falls through to the ground-plane check.
            if (MagnetSelectionState == SketchDrawingMagnetStateType.SelectingShape)
            {
                if (TryExitOnEmptySpaceClick())
                {
                    return;
                }
            }

            Ray ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            var hasHit = Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, LayerMask.GetMask("3DScene"));

            if (hasHit)
            {
                // Hits on colliders tagged SceneUI or DraggableArrow end the tap with no action in
                // either step.
                if (hit.collider.CompareTag("SceneUI")) return;
                if (hit.collider.CompareTag("DraggableArrow")) return;
            }

            switch (MagnetSelectionState)
            {
                case SketchDrawingMagnetStateType.SelectingShape:
                    if (hasHit)
                        HandleShapeSelection(hit);
                    break;
                // With a target pending, a scene hit goes to HandleTargetSelection. A miss falls
                // back to the y = 0 ground plane, which snaps only when it is in range.
                case SketchDrawingMagnetStateType.SelectingTarget:
                    if (hasHit)
                    {
                        HandleTargetSelection(hit);
                    }
                    else if (TryRaycastGroundPlane(ray, out Vector3 groundPoint, out Vector3 groundNormal) &&
                        IsGroundSnapWithinRange(groundPoint))
                    {
                        ExecuteMagnet(groundPoint, groundNormal);
                    }
                    break;
            }
        }

        /// <summary>
        /// Intersects the ray with the plane y = 0. The normal points up when the ray starts above
        /// the plane and down when it starts below, so it faces the camera's side. It returns false
        /// when the ray never reaches the plane.
        /// </summary>
        private static bool TryRaycastGroundPlane(Ray ray, out Vector3 point, out Vector3 normal)
        {
            Plane ground = new Plane(Vector3.up, 0f);
            if (ground.Raycast(ray, out float enter))
            {
                point = ray.GetPoint(enter);
                normal = ray.origin.y >= 0f ? Vector3.up : Vector3.down;
                return true;
            }

            point = default;
            normal = Vector3.up;
            return false;
        }

        /// <summary>
        /// Measures the horizontal distance from the indicator to the ground point, or from the
        /// source shape when there is no indicator, and compares squared values. Example: dx = 30
        /// and dz = 40 give 2500, which equals 50², so the tap is in range. With neither indicator
        /// nor source, the point is compared with itself and passes.
        /// </summary>
        private bool IsGroundSnapWithinRange(Vector3 groundPoint)
        {
            Vector3 sourcePos = _indicatorTransform != null
                ? _indicatorTransform.position
                : _selectedShape != null ? _selectedShape.transform.position : groundPoint;

            float dx = groundPoint.x - sourcePos.x;
            float dz = groundPoint.z - sourcePos.z;
            return dx * dx + dz * dz <= MaxGroundSnapXZDistance * MaxGroundSnapXZDistance;
        }

        public override void Exit()
        {
            VisualEntity.OnSelectionChanged -= OnShapeSelectedListener;
            CleanUpState();
            base.Exit();
        }

        public override void ResetStateVariables()
        {
            base.ResetStateVariables();
            ResetMagnetSelection();
        }

        public void OnPlayerCancel()
        {
            ResetMagnetSelection();
        }

        /// <summary>
        /// Always stores the mode. With a source chosen, switching to FaceCenter moves the
        /// indicator back to the anchor shape's bottom center. Switching to Choose leaves the
        /// indicator where it is until the next tap on the source.
        /// </summary>
        public void SetSnapPointMode(SnapPointMode mode)
        {
            CurrentSnapPointMode = mode;

            if (_selectedShape == null) return;

            if (mode == SnapPointMode.FaceCenter)
            {
                List<SolidShape> shapesForPlacement = _selectedShapes ?? new List<SolidShape> { _selectedShape };
                // Recenter bottom-center mode whenever Face Center is chosen after selection/adjustment.
                PlaceIndicatorAtBottomCenter(shapesForPlacement);
            }
        }

        public void SetMagnetDistance(float distance)
        {
            // Example: 250 is stored as 100, and -250 as -100.
            _magnetDistance = Mathf.Clamp(distance, -100f, 100f);
        }

        public float GetMagnetDistance()
        {
            return _magnetDistance;
        }

        /// <summary>
        /// Only a collider tagged SplineSolid whose SketchSolidInteractable names a parent shape
        /// can become the source; any other hit is ignored.
        /// </summary>
        private void HandleShapeSelection(RaycastHit hit)
        {
            if (!hit.collider.CompareTag("SplineSolid")) return;

            SketchSolidInteractable solidInteractable = hit.collider.GetComponent<SketchSolidInteractable>();
            if (solidInteractable == null || solidInteractable.parentSolidShape == null) return;

            BeginSourceSelection(solidInteractable.parentSolidShape, hit);
        }
        
        /// <summary>
        /// Lets a selection made elsewhere start the magnet. The shape is read from
        /// DrawingManager.SelectedShape, not from the event argument, and anything that is not a
        /// SolidShape is ignored.
        /// </summary>
        private void OnShapeSelectedListener(VisualEntity targetShape, bool isSelected)
        {
            if (!isSelected) return;

            var shape = DrawingManager.SelectedShape as SolidShape;
            if (shape == null) return;

            // Already selected as part of source (group child click may emit selection again).
            if (_selectedShapes != null && _selectedShapes.Contains(shape)) return;

            // A shape outside the current source group replaces it: the old source is cleared
            // first, and the new one starts with no hit, so the indicator goes to the bottom
            // center.
            ResetMagnetSelection();
            BeginSourceSelection(shape, null);
        }
        
        /// <summary>
        /// Sets the source and its group, marks their interactables selected and creates the
        /// indicator. It places the indicator at the hit when one is given and at the bottom center
        /// otherwise, then highlights the shapes and moves to SelectingTarget. The indicator must
        /// exist before placement, because each placement method returns early when
        /// _indicatorTransform is null.
        /// </summary>
        private void BeginSourceSelection(SolidShape sourceShape, RaycastHit? hit)
        {
            _selectedShape = sourceShape;
            _selectedShapes = SketchGroupHelper.GetShapesIncludingGroup(_selectedShape);
            
            List<SketchInteractableElement> interactableElements = new List<SketchInteractableElement>();
            foreach (var shape in _selectedShapes)
            {
                if (shape.AttachedSketchInteractable != null)
                {
                    interactableElements.Add(shape.AttachedSketchInteractable);
                }
            }

            if (interactableElements.Count > 0)
            {
                SketchInteractableElement.SetSelectedObjects(interactableElements, false);
            }

            CreateIndicator();

            if (hit.HasValue)
            {
                ApplyInitialIndicatorPlacement(hit.Value);
            }
            else
            {
                PlaceIndicatorAtBottomCenter(_selectedShapes);
            }

            ApplyShapeActiveVisual(_selectedShapes, true);

            MagnetSelectionState = SketchDrawingMagnetStateType.SelectingTarget;
        }

        /// <summary>
        /// On the first tap, FaceCenter ignores the hit point and starts from the bottom center,
        /// while Choose puts the indicator exactly where the ray struck.
        /// </summary>
        private void ApplyInitialIndicatorPlacement(RaycastHit hit)
        {
            switch (_snapPointMode)
            {
                case SnapPointMode.FaceCenter:
                    // Pre-placement default: bottom face-center attachment.
                    PlaceIndicatorAtBottomCenter(_selectedShapes);
                    break;
                case SnapPointMode.Choose:
                default:
                    SetIndicatorOnSurface(hit.point, hit.normal);
                    break;
            }
        }

        /// <summary>
        /// Snaps the indicator to one of nine grid points on a bounds face of the hit shape. The
        /// face is the axis with the largest component of the hit normal in the shape's local
        /// space. Example: a local normal of (0.2, -0.9, 0.1) picks Y with sign -1, the bottom
        /// face. GetFaceGridAnchor then chooses the point on that face.
        /// </summary>
        private void PlaceIndicatorAtFaceGridAnchor(SolidShape shape, RaycastHit hit)
        {
            if (_indicatorTransform == null) return;

            SolidShape anchorShape = shape != null ? shape : _selectedShape;
            if (anchorShape == null || anchorShape.AttachedMeshFilter == null || anchorShape.AttachedMeshFilter.sharedMesh == null) return;

            Transform shapeTransform = anchorShape.transform;
            Bounds localBounds = anchorShape.meshBounds;
            Vector3 localNormal = shapeTransform.InverseTransformDirection(hit.normal).normalized;
            float absX = Mathf.Abs(localNormal.x);
            float absY = Mathf.Abs(localNormal.y);
            float absZ = Mathf.Abs(localNormal.z);

            int faceAxis;
            float faceSign;
            Vector3 localAxisNormal;

            if (absX >= absY && absX >= absZ)
            {
                faceAxis = 0;
                faceSign = NonZeroSign(localNormal.x);
                localAxisNormal = new Vector3(faceSign, 0f, 0f);
            }
            else if (absY >= absZ)
            {
                faceAxis = 1;
                faceSign = NonZeroSign(localNormal.y);
                localAxisNormal = new Vector3(0f, faceSign, 0f);
            }
            else
            {
                faceAxis = 2;
                faceSign = NonZeroSign(localNormal.z);
                localAxisNormal = new Vector3(0f, 0f, faceSign);
            }

            Vector3 worldAxisNormal = shapeTransform.TransformDirection(localAxisNormal).normalized;
            if (worldAxisNormal == Vector3.zero)
            {
                worldAxisNormal = hit.normal.normalized;
            }

            Vector3 localHitPoint = shapeTransform.InverseTransformPoint(hit.point);
            Vector3 localAnchor = GetFaceGridAnchor(localBounds, faceAxis, faceSign, localHitPoint);

            // Parented to the shape so it moves with it; the world position and rotation set next
            // override the local pose. LookRotation(-normal) turns the indicator's forward into
            // the surface.
            _indicatorTransform.SetParent(shapeTransform, worldPositionStays: false);
            _indicatorTransform.position = shapeTransform.TransformPoint(localAnchor) + worldAxisNormal * IndicatorSurfaceOffset;
            _indicatorTransform.rotation = Quaternion.LookRotation(-worldAxisNormal);
            ApplyIndicatorScale();
        }

        /// <summary>
        /// Treats 0 as positive, so a zero component still yields a face.
        /// </summary>
        private static float NonZeroSign(float value)
        {
            return value >= 0f ? 1f : -1f;
        }

        /// <summary>
        /// Moves the bounds center out to the chosen face. It then snaps each in-plane coordinate
        /// of the clamped hit to the min, center or max of the bounds.
        /// </summary>
        private static Vector3 GetFaceGridAnchor(Bounds localBounds, int faceAxis, float faceSign, Vector3 localHitPoint)
        {
            Vector3 localAnchor = localBounds.center;
            SetAxisValue(
                ref localAnchor,
                faceAxis,
                GetAxisValue(localBounds.center, faceAxis) + faceSign * GetAxisValue(localBounds.extents, faceAxis));

            GetFacePlaneAxes(faceAxis, out int axisA, out int axisB);

            float minA = GetAxisValue(localBounds.min, axisA);
            float maxA = GetAxisValue(localBounds.max, axisA);
            float minB = GetAxisValue(localBounds.min, axisB);
            float maxB = GetAxisValue(localBounds.max, axisB);

            float hitA = Mathf.Clamp(GetAxisValue(localHitPoint, axisA), minA, maxA);
            float hitB = Mathf.Clamp(GetAxisValue(localHitPoint, axisB), minB, maxB);

            SetAxisValue(ref localAnchor, axisA, GetNearestFaceGridValue(hitA, minA, GetAxisValue(localBounds.center, axisA), maxA));
            SetAxisValue(ref localAnchor, axisB, GetNearestFaceGridValue(hitB, minB, GetAxisValue(localBounds.center, axisB), maxB));

            return localAnchor;
        }

        /// <summary>
        /// Returns the nearest of min, center and max. Center wins a tie with min, and max wins
        /// only when strictly closer. Example: with -1, 0 and 1, the value 0.6 is 1.6, 0.6 and 0.4
        /// away, so it gives max. The value 0.5 ties center and max and gives center.
        /// </summary>
        private static float GetNearestFaceGridValue(float value, float min, float center, float max)
        {
            float nearest = min;
            float nearestDistance = Mathf.Abs(value - min);

            float centerDistance = Mathf.Abs(value - center);
            if (centerDistance <= nearestDistance)
            {
                nearest = center;
                nearestDistance = centerDistance;
            }

            if (Mathf.Abs(value - max) < nearestDistance)
            {
                nearest = max;
            }

            return nearest;
        }

        /// <summary>
        /// Returns the two axes lying in the face plane, with 0 = x, 1 = y and 2 = z; any value
        /// other than 0 or 1 counts as z.
        /// </summary>
        private static void GetFacePlaneAxes(int faceAxis, out int axisA, out int axisB)
        {
            switch (faceAxis)
            {
                case 0:
                    axisA = 1;
                    axisB = 2;
                    break;
                case 1:
                    axisA = 0;
                    axisB = 2;
                    break;
                default:
                    axisA = 0;
                    axisB = 1;
                    break;
            }
        }

        /// <summary>
        /// Index 0 maps to x, 1 to y and any other index to z; SetAxisValue uses the same mapping.
        /// </summary>
        private static float GetAxisValue(Vector3 value, int axis)
        {
            switch (axis)
            {
                case 0:
                    return value.x;
                case 1:
                    return value.y;
                default:
                    return value.z;
            }
        }

        private static void SetAxisValue(ref Vector3 value, int axis, float axisValue)
        {
            switch (axis)
            {
                case 0:
                    value.x = axisValue;
                    break;
                case 1:
                    value.y = axisValue;
                    break;
                default:
                    value.z = axisValue;
                    break;
            }
        }

        /// <summary>
        /// Ground contact = local min Y of mesh bounds; indicator normal follows mesh -Y in world space.
        /// </summary>
        private void PlaceIndicatorAtBottomCenter(List<SolidShape> shapes)
        {
            if (_indicatorTransform == null) return;
            if (shapes == null || shapes.Count == 0) return;

            SolidShape anchorShape = GetBottomAnchorShape(shapes);
            if (anchorShape == null) return;
            
            Bounds localBounds = anchorShape.meshBounds;
            Transform shapeTransform = anchorShape.transform;
            // Bottom center of the local mesh bounds is the center lowered by the Y extent.
            // Example: center (0, 1, 0) with extents (1, 1, 1) gives (0, 0, 0).
            Vector3 localMinY = localBounds.center + Vector3.down * localBounds.extents.y;
            Vector3 worldMinYNormal = shapeTransform.TransformDirection(Vector3.down).normalized;
            if (worldMinYNormal == Vector3.zero)
            {
                worldMinYNormal = Vector3.down;
            }

            _indicatorTransform.SetParent(anchorShape.transform, worldPositionStays: false);
            _indicatorTransform.position = shapeTransform.TransformPoint(localMinY) + worldMinYNormal * IndicatorSurfaceOffset;
            _indicatorTransform.rotation = Quaternion.LookRotation(-worldMinYNormal);
            ApplyIndicatorScale();
        }

        /// <summary>
        /// Prefers the source shape when it has a mesh and is in the list. Otherwise it takes the
        /// first shape in list order with a mesh, or returns null, which makes the caller skip
        /// placement.
        /// </summary>
        private SolidShape GetBottomAnchorShape(List<SolidShape> shapes)
        {
            if (IsValidBottomAnchorShape(_selectedShape) && shapes.Contains(_selectedShape))
            {
                return _selectedShape;
            }

            foreach (var shape in shapes)
            {
                if (IsValidBottomAnchorShape(shape))
                {
                    return shape;
                }
            }

            return null;
        }

        private static bool IsValidBottomAnchorShape(SolidShape shape)
        {
            return shape != null && shape.AttachedMeshFilter != null && shape.AttachedMeshFilter.sharedMesh != null;
        }

        /// <summary>
        /// Calls SetVisuals on each non-null shape, passing isActive as its last two flags: true
        /// when a source is chosen, false on reset or exit.
        /// </summary>
        private void ApplyShapeActiveVisual(List<SolidShape> shapes, bool isActive)
        {
            if (shapes == null || shapes.Count == 0) return;

            foreach (var shape in shapes)
            {
                if (shape == null) continue;

                shape.SetVisuals(false, isActive, isActive);
            }
        }
        
        /// <summary>
        /// Merges the world-space renderer bounds of every shape that has a renderer. It returns
        /// false when none does, leaving combined at default.
        /// </summary>
        private static bool TryComputeCombinedBounds(List<SolidShape> shapes, out Bounds combined)
        {
            combined = default;
            if (shapes == null || shapes.Count == 0) return false;

            bool init = false;
            foreach (var shape in shapes)
            {
                if (shape == null || shape.AttachedMeshRenderer == null) continue;

                Bounds r = shape.AttachedMeshRenderer.bounds;
                if (!init)
                {
                    combined = r;
                    init = true;
                }
                else
                {
                    combined.Encapsulate(r);
                }
            }

            return init;
        }

        /// <summary>
        /// World-space uniform scale for the axis-arrows indicator (wireframe cube + three arrows).
        /// </summary>
        private void ApplyIndicatorScale()
        {
            if (_indicatorTransform == null) return;

            // Example: a group whose largest side is 4 gives 2.4, and one of 20 gives 12, clamped
            // to 6. Without renderer bounds the size stays 1.5.
            float desiredWorld = IndicatorMinScale;
            if (TryComputeCombinedBounds(_selectedShapes, out Bounds b))
            {
                float maxWorldDim = Mathf.Max(b.size.x, Mathf.Max(b.size.z, b.size.y));
                desiredWorld = Mathf.Clamp(maxWorldDim * IndicatorScaleFromBounds, IndicatorMinScale, IndicatorMaxScale);
            }

            Transform parent = _indicatorTransform.parent;
            if (parent != null)
            {
                // Divides by the parent's world scale on each axis so the indicator keeps its
                // world size under a scaled shape. Example: 2.4 under a lossy scale of 2 gives a
                // local scale of 1.2. An axis with near-zero scale keeps the desired value, which
                // avoids dividing by zero.
                Vector3 ls = parent.lossyScale;
                _indicatorTransform.localScale = new Vector3(
                    Mathf.Approximately(ls.x, 0f) ? desiredWorld : desiredWorld / Mathf.Abs(ls.x),
                    Mathf.Approximately(ls.y, 0f) ? desiredWorld : desiredWorld / Mathf.Abs(ls.y),
                    Mathf.Approximately(ls.z, 0f) ? desiredWorld : desiredWorld / Mathf.Abs(ls.z));
            }
            else
            {
                _indicatorTransform.localScale = Vector3.one * desiredWorld;
            }
        }

        /// <summary>
        /// A tap on a shape of the source group moves the indicator there instead of snapping. A
        /// tap on a shape sharing the source's group UID is ignored, and any other hit becomes the
        /// snap target.
        /// </summary>
        private void HandleTargetSelection(RaycastHit hit)
        {
            if (_selectedShape == null || _indicatorTransform == null) return;

            if (hit.collider.CompareTag("SplineSolid"))
            {
                SketchSolidInteractable solidInteractable = hit.collider.GetComponent<SketchSolidInteractable>();
                SolidShape hitShape = solidInteractable != null ? solidInteractable.parentSolidShape : null;

                if (hitShape != null && _selectedShapes.Contains(hitShape))
                {
                    switch (_snapPointMode)
                    {
                        case SnapPointMode.FaceCenter:
                            PlaceIndicatorAtFaceGridAnchor(hitShape, hit);
                            break;
                        case SnapPointMode.Choose:
                        default:
                            SetIndicatorOnSurface(hit.point, hit.normal);
                            break;
                    }
                    return;
                }

                if (hitShape != null && IsInSameGroup(hitShape))
                {
                    return;
                }
            }

            // DrawingSurface hits use a normal turned toward the camera, so the shape lands on the
            // side that faces the camera.
            Vector3 normal = hit.collider.CompareTag("DrawingSurface")
                ? GetCameraFacingSurfaceNormal(hit)
                : hit.normal;

            ExecuteMagnet(hit.point, normal);
        }

        /// <summary>
        /// Flips the normal when its dot product with the vector to the camera is negative. Without
        /// a camera manager or stereo camera, it returns the hit normal unchanged.
        /// </summary>
        private static Vector3 GetCameraFacingSurfaceNormal(RaycastHit hit)
        {
            Camera stereoCamera = SketchCameraManager.Instance != null
                ? SketchCameraManager.Instance.StereoCamera
                : null;

            if (stereoCamera == null)
            {
                return hit.normal;
            }

            Vector3 toCamera = stereoCamera.transform.position - hit.point;
            if (Vector3.Dot(hit.normal, toCamera) < 0f)
            {
                return -hit.normal;
            }

            return hit.normal;
        }
        
        /// <summary>
        /// Compares the group UIDs stored in the data models. A missing view shape or an empty UID
        /// on either side means no match, so two ungrouped shapes never count as one group.
        /// </summary>
        private bool IsInSameGroup(SolidShape targetShape)
        {
            if (targetShape == null || _selectedShape == null) return false;

            if (_selectedShapes.Contains(targetShape)) return true;

            if (_selectedShape.LocalSketchViewShape == null || targetShape.LocalSketchViewShape == null) return false;

            string sourceGroupUid = _selectedShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID;
            string targetGroupUid = targetShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID;
            if (string.IsNullOrEmpty(sourceGroupUid) || string.IsNullOrEmpty(targetGroupUid)) return false;

            return sourceGroupUid == targetGroupUid;
        }
        
        /// <summary>
        /// Records undo before any transform changes. The indicator's forward points into the
        /// source face, and the target rotation's forward points out of the target. Mapping one
        /// onto the other turns the source face to meet the target face.
        /// </summary>
        private void ExecuteMagnet(Vector3 hitPoint, Vector3 hitNormal)
        {
            DrawingManager.SketchDesignDataHandler.RecordUndoAction(
                _selectedShapes.Select(s => s.gameObject).ToList(), 
                UndoRedoType.Move
            );

            // Example: a hit at (0, 2, 0) with normal up and distance 0.5 gives a landing point of
            // (0, 2.5, 0).
            Vector3 targetPosition = hitPoint + (hitNormal * _magnetDistance);
            Quaternion targetRotation = Quaternion.LookRotation(hitNormal);

            Vector3 indicatorPosition = _indicatorTransform.position;
            Quaternion indicatorRotation = Quaternion.Inverse(_indicatorTransform.rotation);
            // This rotation carries the indicator's orientation onto the target's. Applied to
            // every shape about the indicator position, it turns the group as one rigid body.
            Quaternion indicatorToTargetRotation = targetRotation * indicatorRotation;

            foreach (var shape in _selectedShapes)
            {
                // Rigid placement: keep the shape's relative transform, but move the whole group
                // so the indicator-relative point lands exactly on the target.
                shape.transform.position = RotatePointAround(shape.transform.position, indicatorPosition,
                    indicatorToTargetRotation);
                shape.transform.rotation = indicatorToTargetRotation * shape.transform.rotation;
            }

            // The translation uses the indicator position captured before the rotation; as the
            // pivot, that point does not move when the shapes turn.
            Vector3 translationDelta = targetPosition - indicatorPosition;
            foreach (var shape in _selectedShapes)
            {
                shape.transform.position += translationDelta;
            }

            // Syncs each view model with its new transform: the rotation goes in as a snap
            // rotation, and the position as the difference from the data model's position at time
            // 0.
            foreach (var shape in _selectedShapes)
            {
                if (shape.LocalSketchViewShape == null) continue;

                shape.LocalSketchViewShape.SetSnapRotation(shape.transform.rotation);

                var latestPosition = shape.LocalSketchViewShape.dataModelShape.GetPosition(0f);
                var movementDelta = shape.transform.position - latestPosition;
                shape.LocalSketchViewShape.Move(movementDelta, 0f);
            }

            // Kept aside because ResetMagnetSelection sets _selectedShapes to null before the
            // selection is handed on.
            var finalSelection = _selectedShapes;
            ResetMagnetSelection();
            CompleteToolToMoveState(finalSelection, true);
        }

        private static Vector3 RotatePointAround(Vector3 point, Vector3 pivot, Quaternion rotation)
        {
            return rotation * (point - pivot) + pivot;
        }

        // --- Helpers ---
        private void CreateIndicator()
        {
            // Destroys any earlier indicator first, so at most one exists. Without a prefab no
            // indicator is made, and later placement calls do nothing.
            DestroyIndicator();
            if (_indicatorPrefab == null)
            {
                Debug.LogError("SketchDrawingState_Magnet3D: Indicator prefab is not assigned.");
                return;
            }
            _indicatorGO = Object.Instantiate(_indicatorPrefab);
            _indicatorTransform = _indicatorGO.transform;
            ApplyIndicatorScale();
        }

        private void SetIndicatorOnSurface(Vector3 position, Vector3 surfaceNormal)
        {
            if (_indicatorTransform == null) return;
            
            _indicatorTransform.position = position + surfaceNormal * IndicatorSurfaceOffset;
            _indicatorTransform.rotation = Quaternion.LookRotation(-surfaceNormal);
        }

        private void DestroyIndicator()
        {
            if (_indicatorGO != null)
            {
                Object.Destroy(_indicatorGO);
                _indicatorGO = null;
                _indicatorTransform = null;
            }
        }

        /// <summary>
        /// Returns to SelectingShape while staying in the tool. It removes the highlight and the
        /// indicator, deselects, sets distance 0 and FaceCenter, and keeps context-wheel
        /// interaction off.
        /// </summary>
        private void ResetMagnetSelection()
        {
            ApplyShapeActiveVisual(_selectedShapes, false);
            DestroyIndicator();
            PolytopeShape.Deselect();
            _magnetDistance = 0f;
            _selectedShape = null;
            _selectedShapes = null;
            _trackingPotentialTap = false;
            CurrentSnapPointMode = SnapPointMode.FaceCenter;
            GenericContextWheelInteractable.AllowInteractable = false;
            MagnetSelectionState = SketchDrawingMagnetStateType.SelectingShape;
        }

        /// <summary>
        /// Leaves the tool: unlike ResetMagnetSelection, it sets the step to None and turns
        /// context-wheel interaction back on, and it leaves distance and snap mode as they are.
        /// </summary>
        private void CleanUpState()
        {
            ApplyShapeActiveVisual(_selectedShapes, false);
            DestroyIndicator();
            _selectedShape = null;
            _selectedShapes = null;
            _trackingPotentialTap = false;
            MagnetSelectionState = SketchDrawingMagnetStateType.None;
            GenericContextWheelInteractable.AllowInteractable = true;
        }
    }
}
