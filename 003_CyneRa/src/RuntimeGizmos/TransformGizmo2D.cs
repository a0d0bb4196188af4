/*
 * Provides a camera-aligned, two-axis transform gizmo for sketch points that never moves its
 * targets itself: every move or scale delta is sent out through the static OnTargetMoved callback,
 * tagged with each target's unique node id. AddTargetRoot records that id when a target is
 * selected. SetNearAxis decides on mouse-over which handle is armed. TransformSelected then runs
 * as a per-frame coroutine until the mouse button is released, routing each frame's delta through
 * DoMovementTransform or DoScaleTransform and finally packaging undo commands. When more than one
 * target is selected in Scale2DShape mode, SetLines, SubmitGizmoGeometry and the hit-testing
 * switch to a bounding-box scale gizmo, whose handle squares SetLines computes and
 * TrySetBoundsHandleSelection reads back.
 */
using Sketch.Core;
using Sketch.Components;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace RuntimeGizmos
{
    [RequireComponent(typeof(Camera))]
    public class TransformGizmo2D : TransformGizmo
    {        
        /// <summary>
        /// Receives the target's unique id and a world-space delta for every per-frame move or
        /// scale step; this is the only way the gizmo's drags reach the targets.
        /// </summary>
        public static System.Action<string, Vector3> OnTargetMoved;

        /// <summary>
        /// Raised with true once a drag really starts, after the click-versus-drag check, and with
        /// false after the mouse is released and the undo group has been emitted.
        /// </summary>
        public static event System.Action<bool> OnTransformingChanged;

        protected override bool CanDraw
        {
            get
            {
                var stateType = DrawingManager.CurrentSketchState;
                // The double negation reduces to "state is Move2DPoint or Scale2DShape", so the
                // gizmo draws only in those two sketch states.
                return !(stateType != SketchStateType.Move2DPoint && stateType != SketchStateType.Scale2DShape );
            }
        }

        // Drop gizmo (Z plane) handle.
        protected override bool DrawHandleZAxis
        {
            get { return false; }
        }

        protected override bool DrawHandlePlanes
        {
            get { return false; }
        }

        /// <summary>
        /// Resets the hit axis and handle-arming state to none before anything else; the
        /// bounding-box and center-handle paths then set their own selection from that clean state.
        /// </summary>
        protected override void AddTargetRoot(Transform targetRoot)
        {
            //clean up dead targets
            foreach (Transform possiblyDeadTarget in targetRoots.Where(pair => pair.Key == null).Select(pair => pair.Key).ToList())
            {
                // Keys that compare equal to null are collected into a list first so the
                // dictionary is not modified while it is being enumerated.
                targetRoots.Remove(possiblyDeadTarget);
            }

            targetRootsOrdered.RemoveAll(x => x == null);
            // Only targets carrying a CPoint get a UniqueID; any other target keeps the TargetInfo
            // default, and that default id is what ApplyMovementTransform would report for it.
            TargetInfo targetInfo = new TargetInfo();
            CPoint cPoint = targetRoot.gameObject.GetComponent<CPoint>();
            if (cPoint != null)
            {
                targetInfo.UniqueID = cPoint.UniqueNodeId;
            }
            targetRoots.Add(targetRoot, targetInfo);
            targetRootsOrdered.Add(targetRoot);

            // Children are registered after the root itself so the root is already in both
            // collections when they are added.
            AddAllChildren(targetRoot);
        }

        protected override TransformType TransformType
        {
            get
            {
                TransformType finalTransformType;
                // Reads the gizmo's mode rather than DrawingManager.CurrentSketchState, which
                // CanDraw uses.
                switch (mode)
                {
                    case SketchStateType.Move2DPoint:
                        finalTransformType = TransformType.Move;
                        break;
                    case SketchStateType.Scale2DShape:
                        // A single selected point in Scale2DShape mode is moved rather than
                        // scaled: with one target the result is Move, with three it is Scale.
                        finalTransformType = targetRootsOrdered.Count > 1 ? TransformType.Scale : TransformType.Move;
                        break;
                    default:
                        finalTransformType = TransformType.Move;
                        break;
                }
                return finalTransformType;
            }
        }

        /// <summary>
        /// Slots 0 and 1 hold the X and Y side handles chosen by NearestHandle, and slot 2 holds
        /// the center grip; SetLines rebuilds all three and TrySetBoundsHandleSelection reads them.
        /// </summary>
        private readonly HandleSquareInfo[] boundsHandleInfos = new HandleSquareInfo[3];
        private static readonly Color BoundsEdgeColor = new Color(0.32F, 0.32F, 0.32F, 0.95F);
        /// <summary>
        /// World radius of the clickable disc around the pivot that CanClaimCenterHandle tests
        /// against.
        /// </summary>
        private const float CenterHandleWorldRadius = 0.6f;
        private const float CenterHandleBaseDistance = 0.01f;
        private const float BoundsEdgeWidthMultiplier = 0.0035f;
        private const float BoundsHandleSizeMultiplier = 0.022f;
        private const float BoundsHandleForwardScale = 1.25f;
        private const float BoundsHandleAlongScale = 1.5f;
        private const float BoundsHandleOutwardMultiplier = 0.028f;
        /// <summary>
        /// Maximum screen distance, compared against Input.mousePosition, at which a bounds handle
        /// still counts as hit.
        /// </summary>
        private const float BoundsHandleHitPaddingPixels = 22f;
        private const int BoundsCenterHandleIndex = 2;
        /// <summary>
        /// Half extents of the selection box along the camera's right and up axes, recomputed by
        /// ComputeSelectionBounds on every SetLines call.
        /// </summary>
        private float boundsHalfWidth;
        private float boundsHalfHeight;

        private bool UseBoundsScaleGizmo
        {
            get { return mode == SketchStateType.Scale2DShape && targetRootsOrdered.Count > 1; }
        }

        /// <summary>
        /// The gizmo axes are replaced with the sketch camera's right, up and forward vectors, so
        /// the handles always stay screen-aligned whatever the targets' rotation.
        /// </summary>
        protected override void SetAxisInfo()
        {
            base.SetAxisInfo();
            Transform camTransform = SketchCameraManager.Instance.SketchCamera.transform;
            axisInfo.xDirection = camTransform.right;
            axisInfo.yDirection = camTransform.up;
            axisInfo.zDirection = camTransform.forward;
        }

        /// <summary>
        /// Returns 0.25 / 0.5 = 0.5 for every handle type and axis; all arguments are ignored.
        /// </summary>
        protected override float GetHandleLength(TransformType type, Axis axis = Axis.None, bool multiplyDistanceMultiplier = true)
        {
            const float baseScreenSpaceLength = 0.25f / 0.5F;
            return baseScreenSpaceLength;
        }

        public Axis NearAxis
        {
            get { return nearAxis; }
        }

        /// <summary>
        /// Chooses which handle the next mouse press will drag. In bounds mode the armed handle is
        /// frozen while a drag is running. Otherwise the axis is cleared first, so a miss leaves
        /// nothing armed.
        /// </summary>
        protected override void SetNearAxis()
        {
            if (UseBoundsScaleGizmo)
            {
                if (IsTransforming)
                {
                    return;
                }

                SetTranslatingAxis(TransformType, Axis.None, Axis.None);

                if (MainTargetRoot == null)
                {
                    return;
                }

                TrySetBoundsHandleSelection();
                return;
            }
            base.SetNearAxis();

            // Center handle: a near-axis miss on an existing target arms the
            // movement drag, so a click/drag starting on the selected point
            // moves it. Clicks on triangle/square/edge components keep their
            // own interactions (hit priority).
            if (nearAxis != Axis.None) return;
            // Falls back to arming a free move on Axis.Any when the mouse is over the pivot disc
            // but over no axis handle.
            if (!CanClaimCenterHandle()) return;
            SetTranslatingAxis(TransformType.Move, Axis.Any, Axis.None);
        }

        /// <summary>
        /// Runs the same test as the center-handle step of SetNearAxis but does not arm anything,
        /// so callers can ask whether a press here would be taken by the gizmo.
        /// </summary>
        public bool WouldClaimMouseDown()
        {
            return CanClaimCenterHandle();
        }

        /// <summary>
        /// Claims a press only when idle, with a target and in Move mode. The mouse must be within
        /// the projected pivot disc. Then the scene object under the cursor decides the result.
        /// </summary>
        private bool CanClaimCenterHandle()
        {
            if (IsTransforming || !HasTargets || MainTargetRoot == null)
                return false;
            if (TransformType != TransformType.Move)
                return false;

            // The hit radius is the center-handle world radius plus a small base distance, scaled
            // by GetDistanceMultiplier and converted by GetScreenHitThreshold.
            float threshold = GetScreenHitThreshold((CenterHandleBaseDistance + CenterHandleWorldRadius) *
                                                   GetDistanceMultiplier());
            if (!IsMouseWithinProjectedCircle(PivotPoint, CenterHandleWorldRadius, threshold))
                return false;

            // If the ray hits nothing on the 3DScene layer, the press goes to the gizmo.
            if (!Physics.Raycast(MouseRay, out var hit, Mathf.Infinity,
                                 LayerMask.GetMask("3DScene")))
                return true;

            var hitCollider = hit.collider;
            // A control point keeps the press for the gizmo only if that point is one of the
            // selected targets; an unselected point keeps its own click behavior.
            if (hitCollider.CompareTag("ControlPoint"))
                return targetRoots.ContainsKey(hitCollider.transform);

            // Edges and spline polygons take priority over the center handle.
            if (hitCollider.CompareTag("Edge") ||
                hitCollider.CompareTag("SplinePolygon"))
                return false;

            return true;
        }

        /// <summary>
        /// Moves nothing directly: the delta is only forwarded with the target's stored id, so
        /// without a listener on OnTargetMoved drags have no effect.
        /// </summary>
        protected override void ApplyMovementTransform(Transform target, Vector3 delta)
        {
            var uniqueId = targetRoots[target].UniqueID;
            OnTargetMoved?.Invoke(uniqueId, delta);
        }

        /// <summary>
        /// Declining here means rotation never uses a special pivot for any target.
        /// </summary>
        protected override bool TrySetRotationWithSpecialPivot(Transform target, Vector3 rotationAxis, float rotateAmount)
        {
            return false;
        }

        protected sealed override TransformSpace GetTransformSpace()
        {
            // Scale drags run in local space; moves run in global space.
            return TransformType == TransformType.Scale ? TransformSpace.Local : TransformSpace.Global;
        }

        protected override IEnumerator TransformSelected(TransformType transType)
        {
            // Center handle (Any) with Move mode: only begin dragging once the
            // cursor actually travels. A press-release with no travel is a
            // plain click and must not kick the gizmo into a transform.
            if (nearAxis == Axis.Any && transType == TransformType.Move)
            {
                // Example of the 6-unit threshold: a release after moving from (100,100) to
                // (104,104), about 5.66 away, is a click, while reaching (105,104), about 6.40
                // away, starts the drag.
                var mouseDown = (Vector2) Input.mousePosition;
                bool dragged = false;
                while (!Input.GetMouseButtonUp(0))
                {
                    if (Vector2.Distance((Vector2) Input.mousePosition, mouseDown) > 6f)
                    {
                        dragged = true;
                        break;
                    }
                    yield return null;
                }
                // A pure click leaves IsTransforming false and creates no undo commands.
                if (!dragged) yield break;
            }

            IsTransforming = true;
            OnTransformingChanged?.Invoke(true);
            TotalScaleAmount = 0;
            TotalRotationAmount = Quaternion.identity;
            Vector3 originalPivot = PivotPoint;
            Vector3 axis = GetNearAxisDirection(out var otherAxis1, out var otherAxis2);
            if (nearAxis == Axis.Any && transType == TransformType.Move)
            {
                // Reproject the free move onto the face plane (xy here) so the
                // point stays on its face; using all three axes would let it
                // drift off the plane depending on camera orientation.
                otherAxis1 = axisInfo.xDirection;
                otherAxis2 = axisInfo.yDirection;
            }

            // A plane drag uses the handle axis as the plane normal. Otherwise the plane faces
            // from the pivot toward this camera, so mouse rays are intersected with a plane
            // through the starting pivot.
            var planeNormal = HasTranslatingAxisPlane ? axis : (transform.position - originalPivot).normalized;
            var projectedAxis = Vector3.ProjectOnPlane(axis, planeNormal).normalized;
            // A zero vector marks "no previous sample", so the first frame only records a position
            // and frames whose intersection returns zero are skipped.
            Vector3 previousMousePosition = Vector3.zero;
            Vector3 currentSnapMovementAmount = Vector3.zero;
            float currentSnapRotationAmount = 0;
            // The commands are fetched once, before any delta is applied, and reused when the drag
            // ends.
            var transformCommands = GetTransformCommands();
            while (!Input.GetMouseButtonUp(0))
            {
                Ray mouseRay = MouseRay;
                var mousePosition = Geometry.LinePlaneIntersect(mouseRay.origin, mouseRay.direction, originalPivot,
                    planeNormal);

                // Movement and rotation snapping turn on from the global snap-to-grid setting or
                // while Left Control is held; scale is always called with snapping off here.
                var toggle = DrawingManager.SnapToGrid || Input.GetKey(KeyCode.LeftControl);
                if (previousMousePosition != Vector3.zero && mousePosition != Vector3.zero)
                {
                    switch (transType)
                    {
                        case TransformType.Move:
                            currentSnapMovementAmount = DoMovementTransform(mousePosition, previousMousePosition, axis,
                                projectedAxis, otherAxis1, otherAxis2, toggle, currentSnapMovementAmount);
                            break;
                        case TransformType.Scale:
                            currentSnapMovementAmount = DoScaleTransform(mousePosition, previousMousePosition, axis,
                                projectedAxis, otherAxis1, otherAxis2, false, currentSnapMovementAmount);
                            break;
                        case TransformType.Rotate:
                            currentSnapRotationAmount = DoRotationTransform(mousePosition, previousMousePosition, axis,
                                originalPivot, planeNormal, toggle, currentSnapRotationAmount);
                            break;
                    }
                }

                previousMousePosition = mousePosition;
                yield return null;
            }

            // After release, every command records the targets' final values; the set is then
            // grouped into a single undo step and passed to onCommandGroupAdded.
            foreach (var command in transformCommands)
            {
                ((TransformCommand) command).StoreNewTransformValues();
            }

            var commandGroup = new CommandUndoRedo.CommandGroup();
            commandGroup.Set(transformCommands);
            onCommandGroupAdded?.Invoke(commandGroup);
            TotalRotationAmount = Quaternion.identity;
            TotalScaleAmount = 0;

            IsTransforming = false;
            OnTransformingChanged?.Invoke(false);

            // Clearing the axis and recomputing the pivot from the targets' new positions keeps
            // the next hover test from seeing a stale handle.
            SetTranslatingAxis(TransformType, Axis.None, Axis.None);
            SetPivotPoint();
        }

        /// <summary>
        /// Draws only the X and Y arrows. Each starts 0.3 units from the pivot along its own axis,
        /// which leaves the pivot area free for the center handle.
        /// </summary>
        protected sealed override void AddHandleLineQuads(float xLineLength, float yLineLength, float zLineLength, float lineWidth)
        {
            Vector3 pivotWithOffset;

            //x handle
            pivotWithOffset = PivotPoint + axisInfo.xDirection * 0.3F;
            TransformGizmoDrawing.AddQuads(pivotWithOffset, axisInfo.xDirection, axisInfo.yDirection, axisInfo.zDirection, xLineLength, lineWidth, handleLines.x);

            //y handle
            pivotWithOffset = PivotPoint + axisInfo.yDirection * 0.3F;
            TransformGizmoDrawing.AddQuads(pivotWithOffset, axisInfo.yDirection, axisInfo.xDirection, axisInfo.zDirection, yLineLength, lineWidth, handleLines.y);
        }

        /// <summary>
        /// In bounds mode all handle meshes are rebuilt from scratch each time: four box edges, two
        /// squares per axis, a center grip and the three hit-test records.
        /// </summary>
        protected override void SetLines()
        {
            if (!UseBoundsScaleGizmo)
            {
                base.SetLines();
                return;
            }

            handleLines.Clear();
            handlePlanes.Clear();
            handleTriangles.Clear();
            handleSquares.Clear();
            circlesLines.Clear();
            for (int i = 0; i < boundsHandleInfos.Length; i++)
            {
                // Fresh records are invalid until reassigned at the end of this method, so a hit
                // test cannot use last frame's handle geometry.
                boundsHandleInfos[i] = new HandleSquareInfo();
            }
            ComputeSelectionBounds();

            // All sizes scale with the distance multiplier. For example, with a multiplier of 10
            // the edges are 0.035 wide, the handles 0.22, and the side handles sit 0.28 beyond the
            // box.
            float distanceMultiplier = GetDistanceMultiplier();
            float edgeWidth = BoundsEdgeWidthMultiplier * distanceMultiplier;
            float handleSize = BoundsHandleSizeMultiplier * distanceMultiplier;
            float outward = BoundsHandleOutwardMultiplier * distanceMultiplier;

            Vector3 right = axisInfo.xDirection;
            Vector3 up = axisInfo.yDirection;
            Vector3 normal = axisInfo.zDirection;
            // Corners are laid out symmetrically around the pivot using the half extents, so the
            // box is centered on the pivot rather than fitted to the minimum and maximum.
            Vector3 bl = PivotPoint - right * boundsHalfWidth - up * boundsHalfHeight;
            Vector3 br = PivotPoint + right * boundsHalfWidth - up * boundsHalfHeight;
            Vector3 tl = PivotPoint - right * boundsHalfWidth + up * boundsHalfHeight;
            Vector3 tr = PivotPoint + right * boundsHalfWidth + up * boundsHalfHeight;

            // All four edges go into the Z line mesh, which bounds mode submits with the fixed
            // edge color.
            TransformGizmoDrawing.AddQuads(bl, tl, right, normal, edgeWidth, handleLines.z);
            TransformGizmoDrawing.AddQuads(tl, tr, up, normal, edgeWidth, handleLines.z);
            TransformGizmoDrawing.AddQuads(tr, br, right, normal, edgeWidth, handleLines.z);
            TransformGizmoDrawing.AddQuads(br, bl, up, normal, edgeWidth, handleLines.z);

            // Side handle centers are pushed outward past the box edge so they do not overlap the
            // edge lines.
            Vector3 rightCenter = PivotPoint + right * (boundsHalfWidth + outward);
            Vector3 leftCenter = PivotPoint - right * (boundsHalfWidth + outward);
            Vector3 topCenter = PivotPoint + up * (boundsHalfHeight + outward);
            Vector3 bottomCenter = PivotPoint - up * (boundsHalfHeight + outward);

            // With handleSize 0.22 these become 0.275 along the handle's own axis and 0.33 across
            // it.
            float forwardSize = handleSize * BoundsHandleForwardScale;
            float alongSquare = handleSize * BoundsHandleAlongScale;
            // Both left and right squares share the X mesh (and top and bottom share the Y mesh),
            // so each pair is colored together.
            TransformGizmoDrawing.AddCubesRect(rightCenter, right, up, normal, forwardSize, alongSquare, handleSquares.x);
            TransformGizmoDrawing.AddCubesRect(leftCenter, right, up, normal, forwardSize, alongSquare, handleSquares.x);
            TransformGizmoDrawing.AddCubesRect(topCenter, up, right, normal, forwardSize, alongSquare, handleSquares.y);
            TransformGizmoDrawing.AddCubesRect(bottomCenter, up, right, normal, forwardSize, alongSquare, handleSquares.y);

            // Uniform-scale grip — a slightly smaller square at the
            // pivot so scaling the whole selection reads as intentional.
            float centerSize = handleSize * 0.9f;
            TransformGizmoDrawing.AddCubes(PivotPoint, right, up, normal, centerSize, handleSquares.all);

            // Only the side nearer the mouse on screen gets a hit record; the other square of the
            // pair is drawn but cannot be picked.
            boundsHandleInfos[0] = NearestHandle(Axis.X, rightCenter, leftCenter, right, up, normal, alongSquare * 0.5f);
            boundsHandleInfos[1] = NearestHandle(Axis.Y, topCenter, bottomCenter, up, right, normal, alongSquare * 0.5f);
            boundsHandleInfos[2] = new HandleSquareInfo
            {
                Axis = Axis.Any,
                Center = PivotPoint,
                Right = right,
                Up = up,
                Forward = normal,
                HalfSize = centerSize * 0.5f,
                IsValid = true
            };
        }

        /// <summary>
        /// Bounds mode submits only the edges and the three handle meshes; the arrow, plane and
        /// circle meshes stay empty.
        /// </summary>
        protected override void SubmitGizmoGeometry()
        {
            if (!UseBoundsScaleGizmo)
            {
                base.SubmitGizmoGeometry();
                return;
            }

            SubmitMesh(handleLines.z, true, BoundsEdgeColor);
            SubmitMesh(handleSquares.x, true, GetBoundsHandleColor(Axis.X));
            SubmitMesh(handleSquares.y, true, GetBoundsHandleColor(Axis.Y));
            SubmitMesh(handleSquares.all, true, GetBoundsHandleColor(Axis.Any));
        }

        /// <summary>
        /// The handle under the mouse shows the hover color, or the selected color while a drag is
        /// running; every other handle keeps its base color.
        /// </summary>
        private Color GetBoundsHandleColor(Axis axis)
        {
            if (nearAxis == axis)
            {
                return IsTransforming ? Colors.GetSelectedColor(axis) : Colors.GetHoverColor(axis);
            }

            switch (axis)
            {
                case Axis.X:
                    return Colors.XColorBase;
                case Axis.Y:
                    return Colors.YColorBase;
                default:
                    return Colors.AllColorBase;
            }
        }

        /// <summary>
        /// Half extents are the largest absolute offset of any live target from the pivot along
        /// camera right and up. For example, with the pivot at the origin and targets at (1,2,0)
        /// and (-3,0.5,0), the width is 3 and the height is 2. Targets that all sit on the pivot
        /// give a zero-size box.
        /// </summary>
        private void ComputeSelectionBounds()
        {
            boundsHalfWidth = 0f;
            boundsHalfHeight = 0f;

            Vector3 right = axisInfo.xDirection;
            Vector3 up = axisInfo.yDirection;

            foreach (Transform target in targetRootsOrdered)
            {
                if (target == null)
                {
                    continue;
                }

                Vector3 offset = target.position - PivotPoint;
                boundsHalfWidth = Mathf.Max(boundsHalfWidth, Mathf.Abs(Vector3.Dot(offset, right)));
                boundsHalfHeight = Mathf.Max(boundsHalfHeight, Mathf.Abs(Vector3.Dot(offset, up)));
            }
        }

        /// <summary>
        /// Note the argument order: callers pass the handle's axis as forward, so the record's
        /// Right and Up are the next two vectors along.
        /// </summary>
        private HandleSquareInfo NearestHandle(Axis axis, Vector3 centerA, Vector3 centerB, Vector3 forward, Vector3 right, Vector3 up, float halfSize)
        {
            Vector3 selectedCenter = centerA;

            // If either center fails to project, centerA is kept.
            if (TryProjectToScreen(centerA, out var screenA) &&
                TryProjectToScreen(centerB, out var screenB))
            {
                Vector2 mouse = Input.mousePosition;
                if (Vector2.Distance(mouse, screenB) < Vector2.Distance(mouse, screenA))
                {
                    selectedCenter = centerB;
                }
            }

            return new HandleSquareInfo
            {
                Axis = axis,
                Center = selectedCenter,
                Right = right,
                Up = up,
                Forward = forward,
                HalfSize = halfSize,
                IsValid = true
            };
        }

        /// <summary>
        /// The center grip wins outright whenever it is within the padding, even if a side handle
        /// is closer. Otherwise the closest side handle within the padding is armed for scale; if
        /// none qualifies, the axis SetNearAxis cleared stays None.
        /// </summary>
        private void TrySetBoundsHandleSelection()
        {
            Vector2 mouse = Input.mousePosition;

            HandleSquareInfo allInfo = boundsHandleInfos[BoundsCenterHandleIndex];
            if (allInfo.IsValid &&
                TryGetBoundsHandleScreenDistance(allInfo, mouse, out float allDistance) &&
                allDistance <= BoundsHandleHitPaddingPixels)
            {
                SetTranslatingAxis(TransformType.Scale, Axis.Any, Axis.None);
                return;
            }

            float bestDistance = float.MaxValue;
            Axis bestAxis = Axis.None;

            for (int i = 0; i < 2; i++) // center handle (2) is checked first above
            {
                HandleSquareInfo info = boundsHandleInfos[i];
                if (!info.IsValid)
                {
                    continue;
                }

                if (!TryGetBoundsHandleScreenDistance(info, mouse, out float distance))
                {
                    continue;
                }

                if (distance > BoundsHandleHitPaddingPixels)
                {
                    continue;
                }

                // The strict comparison means that on an exact tie the X handle, checked first, is
                // kept.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestAxis = info.Axis;
                }
            }

            if (bestAxis != Axis.None)
            {
                SetTranslatingAxis(TransformType.Scale, bestAxis, Axis.None);
            }
        }

        /// <summary>
        /// Returns false if any corner cannot be projected, which makes the caller skip that
        /// handle. Otherwise the result is 0 inside the projected quad, or the distance to its
        /// nearest edge.
        /// </summary>
        private bool TryGetBoundsHandleScreenDistance(HandleSquareInfo info, Vector2 mouse, out float screenDistance)
        {
            screenDistance = float.MaxValue;

            // The corners are offset by (-R-U), (-R+U), (+R+U), (+R-U) in this order, so
            // consecutive points go around the square and each pair forms one edge for the quad
            // test.
            Vector3 bl = info.Center - info.Right * info.HalfSize - info.Up * info.HalfSize;
            Vector3 tr = info.Center - info.Right * info.HalfSize + info.Up * info.HalfSize;
            Vector3 br = info.Center + info.Right * info.HalfSize + info.Up * info.HalfSize;
            Vector3 bot = info.Center + info.Right * info.HalfSize - info.Up * info.HalfSize;

            if (!TryProjectToScreen(bl, out Vector2 p0) ||
                !TryProjectToScreen(tr, out Vector2 p1) ||
                !TryProjectToScreen(br, out Vector2 p2) ||
                !TryProjectToScreen(bot, out Vector2 p3))
            {
                return false;
            }

            screenDistance = IsPointInQuad(mouse, p0, p1, p2, p3) ? 0f : Mathf.Min(Mathf.Min(DistancePointToSegment(mouse, p0, p1), DistancePointToSegment(mouse, p1, p2)),
                Mathf.Min(DistancePointToSegment(mouse, p2, p3), DistancePointToSegment(mouse, p3, p0)));

            return true;
        }

        /// <summary>
        /// Returns the updated snap accumulator, which the caller passes back each frame so that
        /// sub-step drag carries over between frames.
        /// </summary>
        private Vector3 DoMovementTransform(Vector3 mousePosition, Vector3 previousMousePosition, Vector3 axis,
            Vector3 projectedAxis, Vector3 otherAxis1, Vector3 otherAxis2, bool isSnapping,
            Vector3 currentSnapMovementAmount)
        {
            // The free center-handle move is treated like a plane drag, so it moves across the
            // camera's right/up plane.
            var isUsingPlane = HasTranslatingAxisPlane || nearAxis == Axis.Any;

            Vector3 movement = Vector3.zero;

            if (isUsingPlane)
            {
                // Screen-space delta — no camera-relative projection needed.
                Vector3 mouseDelta = mousePosition - previousMousePosition;
                movement = mouseDelta * 1f;
            }
            else
            {
                // Single-axis (Z drop gizmo): project mouse delta onto the axis.
                float mag = ExtVector3.MagnitudeInDirection(mousePosition - previousMousePosition, projectedAxis, true) *
                            1f;
                // On a single axis, only the part of the mouse delta along the projected axis is
                // kept, and it is applied along the real axis.
                movement = axis * mag;
            }
            if (isSnapping && MovementSnap > 0)
            {
                // While snapping, the raw delta is banked and movement restarts at zero; only
                // whole steps reported by CalculateSnapAmount are applied, and each applied step
                // is subtracted from the bank.
                currentSnapMovementAmount += movement;
                movement = Vector3.zero;

                if (isUsingPlane)
                {
                    // On a plane each in-plane axis snaps on its own, so a diagonal drag can step
                    // along one axis before the other.
                    float mag1 = ExtVector3.MagnitudeInDirection(currentSnapMovementAmount, otherAxis1, true);
                    float mag2 = ExtVector3.MagnitudeInDirection(currentSnapMovementAmount, otherAxis2, true);

                    float remainder;
                    float snapMag1 = CalculateSnapAmount(MovementSnap, mag1, out remainder);
                    float snapMag2 = CalculateSnapAmount(MovementSnap, mag2, out remainder);
                    if (snapMag1 != 0)
                    {
                        var movementSubtraction = otherAxis1 * snapMag1;
                        movement += movementSubtraction;
                        currentSnapMovementAmount -= movementSubtraction;
                    }

                    if (snapMag2 != 0)
                    {
                        var movementSubtraction = otherAxis2 * snapMag2;
                        movement += movementSubtraction;
                        currentSnapMovementAmount -= movementSubtraction;
                    }
                }
                else
                {
                    float remainder;
                    float snapMag = CalculateSnapAmount(MovementSnap, currentSnapMovementAmount.magnitude, out remainder);
                    if (snapMag != 0)
                    {
                        // The single-axis case snaps the total length along the accumulated
                        // direction and keeps the remainder in the same direction.
                        movement = currentSnapMovementAmount.normalized * snapMag;
                        currentSnapMovementAmount = currentSnapMovementAmount.normalized * remainder;
                    }
                }
            }

            foreach (Transform target in targetRootsOrdered)
            {
                ApplyMovementTransform(target, movement);
            }

            // Shifting the pivot by the same delta keeps the gizmo under the targets, which move
            // only once the listeners react.
            SetPivotPointOffset(movement);
            return currentSnapMovementAmount;
        }

        /// <summary>
        /// Produces a world delta instead of scale factors and sends it through the same move
        /// callback, so the listeners decide how it reshapes the targets.
        /// </summary>
        private Vector3 DoScaleTransform(Vector3 mousePosition, Vector3 previousMousePosition, Vector3 axis,
            Vector3 projectedAxis, Vector3 otherAxis1,
            Vector3 otherAxis2, bool isSnapping,
            Vector3 currentSnapMovementAmount)
        {
            Vector3 scaleMovement = Vector3.zero;
            Vector3 mouseDelta = mousePosition - previousMousePosition;

            if (HasTranslatingAxisPlane)
            {
                // Plane scale: use raw screen delta directly so the result is
                // camera-angle-independent (same reasoning as DoMovementTransform).
                scaleMovement = mouseDelta * ScaleSpeedMultiplier;
            }
            else
            {
                // Single-axis scale — use the axis direction to project mouse motion.
                Vector3 movementDirection;
                Vector3 dragProjection;
                if (nearAxis == Axis.Any)
                {
                    // For the uniform grip, this component's camera right plus up is used both to
                    // read the drag and as the output direction, so a diagonal drag gives an equal
                    // change on both axes.
                    movementDirection = dragProjection = transform.right + transform.up;
                }
                else
                {
                    movementDirection = axis;
                    dragProjection = projectedAxis;
                }

                // ScaleSpeedMultiplier scales the projected drag amount before it becomes a delta.
                float mag = ExtVector3.MagnitudeInDirection(mouseDelta, dragProjection, true) * ScaleSpeedMultiplier;
                scaleMovement = movementDirection * mag;
            }

            if (isSnapping && ScaleSnap > 0)
            {
                currentSnapMovementAmount += scaleMovement;
                scaleMovement = Vector3.zero;

                if (HasTranslatingAxisPlane)
                {
                    float mag1 = ExtVector3.MagnitudeInDirection(currentSnapMovementAmount, otherAxis1, true);
                    float mag2 = ExtVector3.MagnitudeInDirection(currentSnapMovementAmount, otherAxis2, true);

                    float remainder;
                    float snapMag1 = CalculateSnapAmount(ScaleSnap, mag1, out remainder);
                    float snapMag2 = CalculateSnapAmount(ScaleSnap, mag2, out remainder);
                    if (snapMag1 != 0)
                    {
                        var movementSubtraction = otherAxis1 * snapMag1;
                        scaleMovement += movementSubtraction;
                        currentSnapMovementAmount -= movementSubtraction;
                    }

                    if (snapMag2 != 0)
                    {
                        var movementSubtraction = otherAxis2 * snapMag2;
                        scaleMovement += movementSubtraction;
                        currentSnapMovementAmount -= movementSubtraction;
                    }
                }
                else
                {
                    float remainder;
                    float snapMag = CalculateSnapAmount(ScaleSnap, currentSnapMovementAmount.magnitude, out remainder);
                    if (snapMag != 0)
                    {
                        scaleMovement = currentSnapMovementAmount.normalized * snapMag;
                        currentSnapMovementAmount = currentSnapMovementAmount.normalized * remainder;
                    }
                }
            }

            for (int i = 0; i < targetRootsOrdered.Count; i++)
            {
                Transform target = targetRootsOrdered[i];
                ApplyMovementTransform(target, scaleMovement);

            }

            // In bounds mode the pivot stays fixed during a scale drag; only the plain gizmo moves
            // its pivot with the delta.
            if (!UseBoundsScaleGizmo)
            {
                SetPivotPointOffset(scaleMovement);
            }
            return currentSnapMovementAmount;
        }
    }
}
