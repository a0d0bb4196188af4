using System;
using UnityEngine;

namespace GardaZo.Math
{
    // Pure geometry functions used by the bevel operation.
    //
    // All functions operate on Unity Vector3/float/Matrix4x4.

    public static class GeometryMath
    {
        private const float BEVEL_EPSILON_BIG = 1.0e-4f;
        private const float BEVEL_EPSILON_ANG = 0.03491f;
        private const float BEVEL_EPSILON_ANG_DOT = 0.000609159470168998f;
        private const float BEVEL_SMALL_ANG_RAD = 0.1745f;
        private const float BEVEL_GOOD_ANGLE = 0.1f;
        public const float PRO_CIRCLE_R = 2f;
        public const float PRO_SQUARE_R = 10000f;
        public const float PRO_LINE_R = 1f;
        public const float PRO_SQUARE_IN_R = 0f;
        private const float BEVEL_EPSILON = 1e-6f;

        public static Vector3 PointAlongEdge(Vector3 from, Vector3 to, float distance)
        {
            Vector3 edge = to - from;
            float len = edge.magnitude;
            if (len < 1e-8f)
                return from;
            float t = Mathf.Clamp01(distance / len);
            return from + t * edge;
        }

        public static Vector3 ArcInterpolate(Vector3 center, Vector3 startDir, Vector3 endDir,
            float radius, float t)
        {
            float angle = AngleBetween(startDir, endDir);
            if (angle < BEVEL_EPSILON)
                return center + startDir * radius;
            Vector3 axis = Vector3.Cross(startDir, endDir).normalized;
            if (axis.sqrMagnitude < 1e-8f)
                return center + Vector3.Slerp(startDir, endDir, t).normalized * radius;
            float currentAngle = angle * Mathf.Rad2Deg * t;
            Quaternion rot = Quaternion.AngleAxis(currentAngle, axis);
            return center + rot * (startDir * radius);
        }

