/*
 * Makes the assigned LookAt face the hero while an object tagged Hero is inside this trigger.
 * Entering turns looking on, each stay updates the target to the hero's position, and exiting
 * turns looking off. Nothing happens while lookat is unset.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class LookAtMeCollider : MonoBehaviour
    {
        public LookAt lookat;


        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }


        void OnTriggerStay(Collider other)
        {
            if (lookat != null && other.tag == "Hero")
            {
                lookat.looking = true;
                // Refreshed on each stay, so the gaze follows the hero as it moves.
                lookat.lookAtTargetPosition = other.gameObject.transform.position;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (lookat != null && other.tag == "Hero")
            {
                lookat.looking = true;
            }
        }


        void OnTriggerExit(Collider other)
        {
            if (lookat != null && other.tag == "Hero")
            {
                lookat.looking = false;
            }
        }

    }
}
