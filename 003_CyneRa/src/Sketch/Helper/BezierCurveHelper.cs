using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

namespace Sketch.Helper
{
    /// <summary>
    /// Utility class for Bezier curve calculations and operations.
    /// Provides methods for curve intersection, sampling, parameter finding, and subdivision.
    /// All methods operate in 3D space but typically use X,Z coordinates for planar projections.
    /// </summary>
    public static class BezierCurveHelper
    {
        /// <summary>
        /// Calculates the intersection point between a Bezier curve and a line segment.
        /// This is useful for finding where a curved edge crosses another line in 3D space.
        /// </summary>
        /// <param name="bCurve">The Bezier curve to intersect with</param>
        /// <param name="lineSegStart">Start point of the line segment</param>
        /// <param name="lineSegEnd">End point of the line segment</param>
        /// <returns>Vector3 representing the intersection point, or Vector3.zero if no intersection exists</returns>
        public static Vector3 BezierCurveLineSegmentIntersection(BezierCurve bCurve, Vector3 lineSegStart, Vector3 lineSegEnd)
        {
            // Set up the polynomial for intersection calculation
            // This finds where the Bezier curve intersects with the line by solving polynomial equations
            float nx = lineSegEnd.z - lineSegStart.z;
            float nz = lineSegStart.x - lineSegEnd.x;
            float[] coefficients = {
                nx * (-bCurve.P0.x + 3 * bCurve.P1.x - 3 * bCurve.P2.x + bCurve.P3.x) + nz * (-bCurve.P0.z + 3 * bCurve.P1.z - 3 * bCurve.P2.z + bCurve.P3.z),
                nx * (3 * bCurve.P0.x - 6 * bCurve.P1.x + 3 * bCurve.P2.x) + nz * (3 * bCurve.P0.z - 6 * bCurve.P1.z + 3 * bCurve.P2.z),
                nx * (-3 * bCurve.P0.x + 3 * bCurve.P1.x) + nz * (-3 * bCurve.P0.z + 3 * bCurve.P1.z),
                nx * (bCurve.P0.x - lineSegStart.x) + nz * (bCurve.P0.z - lineSegStart.z)
            };

            // The root array keeps NaN in its unused slots. NaN fails both range comparisons
            // below, so those slots are skipped without a separate check.
            float[] roots = CubicRoots(coefficients);

            foreach (float root in roots)
            {
                // Only parameters inside the curve's own [0,1] range map to points on this segment
                // of the curve.
                if (root >= 0 && root <= 1)
                {
                    Vector3 possibleIntersection = BezierCurvePoint(root, bCurve.P0, bCurve.P1, bCurve.P2, bCurve.P3);
                    // The first root in array order that passes is returned, so a later crossing
                    // is never reported when an earlier slot already matched.
                    if (IsOnLineSegment(possibleIntersection, lineSegStart, lineSegEnd))
                    {
                        return possibleIntersection;
                    }
                }
            }

            // Vector3.zero doubles as the "no intersection" result, so a genuine hit at the origin
            // looks the same as a miss to callers.
            return Vector3.zero;
        }
        
        /// <summary>
        /// Calculates the intersection point between two Bezier curves.
        /// Uses polynomial root finding to determine where these curves cross.
        /// </summary>
        /// <param name="p">First Bezier curve</param>
        /// <param name="q">Second Bezier curve</param>
        /// <returns>Vector3 representing the intersection point between the two curves, or Vector3.zero if no intersection exists</returns>
        public static Vector3 BezierCurveIntersection(BezierCurve p, BezierCurve q)
        {
            // Both coefficient arrays describe only the X component of each curve.
            float[] pCoeffs = BezierCurvePolynomialCoefficients(p.P0, p.P1, p.P2, p.P3);
            float[] qCoeffs = BezierCurvePolynomialCoefficients(q.P0, q.P1, q.P2, q.P3);

            // The result holds up to three slots. Unused slots are NaN, and the range test below
            // filters them out.
            float[] roots = PolynomialRoots(pCoeffs, qCoeffs);

            foreach (float root in roots)
            {
                if (root >= 0 && root <= 1)
                {
                    Vector3 possibleIntersection = BezierCurvePoint(root, p.P0, p.P1, p.P2, p.P3);
                    // Confirmation against q uses IsOnCurve, which accepts points within
                    // 0.001 of q.
                    if (IsOnCurve(possibleIntersection, q.P0, q.P1, q.P2, q.P3))
                    {
                        return possibleIntersection;
                    }
                }
            }
            // Vector3.zero is returned when no root passes, matching the sentinel of the
            // line-segment variant.
            return Vector3.zero;
        }

