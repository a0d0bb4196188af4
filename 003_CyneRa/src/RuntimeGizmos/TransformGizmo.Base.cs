/*
 * Runs a screen-space transform gizmo for a set of selected transforms. The selection methods keep
 * the root list, and an end-of-frame loop keeps the pivot on the first root. Each frame, Update
 * hit-tests the handle buffers against the mouse, while LateUpdate rebuilds those buffers, syncs
 * colliders and draws them as cached meshes. The handle buffers are shared state: SetLines fills
 * them, SetNearAxis reads them to pick nearAxis and translatingType, and SubmitGizmoGeometry turns
 * them into meshes colored by that choice. Sizes are scaled by GetDistanceMultiplier so handles
 * keep a steady on-screen size. Subclasses supply the transform type and the drag coroutine, and
 * use the snap, rotation and command helpers.
 */
using System.Collections;
using System.Collections.Generic;
using CommandUndoRedo;
using Sketch.Core;
using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// The runtime transform gizmo the 2D and 3D gizmos build on, drawn by the camera it sits on.
    /// Each frame it finds the handle under the mouse (SetNearAxis), and a left press on a handle
    /// (or on a shape TryPickupUnselectedTarget takes) runs TransformSelected until the button is
    /// released; LateUpdate lays out the handles (SetAxisInfo, SetLines), submits them for drawing
    /// and syncs the hit colliders. A finished drag is handed on as a CommandGroup of
    /// TransformCommands through onCommandGroupAdded, which the owner keeps for undo.
    /// The pivot is the first selected target's position. Selection changes are not recorded as
    /// history steps (the app keeps its own); doHistoryStep is accepted and ignored.
    /// </summary>
    public abstract class TransformGizmo : MonoBehaviour
    {
        /// <summary>
        /// The sketch state the gizmo works for, shared by the 2D and 3D gizmos.
        /// </summary>
        public static SketchStateType mode;

        /// <summary>
        /// A plain delegate, so subclasses can raise it: called with the CommandGroup of a drag.
        /// </summary>
        public static System.Action<ICommand> onCommandGroupAdded;

        [SerializeField] private TransformGizmoColors _colors;
        [SerializeField] private Material _lineMaterial;
        [SerializeField] private Material _faceHighlightMaterial;
        [SerializeField] private int _gizmoLayer;

        /// <summary>
        /// Step sizes handed to CalculateSnapAmount; RotationSnap is in degrees, since
        /// DoRotationTransform adds it to angles from Vector3.SignedAngle.
        /// </summary>
        public bool SnapEnabled { get; set; }
        public float MovementSnap { get; set; } = 0.25f;
        public float RotationSnap { get; set; } = 15f;
        public float ScaleSnap { get; set; } = 1f;

        /// <summary>
        /// Handle sizes are fractions of GetDistanceMultiplier, not world units: with the pivot 10
        /// units in front of a perspective camera, a 0.25 handle is drawn 2.5 units long.
        /// </summary>
        protected float handleLength = 0.25f;
        protected float handleWidth = 0.003f;
        protected float planeSize = 0.035f;
        protected float triangleSize = 0.03f;
        protected float boxSize = 0.03f;
        protected int circleDetail = 40;
        /// <summary>
        /// Extra reach added to every handle's size before the hit test turns it into pixels, so
        /// thin lines stay easy to grab.
        /// </summary>
        protected float minSelectedDistanceCheck = 0.01f;
        protected float rotateSpeedMultiplier = 1f;
        /// <summary>
        /// Scales the free (Any) rotation, which comes from raw mouse axis values rather than from
        /// a swept angle.
        /// </summary>
        protected float allRotateSpeedMultiplier = 20f;
        protected float ScaleSpeedMultiplier = 1f;

        /// <summary>
        /// nearAxis is the hovered handle and, during a drag, the dragged one; planeAxis is set
        /// only for move-plane handles; translatingType is the kind of handle hovered, which Update
        /// hands to TransformSelected.
        /// </summary>
        protected readonly AxisInfo axisInfo = new AxisInfo();
        protected Axis nearAxis = Axis.None;
        protected Axis planeAxis = Axis.None;
        protected TransformType translatingType;

        /// <summary>
        /// Rebuilt by SetLines every frame; the list instances themselves never change, which lets
        /// Submit use them as mesh cache keys.
        /// </summary>
        protected readonly AxisVectors handleLines = new AxisVectors();
        protected readonly AxisVectors handlePlanes = new AxisVectors();
        protected readonly AxisVectors handleTriangles = new AxisVectors();
        protected readonly AxisVectors handleSquares = new AxisVectors();
        protected readonly AxisVectors circlesLines = new AxisVectors();

        /// <summary>
        /// targetRoots gives lookup and per-target state, targetRootsOrdered the selection order
        /// (index 0 is the main root and pivot source), and children holds every descendant of a
        /// root, which can't become a root itself.
        /// </summary>
        protected readonly Dictionary<Transform, TargetInfo> targetRoots = new Dictionary<Transform, TargetInfo>();
        protected readonly List<Transform> targetRootsOrdered = new List<Transform>();
        protected readonly HashSet<Transform> children = new HashSet<Transform>();

        protected Coroutine forceUpdatePivotCoroutine;
        /// <summary>
        /// Frame in which the last drag ended; -1 matches no frame.
        /// </summary>
        protected int _lastTransformEndFrame = -1;

        /// <summary>
        /// One mesh per handle buffer, keyed by list reference, and destroyed in OnDestroy.
        /// </summary>
        private readonly Dictionary<List<Vector3>, Mesh> _meshes = new Dictionary<List<Vector3>, Mesh>();
        private MaterialPropertyBlock _propertyBlock;
        private Camera _camera;

        public Vector3 PivotPoint { get; private set; }
        public bool IsTransforming { get; protected set; }
        /// <summary>
        /// GetHandleLength adds this to the dragged scale handle, so the handle grows with the
        /// drag.
        /// </summary>
        public float TotalScaleAmount { get; protected set; }
        public Quaternion TotalRotationAmount { get; protected set; } = Quaternion.identity;

        /// <summary>
        /// True while a drag runs and in the frame one ended.
        /// </summary>
        public bool IsOrWasJustTransforming => IsTransforming || _lastTransformEndFrame == Time.frameCount;

        public Transform MainTargetRoot => targetRootsOrdered.Count > 0 ? targetRootsOrdered[0] : null;
        public bool HasTargets => targetRootsOrdered.Count > 0;

        protected TransformGizmoColors Colors
        {
            get
            {
                // With no asset assigned, a runtime instance carrying the type's default colors is
                // created once and kept.
                if (_colors == null) _colors = ScriptableObject.CreateInstance<TransformGizmoColors>();
                return _colors;
            }
        }

        protected Camera MyCamera
        {
            get
            {
                // The gizmo must sit on a GameObject with a Camera; the lookup is cached once
                // found.
                if (_camera == null) _camera = GetComponent<Camera>();
                return _camera;
            }
        }

        protected Ray MouseRay => MyCamera.ScreenPointToRay(Input.mousePosition);

        /// <summary>
        /// Any is excluded because it stands for the uniform handle, not a plane.
        /// </summary>
        protected bool HasTranslatingAxisPlane => planeAxis != Axis.None && planeAxis != Axis.Any;

        protected virtual bool CanDraw => true;
        protected virtual bool DrawHandleZAxis => true;
        protected virtual bool DrawHandlePlanes => true;

        /// <summary>
        /// When true the handle under the mouse is found in LateUpdate, after the handles and their
        /// colliders are laid out, instead of in Update.
        /// </summary>
        protected virtual bool HitTestInLateUpdate => false;

        protected abstract TransformType TransformType { get; }

        public virtual void OnEnable()
        {
            // Stops a loop left from an earlier enable so only one runs at a time.
            if (forceUpdatePivotCoroutine != null) StopCoroutine(forceUpdatePivotCoroutine);
            forceUpdatePivotCoroutine = StartCoroutine(ForceUpdatePivotPointAtEndOfFrame());
        }

        protected virtual void OnDisable()
        {
            // The pivot loop checks enabled and ends itself; only the handle is dropped here.
            forceUpdatePivotCoroutine = null;
        }

        public virtual void OnDestroy()
        {
            // Frees the meshes that Submit made for the handle buffers together with the gizmo.
            foreach (Mesh mesh in _meshes.Values)
            {
                if (mesh != null) Destroy(mesh);
            }
            _meshes.Clear();
        }

        protected virtual void Update()
        {
            if (!CanDraw) return;
            // When the hit test runs here, it reads the buffers built in the previous frame's
            // LateUpdate.
            if (!HitTestInLateUpdate) SetNearAxis();
            // A new drag starts only on the frame the left button goes down, and only when none is
            // running.
            if (IsTransforming || !Input.GetMouseButtonDown(0)) return;

            // With no handle hovered, a subclass may take the clicked shape; the base never does,
            // so a click on empty space does nothing.
            if (nearAxis == Axis.None && !TryPickupUnselectedTarget()) return;
            // Checked again because a pickup can succeed without leaving both a target and a
            // hovered handle.
            if (MainTargetRoot == null || nearAxis == Axis.None) return;
            StartCoroutine(TransformSelected(translatingType));
        }

        protected virtual void LateUpdate()
        {
            if (!CanDraw || MainTargetRoot == null) return;
            // Order matters: SetLines reads the directions SetAxisInfo sets, colliders follow the
            // new buffers, and a late hit test needs both.
            SetAxisInfo();
            SetLines();
            SyncColliders();
            if (HitTestInLateUpdate) SetNearAxis();
            SubmitGizmoGeometry();
        }

        // ---- selection ----------------------------------------------------------------------

        public void AddTarget(Transform target, bool doHistoryStep = true)
        {
            // Null, an existing root and any descendant of a root are refused, so a transform is
            // never held twice.
            if (target == null || targetRoots.ContainsKey(target) || children.Contains(target)) return;
            AddTargetRoot(target);
            // Recomputed even when the new root isn't first, since AddAllChildren may have removed
            // the old main root if it lies under the new one.
            SetPivotPoint();
        }

        public void RemoveTarget(Transform target, bool doHistoryStep = true)
        {
            if (target == null || !targetRoots.ContainsKey(target)) return;
            RemoveTargetRoot(target);
            // If no roots remain, SetPivotPoint leaves PivotPoint at its last value.
            SetPivotPoint();
        }

        public void ClearTargets(bool doHistoryStep = true)
        {
            // PivotPoint is left as it is; the hover state is reset so no handle stays highlighted
            // with nothing selected.
            targetRoots.Clear();
            targetRootsOrdered.Clear();
            children.Clear();
            nearAxis = Axis.None;
            planeAxis = Axis.None;
        }

        public void ClearAndAddTarget(Transform target, bool doHistoryStep = true)
        {
            // Both steps pass false for doHistoryStep.
            ClearTargets(false);
            AddTarget(target, false);
        }

        public bool ContainsTarget(Transform target)
        {
            return target != null && targetRoots.ContainsKey(target);
        }

        protected virtual void AddTargetRoot(Transform targetRoot)
        {
            // Dictionary.Add throws on a duplicate key; AddTarget checks for one first.
            targetRoots.Add(targetRoot, new TargetInfo());
            targetRootsOrdered.Add(targetRoot);
            AddAllChildren(targetRoot);
        }

        protected void RemoveTargetRoot(Transform targetRoot)
        {
            // Returns at once for a transform that isn't a root, which lets AddAllChildren call
            // this for every descendant.
            if (!targetRoots.Remove(targetRoot)) return;
            targetRootsOrdered.Remove(targetRoot);
            // Inactive descendants are included, matching AddAllChildren.
            foreach (Transform child in targetRoot.GetComponentsInChildren<Transform>(true))
            {
                if (child != targetRoot) children.Remove(child);
            }
        }

        /// <summary>
        /// Children of a target can't be selected on their own; a child selected before its parent
        /// is dropped from the roots.
        /// </summary>
        protected void AddAllChildren(Transform target)
        {
            foreach (Transform child in target.GetComponentsInChildren<Transform>(true))
            {
                // GetComponentsInChildren also returns the target itself, which must stay a root.
                if (child == target) continue;
                children.Add(child);
                RemoveTargetRoot(child);
            }
        }

        // ---- pivot and axes -----------------------------------------------------------------

        public void SetPivotPoint()
        {
            // The pivot is the main root's origin, not the center of all targets.
            if (MainTargetRoot != null) PivotPoint = MainTargetRoot.position;
        }

        protected void SetPivotPointOffset(Vector3 offset)
        {
            // Shifts the pivot without moving any target; the next SetPivotPoint call, such as
            // from the end-of-frame loop, replaces it.
            PivotPoint += offset;
        }

        /// <summary>
        /// Follows targets moved by something else than the gizmo: at the end of each frame, if a
        /// target has moved since the last one, the pivot is set again.
        /// </summary>
        protected IEnumerator ForceUpdatePivotPointAtEndOfFrame()
        {
            var endOfFrame = new WaitForEndOfFrame();
            // The loop ends at the first end of frame at which the component is disabled.
            while (enabled)
            {
                // Skipped during a drag so the drag's own pivot handling isn't overridden; the
                // stored positions then go stale, so the first pass after the drag sets the pivot
                // once to the main root.
                if (MainTargetRoot != null && !IsTransforming)
                {
                    bool hasSet = false;
                    foreach (Transform target in targetRootsOrdered)
                    {
                        if (target == null) continue;
                        TargetInfo info = targetRoots[target];
                        // A zero previousPosition counts as not recorded yet, so a fresh target
                        // only stores its position; hasSet limits the reset to one per pass while
                        // every position is still recorded.
                        if (!hasSet && info.previousPosition != Vector3.zero && target.position != info.previousPosition)
                        {
                            SetPivotPoint();
                            hasSet = true;
                        }
                        info.previousPosition = target.position;
                    }
                }
                yield return endOfFrame;
            }
        }

        protected virtual TransformSpace GetTransformSpace()
        {
            return TransformSpace.Global;
        }

        protected virtual void SetAxisInfo()
        {
            // With no target, axisInfo keeps its last directions.
            if (MainTargetRoot != null) axisInfo.Set(MainTargetRoot, GetTransformSpace());
        }

        protected float GetDistanceMultiplier()
        {
            if (MainTargetRoot == null) return 0f;
            // Twice orthographicSize is the view height, so handles keep a fixed share of the
            // screen at any depth.
            if (MyCamera.orthographic) return Mathf.Max(0.01f, MyCamera.orthographicSize * 2f);
            // Depth of the pivot along the camera's forward axis, made positive and kept at least
            // 0.01 so sizes never collapse to zero.
            return Mathf.Max(0.01f, Mathf.Abs(ExtVector3.MagnitudeInDirection(PivotPoint - transform.position, MyCamera.transform.forward)));
        }

        protected virtual float GetHandleLength(TransformType type, Axis axis = Axis.None, bool multiplyDistanceMultiplier = true)
        {
            float length = handleLength;
            if (multiplyDistanceMultiplier) length *= GetDistanceMultiplier();
            // Added after distance scaling while a scale drag runs on this axis or on the uniform
            // box: a drag of 0.5 turns a 2.5-unit handle into 3 units.
            if (type == TransformType.Scale && IsTransforming && (nearAxis == axis || nearAxis == Axis.Any)) length += TotalScaleAmount;
            return length;
        }

        // ---- hover --------------------------------------------------------------------------

        protected void SetTranslatingAxis(TransformType type, Axis axis, Axis planeAxis)
        {
            translatingType = type;
            nearAxis = axis;
            this.planeAxis = planeAxis;
        }

        /// <summary>
        /// Picks the handle nearest the mouse on screen, within a few pixels: scale boxes, then
        /// move planes and arrow tips, then the lines, then the rotation circles.
        /// </summary>
        protected virtual void SetNearAxis()
        {
            if (IsTransforming) return;
            // Cleared first so a handle no longer under the mouse stops showing as hovered.
            SetTranslatingAxis(TransformType, Axis.None, Axis.None);
            if (MainTargetRoot == null) return;

            float distanceMultiplier = GetDistanceMultiplier();
            TransformType type = TransformType;
            bool hasMove = type.TransformTypeContains(TransformType.Move, GetTransformSpace());
            bool hasScale = type.TransformTypeContains(TransformType.Scale, GetTransformSpace());
            bool hasRotate = type.TransformTypeContains(TransformType.Rotate, GetTransformSpace());

            // Earlier checks win and later ones run only while nothing is hit, so a scale box
            // drawn over its line is picked as a box.
            if (hasScale) HandleNearest(TransformType.Scale, handleSquares, (minSelectedDistanceCheck + boxSize) * distanceMultiplier, false);
            if (nearAxis == Axis.None && hasMove)
            {
                // Planes also set planeAxis, which marks a plane drag.
                HandleNearest(TransformType.Move, handlePlanes, (minSelectedDistanceCheck + planeSize) * distanceMultiplier, true);
                if (nearAxis == Axis.None) HandleNearest(TransformType.Move, handleTriangles, (minSelectedDistanceCheck + triangleSize) * distanceMultiplier, false);
            }
            if (nearAxis == Axis.None && (hasMove || hasScale))
            {
                // When both move and scale are on, line hits count as moves.
                HandleNearest(hasMove ? TransformType.Move : TransformType.Scale, handleLines, (minSelectedDistanceCheck + handleWidth) * distanceMultiplier, false);
            }
            if (nearAxis == Axis.None && hasRotate)
            {
                HandleNearest(TransformType.Rotate, circlesLines, (minSelectedDistanceCheck + handleWidth) * distanceMultiplier, false);
            }
        }

        private void HandleNearest(TransformType type, AxisVectors handles, float worldThreshold, bool isPlane)
        {
            float threshold = GetScreenHitThreshold(worldThreshold);
            float best = float.MaxValue;
            Axis bestAxis = Axis.None;
            Vector2 mouse = Input.mousePosition;
            void Check(List<Vector3> points, Axis axis)
            {
                float distance = ScreenDistanceToPoints(points, mouse);
                // Strict less keeps the first of equal distances, so ties go to X, then Y, Z and
                // Any.
                if (distance <= threshold && distance < best)
                {
                    best = distance;
                    bestAxis = axis;
                }
            }
            Check(handles.x, Axis.X);
            Check(handles.y, Axis.Y);
            Check(handles.z, Axis.Z);
            Check(handles.all, Axis.Any);
            // A plane's planeAxis is its own axis, the one it doesn't span: the X plane spans Y
            // and Z.
            if (bestAxis != Axis.None) SetTranslatingAxis(type, bestAxis, isPlane ? bestAxis : Axis.None);
        }

        private float ScreenDistanceToPoints(List<Vector3> points, Vector2 mouse)
        {
            float best = float.MaxValue;
            // Consecutive points are read as segments across the whole buffer; fewer than two
            // points give float.MaxValue, which passes no threshold.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                // A segment with an end behind the camera is skipped, not clipped.
                if (!TryProjectToScreen(points[i], out Vector2 a) || !TryProjectToScreen(points[i + 1], out Vector2 b)) continue;
                best = Mathf.Min(best, DistancePointToSegment(mouse, a, b));
            }
            return best;
        }

        /// <summary>
        /// The on-screen length, in pixels, of a world distance at the pivot (at least 4 pixels).
        /// </summary>
        protected float GetScreenHitThreshold(float worldDistance)
        {
            // Measured along the camera's right axis so the result doesn't depend on which way a
            // handle points; if either point is behind the camera, the 4-pixel floor is used.
            if (!TryProjectToScreen(PivotPoint, out Vector2 center) ||
                !TryProjectToScreen(PivotPoint + MyCamera.transform.right * worldDistance, out Vector2 edge))
            {
                return 4f;
            }
            return Mathf.Max(4f, Vector2.Distance(center, edge));
        }

        protected bool IsMouseWithinProjectedCircle(Vector3 center, float worldRadius, float pixelThreshold)
        {
            if (!TryProjectToScreen(center, out Vector2 screenCenter)) return false;
            // pixelThreshold is the minimum radius and the only one used when the edge point can't
            // be projected.
            float radius = pixelThreshold;
            if (TryProjectToScreen(center + MyCamera.transform.right * worldRadius, out Vector2 edge))
            {
                radius = Mathf.Max(radius, Vector2.Distance(screenCenter, edge));
            }
            return Vector2.Distance(Input.mousePosition, screenCenter) <= radius;
        }

        /// <summary>
        /// False for points behind the camera.
        /// </summary>
        protected bool TryProjectToScreen(Vector3 worldPoint, out Vector2 screenPoint)
        {
            Vector3 projected = MyCamera.WorldToScreenPoint(worldPoint);
            // The z of WorldToScreenPoint is the depth in front of the camera, which the Vector2
            // conversion drops.
            screenPoint = projected;
            return projected.z > 0f;
        }

        protected static float DistancePointToSegment(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            // A zero-length segment is treated as a point.
            if (lengthSquared < Mathf.Epsilon) return Vector2.Distance(point, a);
            // t projects the point onto the segment, clamped to its ends: for a=(0,0) and
            // b=(10,0), the point (5,3) gives t=0.5 and distance 3, and (-4,3) gives t=0 and
            // distance 5.
            float t = Mathf.Clamp01(Vector2.Dot(point - a, ab) / lengthSquared);
            return Vector2.Distance(point, a + ab * t);
        }

        /// <summary>
        /// The corners may run either way round.
        /// </summary>
        protected static bool IsPointInQuad(Vector2 point, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // A 2D cross product whose sign tells which side of edge a→b the point lies on.
            float Side(Vector2 a, Vector2 b) => (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
            float s0 = Side(p0, p1), s1 = Side(p1, p2), s2 = Side(p2, p3), s3 = Side(p3, p0);
            bool allPositive = s0 >= 0 && s1 >= 0 && s2 >= 0 && s3 >= 0;
            bool allNegative = s0 <= 0 && s1 <= 0 && s2 <= 0 && s3 <= 0;
            // A point is inside a convex quad when it is on the same side of all four edges; a
            // point on an edge gives zero and counts as inside.
            return allPositive || allNegative;
        }

        protected virtual bool TryPickupUnselectedTarget()
        {
            return false;
        }

        // ---- transforming -------------------------------------------------------------------

        protected abstract IEnumerator TransformSelected(TransformType transType);

        /// <summary>
        /// The direction of the hovered axis and the two others; Any gives Vector3.one.
        /// </summary>
        protected Vector3 GetNearAxisDirection(out Vector3 otherAxis1, out Vector3 otherAxis2)
        {
            // The other axes stay zero for Any and None.
            otherAxis1 = otherAxis2 = Vector3.zero;
            switch (nearAxis)
            {
                case Axis.X:
                    otherAxis1 = axisInfo.yDirection;
                    otherAxis2 = axisInfo.zDirection;
                    return axisInfo.xDirection;
                case Axis.Y:
                    otherAxis1 = axisInfo.xDirection;
                    otherAxis2 = axisInfo.zDirection;
                    return axisInfo.yDirection;
                case Axis.Z:
                    otherAxis1 = axisInfo.xDirection;
                    otherAxis2 = axisInfo.yDirection;
                    return axisInfo.zDirection;
                case Axis.Any:
                    return Vector3.one;
                default:
                    return Vector3.zero;
            }
        }

        protected List<ICommand> GetTransformCommands()
        {
            var commands = new List<ICommand>();
            foreach (Transform target in targetRootsOrdered)
            {
                // One command per root still alive, in selection order; destroyed roots compare
                // equal to null and are skipped.
                if (target != null) commands.Add(new TransformCommand(this, target));
            }
            return commands;
        }

        /// <summary>
        /// Releases whole snap steps of currentAmount; what is left (with its sign) is the
        /// remainder. E.g. snap 1 and 2.5 give 2 and 0.5; -0.4 gives 0 and -0.4.
        /// </summary>
        public static float CalculateSnapAmount(float snapValue, float currentAmount, out float remainder)
        {
            // A zero or negative step turns snapping off: the whole amount is released and nothing
            // carries over.
            if (snapValue <= 0f)
            {
                remainder = 0f;
                return currentAmount;
            }
            // Flooring the absolute value truncates toward zero, so negative amounts snap the same
            // way: snap 1 and -2.5 give -2 and -0.5.
            float snapped = snapValue * Mathf.Sign(currentAmount) * Mathf.Floor(Mathf.Abs(currentAmount) / snapValue);
            remainder = currentAmount - snapped;
            return snapped;
        }

        protected virtual void ApplyMovementTransform(Transform target, Vector3 delta)
        {
            // A world-space move, so delta isn't turned by the target's rotation.
            target.Translate(delta, Space.World);
        }

        protected virtual bool TrySetRotationWithSpecialPivot(Transform target, Vector3 rotationAxis, float rotateAmount)
        {
            // Returning false makes DoRotationTransform turn the target about the shared pivot.
            return false;
        }

        /// <summary>
        /// Turns the targets about the pivot by the angle the mouse swept around it in the drag
        /// plane (Any: by the mouse axes, about the camera's view). With snapping, the angle is
        /// released in whole RotationSnap steps; the rest carries over in the returned amount.
        /// </summary>
        protected float DoRotationTransform(Vector3 mousePosition, Vector3 previousMousePosition, Vector3 axis, Vector3 pivot, Vector3 planeNormal, bool isSnapping, float currentSnapRotationAmount)
        {
            float rotateAmount;
            Vector3 rotationAxis = axis;
            if (nearAxis == Axis.Any)
            {
                // The mouse axis deltas, turned into world space by the camera's transform, are
                // read as Euler angles and split into one angle and one axis.
                Vector3 rotation = transform.TransformDirection(new Vector3(Input.GetAxis("Mouse Y"), -Input.GetAxis("Mouse X"), 0f));
                Quaternion.Euler(rotation).ToAngleAxis(out rotateAmount, out rotationAxis);
                rotateAmount *= allRotateSpeedMultiplier;
            }
            else
            {
                // Angle swept by the mouse about the pivot, signed by the axis: moving from
                // (1,0,0) to (0,1,0) relative to the pivot about +Z gives +90.
                rotateAmount = Vector3.SignedAngle(previousMousePosition - pivot, mousePosition - pivot, axis) * rotateSpeedMultiplier;
            }

            if (isSnapping && RotationSnap > 0f)
            {
                // Example with snap 15: a carry of 10 plus a new 8 degrees makes 18, so 15 is
                // applied and 3 carries to the next call.
                currentSnapRotationAmount += rotateAmount;
                rotateAmount = CalculateSnapAmount(RotationSnap, currentSnapRotationAmount, out float remainder);
                currentSnapRotationAmount = remainder;
            }

            // Skipped while snapping holds back less than a full step.
            if (rotateAmount != 0f)
            {
                foreach (Transform target in targetRootsOrdered)
                {
                    if (target == null) continue;
                    if (!TrySetRotationWithSpecialPivot(target, rotationAxis, rotateAmount))
                    {
                        target.RotateAround(pivot, rotationAxis, rotateAmount);
                    }
                }
                // Each applied step is multiplied on, so the value covers every step since it was
                // last reset.
                TotalRotationAmount *= Quaternion.Euler(rotationAxis * rotateAmount);
            }
            // The caller must pass this back on the next call for the carry to work; without
            // snapping it comes back unchanged.
            return currentSnapRotationAmount;
        }

        // ---- handles and drawing ------------------------------------------------------------

        /// <summary>
        /// Lays out the handle lines, arrow tips, move planes, scale boxes and rotation circles for
        /// the current TransformType.
        /// </summary>
        protected virtual void SetLines()
        {
            // Cleared every frame so handles from an earlier type or position don't linger; with
            // no target they stay empty and nothing is drawn.
            handleLines.Clear();
            handlePlanes.Clear();
            handleTriangles.Clear();
            handleSquares.Clear();
            circlesLines.Clear();
            if (MainTargetRoot == null) return;

            TransformType type = TransformType;
            TransformSpace space = GetTransformSpace();
            float distanceMultiplier = GetDistanceMultiplier();
            bool hasMove = type.TransformTypeContains(TransformType.Move, space);
            bool hasScale = type.TransformTypeContains(TransformType.Scale, space);

            if (hasMove || hasScale)
            {
                float lineWidth = handleWidth * distanceMultiplier;
                float x, y, z;
                if (hasMove)
                {
                    // Move handles share one length; scale-only handles get per-axis lengths so
                    // that only the dragged axis grows.
                    x = y = z = GetHandleLength(TransformType.Move);
                }
                else
                {
                    x = GetHandleLength(TransformType.Scale, Axis.X);
                    y = GetHandleLength(TransformType.Scale, Axis.Y);
                    z = GetHandleLength(TransformType.Scale, Axis.Z);
                }
                // A zero Z length tells AddHandleLineQuads to skip that axis.
                AddHandleLineQuads(x, y, DrawHandleZAxis ? z : 0f, lineWidth);

                if (hasMove)
                {
                    float size = triangleSize * distanceMultiplier;
                    TransformGizmoDrawing.AddTriangles(PivotPoint + axisInfo.xDirection * x, axisInfo.xDirection, axisInfo.yDirection, axisInfo.zDirection, size, handleTriangles.x);
                    TransformGizmoDrawing.AddTriangles(PivotPoint + axisInfo.yDirection * y, axisInfo.yDirection, axisInfo.xDirection, axisInfo.zDirection, size, handleTriangles.y);
                    if (DrawHandleZAxis)
                        TransformGizmoDrawing.AddTriangles(PivotPoint + axisInfo.zDirection * z, axisInfo.zDirection, axisInfo.yDirection, axisInfo.xDirection, size, handleTriangles.z);

                    if (DrawHandlePlanes)
                    {
                        float plane = planeSize * distanceMultiplier;
                        // Each plane is offset one plane size along both of its axes, so it sits
                        // in the corner between them rather than over the pivot.
                        TransformGizmoDrawing.AddQuad(PivotPoint + (axisInfo.yDirection + axisInfo.zDirection) * plane, axisInfo.yDirection, axisInfo.zDirection, plane, handlePlanes.x);
                        TransformGizmoDrawing.AddQuad(PivotPoint + (axisInfo.xDirection + axisInfo.zDirection) * plane, axisInfo.xDirection, axisInfo.zDirection, plane, handlePlanes.y);
                        TransformGizmoDrawing.AddQuad(PivotPoint + (axisInfo.xDirection + axisInfo.yDirection) * plane, axisInfo.xDirection, axisInfo.yDirection, plane, handlePlanes.z);
                    }
                }
                else
                {
                    float size = boxSize * distanceMultiplier;
                    TransformGizmoDrawing.AddCubes(PivotPoint + axisInfo.xDirection * x, axisInfo.xDirection, axisInfo.yDirection, axisInfo.zDirection, size, handleSquares.x);
                    TransformGizmoDrawing.AddCubes(PivotPoint + axisInfo.yDirection * y, axisInfo.yDirection, axisInfo.xDirection, axisInfo.zDirection, size, handleSquares.y);
                    if (DrawHandleZAxis)
                        TransformGizmoDrawing.AddCubes(PivotPoint + axisInfo.zDirection * z, axisInfo.zDirection, axisInfo.xDirection, axisInfo.yDirection, size, handleSquares.z);
                    // The box at the pivot is the uniform scale handle, hit-tested as Any.
                    TransformGizmoDrawing.AddCubes(PivotPoint, axisInfo.xDirection, axisInfo.yDirection, axisInfo.zDirection, size, handleSquares.all);
                }
            }

            if (type.TransformTypeContains(TransformType.Rotate, space))
            {
                // The circles use the same distance-scaled handle length as their radius.
                float circleLength = GetHandleLength(TransformType.Rotate);
                float width = handleWidth * distanceMultiplier;
                TransformGizmoDrawing.AddCircle(PivotPoint, axisInfo.xDirection, PivotPoint, circleLength, circlesLines.x, distanceMultiplier, width, circleDetail);
                TransformGizmoDrawing.AddCircle(PivotPoint, axisInfo.yDirection, PivotPoint, circleLength, circlesLines.y, distanceMultiplier, width, circleDetail);
                TransformGizmoDrawing.AddCircle(PivotPoint, axisInfo.zDirection, PivotPoint, circleLength, circlesLines.z, distanceMultiplier, width, circleDetail);
            }
        }

        protected virtual void AddHandleLineQuads(float xLineLength, float yLineLength, float zLineLength, float lineWidth)
        {
            TransformGizmoDrawing.AddQuads(PivotPoint, axisInfo.xDirection, axisInfo.yDirection, axisInfo.zDirection, xLineLength, lineWidth, handleLines.x);
            TransformGizmoDrawing.AddQuads(PivotPoint, axisInfo.yDirection, axisInfo.xDirection, axisInfo.zDirection, yLineLength, lineWidth, handleLines.y);
            if (zLineLength > 0f)
                TransformGizmoDrawing.AddQuads(PivotPoint, axisInfo.zDirection, axisInfo.xDirection, axisInfo.yDirection, zLineLength, lineWidth, handleLines.z);
        }

        protected virtual void SubmitGizmoGeometry()
        {
            // Empty buffers are skipped in Submit, so only the handles SetLines filled are drawn;
            // arrow tips go as solid triangles.
            SubmitMesh(handleLines.x, true, AxisColor(Axis.X));
            SubmitMesh(handleLines.y, true, AxisColor(Axis.Y));
            SubmitMesh(handleLines.z, true, AxisColor(Axis.Z));
            SubmitMesh(handlePlanes.x, true, AxisColor(Axis.X));
            SubmitMesh(handlePlanes.y, true, AxisColor(Axis.Y));
            SubmitMesh(handlePlanes.z, true, AxisColor(Axis.Z));
            SubmitMesh(handleTriangles.x, false, AxisColor(Axis.X));
            SubmitMesh(handleTriangles.y, false, AxisColor(Axis.Y));
            SubmitMesh(handleTriangles.z, false, AxisColor(Axis.Z));
            SubmitMesh(handleSquares.x, true, AxisColor(Axis.X));
            SubmitMesh(handleSquares.y, true, AxisColor(Axis.Y));
            SubmitMesh(handleSquares.z, true, AxisColor(Axis.Z));
            SubmitMesh(handleSquares.all, true, AxisColor(Axis.Any));
            SubmitMesh(circlesLines.x, true, AxisColor(Axis.X));
            SubmitMesh(circlesLines.y, true, AxisColor(Axis.Y));
            SubmitMesh(circlesLines.z, true, AxisColor(Axis.Z));
        }

        private Color AxisColor(Axis axis)
        {
            // The hovered axis shows its hover color, switching to the selected color while the
            // drag runs.
            if (nearAxis == axis) return IsTransforming ? Colors.GetSelectedColor(axis) : Colors.GetHoverColor(axis);
            switch (axis)
            {
                case Axis.X: return Colors.XColorBase;
                case Axis.Y: return Colors.YColorBase;
                case Axis.Z: return Colors.ZColorBase;
                default: return Colors.AllColorBase;
            }
        }

        /// <summary>
        /// The base keeps no colliders; subclasses sync theirs here, after SetLines.
        /// </summary>
        protected virtual void SyncColliders() { }

        /// <summary>
        /// Draws a handle buffer this frame: see-through buffers (lines, squares, faces) are quads,
        /// solid ones (arrow heads, fills) triangles.
        /// </summary>
        protected void SubmitMesh(List<Vector3> verts, bool transparency, Color color)
        {
            Submit(verts, transparency, color, _lineMaterial);
        }

        protected void SubmitFaceHighlightMesh(List<Vector3> verts, bool transparency, Color color)
        {
            // Falls back to the line material when no face material is set.
            Submit(verts, transparency, color, _faceHighlightMaterial != null ? _faceHighlightMaterial : _lineMaterial);
        }

        private void Submit(List<Vector3> verts, bool quads, Color color, Material material)
        {
            // Empty buffers draw nothing and add no cache entry.
            if (verts == null || verts.Count == 0) return;
            // One property block is created when first needed and reused for every submit.
            if (_propertyBlock == null) _propertyBlock = new MaterialPropertyBlock();
            _meshes.TryGetValue(verts, out Mesh cached);
            // Passed by ref so the drawing code can create or replace the mesh; storing it back
            // keeps one mesh per buffer across frames.
            TransformGizmoDrawing.SubmitMesh(verts, quads, color, ref cached, material, _propertyBlock, MyCamera, _gizmoLayer);
            _meshes[verts] = cached;
        }
    }
}
