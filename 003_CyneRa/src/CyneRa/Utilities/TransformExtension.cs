using UnityEngine;

namespace CyneRa.Utilities
{
    public static class TransformExtension
    {
        /// <summary>The names from the root down to this transform, joined by '/'.</summary>
        public static string GetPathInHierarchy(this Transform transform)
        {
            if (transform == null)
            {
                return string.Empty;
            }
            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }
            return path;
        }
    }
}
