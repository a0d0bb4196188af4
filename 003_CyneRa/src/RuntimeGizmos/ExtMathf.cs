/*
 * Small float helpers; SafeDivide returns 0 instead of dividing by zero, so SafeDivide(4, 0) is 0.
 */
namespace RuntimeGizmos
{
    public static class ExtMathf
    {
        public static float Squared(this float value)
        {
            return value * value;
        }

        public static float SafeDivide(float value, float divider)
        {
            if (divider == 0) return 0;
            return value / divider;
        }
    }
}
