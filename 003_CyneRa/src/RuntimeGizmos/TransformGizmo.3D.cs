/*
 * Geometry helpers for gizmos drawn around an oriented box. BoundsHandleFrame holds a box as a
 * pivot, three direction vectors and min/max coordinate ranges measured along each direction. The
 * Encapsulate methods grow those ranges from points or bounds corners, sharing a caller-owned
 * hasPoints flag that must start false so the first point seeds the ranges. Other helpers convert
 * world values into frame coordinates, clip a ray against the box one axis slab at a time, match a
 * frame axis to a target's local axis, and compute scale ratios. The Add and Create methods write
 * handle geometry (face squares, arrows, cubes, necks, grip lines) into caller-supplied vertex
 * lists through TransformGizmoDrawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// Coordinates are dot products with the directions, so Point and ToFrameLocal undo each other
    /// only when the three directions are orthonormal unit vectors.
    /// </summary>
    internal struct BoundsHandleFrame
    {
        public Vector3 Pivot;
        public Vector3 XDirection;
        public Vector3 YDirection;
        public Vector3 ZDirection;
        /// <summary>
        /// The ranges mean something only after EncapsulatePoint has seeded them; a default frame
        /// has every range at zero.
        /// </summary>
        public float MinX;
        public float MaxX;
        public float MinY;
        public float MaxY;
        public float MinZ;
        public float MaxZ;

        /// <summary>
        /// Midpoint of each range mapped back to world space; for example MinX -1 and MaxX 3 give
        /// frame x = 1.
        /// </summary>
        public Vector3 Center
        {
            get { return Point((MinX + MaxX) * 0.5f, (MinY + MaxY) * 0.5f, (MinZ + MaxZ) * 0.5f); }
        }

        /// <summary>
        /// Never negative once the frame has been filled by EncapsulatePoint, but zero for a flat
        /// box, which is why the ratio helpers below guard against tiny sizes.
        /// </summary>
        public float SizeX
        {
            get { return MaxX - MinX; }
        }

        public float SizeY
        {
            get { return MaxY - MinY; }
        }

        public float SizeZ
        {
            get { return MaxZ - MinZ; }
        }

        /// <summary>
        /// Maps frame coordinates to world space; with Pivot at the origin and unit X and Y
        /// directions, Point(2, 3, 0) is (2, 3, 0).
        /// </summary>
        public Vector3 Point(float x, float y, float z)
        {
            return Pivot + XDirection * x + YDirection * y + ZDirection * z;
        }
    }

    internal static class TransformGizmo3DHelper
    {
        /// <summary>
        /// Lower limit on the group bounds size used by GetMinimumGroupScaleFactor.
        /// </summary>
        internal const float MinGroupScaleBoundarySize = 0.1f;
        /// <summary>
        /// Fraction of a handle's HalfSize used for the half size of its drawn scale cube.
        /// </summary>
        internal const float ScaleHandleVisualCubeHalfSizeMultiplier = 0.68f;
        /// <summary>
        /// Fraction of arrowLength that becomes the straight shaft of a move arrow.
        /// </summary>
        internal const float MoveArrowShaftLengthMultiplier = 0.62f;

        /// <summary>
        /// Projects the point onto each direction. When hasPoints is false the point seeds every
        /// range and the flag is set; later calls only widen ranges. For example, after points at x
        /// = 2 and then x = -1, MinX is -1 and MaxX is 2.
        /// </summary>
        internal static void EncapsulatePoint(Vector3 worldPoint, ref BoundsHandleFrame frame, ref bool hasPoints)
        {
            Vector3 offset = worldPoint - frame.Pivot;
            float x = Vector3.Dot(offset, frame.XDirection);
            float y = Vector3.Dot(offset, frame.YDirection);
            float z = Vector3.Dot(offset, frame.ZDirection);

            if (!hasPoints)
            {
                frame.MinX = frame.MaxX = x;
                frame.MinY = frame.MaxY = y;
                frame.MinZ = frame.MaxZ = z;
                hasPoints = true;
                return;
            }

            frame.MinX = Mathf.Min(frame.MinX, x);
            frame.MaxX = Mathf.Max(frame.MaxX, x);
            frame.MinY = Mathf.Min(frame.MinY, y);
            frame.MaxY = Mathf.Max(frame.MaxY, y);
            frame.MinZ = Mathf.Min(frame.MinZ, z);
            frame.MaxZ = Mathf.Max(frame.MaxZ, z);
        }

        /// <summary>
        /// The three sign loops each take -1 and +1, so all eight corners of the local box are
        /// visited. Each corner goes through TransformPoint first, so a rotated or scaled target
        /// adds its true world corners to the frame.
        /// </summary>
        internal static void EncapsulateLocalBounds(Transform target, Bounds localBounds, ref BoundsHandleFrame frame, ref bool hasPoints)
        {
            Vector3 center = localBounds.center;
            Vector3 extents = localBounds.extents;

            for (int xSign = -1; xSign <= 1; xSign += 2)
            for (int ySign = -1; ySign <= 1; ySign += 2)
            for (int zSign = -1; zSign <= 1; zSign += 2)
            {
                Vector3 localPoint = center + Vector3.Scale(extents, new Vector3(xSign, ySign, zSign));
                EncapsulatePoint(target.TransformPoint(localPoint), ref frame, ref hasPoints);
            }
        }

        /// <summary>
        /// Same eight-corner walk as EncapsulateLocalBounds, but the corners are already in world
        /// space.
        /// </summary>
        internal static void EncapsulateWorldBounds(Bounds worldBounds, ref BoundsHandleFrame frame, ref bool hasPoints)
        {
            Vector3 center = worldBounds.center;
            Vector3 extents = worldBounds.extents;

            for (int xSign = -1; xSign <= 1; xSign += 2)
            for (int ySign = -1; ySign <= 1; ySign += 2)
            for (int zSign = -1; zSign <= 1; zSign += 2)
            {
                EncapsulatePoint(center + Vector3.Scale(extents, new Vector3(xSign, ySign, zSign)), ref frame, ref hasPoints);
            }
        }

        /// <summary>
        /// Same projection as EncapsulatePoint, returned without touching the frame's ranges.
        /// </summary>
        internal static Vector3 ToFrameLocal(Vector3 worldPoint, BoundsHandleFrame frame)
        {
            Vector3 offset = worldPoint - frame.Pivot;
            return new Vector3(
                Vector3.Dot(offset, frame.XDirection),
                Vector3.Dot(offset, frame.YDirection),
                Vector3.Dot(offset, frame.ZDirection));
        }

        /// <summary>
        /// A direction has no position, so the pivot is not subtracted here, unlike ToFrameLocal.
        /// </summary>
        internal static Vector3 ToFrameLocalDirection(Vector3 worldDirection, BoundsHandleFrame frame)
        {
            return new Vector3(
                Vector3.Dot(worldDirection, frame.XDirection),
                Vector3.Dot(worldDirection, frame.YDirection),
                Vector3.Dot(worldDirection, frame.ZDirection));
        }

        /// <summary>
        /// Scales about the given pivot rather than frame.Pivot, one factor per frame axis. For
        /// example, with pivot at the origin, an X-aligned frame and scale (1.5, 1, 1), the point
        /// (2, 1, 0) becomes (3, 1, 0).
        /// </summary>
        internal static Vector3 ScalePointInFrame(Vector3 point, Vector3 pivot, BoundsHandleFrame frame, Vector3 scaleFactor)
        {
            Vector3 localPoint = point - pivot;
            float x = Vector3.Dot(localPoint, frame.XDirection);
            float y = Vector3.Dot(localPoint, frame.YDirection);
            float z = Vector3.Dot(localPoint, frame.ZDirection);

            return pivot
                + frame.XDirection * (x * scaleFactor.x)
                + frame.YDirection * (y * scaleFactor.y)
                + frame.ZDirection * (z * scaleFactor.z);
        }

        /// <summary>
        /// Returns the zero vector for any Axis value other than X, Y or Z.
        /// </summary>
        internal static Vector3 GetFrameAxisDirection(BoundsHandleFrame frame, Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return frame.XDirection;
                case Axis.Y:
                    return frame.YDirection;
                case Axis.Z:
                    return frame.ZDirection;
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Half the box diagonal. Sizes 2, 2, 1 give a diagonal of 3 and a radius of 1.5.
        /// </summary>
        internal static float GetRotateRadius(BoundsHandleFrame frame)
        {
            return new Vector3(frame.SizeX, frame.SizeY, frame.SizeZ).magnitude * 0.5f;
        }

        /// <summary>
        /// One axis of the slab test. Pass the ray origin and direction components in frame
        /// coordinates, and call once per axis with the same running tEnter and tExit. The latest
        /// entry and earliest exit are kept, each with the axis and face sign where it happens.
        /// Returns false once the interval is empty.
        /// </summary>
        internal static bool TryIntersectAxisSlab(
            float origin,
            float direction,
            float min,
            float max,
            Axis axis,
            ref float tEnter,
            ref float tExit,
            ref Axis enterAxis,
            ref float enterSign,
            ref Axis exitAxis,
            ref float exitSign)
        {
            // A ray parallel to the slab never crosses its faces. It stays possible only if the
            // origin lies between min and max, and the running values are left unchanged.
            if (Mathf.Abs(direction) <= Mathf.Epsilon)
            {
                return origin >= min && origin <= max;
            }

            float inverse = 1f / direction;
            float entry = (min - origin) * inverse;
            float exit = (max - origin) * inverse;
            // A ray moving toward +direction enters through the min face (sign -1) and leaves
            // through the max face (sign +1). A negative direction reverses both.
            float entrySign = direction > 0f ? -1f : 1f;
            float exitAxisSign = direction > 0f ? 1f : -1f;

            // With a negative direction the raw entry is the larger t. For example, origin 5,
            // direction -1, min 0, max 2 gives 5 and 3, which are swapped to 3 and 5; t = 3
            // reaches the max face, matching entrySign +1.
            if (entry > exit)
            {
                float swap = exit;
                exit = entry;
                entry = swap;
            }

            // The intersection of all slabs starts at the largest entry seen on any axis.
            if (entry > tEnter)
            {
                tEnter = entry;
                enterAxis = axis;
                enterSign = entrySign;
            }

            // The intersection ends at the smallest exit seen on any axis.
            if (exit < tExit)
            {
                tExit = exit;
                exitAxis = axis;
                exitSign = exitAxisSign;
            }

            return tEnter <= tExit;
        }

        /// <summary>
        /// True when the point's offset from the pivot has a component along cameraDirection
        /// greater than the cutoff.
        /// </summary>
        internal static bool IsRotateArcPointVisible(Vector3 point, Vector3 pivotPoint, Vector3 cameraDirection, float visibilityCutoff)
        {
            return Vector3.Dot(cameraDirection, point - pivotPoint) > visibilityCutoff;
        }

        /// <summary>
        /// Compares each local axis of the target, taken into world space with TransformVector,
        /// against the frame axis and picks the largest absolute dot. Ties go to X, then Y.
        /// localAxisSign is -1 when that local axis points against the frame axis. For example, a
        /// target turned 90 degrees about Y, matched to a world-right frame X, returns Z with sign
        /// +1.
        /// </summary>
        internal static Axis GetTargetLocalAxis(Transform target, BoundsHandleFrame frame, Axis frameAxis, out float localAxisSign)
        {
            Vector3 frameDirection = GetFrameAxisDirection(frame, frameAxis).normalized;
            float xDot = GetSignedAxisDot(target.TransformVector(Vector3.right), frameDirection);
            float yDot = GetSignedAxisDot(target.TransformVector(Vector3.up), frameDirection);
            float zDot = GetSignedAxisDot(target.TransformVector(Vector3.forward), frameDirection);

            localAxisSign = 1f;
            if (Mathf.Abs(xDot) >= Mathf.Abs(yDot) && Mathf.Abs(xDot) >= Mathf.Abs(zDot))
            {
                localAxisSign = Mathf.Sign(xDot);
                return Axis.X;
            }

            if (Mathf.Abs(yDot) >= Mathf.Abs(xDot) && Mathf.Abs(yDot) >= Mathf.Abs(zDot))
            {
                localAxisSign = Mathf.Sign(yDot);
                return Axis.Y;
            }

            localAxisSign = Mathf.Sign(zDot);
            return Axis.Z;
        }

        /// <summary>
        /// A zero-length local axis, as with zero scale on that axis, scores 0 so it cannot win a
        /// nonzero match. This also avoids normalizing a zero vector.
        /// </summary>
        internal static float GetSignedAxisDot(Vector3 localAxisWorldVector, Vector3 frameDirection)
        {
            if (localAxisWorldVector.sqrMagnitude <= Mathf.Epsilon)
                return 0f;

            return Vector3.Dot(localAxisWorldVector.normalized, frameDirection);
        }

        /// <summary>
        /// Returns 1 for any Axis value other than X, Y or Z.
        /// </summary>
        internal static float GetAxisValue(Vector3 value, Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return value.x;
                case Axis.Y:
                    return value.y;
                case Axis.Z:
                    return value.z;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// A dot of exactly zero counts as the positive face.
        /// </summary>
        internal static float GetVisibleFaceSign(float dot)
        {
            return dot >= 0f ? 1f : -1f;
        }

        /// <summary>
        /// Smallest factor that keeps the size at or above MinGroupScaleBoundarySize. For example,
        /// a size of 2 gives 0.1 / 2 = 0.05. Sizes that are already below the limit, or near zero,
        /// return 1.
        /// </summary>
        internal static float GetMinimumGroupScaleFactor(float originalSize)
        {
            if (originalSize <= Mathf.Epsilon)
                return 1f;

            if (originalSize < MinGroupScaleBoundarySize)
                return 1f;

            return MinGroupScaleBoundarySize / originalSize;
        }

        /// <summary>
        /// New size over old size. For example, a size of 2 with a scale amount of 1 gives 1.5, and
        /// a negative amount gives less than 1. A near-zero size returns 1 instead of dividing.
        /// </summary>
        internal static float GetScaledSizeRatio(float originalSize, float scaleAmount)
        {
            return originalSize <= Mathf.Epsilon ? 1f : (originalSize + scaleAmount) / originalSize;
        }

        /// <summary>
        /// Only the sign of faceSign is used, and Mathf.Sign(0) is 1, so zero selects the positive
        /// face. For any other Axis value the bounds center is returned unchanged.
        /// </summary>
        internal static Vector3 GetLocalBoundsFaceCenter(Bounds localBounds, Axis axis, float faceSign)
        {
            Vector3 center = localBounds.center;
            switch (axis)
            {
                case Axis.X:
                    center.x += Mathf.Sign(faceSign) * localBounds.extents.x;
                    break;
                case Axis.Y:
                    center.y += Mathf.Sign(faceSign) * localBounds.extents.y;
                    break;
                case Axis.Z:
                    center.z += Mathf.Sign(faceSign) * localBounds.extents.z;
                    break;
            }

            return center;
        }

        /// <summary>
        /// Call this after the new scale has been applied. The stored local face point is
        /// re-evaluated, and the target is moved so that point lands back on its stored world
        /// position. For example, if scaling pushed the point +0.5 along X, the position shifts by
        /// -0.5.
        /// </summary>
        internal static void ApplyScalePinnedFaceFromStart(Transform target, ScaleTransformStartState startState)
        {
            if (!startState.HasPinnedFacePoint)
                return;

            Vector3 currentWorldPinnedPoint = target.TransformPoint(startState.LocalPinnedFacePoint);
            target.position += startState.WorldPinnedFacePoint - currentWorldPinnedPoint;
        }

        /// <summary>
        /// Edge along frame X at the given y and z, starting at MinX and running SizeX. The Y and Z
        /// versions below swap the roles of the directions the same way.
        /// </summary>
        internal static void AddXAxisEdge(List<Vector3> resultsBuffer, BoundsHandleFrame frame, float y, float z, float lineWidth)
        {
            TransformGizmoDrawing.AddQuads(
                frame.Point(frame.MinX, y, z),
                frame.XDirection,
                frame.YDirection,
                frame.ZDirection,
                frame.SizeX,
                lineWidth,
                resultsBuffer);
        }

        internal static void AddYAxisEdge(List<Vector3> resultsBuffer, BoundsHandleFrame frame, float x, float z, float lineWidth)
        {
            TransformGizmoDrawing.AddQuads(
                frame.Point(x, frame.MinY, z),
                frame.YDirection,
                frame.XDirection,
                frame.ZDirection,
                frame.SizeY,
                lineWidth,
                resultsBuffer);
        }

        internal static void AddZAxisEdge(List<Vector3> resultsBuffer, BoundsHandleFrame frame, float x, float y, float lineWidth)
        {
            TransformGizmoDrawing.AddQuads(
                frame.Point(x, y, frame.MinZ),
                frame.ZDirection,
                frame.XDirection,
                frame.YDirection,
                frame.SizeZ,
                lineWidth,
                resultsBuffer);
        }

        /// <summary>
        /// Adds four corners in winding order: bottom-left, top-left, top-right, bottom-right,
        /// relative to right and up.
        /// </summary>
        internal static void AddFaceQuad(List<Vector3> resultsBuffer, Vector3 center, Vector3 right, float halfWidth, Vector3 up, float halfHeight)
        {
            resultsBuffer.Add(center - right * halfWidth - up * halfHeight);
            resultsBuffer.Add(center - right * halfWidth + up * halfHeight);
            resultsBuffer.Add(center + right * halfWidth + up * halfHeight);
            resultsBuffer.Add(center + right * halfWidth - up * halfHeight);
        }

        /// <summary>
        /// The shaft, MoveArrowShaftLengthMultiplier times arrowLength (0.62 for a length of 1),
        /// goes into lineResults. The cone, starting at the shaft end, goes into triangleResults.
        /// </summary>
        internal static void AddMoveArrow(List<Vector3> lineResults, List<Vector3> triangleResults, HandleSquareInfo handleInfo, float arrowLength, float arrowWidth, float arrowHeadSize)
        {
            if (!handleInfo.IsValid)
                return;

            Vector3 centerlineOrigin = handleInfo.Center;
            float shaftLength = arrowLength * MoveArrowShaftLengthMultiplier;
            Vector3 shaftEnd = centerlineOrigin + handleInfo.Forward * shaftLength;

            TransformGizmoDrawing.AddQuads(
                centerlineOrigin,
                handleInfo.Forward,
                handleInfo.Right,
                handleInfo.Up,
                shaftLength,
                arrowWidth,
                lineResults);

            TransformGizmoDrawing.AddCone(
                shaftEnd,
                handleInfo.Forward,
                handleInfo.Right,
                handleInfo.Up,
                arrowHeadSize,
                triangleResults,
                16);
        }

        /// <summary>
        /// Spans the shaft plus twice arrowHeadSize past it. For example, a length of 1 and a head
        /// size of 0.1 give an end 0.82 along Forward.
        /// </summary>
        internal static void GetMoveArrowCenterline(HandleSquareInfo handleInfo, float arrowLength, float arrowHeadSize, out Vector3 start, out Vector3 end)
        {
            start = handleInfo.Center;
            float shaftLength = arrowLength * MoveArrowShaftLengthMultiplier;
            end = start + handleInfo.Forward * (shaftLength + arrowHeadSize * 2f);
        }

        /// <summary>
        /// Adds the same cube as AddScaleHandleCubeFaces, not a flat square.
        /// </summary>
        internal static void AddHandleSquare(List<Vector3> fillResults, HandleSquareInfo handleInfo)
        {
            AddScaleHandleCubeFaces(fillResults, handleInfo);
        }

        internal static void AddScaleHandleCubeFaces(List<Vector3> resultsBuffer, HandleSquareInfo handleInfo)
        {
            if (!handleInfo.IsValid)
                return;

            TransformGizmoDrawing.AddCubes(
                handleInfo.Center,
                handleInfo.Forward,
                handleInfo.Right,
                handleInfo.Up,
                GetScaleHandleVisualCubeHalfSize(handleInfo) * 2f,
                resultsBuffer);
        }

        /// <summary>
        /// A HalfSize of 0.1 gives a cube half size of 0.068, so a cube edge of 0.136 is passed to
        /// AddCubes.
        /// </summary>
        internal static float GetScaleHandleVisualCubeHalfSize(HandleSquareInfo handleInfo)
        {
            return handleInfo.HalfSize * ScaleHandleVisualCubeHalfSizeMultiplier;
        }

        /// <summary>
        /// Skipped for an invalid handle or a near-zero offset or width. The neck runs
        /// outwardOffset back from Center. Face handles are placed outwardOffset beyond the face,
        /// so the neck starts on the face and ends at the handle.
        /// </summary>
        internal static void AddHandleNeck(List<Vector3> fillResults, HandleSquareInfo handleInfo, float outwardOffset, float neckWidth)
        {
            if (!handleInfo.IsValid || outwardOffset <= Mathf.Epsilon || neckWidth <= Mathf.Epsilon)
                return;

            GetScaleNeckCenterline(handleInfo, outwardOffset, out Vector3 neckStart, out Vector3 neckEnd);

            TransformGizmoDrawing.AddQuads(
                neckStart,
                handleInfo.Forward,
                handleInfo.Right,
                handleInfo.Up,
                outwardOffset,
                neckWidth,
                fillResults);
        }

        internal static void GetScaleNeckCenterline(HandleSquareInfo handleInfo, float outwardOffset, out Vector3 start, out Vector3 end)
        {
            end = handleInfo.Center;
            start = end - handleInfo.Forward * outwardOffset;
        }

        /// <summary>
        /// Bar along Right, crossing Forward, 1.65 times HalfSize long, centered 45% of
        /// outwardOffset back from Center toward the box. For example, a HalfSize of 0.1 gives a
        /// 0.165 bar starting 0.0825 to the left.
        /// </summary>
        internal static void AddHandleGripLine(List<Vector3> lineResults, HandleSquareInfo handleInfo, float outwardOffset, float lineWidth)
        {
            if (!handleInfo.IsValid || outwardOffset <= Mathf.Epsilon || lineWidth <= Mathf.Epsilon)
                return;

            float gripLength = handleInfo.HalfSize * 1.65f;
            Vector3 center = handleInfo.Center - handleInfo.Forward * outwardOffset * 0.45f;
            Vector3 start = center - handleInfo.Right * gripLength * 0.5f;

            TransformGizmoDrawing.AddQuads(
                start,
                handleInfo.Right,
                handleInfo.Forward,
                handleInfo.Up,
                gripLength,
                lineWidth,
                lineResults);
        }

        /// <summary>
        /// Uses the max face when axisSign is positive, otherwise the min face, then pushes Center
        /// outward by outwardOffset. Forward points away from the box. axisSign is expected to be
        /// ±1, as GetVisibleFaceSign returns, since its size also scales Forward and the offset.
        /// Any other axis gives a default HandleSquareInfo.
        /// </summary>
        internal static HandleSquareInfo CreateAxisFaceHandleSquare(BoundsHandleFrame frame, Axis axis, float axisSign, float outwardOffset, float size)
        {
            float centerX = (frame.MinX + frame.MaxX) * 0.5f;
            float centerY = (frame.MinY + frame.MaxY) * 0.5f;
            float centerZ = (frame.MinZ + frame.MaxZ) * 0.5f;

            switch (axis)
            {
                case Axis.X:
                    return new HandleSquareInfo
                    {
                        Axis = Axis.X,
                        Center = frame.Point(axisSign > 0f ? frame.MaxX : frame.MinX, centerY, centerZ)
                            + frame.XDirection * axisSign * outwardOffset,
                        Right = frame.ZDirection,
                        Up = frame.YDirection,
                        Forward = frame.XDirection * axisSign,
                        HalfSize = size,
                        IsValid = true
                    };

                case Axis.Y:
                    return new HandleSquareInfo
                    {
                        Axis = Axis.Y,
                        Center = frame.Point(centerX, axisSign > 0f ? frame.MaxY : frame.MinY, centerZ)
                            + frame.YDirection * axisSign * outwardOffset,
                        Right = frame.XDirection,
                        Up = frame.ZDirection,
                        Forward = frame.YDirection * axisSign,
                        HalfSize = size,
                        IsValid = true
                    };

                case Axis.Z:
                    return new HandleSquareInfo
                    {
                        Axis = Axis.Z,
                        Center = frame.Point(centerX, centerY, axisSign > 0f ? frame.MaxZ : frame.MinZ)
                            + frame.ZDirection * axisSign * outwardOffset,
                        Right = frame.XDirection,
                        Up = frame.YDirection,
                        Forward = frame.ZDirection * axisSign,
                        HalfSize = size,
                        IsValid = true
                    };

                default:
                    return new HandleSquareInfo();
            }
        }

        /// <summary>
        /// Places the handle on the visible face of the requested axis. For the uniform handle,
        /// Axis is relabeled to Any, but the handle keeps that face's position and directions.
        /// </summary>
        internal static HandleSquareInfo CreateScaleHandleSquare(BoundsHandleFrame frame, Axis axis, float visibleX, float visibleY, float visibleZ, float outwardOffset, float size, bool useUniformScaleHandle)
        {
            HandleSquareInfo handleInfo;
            switch (axis)
            {
                case Axis.X:
                    handleInfo = CreateAxisFaceHandleSquare(frame, axis, visibleX, outwardOffset, size);
                    break;
                case Axis.Y:
                    handleInfo = CreateAxisFaceHandleSquare(frame, axis, visibleY, outwardOffset, size);
                    break;
                case Axis.Z:
                    handleInfo = CreateAxisFaceHandleSquare(frame, axis, visibleZ, outwardOffset, size);
                    break;
                default:
                    handleInfo = new HandleSquareInfo();
                    break;
            }

            if (useUniformScaleHandle && handleInfo.IsValid)
            {
                handleInfo.Axis = Axis.Any;
            }

            return handleInfo;
        }

        /// <summary>
        /// Overwrites every entry with a default HandleSquareInfo, the same value the default
        /// branches above return for no handle.
        /// </summary>
        internal static void ClearHandleInfos(HandleSquareInfo[] handleInfos)
        {
            for (int i = 0; i < handleInfos.Length; i++)
                handleInfos[i] = new HandleSquareInfo();
        }

        /// <summary>
        /// Color.Lerp clamps amount to 0..1, and the result's alpha is then replaced. For example,
        /// red to blue at 0.5 with alpha 0.3 gives (0.5, 0, 0.5, 0.3).
        /// </summary>
        internal static Color BlendColor(Color from, Color to, float amount, float alpha)
        {
            Color result = Color.Lerp(from, to, amount);
            result.a = alpha;
            return result;
        }
    }
}