        /// <summary>
        /// Calculates a point on a Bezier curve at parameter t using cubic Bezier formula.
        /// The curve is defined by control points p0, p1, p2, p3 where:
        /// - p0 is the start point
        /// - p1, p2 are control points that shape the curve
        /// - p3 is the end point
        /// </summary>
        /// <param name="t">Parameter value between 0 and 1 (0 = start, 1 = end)</param>
        /// <param name="p0">Start point of the curve</param>
        /// <param name="p1">First control point (affects curve shape near start)</param>
        /// <param name="p2">Second control point (affects curve shape near end)</param>
        /// <param name="p3">End point of the curve</param>
        /// <returns>Vector3 position on the curve at parameter t</returns>
        public static Vector3 BezierCurvePoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // The Bernstein weights (1-t)^3, 3(1-t)^2 t, 3(1-t)t^2 and t^3 always sum to 1. At t =
            // 0.5 they are 0.125, 0.375, 0.375 and 0.125.
            float oneMinusT = 1 - t;
            float tt = t * t;
            float oneMinusTT = oneMinusT * oneMinusT;
            float oneMinusTTT = oneMinusTT * oneMinusT;
            float ttt = tt * t;

            // At t = 0 this gives exactly p0 and at t = 1 exactly p3. The control points p1 and p2
            // are not generally on the curve.
            Vector3 point = oneMinusTTT * p0 + 3 * oneMinusTT * t * p1 + 3 * oneMinusT * tt * p2 + ttt * p3;
            return point;
        }

        /// <summary>
        /// Tests whether a point lies on a Bezier curve (within a small tolerance).
        /// This is done by sampling multiple points along the curve and checking for proximity.
        /// Useful for validating intersection calculations and snapping operations.
        /// </summary>
        /// <param name="point">The point to test</param>
        /// <param name="p0">Start point of the curve</param>
        /// <param name="p1">First control point</param>
        /// <param name="p2">Second control point</param>
        /// <param name="p3">End point of the curve</param>
        /// <returns>True if the point is on the curve (within tolerance), false otherwise</returns>
        public static bool IsOnCurve(Vector3 point, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // The curve is first tested at the 11 parameters 0, 0.1, ... 1.0.
            float step = 0.1f;
            for (int i = 0; i <= 10; i++)
            {
                float t = i * step;
                Vector3 curvePoint = BezierCurvePoint(t, p0, p1, p2, p3);
                // A point lying on the curve between two samples is checked against the nearest
                // curve point below.
                if ((point - curvePoint).magnitude < 0.001f) // Small epsilon for floating point errors
                {
                    return true;
                }
            }
            float nearestT = FindBezierParameter(point, p0, p1, p2, p3);
            return (point - BezierCurvePoint(nearestT, p0, p1, p2, p3)).magnitude < 0.001f;
        }

