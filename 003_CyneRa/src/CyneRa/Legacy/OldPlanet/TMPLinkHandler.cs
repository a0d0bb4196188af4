/*
 * On a click, finds the TextMeshPro link under the mouse, tested with cam, and logs that link's
 * text and id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.Legacy.OldPlanet
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMPLinkHandler : MonoBehaviour, IPointerClickHandler
    {
        public Camera cam;

        private TextMeshProUGUI _tmp;

        private void Awake()
        {
            _tmp = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            int index = TMP_TextUtilities.FindIntersectingLink(_tmp, Input.mousePosition, cam);
            // FindIntersectingLink returns -1 when no link is under the pointer.
            if (index != -1)
            {
                TMP_LinkInfo linkInfo = _tmp.textInfo.linkInfo[index];
                Debug.LogFormat("GetLinkText = {0}, GetLinkID = {1}", linkInfo.GetLinkText(), linkInfo.GetLinkID());
            }
        }
    }
}
