/*
 * Adds predicate-based removal and existence checks to ObservableCollection<T> and
 * ObservedList<T>, and declares serializable list types for int and DesignEditorState elements.
 */
using CyneRa.Legacy;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyneRa.Utilities
{
    [System.Serializable]
    public class ObservedIntList : ObservedList<int>
    {
    }

    [System.Serializable]
    public class ObservedDesignEditorStateList : ObservedList<DesignEditorState>
    {
    }

    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Matches are copied to a list first, because removing from an ObservableCollection while
        /// enumerating it throws.
        /// </summary>
        public static int RemoveAll<T>(this ObservableCollection<T> coll, System.Func<T, bool> condition)
        {
            var toRemove = coll.Where(condition).ToList();

            foreach (T item in toRemove)
            {
                coll.Remove(item);
            }

            // Returns the number of matches found, so three matching items return 3.
            return toRemove.Count;
        }

        /// <summary>
        /// True if any element matches; an empty collection gives false.
        /// </summary>
        public static bool Exists<T>(this ObservableCollection<T> coll, System.Func<T, bool> condition)
        {
            var toCheck = coll.Where(condition).ToList();

            return toCheck.Any();
        }

        public static bool Exists<T>(this ObservedList<T> coll, System.Func<T, bool> condition)
        {
            var toCheck = coll.Where(condition).ToList();

            return toCheck.Any();
        }

        /// <summary>
        /// Snapshot-then-remove as above, so removal never alters the sequence being filtered.
        /// </summary>
        public static int RemoveAll<T>(this ObservedList<T> coll, System.Func<T, bool> condition)
        {
            var toRemove = coll.Where(condition).ToList();

            foreach (T item in toRemove)
            {
                coll.Remove(item);
            }

            return toRemove.Count;
        }
    }
}
