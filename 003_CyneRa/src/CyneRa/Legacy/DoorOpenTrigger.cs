/*
 * Plays the door's open animation when an object tagged Hero enters this trigger and the close
 * animation when it leaves. The Animator is fetched from doorRoot once in Awake, so doorRoot must
 * carry one by then.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class DoorOpenTrigger : MonoBehaviour
    {
        public GameObject doorRoot;
        public string openAnimName, closeAnimName;

        Animator _anim;

        void Awake()
        {
            _anim = doorRoot.GetComponent<Animator>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Hero")
            {
                _anim.Play(openAnimName);
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.tag == "Hero")
            {
                _anim.Play(closeAnimName);
            }
        }
    }
}
