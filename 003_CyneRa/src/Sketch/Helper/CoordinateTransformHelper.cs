using CyneRa.Common; 
using UnityEngine; 

namespace Sketch.Helper
{
/// <summary>
/// Utility class for coordinate transformations between 3D space and 2D plane systems.
/// Provides functions for creating plane transformation matrices, transforming points between
/// local and global coordinate systems, and performing collinearity checks.
/// Used primarily for converting 3D drawing operations into 2D planar representations
/// for snapshot systems and sketch-to-solid conversion workflows.
/// </summary>
public static class CoordinateTransformHelper
    {
        /// <summary>
        /// Creates a transformation matrix to convert a plane defined by three 3D points into a 2D plane matrix.
        /// Method - Define Plane by three non-colinear points by 3d plane normal matrix
        /// </summary>
        /// <param name="point0">First defining point of the plane (becomes the origin)</param>
        /// <param name="point1">Second defining point of the plane (defines the X-axis direction)</param>
        /// <param name="point2">Third defining point of the plane (used to calculate normal and as basis tangent)</param>
        /// <returns>Transformation matrix that converts points from local plane coordinates to global world coordinates</returns>
        public static Matrix4x4 Get3DPlaneMatrixFromPoints(Vector3 point0, Vector3 point1, Vector3 point2)
        {

            // The local X axis is the unit direction from point0 to point1.
            var tangent0 = point1 - point0;
            tangent0.Normalize();

            var tanget1 = point2 - point0;

            // The normal is perpendicular to both in-plane directions. Collinear points give a
            // zero cross product and a degenerate basis.
            var normal = Vector3.Cross(tangent0, tanget1);
            normal.Normalize();

            // The in-plane Y axis is recomputed from the normal and X, so the axes are mutually
            // orthogonal even when point2 is not perpendicular to X.
            tanget1 = Vector3.Cross(normal, tangent0);
            tanget1.Normalize();


            var transformOffset = point0;

            // The columns are X, Y, normal and translation. Local (u, v, 0) maps to point0 + u*X +
            // v*Y, and local Z measures height above the plane.
            var result = new Matrix4x4(new Vector4(tangent0.x, tangent0.y, tangent0.z, 0), new Vector4(tanget1.x, tanget1.y, tanget1.z, 0),
                new Vector4(normal.x, normal.y, normal.z, 0), new Vector4(transformOffset.x, transformOffset.y, transformOffset.z, 1));

            return result; // planeMatrix 
        }

        /// <summary>
        /// Tests whether a point lies within a plane defined by a transformation matrix.
        /// Projects the point onto the plane using the inverse matrix transformation and checks if the resulting Z-coordinate is zero (on the plane surface).
        /// </summary>
        /// <param name="planeMatrix">The 3x4 transformation matrix defining the plane's orientation and position</param>
        /// <param name="pointToCheck">The world coordinate point to test for plane membership</param>
        /// <returns>True if the point's local Z-coordinate is zero within float tolerance, false otherwise</returns>
        public static bool IsPointWintinPlane(Matrix4x4 planeMatrix, Vector3 pointToCheck)
        {
            // The matrix is inverted on every call, and the local Z is the signed distance from
            // the plane.
            var point = planeMatrix.inverse.MultiplyPoint3x4(pointToCheck);
            Debug.Log("IsPointWintinPlane: " + pointToCheck.ToString() + " to " + point.ToString());

            // A local Z within float tolerance of zero counts as inside, so rounding error from
            // the inverse transform does not exclude points on the plane.
            return Mathf.Abs(point.z) < Vector3.kEpsilon;
            
        }
        
        /// <summary>
        /// Converts a point from local plane coordinates to global world coordinates.
        /// Applies the plane matrix transformation to map the local 2D point onto the 3D plane.
        /// </summary>
        /// <param name="planeMatrix">The transformation matrix defining the plane orientation and position</param>
        /// <param name="localPoint">The point in the plane's local coordinate system (typically Z=0 for surface points)</param>
        /// <returns>The corresponding world coordinate point in global 3D space</returns>
        public static Vector3 GetGlobalPositionFromPlane(Matrix4x4 planeMatrix, Vector3 localPoint)
        {
            // Local Z = 0 lands on the plane surface. Non-zero Z is offset along the normal.
            return planeMatrix.MultiplyPoint3x4(localPoint);
        }
        
        /// <summary>
        /// Converts a global 3D world point into the plane's local 2D coordinate system by applying the inverse of the plane matrix.
        /// </summary>
        /// <param name="planeMatrix">The transformation matrix defining the plane orientation and position</param>
        /// <param name="globalPoint">The point in world 3D coordinates to be projected onto the plane</param>
        /// <returns>The corresponding point in the plane's local 2D coordinate system (typically with zero Z coordinate)</returns>
        public static Vector3 GetLocalPositionOnPlane(Matrix4x4 planeMatrix, Vector3 globalPoint)
        {
            // The result keeps its local Z. It is the point expressed in plane coordinates, not
            // projected onto the plane.
            return planeMatrix.inverse.MultiplyPoint3x4(globalPoint);
        }
        
        /// <summary>
        /// Tests whether three points form a straight line within a specified precision threshold.
        /// Calculates the distance of the test point from the line segment defined by two reference points.
        /// </summary>
        /// <param name="point0">Start point of the reference line segment</param>
        /// <param name="point1">End point of the reference line segment</param>
        /// <param name="testPoint">The point to test for collinearity with the reference segment</param>
        /// <param name="precision">Maximum allowed distance threshold for considering points colinear (default: 0.0001f)</param>
        /// <returns>True if the test point lies within the precision tolerance of the line segment defined by point0 and point1, false otherwise</returns>
        public static bool ArePointsColinear(Vector3 point0, Vector3 point1, Vector3 testPoint, float precision = 0.0001f)
        {
            float distance = Math3d.DistanceLineSegmentPoint(point0, point1, testPoint);
            
            // A NaN distance is reported as not collinear.
            if (float.IsNaN(distance))
            {
                return false;
            }
            
            // The comparison is strict, so a distance equal to precision counts as not collinear.
            return distance < precision ? true : false;
        }
        
        /// <summary>
        /// Returns the planar surface perpendicular vector of a 2D vector.
        /// </summary>
        /// <param name="p1">The first point of the surface segment</param>
        /// <param name="p2">The second point of the surface segment</param>
        /// <returns>The normalized vector perpendicular to the segment</returns>
        public static Vector2 GetSurfacePerpendicularVector(Vector2 p1, Vector2 p2)
        {
            // Equal points give a zero vector, and the result is then zero as well.
            var surfaceVector = ( p1 - p2).normalized;
            // (x, y) becomes (y, -x), a 90-degree clockwise rotation. For p1 - p2 = (1,0) the
            // result is (0,-1).
            return new Vector2(surfaceVector.y, -surfaceVector.x).normalized;
        }
    }
}
