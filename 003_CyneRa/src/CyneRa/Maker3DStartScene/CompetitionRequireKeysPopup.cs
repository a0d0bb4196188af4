using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Competition popup — "A Judge is Required!". A link in the body text is clickable;
    /// tapping it closes this popup and opens the KeysToSuccessPopup.
    /// </summary>
    public class CompetitionRequireKeysPopup : UIPopupExtension, IPointerClickHandler
    {
        [Header("Text")]
        [Tooltip("Body text containing the tappable 'Keys to Success' link; must be a raycast target for link taps.")]
        [SerializeField] private TextMeshProUGUI _bodyText;

        [Header("Buttons")]
        [Tooltip("Dismisses the popup.")]
        [SerializeField] private Button _closeButton;
        [Tooltip("The green tick; dismisses the popup.")]
        [SerializeField] private Button _tickButton;

        /// <summary>
        /// Turns on the invisible blocker, which Close turns off; listeners are added on every
        /// SetData call.
        /// </summary>
        public override void SetData(object dataObj)
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            if (_closeButton != null) _closeButton.onClick.AddListener(Close);
            if (_tickButton != null) _tickButton.onClick.AddListener(Close);
        }

        // Tapping a link in the body text opens the Keys to Success popup.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_bodyText == null) return;
            // Any link in the body counts; a tap outside a link gives a negative index and is
            // ignored.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(_bodyText, eventData.position, eventData.pressEventCamera);
            if (linkIndex < 0) return;
            // Closes first so the blocker is released before the next popup turns its own on.
            Close();
            Custom.Tool.PopupGenerator.ShowViewPopup("KeysToSuccessPopup");
        }

        private void Close()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
        }
    }
}
