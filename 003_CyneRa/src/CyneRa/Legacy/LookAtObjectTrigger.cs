/*
 * Makes the hero's own LookAt face target while the hero is inside this trigger. Entering sets
 * only the position. Each stay turns looking on and refreshes the position, so a moving target is
 * tracked. Exiting turns looking off. ReferenceManagerSplash.Instance.editorHero and target must
 * both be set.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class LookAtObjectTrigger : MonoBehaviour
    {
        public Transform target;

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Hero")
            {
                ReferenceManagerSplash.Instance.editorHero.lookAt.lookAtTargetPosition = target.position;
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (other.tag == "Hero")
            {
                ReferenceManagerSplash.Instance.editorHero.lookAt.looking = true;
                ReferenceManagerSplash.Instance.editorHero.lookAt.lookAtTargetPosition = target.position;

            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.tag == "Hero")
            {
                ReferenceManagerSplash.Instance.editorHero.lookAt.looking = false;
            }
        }

    }
}
