/*
 * Publishes the most recently awoken instance statically, with an avatar atlas material and
 * options-grid transform.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AvatarSelect : MonoBehaviour
    {
        public static AvatarSelect Instance;

        public Material avatarAtlasMaterial;

        public Transform optionsGrid;

        private void Awake()
        {
            Instance = this;
        }
    }
}
