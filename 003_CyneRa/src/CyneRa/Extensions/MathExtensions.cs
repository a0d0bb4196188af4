/*
 * Offers float sign comparison, where zero counts as non-negative, and a quaternion closeness test
 * based on the absolute dot product.
 */
using UnityEngine;

namespace CyneRa.Extensions
{
    public static class MathExtensions
    {
        public static bool IsSameSign(this float value, float other)
        {
            // Zero is grouped with the positives, so IsSameSign(0, 5) is true and IsSameSign(0,
            // -5) is false.
            return ((value >= 0) && (other >= 0)) || ((value < 0) && (other < 0));
        }
        
        public static bool IsSimilar(this Quaternion q1, Quaternion q2,float epsilon = 0.01f)
        {
            // The absolute value makes q and -q, which describe the same rotation, match. A dot
            // product of 0.995 passes with the default epsilon, since 0.995 is at least 0.99.
            if (Mathf.Abs(Quaternion.Dot(q1, q2)) >= (1 - epsilon))
            {
                return true;
            }

            return false;
        }
    }
}
