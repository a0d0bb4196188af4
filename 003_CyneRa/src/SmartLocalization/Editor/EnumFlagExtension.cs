using System;

namespace SmartLocalization.Editor
{
    /// <summary>
    /// Bit-flag helpers on enums: set, clear or test the bits of another enum's value (as
    /// TextAlignmentOptions, which holds HorizontalAlignmentOptions bits).
    /// </summary>
    public static class EnumFlagExtension
    {
        public static T Add<T>(this T value, Enum flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value) | Convert.ToInt64(flag));
        }

        public static T Remove<T>(this T value, Enum flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value) & ~Convert.ToInt64(flag));
        }

        public static bool Has<T>(this T value, Enum flag) where T : struct, Enum
        {
            long bits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & bits) == bits;
        }
    }
}
