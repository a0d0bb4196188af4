/*
 * Holds a title text, a description text and a title bar image; it has no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy.OldPlanet
{
    public class StateButton : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI descriptionText;
        public Image titleBar;
    }
}
