using UnityEngine;

namespace RuntimeGizmos
{
    public static class ExtVector3
    {
        /// <summary>
        /// Calculates the magnitude of a vector in a given direction.
        /// </summary>
        /// <param name="vector">Vector to check</param>
        /// <param name="direction">Direction to project on. The direction vector must be normalized, otherwise the result will also contain the magnitude of the direction vector</param>
        /// <param name="normalizeParameters">Normalizes the direction vector so that the result will represent the magnitude of the projection of vector on the direction vector</param>
        public static float MagnitudeInDirection(this Vector3 vector, Vector3 direction, bool normalizeParameters = true)
        {
            // direction is a copy, so normalising doesn't change the caller's vector. A zero
            // direction gives 0. E.g. vector (3,4,0) on direction (0,2,0) gives 4, or 8 without
            // normalising.
            if (normalizeParameters)
                direction.Normalize();

            return Vector3.Dot(vector, direction);
        }

        /// <summary>
        /// Returns the absolute value of this vector
        /// </summary>
        public static Vector3 Abs(this Vector3 vector)
        {
            return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
        }

        /// <summary>
        /// Returns whether the two directions are parallel, within the given precision
        /// </summary>
        public static bool IsParallel(Vector3 direction, Vector3 otherDirection, float precision = 0.0001f)
        {
            // The squared cross length is (|a||b|·sinθ)², so the threshold depends on vector
            // lengths. For unit vectors 0.0001 means an angle under about 0.57°. A zero vector
            // counts as parallel to anything.
            return Vector3.Cross(direction, otherDirection).sqrMagnitude < precision;
        }

        /// <summary>
        /// Returns whether the direction looks in the same direction as otherDirection. Directions are considered not parallel if this angle is greater than 90°
        /// </summary>
        public static bool IsInDirection(Vector3 direction, Vector3 otherDirection)
        {
            // Perpendicular directions and zero vectors give a dot of 0 and count as not in
            // direction.
            return Vector3.Dot(direction, otherDirection) > 0f;
        }
    }
}