        /// <summary>
        /// Tests whether a point lies on a line segment (within a small tolerance).
        /// Checks both distance to the line and whether the point is between the segment endpoints.
        /// </summary>
        /// <param name="point">The point to test</param>
        /// <param name="a">Start point of the line segment</param>
        /// <param name="b">End point of the line segment</param>
        /// <returns>True if the point is on the line segment (within tolerance), false otherwise</returns>
        public static bool IsOnLineSegment(Vector3 point, Vector3 a, Vector3 b)
        {
            // A distance of NaN, which occurs when a equals b, fails this test, so a zero-length
            // segment never contains a point.
            if (DistanceToLine(point, a, b) < 0.001f) // Close enough to the line
            {
                // Check if the point is between a and b on the line
                float dotA = Vector3.Dot(point - a, b - a);
                // Dot(point - a, b - a) divided by |b - a|^2 is the projection fraction along the
                // segment. For a = (0,0,0), b = (2,0,0) and point (1,0,0) the dot is 2 against 4.
                // The strict comparisons exclude both endpoints.
                if (dotA > 0 && dotA < (b - a).sqrMagnitude)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calculates the perpendicular distance between a point and a line segment.
        /// Note: This calculates distance to the infinite line, not the segment.
        /// For segment-specific distance, use with IsOnLineSegment for bounds checking.
        /// </summary>
        /// <param name="point">The point to measure distance from</param>
        /// <param name="a">Start point of the line</param>
        /// <param name="b">End point of the line</param>
        /// <returns>Perpendicular distance from point to the line</returns>
        public static float DistanceToLine(Vector3 point, Vector3 a, Vector3 b)
        {
            // The cross-product magnitude is the area of the parallelogram spanned by ap and ab.
            // Dividing by the base |ab| gives its height, which is the perpendicular distance.
            Vector3 ap = point - a;
            Vector3 ab = b - a;
            
            // Distance from point to the infinite line using cross product
            float distance = Vector3.Cross(ap, ab).magnitude;
            // When a equals b this is 0, and the division below yields NaN (0/0).
            float lineDistance = ab.magnitude;
            
            // Perpendicular distance from point to the infinite line
            return distance / lineDistance;
        }

        /// <summary>
        /// Reduces an array of points to a maximum count by sampling at regular intervals.
        /// Useful for performance optimization when rendering or processing large point counts.
        /// Maintains overall shape while reducing computational load.
        /// </summary>
        /// <param name="points">Array of points to sample from</param>
        /// <param name="maxNumberOfReturn">Maximum number of points to return</param>
        /// <returns>List containing sampled points from the original array</returns>
        public static List<Vector3> ClampPoints(Vector3[] points, int maxNumberOfReturn)
        {
            List<Vector3> clampedPoints = new List<Vector3>();
            
            // A non-positive limit is logged and yields an empty list rather than an exception.
            if (maxNumberOfReturn <= 0)
            {
                Debug.LogError("maxNumberOfReturn should be greater than 0.");
                return clampedPoints;
            }

            // When no reduction is needed, a copy is returned, so callers may modify the list
            // without touching the input array.
            if (maxNumberOfReturn >= points.Length)
            {
                return new List<Vector3>(points);
            }

            // The step is at least 1 here, so indices never repeat. For 10 points and a limit of 4
            // the step is 2.5 and the picked indices are 0, 2, 5 and 7.
            float step = (float)points.Length / maxNumberOfReturn;
            for (int i = 0; i < maxNumberOfReturn; i++)
            {
                // The largest index is floor((max-1) * len / max), which stays below len. The last
                // input point is therefore not necessarily included.
                int index = Mathf.FloorToInt(i * step);
                clampedPoints.Add(points[index]);
            }

            return clampedPoints;
        }
        /// <summary>
        /// Calculates smooth tangent vectors for curve generation between nodes.
        /// Uses neighboring points to create smooth transitions without discontinuities.
        /// Handles edge cases where insufficient neighbors exist.
        /// NOTE: Node graph is X,Z on the plane, Y is optional but not compatible to this tangents right now.
        /// </summary>
        /// <param name="secondLastNodeGraphPos">Position of the node two steps back in the chain</param>
        /// <param name="lastNeighborNodeGraphPos">Position of the immediate neighbor node</param>
        /// <param name="currentNodeGraphPos">Position of the current node requiring tangents</param>
        /// <param name="tension">Tension factor (0 = no tension, 1 = full tension), default 0.2</param>
        /// <returns>Incoming and outgoing tangent vectors in 3D space</returns>
        public static (Vector3 tangentIn, Vector3 tangentOut) GetSmoothedTangents(Vector2 secondLastNodeGraphPos, Vector2 lastNeighborNodeGraphPos, Vector2 currentNodeGraphPos, float tension = 0.2f)
        {
            // Standard tangent calculation: direction from previous to current point
            Vector2 tangentDirection2D = (currentNodeGraphPos - secondLastNodeGraphPos) * tension;

            // For a smooth curve, the "in" tangent points away from the previous point,
            // and the "out" tangent points towards the next point in the same direction.
            // Since we don't know the next point yet, we use the same direction for both.

            // IMPORTANT: We are using the X and Z axes to define the 2D spline graph.
            // The Y-axis is typically reserved for height (3rd dimension) and is used later to 
            // transform the 2D spline onto a 3D plane or surface.
            Vector3 tangentIn = new Vector3(tangentDirection2D.x, 0, tangentDirection2D.y);
            // Only the X and Z components carry direction. Y stays 0 because the graph's 2D Y maps
            // to world Z.
            Vector3 tangentOut = new Vector3(tangentDirection2D.x, 0, tangentDirection2D.y);

            // The in tangent is negated so that it points back toward the previous node while the
            // out tangent points forward. Both have the same length, which keeps the joint smooth.
            return (-tangentIn, tangentOut);
        }

        /// <summary>
        /// Calculates the tangent (first derivative) of a Bezier curve at parameter t.
        /// The tangent represents the direction and speed of movement along the curve at that point.
        /// Used for determining curve direction for normal calculations and slope analysis.
        /// </summary>
        /// <param name="t">Parameter value between 0 and 1</param>
        /// <param name="p0">Start point of the curve</param>
        /// <param name="p1">First control point</param>
        /// <param name="p2">Second control point</param>
        /// <param name="p3">End point of the curve</param>
        /// <returns>Vector3 representing the tangent direction at parameter t</returns>
        public static Vector3 BezierCurveTangent(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Derivative of cubic Bezier curve: 3(1-t)²(P1-P0) + 6(1-t)t(P2-P1) + 3t²(P3-P2)
            float omt = 1f - t;
            // At t = 0 this is 3(p1 - p0) and at t = 1 it is 3(p3 - p2). It is zero wherever the
            // curve stalls, for example when p1 equals p0 at t = 0.
            return 3f * omt * omt * (p1 - p0) + 6f * omt * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        /// <summary>
        /// Calculates the second derivative of a Bezier curve at parameter t.
        /// Represents the rate of change of the tangent, useful for curvature analysis.
        /// Can be used for advanced smoothing operations or curvature-based subdivision.
        /// </summary>
        /// <param name="t">Parameter value between 0 and 1</param>
        /// <param name="p0">Start point of the curve</param>
        /// <param name="p1">First control point</param>
        /// <param name="p2">Second control point</param>
        /// <param name="p3">End point of the curve</param>
        /// <returns>Vector3 representing the second derivative at parameter t</returns>
        public static Vector3 BezierCurveSecondDerivative(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Second derivative: 6(1-t)(P2-2P1+P0) + 6t(P3-2P2+P1)
            float omt = 1f - t;
            // This is linear in t. At t = 0 it is 6(p2 - 2p1 + p0) and at t = 1 it is 6(p3 - 2p2 +
            // p1).
            return 6f * omt * (p2 - 2f * p1 + p0) + 6f * t * (p3 - 2f * p2 + p1);
        }

        /// <summary>
        /// Splits a cubic Bezier curve at parameter t using De Casteljau's algorithm.
        /// This is the standard method for subdividing Bezier curves without changing their shape.
        /// Returns both the left and right portions of the split curve.
        /// </summary>
        /// <param name="t">Parameter value between 0 and 1 where to split the curve</param>
        /// <param name="p0">Start point of the original curve</param>
        /// <param name="p1">First control point of the original curve</param>
        /// <param name="p2">Second control point of the original curve</param>
        /// <param name="p3">End point of the original curve</param>
        /// <returns>Tuple containing (leftControlPoints, rightControlPoints) that define the two split curves</returns>
        public static (Vector3[] leftCurve, Vector3[] rightCurve) DeCasteljauSplit(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // First level of De Casteljau: three interpolations along the control polygon's legs.
            Vector3 pt1 = Vector3.Lerp(p0, p1, t);
            Vector3 pt2 = Vector3.Lerp(p1, p2, t);
            Vector3 pt3 = Vector3.Lerp(p2, p3, t);
            
            // Second level: two interpolations between the first-level points.
            Vector3 pt12 = Vector3.Lerp(pt1, pt2, t);
            Vector3 pt23 = Vector3.Lerp(pt2, pt3, t);
            
            // ptMid equals BezierCurvePoint(t, ...) and is shared as the end of the left half and
            // the start of the right half.
            Vector3 ptMid = Vector3.Lerp(pt12, pt23, t);
            
            // Left half: (p0, pt1, pt12, ptMid)
            // Right half: (ptMid, pt23, pt3, p3)
            Vector3[] left = new Vector3[] { p0, pt1, pt12, ptMid };
            // The left half covers the original [0,t] and the right half covers [t,1]. Each is
            // reparameterised to its own [0,1].
            Vector3[] right = new Vector3[] { ptMid, pt23, pt3, p3 };
            
            return (left, right);
        }

        /// <summary>
        /// Finds the parameter t for a linear line segment where it is closest to a given point.
        /// This is used by FindBezierParameter when the refined bezier parameter is not reliable,
        /// to fallback to a linear approximation.
        /// The result is clamped to [0,1] to stay within the line segment bounds.
        /// </summary>
        /// <param name="point">The point to project onto the line</param>
        /// <param name="lineStart">Start point of the line segment</param>
        /// <param name="lineEnd">End point of the line segment</param>
        /// <returns>Parameter t in [0,1] representing the closest point on the line</returns>
        public static float FindLinearParameter(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
        {
            Vector2 direction = lineEnd - lineStart;
            float lengthSq = direction.sqrMagnitude;
            
            // A zero-length (or near-zero) line has no direction, so the start parameter 0 is
            // returned instead of dividing by nearly zero.
            if (lengthSq < 1e-10f)
                return 0f;
                
            // The projection fraction is clamped so that points beyond either end map to 0 or 1.
            return Mathf.Clamp01(Vector2.Dot(point - lineStart, direction) / lengthSq);
        }

        
        /// <summary>
        /// Finds the parameter t for a Bezier curve where it is closest to a given point.
        /// This uses an iterative approach to find the nearest point on the curve.
        /// The result is clamped to [0,1] to stay within the curve bounds.
        /// If the refined result is much farther than the best sample, it falls back to linear parameter calculation.
        /// Uses Newton's method for faster convergence.
        /// </summary>
        /// <param name="point">The point to project onto the curve</param>
        /// <param name="p0">Start point of the curve</param>
        /// <param name="p1">First control point</param>
        /// <param name="p2">Second control point</param>
        /// <param name="p3">End point of the curve</param>
        /// <returns>Parameter t in [0,1] representing the nearest point on the curve</returns>
        public static float FindBezierParameter(Vector3 point, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Sample the curve at several points to get a good initial guess
            
            const int NumSamples = 32;  // Enough to find a good initial guess without being too expensive
            
            // With MaxValue as the starting best, the first sample always replaces it.
            float bestT = 0f;
            float bestDistSq = float.MaxValue;
            
            // Sample initial points
            for (int i = 0; i <= NumSamples; i++)
            {
                // The loop takes 33 samples at steps of 1/32, including both ends.
                float t = (float)i / NumSamples;
                Vector3 curvePoint = BezierCurvePoint(t, p0, p1, p2, p3);
                float distSq = (curvePoint - point).sqrMagnitude;
                
                // The strict comparison keeps the earliest t when two samples are equally close.
                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    bestT = t;
                }
            }
            
            // Use Newton's method to refine the parameter
            float currentT = bestT;
            
            // Newton minimises f(t) = 1/2 |B(t) - P|^2. Its derivative is Dot(B - P, B'), and its
            // second derivative is |B'|^2 + Dot(B - P, B'').
            const int MaxIterations = 8;  // Newton's method converges quickly, usually 2-3 iterations needed
            
            for (int iter = 0; iter < MaxIterations; iter++)
            {
                Vector3 currentPoint = BezierCurvePoint(currentT, p0, p1, p2, p3);
                Vector3 tangent = BezierCurveTangent(currentT, p0, p1, p2, p3);
                Vector3 secondDeriv = BezierCurveSecondDerivative(currentT, p0, p1, p2, p3);
                
                Vector3 toPoint = currentPoint - point;
                
                // Newton's method: t_new = t - f'(t)/f''(t)
                // where f'(t) = dot(tangent, toPoint), f''(t) = dot(tangent, tangent) + dot(toPoint, secondDeriv)
                float firstDeriv = Vector3.Dot(toPoint, tangent);
                float secondDerivDot = Vector3.Dot(tangent, tangent) + Vector3.Dot(toPoint, secondDeriv);
                
                // A near-zero second derivative would make the step explode, so refinement stops
                // and keeps the current t.
                if (Mathf.Abs(secondDerivDot) < 1e-6f)
                    break; // Avoid division by zero
                    
                float newT = currentT - firstDeriv / secondDerivDot;
                // Clamping keeps Newton steps from leaving the curve's parameter range. The result
                // can therefore stick at 0 or 1.
                newT = Mathf.Clamp01(newT);
                
                // Check for convergence
                if (Mathf.Abs(newT - currentT) < 1e-6f)
                {
                    currentT = newT;
                    break;
                }
                
                // If the loop ends after MaxIterations without converging, the last estimate is
                // kept.
                currentT = newT;
            }
            
            // Verify the result is still reasonable
            Vector3 finalPoint = BezierCurvePoint(currentT, p0, p1, p2, p3);
            // The refined point is re-evaluated so it can be compared against the best coarse
            // sample.
            float finalDistSq = (finalPoint - point).sqrMagnitude;
            
            // If our refinement made things worse, fall back to linear approximation
            if (finalDistSq > bestDistSq * 4f + 1e-6f) // Allow some tolerance
            {
                // Refinement is rejected only when its squared distance exceeds 4 times the best
                // sample's, which means more than twice the distance. The fallback uses only the
                // X,Z of p0 and p3, ignoring the control points and Y.
                return FindLinearParameter(new Vector2(point.x, point.z), new Vector2(p0.x, p0.z), new Vector2(p3.x, p3.z));
            }
            
            // The returned value is always in [0,1], either from the clamped Newton step or from
            // the clamped linear fallback.
            return currentT;
        }

        /// <summary>
        /// Samples a Bezier curve segment between two parameter values and returns intermediate points.
        /// Uses DeCasteljau subdivision to break up the curve at the specified parameter bounds,
        /// then samples the resulting subcurve at regular intervals.
        /// </summary>
        /// <param name="p0">Start point of the Bezier curve</param>
        /// <param name="p1">First control point</param>
        /// <param name="p2">Second control point</param>
        /// <param name="p3">End point of the Bezier curve</param>
        /// <param name="tStart">Start parameter value (0-1) of the curve segment to sample</param>
        /// <param name="tEnd">End parameter value (0-1) of the curve segment to sample</param>
        /// <param name="numSamples">Number of sample intervals (start and end points are excluded from the result)</param>
        /// <returns>List of sample points between the start and end parameters, or empty list if insufficient samples requested</returns>
        public static List<Vector3> SampleBezierSubRange(
        Vector3 p0,
        Vector3 p1,
        Vector3 p2,
        Vector3 p3,
        float tStart,
        float tEnd,
        int numSamples)
        {
            var result = new List<Vector3>();
            // Fewer than 2 intervals has no interior sample, and an empty range has nothing to
            // sample. Both return an empty list, never null.
            if (numSamples <= 1 || Mathf.Approximately(tStart, tEnd))
                return result;

            // 1) Determine the sub‑Bezier control points
            Vector3[] subCurve;
            // The range is covered by the original curve, or one split, or two splits. This avoids
            // extra subdivision when a bound already sits at an end.
            if (tStart <= 0f && tEnd >= 1f)
            {
                // Entire original
                subCurve = new[] { p0, p1, p2, p3 };
            }
            else if (tStart <= 0f)
            {
                // Take the left half
                subCurve = DeCasteljauSplit(tEnd, p0, p1, p2, p3).leftCurve;
            }
            else if (tEnd >= 1f)
            {
                // Take the right half
                subCurve = DeCasteljauSplit(tStart, p0, p1, p2, p3).rightCurve;
            }
            else
            {
                // Take the middle segment
                // Split at tEnd, then split that left half at tStart/tEnd
                var leftOfEnd = DeCasteljauSplit(tEnd, p0, p1, p2, p3).leftCurve;
                // The left half is reparameterised over [0,tEnd], so tStart maps to tStart / tEnd
                // inside it. For example, 0.2 and 0.8 give 0.25. This relies on tStart being below
                // tEnd, as the caller ensures with min/max.
                float ratio = tStart / tEnd;
                // The right part of that split is the original curve restricted to [tStart,tEnd].
                var rightOfStart = DeCasteljauSplit(ratio, leftOfEnd[0], leftOfEnd[1], leftOfEnd[2], leftOfEnd[3]).rightCurve;
                subCurve = rightOfStart;
            }

            // 2) Sample that sub‑curve uniformly (excluding its first and last endpoints)
            float delta = 1f / numSamples;
            // This yields numSamples - 1 interior points. With 4 intervals the subcurve is
            // evaluated at 0.25, 0.5 and 0.75. The endpoints are left for the caller to supply.
            for (int i = 1; i < numSamples; i++)
            {
                float t = i * delta;
                Vector3 pt = BezierCurvePoint(t, subCurve[0], subCurve[1], subCurve[2], subCurve[3]);
                result.Add(pt);
            }

            return result;
        }
        
        /// <summary>
        /// Validates endpoint proximity and samples a Bezier curve segment between two parameter values.
        /// Performs strict validation to ensure curve endpoints are sufficiently close to expected line segment start/end positions.
        /// Uses De Casteljau subdivision to extract and sample the curve segment with configurable error thresholds.
        /// </summary>
        /// <param name="p0">Start point of the Bezier curve</param>
        /// <param name="p1">First control point</param>
        /// <param name="p2">Second control point</param>
        /// <param name="p3">End point of the Bezier curve</param>
        /// <param name="tStart">Start parameter value (0-1) of the curve segment to sample</param>
        /// <param name="tEnd">End parameter value (0-1) of the curve segment to sample</param>
        /// <param name="startLocal">Expected world position of the line segment start point</param>
        /// <param name="endLocal">Expected world position of the line segment end point</param>
        /// <param name="maxSamples">Maximum number of sample points to generate for curve fidelity</param>
        /// <param name="maxErrorSqr">Maximum allowed squared distance error between curve endpoints and expected line endpoints</param>
        /// <param name="minTDistance">Minimum allowed distance between tStart and tEnd to avoid degenerate samples</param>
        /// <returns>List of intermediate sample points (ordered from start to end) if validation passes, null if the interval is too small or the curve is too divergent from line endpoints</returns>
        public static List<Vector3> ValidateAndSampleSubRange(
            Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
            float tStart, float tEnd,
            Vector3 startLocal, Vector3 endLocal,
            int maxSamples,
            float maxErrorSqr = 0.0025f,
            float minTDistance = 0.0001f
        )
        {
            // 1) Basic safety: clamp & reject tiny intervals
            tStart = Mathf.Clamp01(tStart);
            // Clamping before the distance checks means out-of-range inputs are validated at the
            // curve's ends.
            tEnd = Mathf.Clamp01(tEnd);
            // Nearly equal parameters return null, which callers must tell apart from an empty
            // list.
            if (Mathf.Abs(tStart - tEnd) < minTDistance)
                return null;

            // 2) Endpoint proximity validation
            Vector3 evalStart = BezierCurvePoint(tStart, p0, p1, p2, p3);
            // Both parameters are evaluated on the full original curve, not on a subcurve.
            Vector3 evalEnd = BezierCurvePoint(tEnd, p0, p1, p2, p3);

            // The default maxErrorSqr of 0.0025 allows an endpoint to be up to 0.05 units from the
            // expected position.
            if ((evalStart - startLocal).sqrMagnitude > maxErrorSqr)
                return null;
            if ((evalEnd - endLocal).sqrMagnitude > maxErrorSqr)
                return null;

            // 3) Normalize into (tMin,tMax)
            float tMin = Mathf.Min(tStart, tEnd);
            // Sampling always runs from the smaller to the larger parameter. Direction is restored
            // after sampling.
            float tMax = Mathf.Max(tStart, tEnd);

            // 4) Always use the full maxSamples
            int sampleCount = Mathf.Clamp(maxSamples, 2, maxSamples);

            // 5) Sub‑sample between tMin and tMax
            var bezierSamples = SampleBezierSubRange(p0, p1, p2, p3, tMin, tMax, sampleCount);

            // 6) If original tStart > tEnd, reverse the intermediate list
            //    so that final polyline runs from startLocal → (mid) → endLocal.
            if (tStart > tEnd)
                bezierSamples.Reverse();

            // The list holds interior points only. startLocal and endLocal are not included.
            return bezierSamples;
        }
       
        
        /// <summary>
        /// Calculates the polynomial coefficients for a cubic Bezier curve's X component.
        /// Returns coefficients [a, b, c, d] for the polynomial at^3 + bt^2 + ct + d.
        /// </summary>
        /// <param name="p0">The start point of the Bezier curve</param>
        /// <param name="p1">The first control point of the Bezier curve</param>
        /// <param name="p2">The second control point of the Bezier curve</param>
        /// <param name="p3">The end point of the Bezier curve</param>
        /// <returns>A float array containing the polynomial coefficients [a, b, c, d]</returns>
        private static float[] BezierCurvePolynomialCoefficients(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // The result is power-basis form of the X coordinate: a t^3 + b t^2 + c t + d, with d
            // equal to p0.x at t = 0.
            return new float[] {
                -p0.x + 3 * p1.x - 3 * p2.x + p3.x,
                3 * p0.x - 6 * p1.x + 3 * p2.x,
                -3 * p0.x + 3 * p1.x,
                p0.x
            };
        }
        
        /// <summary>
        /// Finds the roots of a quadratic system formed by combining two polynomial coefficient arrays.
        /// Used for finding intersection points between two Bezier curves.
        /// </summary>
        /// <param name="pCoeffs">Polynomial coefficients [a, b, c, d] for the first curve</param>
        /// <param name="qCoeffs">Polynomial coefficients [a, b, c, d] for the second curve</param>
        /// <returns>An array [root1, root2, NaN] for two distinct roots, [NaN, NaN, root] for a double root, or all NaN if no real roots exist</returns>
        private static float[] PolynomialRoots(float[] pCoeffs, float[] qCoeffs)
        {
            // The layout is [r1, r2, NaN] for distinct roots, [NaN, NaN, r] for a repeated root,
            // and all NaN when the discriminant is negative.
            float[] roots = new float[3];
            roots[0] = 0f;
            roots[1] = 0f;
            roots[2] = 0f;
                    
            // Only indices 0 to 2 of each array are read here.
            float b = pCoeffs[2];
            float c = pCoeffs[1];
            float d = pCoeffs[0];
            
            float e = qCoeffs[2];
            float f = qCoeffs[1];
            float g = qCoeffs[0];
            
            // Solve quadratic equation: (e - b)x^2 + (f - c)x + (g - d)
            float discriminant = (f - c) * (f - c) - 4 * (e - b) * (g - d);
            
            if (discriminant >= 0f)
            {
                float discriminantSquared = Mathf.Sqrt(discriminant);
                // When e equals b the denominator is 0 and the results are infinite or NaN.
                // Callers' [0,1] range tests reject both.
                roots[0] = (-(f - c) + discriminantSquared) / (2 * (e - b));
                roots[1] = (-(f - c) - discriminantSquared) / (2 * (e - b));
    
                // Exact float equality decides the double-root layout, so nearly equal roots stay
                // in slots 0 and 1.
                if (roots[0] != roots[1])
                {
                    roots[2] = float.NaN;
                }
                else
                {
                    roots[2] =  roots[0];
                    roots[0] = float.NaN;
                    roots[1] = float.NaN;
                }
            }
            else
            {
                roots[0] = float.NaN;
                roots[1] = float.NaN;
                roots[2] = float.NaN;
            }
    
            return roots;
        }

        /// <summary>
        /// Finds the roots of a polynomial using the quadratic formula.
        /// Used internally for finding intersection roots between curves and lines.
        /// </summary>
        /// <param name="coefficients">Polynomial coefficients [c, b, a] for the quadratic equation ax^2 + bx + c</param>
        /// <returns>An array [root1, root2, NaN] for two distinct roots, [NaN, NaN, root] for a double root, or [NaN, NaN, NaN] if no real roots exist</returns>
        private static float[] PolynomialRoots(float[] coefficients)
        {
            float[] roots = new float[3];
            roots[0] = 0f;
            roots[1] = 0f;
            roots[2] = 0f;
            // The coefficient order is [c, b, a], constant term first.
            float a = coefficients[2];
            float b = coefficients[1];
            float c = coefficients[0];

            float discriminant = b * b - 4 * a * c;

            if (discriminant >= 0f)
            {
                float discriminantSquared = Mathf.Sqrt(discriminant);
                // When a is 0 the results are infinite or NaN. These fail the callers' [0,1]
                // checks rather than throwing.
                roots[0] = (-b + discriminantSquared) / (2 * a);
                roots[1] = (-b - discriminantSquared) / (2 * a);

                // Exact float equality decides the double-root layout, so nearly equal roots stay
                // in slots 0 and 1.
                if (roots[0] != roots[1])
                {
                    roots[2] =  float.NaN;
                }
                else
                {
                    roots[2] = roots[0];
                    roots[0] = float.NaN;
                    roots[1] = float.NaN;
                }
            }
            else
            {
                roots[0] = float.NaN;
                roots[1] = float.NaN;
                roots[2] = float.NaN;
            }

            return roots;
        }

        /// <summary>
        /// Finds the real roots of the cubic at^3 + bt^2 + ct + d given as [a, b, c, d].
        /// Unused slots of the returned array are NaN.
        /// </summary>
        private static float[] CubicRoots(float[] coefficients)
        {
            float[] roots = { float.NaN, float.NaN, float.NaN };
            double a = coefficients[0], b = coefficients[1], c = coefficients[2], d = coefficients[3];
            if (a == 0.0 && b == 0.0)
            {
                roots[0] = (float)(-d / c);
                return roots;
            }
            if (a == 0.0)
                return PolynomialRoots(new float[] { (float)d, (float)c, (float)b });
            double A = b / a, B = c / a, C = d / a;
            double p = B - A * A / 3.0;
            double q = 2.0 * A * A * A / 27.0 - A * B / 3.0 + C;
            double disc = q * q / 4.0 + p * p * p / 27.0;
            double shift = -A / 3.0;
            if (disc > 0.0)
            {
                double s = System.Math.Sqrt(disc);
                double u = -q / 2.0 + s;
                double v = -q / 2.0 - s;
                u = System.Math.Sign(u) * System.Math.Pow(System.Math.Abs(u), 1.0 / 3.0);
                v = System.Math.Sign(v) * System.Math.Pow(System.Math.Abs(v), 1.0 / 3.0);
                roots[0] = (float)(u + v + shift);
            }
            else if (p == 0.0)
            {
                roots[0] = (float)shift;
            }
            else
            {
                double r = 2.0 * System.Math.Sqrt(-p / 3.0);
                double phi = System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, 3.0 * q / (2.0 * p) * System.Math.Sqrt(-3.0 / p))));
                for (int k = 0; k < 3; k++)
                    roots[k] = (float)(r * System.Math.Cos(phi / 3.0 - 2.0 * System.Math.PI * k / 3.0) + shift);
            }
            return roots;
        }
    }
}
