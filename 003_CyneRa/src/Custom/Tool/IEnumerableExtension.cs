using System.Collections.Generic;

namespace Custom.Tool
{
    /// <summary>
    /// Sequence helpers called by name (not as extension methods, so they never compete with LINQ's).
    /// </summary>
    public static class IEnumerableExtension
    {
        public static List<T> ToList<T>(IEnumerable<T> source)
        {
            return source == null ? new List<T>() : new List<T>(source);
        }
    }
}
