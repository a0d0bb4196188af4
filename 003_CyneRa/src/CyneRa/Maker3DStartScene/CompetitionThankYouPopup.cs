/*
 * Static thank-you dialog. SetData raises the invisible UI blocker and wires the close X and the
 * tick to Close, which lowers the blocker and hides the popup; the text fields are not written
 * here.
 */
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Competition popup — "Thank You!": a plain dialog with title/body text; the close X
    /// and the green tick both dismiss it.
    /// </summary>
    public class CompetitionThankYouPopup : UIPopupExtension
    {
        [Header("Text")]
        [Tooltip("Optional — the title/body copy normally lives statically in the prefab.")]
        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private TextMeshProUGUI _bodyText;

        [Header("Buttons")]
        [Tooltip("Dismisses the popup.")]
        [SerializeField] private Button _closeButton;
        [Tooltip("The green tick; dismisses the popup.")]
        [SerializeField] private Button _tickButton;

        public override void SetData(object dataObj)
        {
            // The blocker stays up until Close runs, and Close is the only place in this class
            // that drops it.
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            if (_closeButton != null) _closeButton.onClick.AddListener(Close);
            if (_tickButton != null) _tickButton.onClick.AddListener(Close);
        }

        private void Close()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
        }
    }
}
