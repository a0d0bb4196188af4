/*
 * Destroys one assigned GameObject whenever DestroyTarget is called.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class DestroyObject : MonoBehaviour
    {
        public GameObject target;

        public void DestroyTarget()
        {
            // Unity removes the object after the current frame's update, not immediately.
            Destroy(target);
        }
    }

}
