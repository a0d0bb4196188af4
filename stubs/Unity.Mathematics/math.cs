// Stand-in for Unity.Mathematics.math (Unity.Mathematics package): the static math functions the scripts call.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159265358979323846264338327950288f;
        public const float EPSILON = 1.1920928955078125e-7f;
        public const float FLT_MIN_NORMAL = 1.175494351e-38f;

        public static int min(int x, int y) => x < y ? x : y;
        public static float min(float x, float y) => float.IsNaN(y) || x < y ? x : y;
        public static double min(double x, double y) => double.IsNaN(y) || x < y ? x : y;
        public static float3 min(float3 x, float3 y) => new float3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));
        public static int max(int x, int y) => x > y ? x : y;
        public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
        public static double max(double x, double y) => double.IsNaN(y) || x > y ? x : y;
        public static float3 max(float3 x, float3 y) => new float3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));

        public static int clamp(int valueToClamp, int lowerBound, int upperBound) => max(lowerBound, min(upperBound, valueToClamp));
        public static float clamp(float valueToClamp, float lowerBound, float upperBound) => max(lowerBound, min(upperBound, valueToClamp));

        /// <summary>
        /// For int.MinValue this stub throws an OverflowException from Math.Abs, unlike
        /// Unity.Mathematics, whose abs gives int.MinValue back.
        /// </summary>
        public static int abs(int x) => Math.Abs(x);
        public static float abs(float x) => Math.Abs(x);
        public static double abs(double x) => Math.Abs(x);

        // Rounds half to even, as the package does.
        public static float round(float x) => (float)Math.Round(x);
        public static float floor(float x) => (float)Math.Floor(x);
        public static float ceil(float x) => (float)Math.Ceiling(x);
        public static double ceil(double x) => Math.Ceiling(x);
        public static float sqrt(float x) => (float)Math.Sqrt(x);
        public static double sqrt(double x) => Math.Sqrt(x);
        public static float rsqrt(float x) => 1f / (float)Math.Sqrt(x);
        public static float pow(float x, float y) => (float)Math.Pow(x, y);
        public static float sin(float x) => (float)Math.Sin(x);
        public static float cos(float x) => (float)Math.Cos(x);

        // Unclamped: start + t * (end - start).
        public static float lerp(float start, float end, float t) => start + t * (end - start);

        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float3 cross(float3 x, float3 y) => new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float3 x) => (float)Math.Sqrt(dot(x, x));
        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;
        // The default value when x is too short to normalize.
        public static float3 normalizesafe(float3 x, float3 defaultvalue = new float3())
        {
            float len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }
        public static float cmax(float3 x) => max(max(x.x, x.y), x.z);

        public static bool any(bool3 x) => x.x || x.y || x.z;

        public static int asint(float x) => BitConverter.SingleToInt32Bits(x);

        // Matrix times column vector.
        public static float4 mul(float4x4 a, float4 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;
    }
}
