/*
 * Moves this object to parentRoot's world position and rotation. Then, for each direct child of
 * parentRoot, it copies that pose onto this object's direct child of the same name.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class HeirarchyCopyPlacement : MonoBehaviour
    {
        public Transform parentRoot;

        [ExecuteAlways]
        [ContextMenu("PlaceChildren")]
        public void PlaceChildren()
        {
            transform.position = parentRoot.position;
            transform.rotation = parentRoot.rotation;
            for (int i = 0; i < parentRoot.childCount; i++)
            {
                Transform parentRootChild = parentRoot.GetChild(i);

                // Find with a plain name searches only direct children, so children of parentRoot
                // with no same-named match here are skipped.
                Transform currentChild = transform.Find(parentRootChild.name);
                if (currentChild)
                {
                    currentChild.transform.position = parentRootChild.position;
                    currentChild.transform.rotation = parentRootChild.rotation;
                }
            }
        }
    }
}
