using UnityEngine;

namespace RuntimeGizmos
{
    public static class Geometry
    {
        /// <summary>
        /// Where the line through linePoint along lineVec meets the plane; Vector3.zero when the
        /// line runs parallel to the plane.
        /// </summary>
        public static Vector3 LinePlaneIntersect(Vector3 linePoint, Vector3 lineVec, Vector3 planePoint, Vector3 planeNormal)
        {
            float denominator = Vector3.Dot(lineVec, planeNormal);
            if (Mathf.Abs(denominator) < 0.0000001f)
            {
                return Vector3.zero;
            }
            float distance = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
            return linePoint + lineVec * distance;
        }
    }
}
