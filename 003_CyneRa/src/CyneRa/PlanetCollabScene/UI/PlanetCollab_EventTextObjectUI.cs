/*
 * Renders one feed line as TextMeshPro rich text, wrapping sender and action in their own colour
 * tags.
 */
using TMPro;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_EventTextObjectUI : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private TextMeshProUGUI _textMesh;


        /// <summary>
        /// `ToHtmlStringRGBA` includes alpha, so red gives `#FF0000FF`. A colour with zero alpha
        /// makes its part invisible.
        /// </summary>
        public void SetData(string eventSender, Color senderColor, string actionText, Color actionTextColor)
        {
            string senderHex = "#" + ColorUtility.ToHtmlStringRGBA(senderColor);
            string actionTextHex = "#" + ColorUtility.ToHtmlStringRGBA(actionTextColor);

            _textMesh.text = $"<color={senderHex}>{eventSender}</color> " + $"<color={actionTextHex}>{actionText}</color>";
        }
    }
}
