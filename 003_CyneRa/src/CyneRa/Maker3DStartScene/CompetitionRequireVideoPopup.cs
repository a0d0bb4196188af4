using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Competition popup — "You Need to Add a Video to Your Work!". It's static, so no
    /// specific data is needed; the close X and the green tick both dismiss it.
    /// </summary>
    public class CompetitionRequireVideoPopup : UIPopupExtension
    {
        [Header("Buttons")]
        [Tooltip("Dismisses the popup.")]
        [SerializeField] private Button _closeButton;
        [Tooltip("The green tick; dismisses the popup.")]
        [SerializeField] private Button _tickButton;

        /// <summary>
        /// Turns on the invisible UI blocker; both buttons call Close, which turns it off and hides
        /// the popup.
        /// </summary>
        public override void SetData(object dataObj)
        {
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
