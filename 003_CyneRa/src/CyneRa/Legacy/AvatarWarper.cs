using UnityEngine;

namespace CyneRa.Legacy
{
    public class AvatarWarper : MonoBehaviour
    {
        public GameObject from;

        public GameObject to;

        private void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Hero")
            {
                var character = other.GetComponentInParent<MECharacter>();
                if (character != null)
                    return;
                // Only runs when the colliding object is tagged "Hero" and has no MECharacter
                // among its parents.
                IsoWorld.Instance.ChangeMap(from, to);
            }
        }
    }
}
