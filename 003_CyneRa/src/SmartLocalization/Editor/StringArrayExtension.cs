using System;

namespace SmartLocalization.Editor
{
    public static class StringArrayExtension
    {
        /// <summary>
        /// The array without its empty (or null) entries, in order.
        /// </summary>
        public static string[] RemoveEmptyEntries(this string[] array)
        {
            return Array.FindAll(array, entry => !string.IsNullOrEmpty(entry));
        }
    }
}