        public static float AngleBetween(Vector3 a, Vector3 b)
        {
            return Mathf.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1f, 1f));
        }

        public static Vector3 ProjectOntoPlane(Vector3 point, Vector3 planeNormal,
            Vector3 planePoint)
        {
            float d = Vector3.Dot(point - planePoint, planeNormal);
            return point - d * planeNormal;
        }

        /// <summary>
        /// Fillet arc center: offset from vertex along the normal bisector of
        /// the two face normals, scaled to maintain the fillet radius.
        /// </summary>
        public static Vector3 FilletArcCenter(Vector3 edgePoint, Vector3 faceNormal1,
            Vector3 faceNormal2, Vector3 edgeDirection, float radius)
        {
            Vector3 bisector = (faceNormal1 + faceNormal2).normalized;
            if (bisector.sqrMagnitude < 1e-8f)
                return edgePoint;
            float halfAngle = AngleBetween(faceNormal1, faceNormal2) * 0.5f;
            if (halfAngle < BEVEL_EPSILON)
                return edgePoint - bisector * radius;
            float dist = radius / Mathf.Sin(halfAngle);
            return edgePoint - bisector * dist;
        }

        public static Vector3 FilletArcDirection(Vector3 arcCenter, Vector3 edgePoint,
            Vector3 faceNormal, Vector3 edgeDirection)
        {
            Vector3 tangent = Vector3.Cross(faceNormal, edgeDirection).normalized;
            Vector3 toPoint = (edgePoint + tangent * 0.001f - arcCenter).normalized;
            return (toPoint - Vector3.Dot(toPoint, edgeDirection.normalized)
                * edgeDirection.normalized).normalized;
        }

        /// <summary>
        /// Computes the meet point of two offset lines at a vertex.
        /// The offset directions are oriented toward the face centroid.
        /// Returns false if the configuration is degenerate or the edges are parallel.
        /// </summary>
        [Obsolete("Replaced by ComputeMeetPointBlender which uses Blender-exact offset_meet")]
        public static bool ComputeMeetPoint(
            Vector3 vertexPos,
            Vector3 edgeDir1,   // direction along edge 1 (toward the other vertex)
            float offset1,      // offset distance at corner in face 1
            Vector3 edgeDir2,   // direction along edge 2 (toward the other vertex)
            float offset2,      // offset distance at corner in face 2
            Vector3 faceNormal, // vertex normal for sign check
            Vector3 faceCentroid,
            out Vector3 meetPoint)
        {
            meetPoint = vertexPos;

            Vector3 dir0 = -edgeDir1;
            Vector3 fDir = Vector3.Cross(edgeDir2, dir0);
            if (fDir.sqrMagnitude < 1e-12f)
                fDir = faceNormal;
            else
            {
                fDir = fDir.normalized;
                // Keep flip sign check after normalization
                if (Vector3.Dot(fDir, faceNormal) < 0f)
                    fDir = -fDir;
            }
            Vector3 f1 = Vector3.Cross(fDir, edgeDir1);
            Vector3 f2b = Vector3.Cross(fDir, edgeDir2);

            if (f1.sqrMagnitude < 1e-12f || f2b.sqrMagnitude < 1e-12f)
                return false;

            f1 = f1.normalized;
            f2b = f2b.normalized;

            // Orient both offset directions toward the face centroid.
            Vector3 toCentroid = faceCentroid - vertexPos;
            if (Vector3.Dot(f1, toCentroid) < 0f) f1 = -f1;
            if (Vector3.Dot(f2b, toCentroid) < 0f) f2b = -f2b;

            // ── Build offset line start points ──
            Vector3 off1 = vertexPos + offset1 * f1;
            Vector3 off2 = vertexPos + offset2 * f2b;

            // ── Line-line intersection of the two offset lines ──
            Vector3 d1 = edgeDir1.normalized;
            Vector3 d2 = edgeDir2.normalized;
            Vector3 d21 = off1 - off2;

            float d1d1 = Vector3.Dot(d1, d1);
            float d2d2 = Vector3.Dot(d2, d2);
            float d1d2 = Vector3.Dot(d1, d2);
            float d21d1 = Vector3.Dot(d21, d1);
            float d21d2 = Vector3.Dot(d21, d2);

            // This is the Gram determinant of the two directions. It is zero exactly when they are
            // parallel, and then the closest-point system has no unique solution.
            float denom = d1d1 * d2d2 - d1d2 * d1d2;

            float lambda, mu;
            Vector3 p1, p2;

            if (Mathf.Abs(denom) < 1e-8f)
            {
                // Parallel edges: fallback along the averaged offset direction
                Vector3 mid = f1 + f2b;
                if (mid.sqrMagnitude > 1e-12f)
                    mid = mid.normalized;
                else
                    mid = f1;
                // The parallel fallback still writes a usable point but returns false, so callers
                // can tell it is only approximate.
                meetPoint = vertexPos + Mathf.Max(offset1, offset2) * mid;
                return false;
            }

            // These are the closest-point parameters of two skew lines. The point averaging below
            // hides any gap when the lines do not truly meet in 3D.
            lambda = (d1d2 * d21d2 - d2d2 * d21d1) / denom;
            mu     = (d1d1 * d21d2 - d1d2 * d21d1) / denom;

            p1 = off1 + lambda * d1;
            p2 = off2 + mu * d2;

            // Result is the simple average of the two closest points.
            meetPoint = (p1 + p2) * 0.5f;

            return true;
        }

        /// <summary>
        /// Blender offset_meet port. Builds the two offset lines at the vertex
        /// from the chosen normals and returns the midpoint of their closest points.
        /// Returns false if an offset line direction is degenerate.
        /// </summary>
        public static bool ComputeMeetPointBlender(
            Vector3 vertexPos,
            Vector3 dir1Toward,   // direction from prev other-vertex toward vert
            float offset1,        // offset along the first offset line
            Vector3 dir2Away,     // normalized direction from vert toward next other-vertex
            float offset2,        // offset along the second offset line
            Vector3 faceNormal,   // primary face normal
            out Vector3 meetPoint,
            bool edgesBetween = false,
            Vector3 dir1NextAway = default,  // normalized direction from next_vert toward vert
            Vector3 dir2PrevToward = default, // normalized direction from prev_vert toward vert
            Vector3 faceNormal2 = default)    // secondary face normal
        {
            meetPoint = vertexPos;

            // The angle is taken between the incoming direction and the outgoing one. 0 means the
            // two edges continue straight through the vertex, and PI means they fold back on each
            // other.
            float miterAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(dir1Toward.normalized, dir2Away.normalized), -1f, 1f));

            // Parallel case (miterAngle ~ 0)
            if (miterAngle < 0.035f)
            {
                // Choose the normal used to build the offset direction.
                Vector3 mapN;
                if (faceNormal.sqrMagnitude > 1e-12f)
                    mapN = faceNormal.normalized;
                else if (faceNormal2.sqrMagnitude > 1e-12f)
                    mapN = faceNormal2.normalized;
                else
                {
                    // Fallback: compute normal from cross product of dirs
                    mapN = Vector3.Cross(dir2Away, dir1Toward);
                    if (mapN.sqrMagnitude < 1e-12f)
                        mapN = Vector3.up;
                    else
                        mapN = mapN.normalized;
                }
                // dir1Toward + dir2Away is the shared edge direction when the edges are collinear.
                // Crossing it with the normal gives the in-face perpendicular to offset along.
                Vector3 lnMid = Vector3.Cross(dir1Toward + dir2Away, mapN);
                if (lnMid.sqrMagnitude < 1e-12f) { meetPoint = vertexPos; return false; }
                lnMid = lnMid.normalized;

                // Scale the offset by the half miter angle
                float minDist = Mathf.Max(offset1, offset2);
                float cosHalf = Mathf.Cos(miterAngle / 2f);
                if (cosHalf > BEVEL_EPSILON)
                    minDist /= cosHalf;

                meetPoint = vertexPos + minDist * lnMid;
                return true;
            }

            // Negated dir cases (miterAngle ~ 180°)
            if (Mathf.Abs(miterAngle - Mathf.PI) < 0.035f)
            {
                float maxDist = Mathf.Max(offset1, offset2);
                meetPoint = vertexPos + maxDist * dir2Away.normalized;
                return true;
            }

            // 0.1745 rad is about 10 degrees. Under it, the cross product of the two directions is
            // short and its direction unreliable, so the face normal is preferred.
            float epsSin = BEVEL_SMALL_ANG_RAD;

            Vector3 normBlend;
            Vector3 normD1;

            // Only one of the three branches runs, and each one sets both normD1 and normBlend.
            // The lines built below use normD1 for the first line and normBlend for the second.
            if (faceNormal.sqrMagnitude > 1e-12f && miterAngle < epsSin && !edgesBetween)
            {
                // Small angle: face normal is used for both lines
                normBlend = faceNormal.normalized;
                normD1 = normBlend;
            }
            else if (!edgesBetween)
            {
                // Normal from the cross product of the two directions
                Vector3 c = Vector3.Cross(dir2Away, dir1Toward);
                if (c.sqrMagnitude < 1e-12f)
                {
                    c = faceNormal;
                }
                else
                {
                    c = c.normalized;
                    // The cross-product normal has arbitrary sign depending on the turn of the
                    // corner. Flipping it to agree with the face normal keeps the offsets on the
                    // face side.
                    Vector3 sign = (faceNormal.sqrMagnitude > 1e-12f) ? faceNormal :
                                   (faceNormal2.sqrMagnitude > 1e-12f) ? faceNormal2 : c;
                    if (Vector3.Dot(c, sign) < 0f)
                        c = -c;
                }
                normBlend = c;
                normD1 = normBlend;
            }
            else
            {
                // Edges between: each line gets its own normal
                Vector3 d1Normal = Vector3.Cross(dir1NextAway, dir1Toward);
                if (d1Normal.sqrMagnitude < 1e-12f)
                {
                    d1Normal = faceNormal;
                }
                else
                {
                    d1Normal = d1Normal.normalized;
                    // Sign: must agree with faceNormal
                    if (Vector3.Dot(d1Normal, faceNormal) < 0f)
                        d1Normal = -d1Normal;
                }

                Vector3 d2Normal = Vector3.Cross(dir2Away, dir2PrevToward);
                if (d2Normal.sqrMagnitude < 1e-12f)
                {
                    d2Normal = faceNormal2.sqrMagnitude > 1e-12f ? faceNormal2 : faceNormal;
                }
                else
                {
                    d2Normal = d2Normal.normalized;
                    Vector3 d2Sign = (faceNormal2.sqrMagnitude > 1e-12f) ? faceNormal2 : faceNormal;
                    if (Vector3.Dot(d2Normal, d2Sign) < 0f)
                        d2Normal = -d2Normal;
                }

                normBlend = d2Normal; // normal for the second line
                normD1 = d1Normal;   // normal for the first line
            }

            // Cross products to form offset directions
            Vector3 ln = Vector3.Cross(dir1Toward, normD1);
            Vector3 ls = Vector3.Cross(dir2Away, normBlend);

            // Degenerate guard
            if (ln.sqrMagnitude < 1e-12f || ls.sqrMagnitude < 1e-12f)
            {
                return false;
            }

            ln = ln.normalized;
            ls = ls.normalized;

            // Start points of the offset lines
            Vector3 off1a = vertexPos + offset1 * ln;
            Vector3 off2a = vertexPos + offset2 * ls;

            Vector3 d21 = off1a - off2a;

            // The directions are not normalized here, so d1d1 and d2d2 are kept in the formula
            // rather than assumed to be 1.
            float d1d1 = Vector3.Dot(dir1Toward, dir1Toward);
            float d1d2 = Vector3.Dot(dir1Toward, dir2Away);
            float d2d2 = Vector3.Dot(dir2Away, dir2Away);

            float d21d1 = Vector3.Dot(dir1Toward, d21); // d21 projection onto dir1
            float d21d2 = Vector3.Dot(dir2Away, d21);  // d21 projection onto dir2

            float denom = d1d1 * d2d2 - d1d2 * d1d2;

            // With edges between, the two lines can still be parallel even though miterAngle
            // passed the checks. The first line's start point is then used and reported as
            // success.
            if (Mathf.Abs(denom) < 1e-8f)
            {
                // Fallback: use the first offset line's start point
                meetPoint = off1a;
                return true;
            }

            // These are the usual closest-point parameters. mu runs along dir1Toward from off1a
            // and lambda along dir2Away from off2a.
            float mu = (d1d2 * d21d2 - d2d2 * d21d1) / denom;
            float lambda = (d1d1 * d21d2 - d1d2 * d21d1) / denom;

            Vector3 off1sol = off1a + mu * dir1Toward;
            Vector3 off2sol = off2a + lambda * dir2Away;

            // Average of the two closest points
            meetPoint = (off1sol + off2sol) * 0.5f;

            return true;
        }

        public static float EdgeLength(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(a, b);
        }

        /// <summary>
        /// Compute the dihedral angle between two face normals at their shared edge (radians).
        /// </summary>
        public static float DihedralAngle(Vector3 faceNormal0, Vector3 faceNormal1)
        {
            float a = AngleBetween(faceNormal0, faceNormal1);
            return Mathf.PI - a;
        }

        /// <summary>
        /// Returns (x,y) on the first quadrant of a superellipse.
        /// Returns clamped coordinates.  exponent=2 gives quarter circle.
        /// An exponent near zero gives a step to (1,0) or (0,1).
        /// </summary>
        public static Vector2 SuperellipsePoint(float theta, float exponent)
        {
            // Exponent near 0 is the inward-square profile. The curve collapses to its two corner
            // points, switching at theta = PI/4.
            if (exponent < BEVEL_EPSILON_BIG)
            {
                const float halfPi = 1.5707964f;
                return (theta / halfPi < 0.5f)
                    ? new Vector2(1f, 0f)
                    : new Vector2(0f, 1f);
            }
            float c = Mathf.Cos(theta);
            float s = Mathf.Sin(theta);
            // Raising cos and sin to 2/exponent maps the unit circle onto |x|^r + |y|^r = 1. For
            // example, r = 2 gives exp = 1, which is the circle itself, and r = 4 gives exp = 0.5,
            // a squarer curve.
            float exp = 2f / exponent;
            float x = Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), exp);
            float y = Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), exp);
            // Clamping keeps results in the first quadrant. Theta outside [0, PI/2] therefore
            // folds onto an axis instead of leaving the unit square.
            return new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
        }

        /// <summary>
        /// Compute the arc length of the superellipse segment [theta0, theta1]
        /// by summing the lengths of the sampled chords.
        /// </summary>
        public static float SuperellipseArcLength(float theta0, float theta1,
            float exponent, int samples = 64)
        {
            float totalLength = 0f;
            // The chord sum always underestimates the true length and converges as samples grows.
            // samples of 0 would divide by zero.
            float dTheta = (theta1 - theta0) / samples;
            Vector2 prev = SuperellipsePoint(theta0, exponent);
            for (int si = 1; si <= samples; si++)
            {
                float theta = theta0 + si * dTheta;
                Vector2 curr = SuperellipsePoint(theta, exponent);
                totalLength += Vector2.Distance(prev, curr);
                prev = curr;
            }
            return totalLength;
        }

        /// <summary>
        /// Refines a meet point: snaps it to an edge end when a zero offset
        /// puts it outside that edge, and for edges between, projects it onto
        /// the first intermediate face whose plane contains it between its edges.
        /// </summary>
        public static void RefineOffsetMeet(ref Vector3 meetPoint, Vector3 vertexPos,
            float offset1, float offset2,
            Vector3 e1V1, Vector3 e1V2, Vector3 e2V1, Vector3 e2V2,
            bool edgesBetween, Vector3[] intermediateFaceNormals,
            Vector3[][] intermediateEdgeDirPairs, Vector3 eInPlaneFnextNormal)
        {
            // A zero offset means that line should lie on the edge itself. If the meet point has
            // run past the edge's end, it is pulled back to that end vertex.
            Vector3 closer1;
            if (offset1 < 1e-8f && IsOutsideEdge(e1V1, e1V2, meetPoint, out closer1))
                meetPoint = closer1;
            Vector3 closer2;
            if (offset2 < 1e-8f && IsOutsideEdge(e2V1, e2V2, meetPoint, out closer2))
                meetPoint = closer2;

            // Plane refinement only applies when both offsets are nonzero and edges lie between.
            // Otherwise the snapping above is final.
            if (!edgesBetween || offset1 < 1e-8f || offset2 < 1e-8f)
                return;
            if (intermediateFaceNormals == null || intermediateEdgeDirPairs == null)
                return;

            for (int fi = 0; fi < intermediateFaceNormals.Length; fi++)
            {
                Vector3 faceNormal = intermediateFaceNormals[fi];
                if (faceNormal.sqrMagnitude < 1e-12f)
                    continue;
                Vector3 normal = faceNormal.normalized;
                // The plane passes through the vertex. Normal is unit length, which ClosestToPlane
                // needs to give a true projection.
                Vector3 projected = ClosestToPlane(meetPoint, vertexPos, normal);

                // Skip faces nearly coplanar with the in-plane face
                if (eInPlaneFnextNormal.sqrMagnitude > 1e-12f)
                {
                    float ang = AngleBetween(normal, eInPlaneFnextNormal.normalized);
                    // 0.1745 rad is about 10 degrees. Faces within that of the in-plane face, or
                    // of its reverse, would give an almost unchanged projection, so they are
                    // skipped.
                    if (ang < BEVEL_SMALL_ANG_RAD || Mathf.Abs(ang - Mathf.PI) < BEVEL_SMALL_ANG_RAD)
                        continue;
                }

                if (fi < intermediateEdgeDirPairs.Length && intermediateEdgeDirPairs[fi] != null
                    && intermediateEdgeDirPairs[fi].Length >= 2)
                {
                    Vector3 pairDir1 = intermediateEdgeDirPairs[fi][0];
                    Vector3 pairDir2 = intermediateEdgeDirPairs[fi][1];
                    // The first face whose corner wedge contains the projection wins, so the order
                    // of intermediateFaceNormals matters.
                    if (PointBetweenEdges(projected, vertexPos, normal, pairDir1, pairDir2))
                    {
                        meetPoint = projected;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Is co beyond either end of the edge v1-v2 (measured along the edge)?
        /// closerVertex receives the end it lies beyond.
        /// </summary>
        public static bool IsOutsideEdge(Vector3 v1, Vector3 v2, Vector3 co, out Vector3 closerVertex)
        {
            closerVertex = v1;
            Vector3 edgeDir = v2 - v1;
            Vector3 toCo = co - v1;
            float len = edgeDir.magnitude;
            if (len < 1e-12f)
                return false;
            edgeDir /= len;
            float along = Vector3.Dot(edgeDir, toCo);
            // The tolerance is 0.01% of the edge length on each side. This keeps points at an end
            // vertex from counting as outside through rounding.
            if (along <= -0.0001f * len)
            {
                closerVertex = v1;
                return true;
            }
            if (along >= 1.0001f * len)
            {
                closerVertex = v2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blender snap_to_superellipsoid port — project a unit-sphere vertex to
        /// match the requested superellipse exponent.
        ///
        /// co = position in unit sphere space
        /// superR = exponent (PRO_SQUARE_R for square, 2 for sphere, 0 for square-in)
        /// midline: for square profiles, also snaps the other coordinate
        /// </summary>
        public static Vector3 SnapToSuperellipsoid(Vector3 co, float superR, bool midline)
        {
            float R = superR;
            // Exact comparison is used on purpose. Only the circle profile maps straight to the
            // unit sphere.
            if (R == PRO_CIRCLE_R)
                return co.normalized;

            // Extract non-negative components
            float absX = Mathf.Max(0f, co.x);
            float absY = Mathf.Max(0f, co.y);
            float absZ = Mathf.Max(0f, co.z);

            float aX = absX;
            float aY = absY;
            float aZ = absZ;

            // 0 and PRO_SQUARE_R stand for the two square profiles, which have no finite
            // superellipse form. The point is snapped to a side instead of scaled.
            if (R == PRO_SQUARE_R || R == 0f)
            {
                // Square profiles: project onto one side
                aZ = 0f;
                aX = Mathf.Min(1f, aX);
                aY = Mathf.Min(1f, aY);

                if (R == PRO_SQUARE_R)
                {
                    // Snap onto the side nearer to the unit corner
                    float dx = 1f - aX;
                    float dy = 1f - aY;
                    if (dx < dy)
                    {
                        aX = 1f;
                        if (midline) aY = 1f;
                    }
                    else
                    {
                        aY = 1f;
                        if (midline) aX = 1f;
                    }
                }
                else
                {
                    // Square-in (R=0): mirror of above
                    if (aX < aY)
                    {
                        aX = 0f;
                        if (midline) aY = 0f;
                    }
                    else
                    {
                        aY = 0f;
                        if (midline) aX = 0f;
                    }
                }
            }
            else
            {
                // Arbitrary R: scale so the point lies on the superellipsoid
                float pow = 1f / R;
                if (absX == 0f)
                {
                    if (absY == 0f)
                    {
                        aX = 0f;
                        aY = 0f;
                        aZ = Mathf.Pow(absZ, pow);
                    }
                    else
                    {
                        aX = 0f;
                        aY = Mathf.Pow(1f / (1f + Mathf.Pow(absZ / absY, R)), pow);
                        aZ = absZ * aY / absY;
                    }
                }
                else
                {
                    aX = Mathf.Pow(1f / (1f + Mathf.Pow(absY / absX, R)
                        + Mathf.Pow(absZ / absX, R)), pow);
                    aY = absY * aX / absX;
                    aZ = absZ * aX / absX;
                }
            }

            return new Vector3(aX, aY, aZ);
        }

        /// <summary>
        /// Blender make_unit_square_map port — affine transform built from
        /// three points va, vmid, vb.
        /// Returns false if the points are degenerate or collinear.
        /// </summary>
        public static bool MakeUnitSquareMap(Vector3 va, Vector3 vmid, Vector3 vb,
            out Matrix4x4 mat)
        {
            mat = Matrix4x4.identity;
            Vector3 vaV = vmid - va;
            Vector3 vbV = vmid - vb;
            if (vaV.sqrMagnitude < 1e-12f || vbV.sqrMagnitude < 1e-12f)
                return false;
            float angle = AngleBetween(vaV, vbV);
            // BEVEL_EPSILON_ANG is 0.03491 rad, about 2 degrees. When va, vmid and vb are almost
            // collinear, the two columns span no plane and the map would be singular.
            if (Mathf.Abs(angle - Mathf.PI) <= BEVEL_EPSILON_ANG)
                return false;
            Vector3 u = va - vbV;
            Vector3 w = Vector3.Cross(vbV, vaV).normalized;
            Vector3 colW = u + w;
            // The map sends (1,0,0) to va, (0,1,0) to vb and (1,1,0) to vmid. Column 3 is the
            // origin va + vb - vmid, the corner opposite vmid.
            Vector3 col0 = vmid - va;
            Vector3 col1 = vmid - vb;
            Vector3 col2 = vmid + colW - va - vb;
            Vector3 col3 = va + vb - vmid;

            mat.SetColumn(0, new Vector4(col0.x, col0.y, col0.z, 0));
            mat.SetColumn(1, new Vector4(col1.x, col1.y, col1.z, 0));
            mat.SetColumn(2, new Vector4(col2.x, col2.y, col2.z, 0));
            mat.SetColumn(3, new Vector4(col3.x, col3.y, col3.z, 1));
            return true;
        }

        /// <summary>
        /// Blender make_unit_cube_map port — 4-point cube map.
        /// </summary>
        public static void MakeUnitCubeMap(Vector3 va, Vector3 vb, Vector3 vc, Vector3 vd,
            out Matrix4x4 mat)
        {
            mat = Matrix4x4.identity;
            // The map sends (1,1,0) to va, (1,0,1)... more plainly: each unit-cube corner is a
            // signed half-sum of va..vd. The origin column is where (0,0,0) lands.
            Vector3 col0 = 0.5f * (va - vb - vc + vd);
            Vector3 col1 = 0.5f * (-va + vb - vc + vd);
            Vector3 col2 = 0.5f * (-va - vb + vc + vd);
            Vector3 col3 = 0.5f * (va + vb + vc - vd);

            mat.SetColumn(0, new Vector4(col0.x, col0.y, col0.z, 0));
            mat.SetColumn(1, new Vector4(col1.x, col1.y, col1.z, 0));
            mat.SetColumn(2, new Vector4(col2.x, col2.y, col2.z, 0));
            mat.SetColumn(3, new Vector4(col3.x, col3.y, col3.z, 1));
        }

        /// <summary>
        /// Find closest point on line segment to given point.
        /// Blender closest_to_line_segment_v3 port.
        /// </summary>
        public static Vector3 ClosestToLineSegment(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float abLenSq = ab.sqrMagnitude;
            if (abLenSq < 1e-12f)
                return a;
            float t = Mathf.Clamp01(Vector3.Dot(point - a, ab) / abLenSq);
            return a + t * ab;
        }

        /// <summary>
        /// Line-plane intersection. Returns false if the line is parallel to the plane.
        /// </summary>
        public static bool IsectLinePlane(Vector3 lineA, Vector3 lineB,
            Vector3 planeCo, Vector3 planeNo, out Vector3 result)
        {
            result = lineA;
            Vector3 lineDir = lineB - lineA;
            float denom = Vector3.Dot(planeNo, lineDir);
            // This tolerance is 1e-6, tighter than IntersectLinePlane's 1e-8 check on the same
            // quantity. The two methods can disagree on nearly parallel lines.
            if (Mathf.Abs(denom) < BEVEL_EPSILON)
                return false;
            // t is not clamped, so the result can lie outside the segment lineA-lineB.
            float t = Vector3.Dot(planeNo, planeCo - lineA) / denom;
            result = lineA + lineDir * t;
            return true;
        }

        /// <summary>
        /// Closest points of the lines p1-p2 and p3-p4.
        /// Returns 0 if the lines are parallel, 1 if they intersect,
        /// 2 if the closest points differ.
        /// </summary>
        public static int IsectLineLine(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4,
            out Vector3 meet1, out Vector3 meet2)
        {
            meet1 = p1;
            meet2 = p3;
            Vector3 d1 = p2 - p1;
            Vector3 d2 = p4 - p3;
            Vector3 d31 = p3 - p1;
            float d1d1 = Vector3.Dot(d1, d1);
            float d2d2 = Vector3.Dot(d2, d2);
            float d1d2 = Vector3.Dot(d1, d2);
            float d31d1 = Vector3.Dot(d31, d1);
            float d31d2 = Vector3.Dot(d31, d2);
            float denom = d1d1 * d2d2 - d1d2 * d1d2;
            if (Mathf.Abs(denom) < 1e-12f)
                return 0;
            float t1 = (d31d1 * d2d2 - d31d2 * d1d2) / denom;
            float t2 = (d31d1 * d1d2 - d31d2 * d1d1) / denom;
            meet1 = p1 + d1 * t1;
            meet2 = p3 + d2 * t2;
            // The distance test is absolute (1e-6), not relative to the scale of the mesh.
            if (Vector3.Distance(meet1, meet2) < BEVEL_EPSILON)
                return 1;
            return 2;
        }

        /// <summary>
        /// Computes the ns+1 profile points from start to end, through the map
        /// or by linear interpolation, optionally projected along projDir onto a plane.
        /// </summary>
        public static Vector3[] CalculateProfileSegments(Vector3 start, Vector3 end,
            Vector3 projDir, Vector3 planeCo, Vector3 planeNo, Matrix4x4 map,
            bool useMap, bool reversed, int ns, float[] xvals, float[] yvals)
        {
            Vector3[] points = new Vector3[ns + 1];
            bool project = projDir.sqrMagnitude > 1e-12f;
            for (int k = 0; k <= ns; k++)
            {
                Vector3 co;
                // The end points are taken exactly from start and end, never from the map. This
                // keeps the ends of neighbouring profiles identical.
                if (k == 0)
                {
                    co = start;
                }
                else if (k == ns)
                {
                    co = end;
                }
                else if (useMap)
                {
                    // Reversing walks the sample tables backward and swaps x with y. This mirrors
                    // the profile across the square's diagonal, so it runs from end to start.
                    float px = reversed ? yvals[ns - k] : xvals[k];
                    float py = reversed ? xvals[ns - k] : yvals[k];
                    co = map.MultiplyPoint3x4(new Vector3(px, py, 0f));
                }
                else
                {
                    // Without a map the interior points are evenly spaced on the chord. ns must be
                    // at least 1, or this divides by zero.
                    co = Vector3.Lerp(start, end, (float)k / ns);
                }

                if (project)
                {
                    Vector3 projected;
                    // A point whose projection line runs parallel to the plane keeps its
                    // unprojected position.
                    if (!IsectLinePlane(co, co + projDir, planeCo, planeNo, out projected))
                        projected = co;
                    points[k] = projected;
                }
                else
                {
                    points[k] = co;
                }
            }
            return points;
        }

        /// <summary>
        /// Is the angle between edge segments less than 180 degrees
        /// with respect to the face normal?
        /// </summary>
        public static bool EdgeEdgeAngleLessThan180(Vector3 dir1, Vector3 dir2, Vector3 faceNormal)
        {
            // The sign of the triple product gives the turn direction about the normal. Zero,
            // meaning collinear edges or an edge in the normal's direction, counts as not less
            // than 180.
            return Vector3.Dot(Vector3.Cross(dir1, dir2), faceNormal) > 0f;
        }

        /// <summary>
        /// Line-plane intersection. Returns false if line is parallel to plane.
        /// </summary>
        public static bool IntersectLinePlane(out Vector3 result,
            Vector3 lineA, Vector3 lineB,
            Vector3 planePoint, Vector3 planeNormal)
        {
            result = lineA;
            Vector3 lineDir = lineB - lineA;
            float denom = Vector3.Dot(planeNormal, lineDir);
            if (Mathf.Abs(denom) < 1e-8f)
                return false;
            float t = Vector3.Dot(planeNormal, planePoint - lineA) / denom;
            result = lineA + t * lineDir;
            return true;
        }

        /// <summary>
        /// Vector closest to plane — projects a point onto a plane along its normal.
        /// </summary>
        public static Vector3 ClosestToPlane(Vector3 point, Vector3 planePoint, Vector3 planeNormal)
        {
            float d = Vector3.Dot(point - planePoint, planeNormal);
            return point - d * planeNormal;
        }

        /// <summary>
        /// Compute the offset meet point between two edge directions at a vertex.
        /// Returns false for nearly parallel, straight or reflex corners;
        /// angle receives the corner angle.
        /// </summary>
        public static bool OffsetMeetEdge(Vector3 dir1, Vector3 dir2, Vector3 vertexPos,
            Vector3 vertexNormal, float offsetR, float offsetL,
            out Vector3 meetPoint, out float angle)
        {
            meetPoint = vertexPos;
            angle = 0f;
            Vector3 d1 = dir1.normalized;
            Vector3 d2 = dir2.normalized;

            // Compute angle between the two edges
            float angleRad = AngleBetween(d1, d2);

            // Too close / degenerate
            if (Mathf.Abs(angleRad) < BEVEL_GOOD_ANGLE)
            {
                angle = 0f;
                return false;
            }

            // Reflex corner
            if (Vector3.Dot(Vector3.Cross(d1, d2), vertexNormal) < 0f)
            {
                // The reflex angle is reported through angle even though the method fails. Callers
                // may still read it.
                angleRad = (2f * Mathf.PI) - angleRad;
                angle = angleRad;
                return false;
            }
            else
            {
                angle = angleRad;
            }

            if (Mathf.Abs(angleRad - Mathf.PI) < BEVEL_GOOD_ANGLE)
            {
                // Straight edges — no meet point
                return false;
            }

            // Compute offset MEET point
            float sinA = Mathf.Sin(angleRad);
            meetPoint = vertexPos;
            // Exactly one side's offset is expected to be nonzero. When offsetR is nonzero,
            // offsetL is ignored.
            if (offsetR == 0f)
            {
                // offsetOnLeft only matters
                meetPoint += d1 * (offsetL / sinA);
            }
            else
            {
                meetPoint += d2 * (offsetR / sinA);
            }

            return true;
        }

        /// <summary>
        /// Do both corners around the middle edge give a valid offset meet?
        /// </summary>
        public static bool GoodOffsetOnEdgeBetween(Vector3 dir1, Vector3 dirMid, Vector3 dir2,
            Vector3 vertexPos, Vector3 vertexNormal, float offset1R, float offset2L)
        {
            Vector3 meet;
            float angle;
            bool firstOk = OffsetMeetEdge(dir1, dirMid, vertexPos, vertexNormal, offset1R, 0f, out meet, out angle);
            bool secondOk = OffsetMeetEdge(dirMid, dir2, vertexPos, vertexNormal, 0f, offset2L, out meet, out angle);
            return firstOk && secondOk;
        }

        /// <summary>
        /// Places the meet point on the middle edge between two beveled edges.
        /// sinRatio receives the ratio of the sines of the two corner angles.
        /// Returns false when only a fallback position could be found.
        /// </summary>
        public static bool OffsetOnEdgeBetween(Vector3 dir1, Vector3 dirMid, Vector3 dir2,
            Vector3 vertexPos, Vector3 vertexNormal, float offset1R, float offset2L,
            GardaZo.Bevel.BevelOffsetType offsetType, float bevelAmount,
            Vector3 midEdgeOtherPos, out Vector3 meetPoint, out float sinRatio)
        {
            meetPoint = vertexPos;
            sinRatio = 1f;

            Vector3 meet1;
            float angle1;
            bool ok1 = OffsetMeetEdge(dir1, dirMid, vertexPos, vertexNormal, offset1R, 0f, out meet1, out angle1);
            Vector3 meet2;
            float angle2;
            bool ok2 = OffsetMeetEdge(dirMid, dir2, vertexPos, vertexNormal, 0f, offset2L, out meet2, out angle2);

            // Percent and Absolute modes place the point directly on the middle edge. They return
            // true whatever the corner checks said.
            if (offsetType == GardaZo.Bevel.BevelOffsetType.Percent)
            {
                meetPoint = Vector3.Lerp(vertexPos, midEdgeOtherPos, bevelAmount / 100f);
                // When angle2 is 0 this ratio is 0, and a reflex angle1 gives a negative ratio.
                // Only angle1 == 0 is guarded.
                sinRatio = angle1 == 0f ? 1f : Mathf.Sin(angle2) / Mathf.Sin(angle1);
                return true;
            }

            if (offsetType == GardaZo.Bevel.BevelOffsetType.Absolute)
            {
                Vector3 midDir = (midEdgeOtherPos - vertexPos).normalized;
                meetPoint = vertexPos + midDir * bevelAmount;
                sinRatio = angle1 == 0f ? 1f : Mathf.Sin(angle2) / Mathf.Sin(angle1);
                return true;
            }

            if (ok1 && ok2)
            {
                meetPoint = (meet1 + meet2) * 0.5f;
                sinRatio = angle1 == 0f ? 1f : Mathf.Sin(angle2) / Mathf.Sin(angle1);
                return true;
            }
            if (ok1 && !ok2)
            {
                meetPoint = meet1;
                return false;
            }
            if (!ok1 && ok2)
            {
                meetPoint = meet2;
                return false;
            }

            // Neither corner works: slide along the middle edge
            Vector3 back = vertexPos - midEdgeOtherPos;
            float len = back.magnitude;
            if (len > 1e-8f)
            {
                back /= len;
                // The 5e-5 margin stops the slide from reaching the far vertex, which would make
                // zero-length geometry.
                float slide = Mathf.Min(offset1R, len - 5e-5f);
                meetPoint = vertexPos - back * slide;
            }
            return false;
        }

        /// <summary>
        /// Check if a target point lies between two edge segments.
        /// </summary>
        public static bool PointBetweenEdges(Vector3 co, Vector3 vertexPos,
            Vector3 faceNormal, Vector3 dir1Toward, Vector3 dir2Toward)
        {
            Vector3 edge1Dir = (vertexPos - co).normalized;
            Vector3 edge2Dir1 = dir1Toward.normalized;
            Vector3 edge2Dir2 = dir2Toward.normalized;

            if (edge2Dir1.sqrMagnitude < 1e-12f || edge2Dir2.sqrMagnitude < 1e-12f
                || edge1Dir.sqrMagnitude < 1e-12f)
                return false;

            float angsOther = AngleBetween(edge2Dir1, edge2Dir2);
            float angsEdge = AngleBetween(edge2Dir1, edge1Dir);

            // Angles are measured from dir1 around the normal and opened to the full 0..2PI range.
            // The point is between the edges when its angle does not exceed the other edge's
            // angle.
            bool otherIsAcute = Vector3.Dot(Vector3.Cross(edge2Dir1, edge2Dir2), faceNormal) < 0f;
            bool edgeIsAcute = Vector3.Dot(Vector3.Cross(edge2Dir1, edge1Dir), faceNormal) < 0f;

            if (otherIsAcute) angsOther = (2f * Mathf.PI) - angsOther;
            if (edgeIsAcute) angsEdge = (2f * Mathf.PI) - angsEdge;

            // The tolerance of about 2 degrees accepts points lying on the second edge.
            return (angsOther - angsEdge) > -BEVEL_EPSILON_ANG;
        }

        /// <summary>
        /// Determine which angle kind applies to the vertex corner.
        /// e1 and e2 define the two edges at this vertex.
        /// </summary>
        public static GardaZo.Bevel.AngleKind EdgesAngleKind(
            GardaZo.Bevel.EdgeHalf e1, GardaZo.Bevel.EdgeHalf e2,
            GardaZo.DataStructures.VertexHandle vert,
            GardaZo.DataStructures.HalfEdgeMesh mesh)
        {
            Vector3 vPos = mesh.GetVertex(vert).Position;
            Vector3 e1Other = mesh.GetVertex(e1.OtherVertex).Position;
            Vector3 e2Other = mesh.GetVertex(e2.OtherVertex).Position;
            // Both directions point into the vertex, so their cross product's sign against the
            // face normal tells which side is convex.
            Vector3 d1 = (vPos - e1Other).normalized;
            Vector3 d2 = (vPos - e2Other).normalized;

            if (NearlyParallelNormalized(d1, d2))
                return GardaZo.Bevel.AngleKind.Straight;

            Vector3 check = Vector3.Cross(d1, d2).normalized;
            Vector3 normal = Vector3.zero;
            // Fnext's normal is preferred, then Fprev's, then the vertex normal. A corner with no
            // faces is judged against the vertex normal.
            if (e1.Fnext.IsValid)
                normal = mesh.GetFace(e1.Fnext).Normal;
            else if (e2.Fprev.IsValid)
                normal = mesh.GetFace(e2.Fprev).Normal;
            else
                normal = mesh.GetVertex(vert).Normal;

            if (Vector3.Dot(check, normal) < 0f)
                return GardaZo.Bevel.AngleKind.Larger;

            return GardaZo.Bevel.AngleKind.Smaller;
        }

        /// <summary>
        /// Check if two directions are nearly parallel (within angle epsilon).
        /// </summary>
        public static bool NearlyParallel(Vector3 a, Vector3 b)
        {
            float angle = AngleBetween(a, b);
            return angle < BEVEL_EPSILON_ANG || Mathf.Abs(angle - Mathf.PI) < BEVEL_EPSILON_ANG;
        }

        /// <summary>
        /// Check if two NORMALIZED directions are nearly parallel.
        /// Compares the absolute cosine against 1 to avoid an acos.
        /// </summary>
        public static bool NearlyParallelNormalized(Vector3 d1, Vector3 d2)
        {
            // 0.000609 is 1 - cos(BEVEL_EPSILON_ANG). This makes the test match NearlyParallel for
            // unit-length inputs without the acos. Unnormalized inputs give wrong results.
            return Mathf.Abs(Mathf.Abs(Vector3.Dot(d1, d2)) - 1f) <= BEVEL_EPSILON_ANG_DOT;
        }

        /// <summary>
        /// Slide along edge distance to approach another edge's endpoint.
        /// Clamps distance so it never exceeds the full edge length.
        /// </summary>
        public static Vector3 SlideDistAlongEdge(Vector3 from, Vector3 to, float d)
        {
            Vector3 dir = to - from;
            float dist = dir.magnitude;
            if (dist < BEVEL_EPSILON)
                return from;
            // Overshoots are clamped to 5e-5 short of the far end so the slid point never lands on
            // the other vertex.
            if (d > dist)
                d = dist - 5e-5f;
            return from + dir.normalized * d;
        }

        /// <summary>
        /// OffsetMeetLines for percent or absolute offset modes.
        /// Computes the four edge offset points at a vertex shared
        /// between two boundary edges.
        /// </summary>
        public static void OffsetMeetLinesPercentOrAbsolute(
            Vector3 vPos, Vector3 v1Pos, Vector3 v2Pos,
            Vector3 e0OtherPos, Vector3 e3OtherPos, Vector3 e4OtherPos, Vector3 e5OtherPos,
            float offset, bool isPercent,
            Vector3 faceNormal1, Vector3 faceNormal2,
            out Vector3 off1a, out Vector3 off1b,
            out Vector3 off2a, out Vector3 off2b)
        {
            Vector3 d0 = (e0OtherPos - v1Pos).normalized;
            Vector3 d4 = (vPos - v1Pos).normalized;
            Vector3 d5 = (e4OtherPos - vPos).normalized;
            Vector3 d1 = (v1Pos - vPos).normalized;
            Vector3 d2 = (vPos - v2Pos).normalized;
            Vector3 d3 = (e3OtherPos - v2Pos).normalized;
            Vector3 d6 = (e5OtherPos - vPos).normalized;
            Vector3 d7 = (v2Pos - vPos).normalized;

            // Angle constraint check: every corner must be less than 180 degrees
            if (!EdgeEdgeAngleLessThan180(d0, d4, faceNormal1) ||
                !EdgeEdgeAngleLessThan180(d1, d5, faceNormal1) ||
                !EdgeEdgeAngleLessThan180(d2, d3, faceNormal2) ||
                !EdgeEdgeAngleLessThan180(d6, d7, faceNormal2))
            {
                off1a = vPos;
                off1b = v1Pos;
                off2a = vPos;
                off2b = v2Pos;
                return;
            }

            float dd0, dd1, dd2, dd3;
            if (isPercent)
            {
                // Percent mode scales each offset by the length of its own edge. For example, 20%
                // on an edge of length 5 gives a distance of 1.
                dd0 = offset * Vector3.Distance(v1Pos, e0OtherPos) / 100f;
                dd1 = offset * Vector3.Distance(v2Pos, e3OtherPos) / 100f;
                dd2 = offset * Vector3.Distance(vPos, e4OtherPos) / 100f;
                dd3 = offset * Vector3.Distance(vPos, e5OtherPos) / 100f;
            }
            else
            {
                dd0 = offset;
                dd1 = offset;
                dd2 = offset;
                dd3 = offset;
            }

            off1a = SlideDistAlongEdge(vPos, e4OtherPos, dd2);
            off1b = SlideDistAlongEdge(v1Pos, e0OtherPos, dd0);
            off2a = SlideDistAlongEdge(vPos, e5OtherPos, dd3);
            off2b = SlideDistAlongEdge(v2Pos, e3OtherPos, dd1);
        }

        public static Vector3 ProjectToEdge(Vector3 ev1, Vector3 ev2, Vector3 coA, Vector3 coB)
        {
            Vector3 ground, dir;
            // Only the closest point on the edge's line is returned. It is not clamped to the
            // segment.
            if (IsectLineLine(ev1, ev2, coA, coB, out ground, out dir) == 0)
                return ev1;
            return ground;
        }

        /// <summary>
        /// Dominant axis for 2D projection.
        /// Returns 0=x, 1=y, 2=z.
        /// </summary>
        public static int DominantAxis(Vector3 normal)
        {
            float ax = Mathf.Abs(normal.x);
            float ay = Mathf.Abs(normal.y);
            float az = Mathf.Abs(normal.z);
            // Ties prefer z, then y. This keeps the choice deterministic for normals like (1,1,0).
            if (az >= ax && az >= ay) return 2;
            if (ay >= ax) return 1;
            return 0;
        }

        public static Vector2 ProjectTo2D(Vector3 co, int dominantAxis)
        {
            switch (dominantAxis)
            {
                // Dropping the dominant normal axis keeps the projected polygon's area from
                // collapsing. The orientation can be mirrored, which does not matter to the area
                // and containment tests below.
                case 0: return new Vector2(co.y, co.z); // drop x
                case 1: return new Vector2(co.x, co.z); // drop y
                default: return new Vector2(co.x, co.y); // drop z
            }
        }

        public static float AreaPolyV2(Vector2[] poly, int count)
        {
            float area = 0f;
            int j = 0;
            int i = count - 1;
            while (j < count)
            {
                // This is the shoelace formula in its trapezoid form. The absolute value discards
                // winding, so clockwise and counter-clockwise give the same area.
                area += (poly[i].x - poly[j].x) * (poly[i].y + poly[j].y);
                i = j++;
            }
            return Mathf.Abs(area) * 0.5f;
        }

        /// <summary>
        /// 2D point-in-polygon (even-odd crossing test).
        /// </summary>
        public static bool PointInPolygon2D(Vector2 p, Vector2[] poly, int count)
        {
            bool inside = false;
            int j = 0;
            int i = count - 1;
            while (j < count)
            {
                // The strict > on y counts each vertex on the ray once. The y difference is never
                // zero here, because the first test requires the two ends to straddle p.y.
                if ((poly[j].y > p.y) != (poly[i].y > p.y) &&
                    p.x < (poly[i].x - poly[j].x) * (p.y - poly[j].y)
                    / (poly[i].y - poly[j].y) + poly[j].x)
                    inside = !inside;
                i = j++;
            }
            return inside;
        }

        public static float DistSqToLineSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 closest = ClosestToLineSegment(p, a, b);
            return (p - closest).sqrMagnitude;
        }

        /// <summary>
        /// Compute face centroid.
        /// </summary>
        public static Vector3 ComputeFaceCentroid(GardaZo.DataStructures.HalfEdgeMesh mesh,
            GardaZo.DataStructures.FaceHandle face)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (var v in mesh.GetFaceVertices(face))
            {
                sum += mesh.GetVertex(v).Position;
                count++;
            }
            // A face with no vertices returns the origin rather than dividing by zero.
            return count > 0 ? sum / count : Vector3.zero;
        }

        public static float SabinGamma(int n)
        {
            // Fewer than 3 sides is no polygon, and gives 0.
            if (n < 3) return 0f;
            switch (n)
            {
                // For n from 3 to 6 the values are taken from a table; larger n use the closed
                // form below.
                case 3: return 0.06524758f;
                case 4: return 0.25f;
                case 5: return 0.40198344f;
                case 6: return 0.52342325f;
                default:
                    // The closed form runs in double precision because the cube root and the
                    // cancelling terms lose accuracy in float.
                    double cosA = System.Math.Cos(System.Math.PI / n);
                    double cos2 = cosA * cosA;
                    double cos4 = cos2 * cos2;
                    double cos6 = cos4 * cos2;
                    double base_ = System.Math.Sqrt(3.0) * System.Math.Sqrt(64.0 * cos6 - 144.0 * cos4 + 135.0 * cos2 - 27.0) + 9.0 * cosA;
                    double cr = System.Math.Pow(base_, 1.0 / 3.0);
                    double bg = 0.4807498567691360 * cr - 0.2311204247835450 * (12.0 * cos2 - 9.0) / cr;
                    return (float)((cosA * bg + 2.0 * cos2 - 1.0) / (bg * bg * (cosA * bg + 1.0)));
            }
        }
    }
}
