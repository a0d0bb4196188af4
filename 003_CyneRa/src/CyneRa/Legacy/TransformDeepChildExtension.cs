/*
 * Adds a Transform extension that finds a descendant by name. At each level it first tries a
 * direct Find, then searches the children depth-first in order, and it returns the first hit or
 * null.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public static class TransformDeepChildExtension
    {
        public static Transform FindDeepChild(this Transform aParent, string aName)
        {
            Transform result = aParent.Find(aName);
            if (result != null)
                return result;
            foreach (Transform child in aParent)
            {
                result = child.FindDeepChild(aName);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
