/*
 * Relays pointer clicks on this object to the Rocketship passed to Initialise, calling its
 * DesignClicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.Legacy
{
    internal class RocketshipDesignClickTarget : MonoBehaviour, IPointerClickHandler
    {
        private Rocketship rocketship;

        public void Initialise(Rocketship owner)
        {
            rocketship = owner;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Until Initialise runs, the field stays null, so clicks are ignored.
            if (rocketship != null)
            {
                rocketship.DesignClicked();
            }
        }
    }
}
