/*
 * Adds a GameObject extension that finds a descendant by exact name through the Transform
 * hierarchy.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public static class GameObjectChildExtension
    {
        /// <summary>
        /// The first descendant with the given name (children first, then deeper), or null.
        /// </summary>
        public static GameObject GetChildByName(this GameObject gameObject, string name)
        {
            Transform parent = gameObject.transform;
            for (int i = 0; i < parent.childCount; i++)
            {
                if (parent.GetChild(i).name == name)
                    return parent.GetChild(i).gameObject;
            }
            // Recursion into the children starts only after every direct child misses, and it goes
            // one child at a time. So a deep match under an early child beats a shallower one
            // under a later child.
            for (int i = 0; i < parent.childCount; i++)
            {
                GameObject found = parent.GetChild(i).gameObject.GetChildByName(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
