using UnityEngine;

namespace MCut_Dotnet
{
    /// <summary>
    /// Vector arithmetic for the ray/triangle test, with the products summed in double precision.
    /// </summary>
    public static class VectorMathHelper
    {
        public static void Sub(ref Vector3 result, Vector3 a, Vector3 b)
        {
            result = new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static void Cross(ref Vector3 result, Vector3 a, Vector3 b)
        {
            result = new Vector3(
                (float)((double)a.y * b.z - (double)a.z * b.y),
                (float)((double)a.z * b.x - (double)a.x * b.z),
                (float)((double)a.x * b.y - (double)a.y * b.x));
        }

        public static double Dot(Vector3 a, Vector3 b)
        {
            return (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z;
        }
    }
}
