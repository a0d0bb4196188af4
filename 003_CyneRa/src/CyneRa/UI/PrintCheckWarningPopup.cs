/*
 * Shows a warning about the current print-check result and lets the user request the print anyway.
 * Awake wires the three buttons, then picks the header colour and the localized header and body
 * from the score of PrintCheckFSM.Instance.LastResult. It then swaps both fonts for the assets
 * FontManager returns for the originals. Only the request button calls RequestPrint before hiding;
 * fix and exit just hide. OnDestroy strips the listeners again.
 */
using CyneRa.Legacy;
using CyneRa.PrintCheck;
using SmartLocalization;
using SmartLocalization.Editor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class PrintCheckWarningPopup : UIPopupExtension
    {
        [Header("Components")]
        [SerializeField] private TextMeshProUGUI _headerText;
        [SerializeField] private TextMeshProUGUI _bodyText;
        [SerializeField] private Button _requestBtn;
        [SerializeField] private Button _fixBtn;
        [SerializeField] private Button _exitBtn;

        /// <summary>
        /// The fonts assigned to the two texts, read once and used as the keys for the FontManager
        /// lookups.
        /// </summary>
        private TMP_FontAsset originalTitleFont;
        private TMP_FontAsset originalBodyFont; 
        
        public override void Awake()
        {
            base.Awake();
            InitListeners(true);
            InitTextComponents();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            InitListeners(false);
        }

        private void InitTextComponents()
        {
            originalTitleFont = _headerText.font;
            originalBodyFont = _bodyText.font;
            
            // The score is read only here, during Awake, so this class never refreshes the text
            // afterwards.
            var currentScore = PrintCheckFSM.Instance.GetCurrentPrintScore(PrintCheckFSM.Instance.LastResult);
            var lm = LanguageManager.Instance;
            
            // Scores of 60 and above get the yellow header and 0 to 59 the red one, both with the
            // slot-warning body. Any negative score is treated as an unchecked print. For example,
            // 75 gives yellow, 40 gives red, and -1 gives yellow with the not-checked body.
            if (currentScore >= 60)
            {
                _headerText.color = Colours.Instance.sunny;
                SetHeaderAndBodyLocalizedValues(lm.GetTextValue("PrintCheckYellow"), lm.GetTextValue("PopupPrintSlotWarningBody"));
            }            
            else if (currentScore >= 0)
            {
                _headerText.color = Colours.Instance.warmRed;
                SetHeaderAndBodyLocalizedValues(lm.GetTextValue("PrintCheckRed"), lm.GetTextValue("PopupPrintSlotWarningBody"));
            }            
            else
            {
                // Special yellow for when a print hasn't been checked
                _headerText.color = Colours.Instance.sunny; 
                SetHeaderAndBodyLocalizedValues(lm.GetTextValue("PrintCheckYellow"), lm.GetTextValue("PopupPrintSlotNotChecked"));
            }
            
            // The originals were captured before this replacement, so the lookups use the prefab's
            // own assets rather than already-swapped ones.
            var tmp_font_title = FontManager.instance.GetFontAsset(originalTitleFont);
            var tmp_font_body = FontManager.instance.GetFontAsset(originalBodyFont);
            
            _headerText.font = tmp_font_title;
            _bodyText.font = tmp_font_body;
        }

        private void InitListeners(bool isAdd)
        {
            // Clearing first means repeated calls with true never stack duplicate handlers, and a
            // call with false leaves every button with none.
            _requestBtn.onClick.RemoveAllListeners();
            _fixBtn.onClick.RemoveAllListeners();
            _exitBtn.onClick.RemoveAllListeners();
            
            if (isAdd)
            {
                _requestBtn.onClick.AddListener(() =>
                {
                    // This is the only button that starts the print; the other two just close the
                    // popup.
                    PrintCheckFSM.Instance.RequestPrint();
                    Hide();
                });
                
                _fixBtn.onClick.AddListener(() =>
                {
                    Hide();
                });
                
                _exitBtn.onClick.AddListener(() =>
                {
                    Hide();
                });
            }
        }

        private void SetHeaderAndBodyLocalizedValues(string localizedHeader, string localizedBody)
        {
            // Both text objects must carry a LocalisedTextExtension. The strings passed in are
            // already localized by LanguageManager.
            var headerComp = _headerText.GetComponent<LocalisedTextExtension>();
            var bodyComp = _bodyText.GetComponent<LocalisedTextExtension>();
            
            headerComp.SetLocalisedText(localizedHeader);
            bodyComp.SetLocalisedText(localizedBody);
        }
    }
}
