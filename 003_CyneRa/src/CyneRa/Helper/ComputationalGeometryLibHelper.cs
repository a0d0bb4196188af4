/*
 * Flattens 3D triangles into Habrador Triangle2 values by expressing each point in a frame lying
 * on a reference plane. Get2DCoord does the projection, and its Vector3 result is implicitly
 * narrowed to Vector2 when passed to CreateTriangle2, dropping the near-zero z.
 */
using UnityEngine;
using Habrador_Computational_Geometry;

namespace CyneRa.Helper
{
    public static class ComputationalGeometryLibHelper
    {
        /// <summary>
        /// Uses the triangle's own points as the plane, so p1 always maps to the origin and p2
        /// lands on the local y axis.
        /// </summary>
        public static Triangle2 GetTriangle2D(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            var tempVertices = new Vector3[] { p1, p2, p3 };

            var tempProjP1 = Get2DCoord(p1, tempVertices);
            var tempProjP2 = Get2DCoord(p2, tempVertices);
            var tempProjP3 = Get2DCoord(p3, tempVertices);

            return CreateTriangle2(tempProjP1, tempProjP2, tempProjP3);
        }

        public static Triangle2 GetRelatedTriangle2D(Vector3[] referencedPlanePoints, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            var tempProjP1 = Get2DCoord(p1, referencedPlanePoints);
            var tempProjP2 = Get2DCoord(p2, referencedPlanePoints);
            var tempProjP3 = Get2DCoord(p3, referencedPlanePoints);

            return CreateTriangle2(tempProjP1, tempProjP2, tempProjP3);
        }

        public static Triangle2 CreateTriangle2(Vector2 v1, Vector2 v2, Vector2 v3)
        {
            var tempMyV1 = new MyVector2(v1.x, v1.y);
            var tempMyV2 = new MyVector2(v2.x, v2.y);
            var tempMyV3 = new MyVector2(v3.x, v3.y);

            return new Triangle2(tempMyV1, tempMyV2, tempMyV3);
        }

        /// <summary>
        /// The plane passes through the first reference point, with its normal taken from the first
        /// three points. Local z runs along the negative normal and local y along the first edge.
        /// Example: reference points (0,0,0), (1,0,0), (0,1,0) map (1,0,0) to (0,1) and (0,1,0) to
        /// (1,0). Collinear points give a zero normal and no usable frame.
        /// </summary>
        public static Vector3 Get2DCoord(Vector3 testPoint, Vector3[] referencedPlanePoints)
        {
            var tempPlaneNormal = GetCrossProductNormal(referencedPlanePoints[0], referencedPlanePoints[1], referencedPlanePoints[2]);
            var tempProjectedPoint = Vector3.ProjectOnPlane(testPoint - referencedPlanePoints[0], tempPlaneNormal);
            var tempProjectedForward = (referencedPlanePoints[1] - referencedPlanePoints[0]).normalized;

            var tempPlaneRotation = Quaternion.LookRotation(-tempPlaneNormal, tempProjectedForward);
            var tempPlaneMatrix = Matrix4x4.TRS(Vector3.zero, tempPlaneRotation, Vector3.one);
            var tempProjectedCoord = tempPlaneMatrix.inverse.MultiplyPoint3x4(tempProjectedPoint);

            return tempProjectedCoord;
        }

        public static Vector3 GetCrossProductNormal(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            return Vector3.Cross(p2 - p1, p3 - p1).normalized;
        }
    }
}
