/*
 * A review popup showing a design's date line, its review text and its snapshot texture. SetData
 * takes one string and splits it into the date and the body. It raises the invisible UI blocker,
 * and the back and edit buttons lower it again.
 */
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyneRa.UI
{
    public class AIDesignReviewPopup : UIPopupExtension
    {
        [Header("Custom Components")]
        [SerializeField] private TextMeshProUGUI _bodyText;
        [SerializeField] private TextMeshProUGUI _dateText;
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _editButton;
        [SerializeField] private RawImage _snapshotImage;
        
        public override void SetData(object dataObj)
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);
            
            string stringData = dataObj as string;
            // The split is at the first '#'. Example: "A#B#C" gives the date "A" and the body
            // "B#C". With no '#', neither the texts nor the snapshot are changed.
            for (int i = 0; i < stringData.Length; i++)
            {
                if (stringData[i] == '#')
                {
                    _dateText.text = stringData.Substring(0, i);
                    _bodyText.text = stringData.Substring(i + 1);
                    _snapshotImage.texture = DesignManager.Instance.selectedDesign.snapshotTexture;
                    break;
                }
            }
            
            // Edit opens the selected gallery item's design and then lowers the blocker. Back only
            // lowers it.
            _editButton.onClick.AddListener(() => SelectedGalleryItem.Instance.OpenDesign());
            _editButton.onClick.AddListener(() => ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false));
            _backButton.onClick.AddListener(() => ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false));
        }
    }
}
