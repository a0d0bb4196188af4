/*
 * Shows a localized free-text step of the report wizard and gates its Next button on the typed
 * length: print-shop problems need at least eight characters, every other type at least one.
 * TextInputChange re-evaluates the text each time it is called and switches the button between its
 * armed and greyed states. On Next the text is stored in ReportPopup.textInput. Print-shop
 * problems are then emailed with device details and logs and the popup closes, while other types
 * continue through ReportPopup.ToNextScreen.
 */
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ReportTextInputScreen : MonoBehaviour
    {
        public UILabel title;
        public UILabel message;
        public UILabel textFieldLabel;

        public UIInput textInput;

        public UISprite buttonNextBg;
        public UISprite buttonNextIcon;
        public GameObject buttonNext;

        private Color nextInnerColor;
        private Color defaultColor;


        void Awake()
        {
        }
        void Start()
        {
            Color hex;
            // Each colour stays default(Color) if its string fails to parse.
            if (ColorUtility.TryParseHtmlString("#A5A9AB", out hex))
            {
                defaultColor = hex;
            }

            if (ColorUtility.TryParseHtmlString("#96C93D", out hex))
            {
                nextInnerColor = hex;
            }
        }
        /// <summary>
        /// Reactivates the screen and resolves the three keys; the input's current text and the
        /// Next button's state are left as they were.
        /// </summary>
        public void ShowTextInput(string title, string message, string textFieldLabel)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            LanguageManager _lm = LanguageManager.Instance;
            this.title.text = _lm.GetTextValue(title);
            this.message.text = _lm.GetTextValue(message);
            this.textFieldLabel.text = _lm.GetTextValue(textFieldLabel);
        }

        public void TextInputChange()
        {
            // For example, a six-character entry keeps Next grey for a print-shop problem but arms
            // it for any other type, and an empty value disarms it for all types.
            if((ReportPopup.Instance.type == EnuReportPopupType.ReportPrintShopProblem && textInput.value.Length >= 8)
                || (ReportPopup.Instance.type != EnuReportPopupType.ReportPrintShopProblem && textInput.value.Length > 0))
            {
                if (!buttonNext.GetComponent<UIButton>().enabled)
                {
                    buttonNext.GetComponent<UIButton>().enabled = true;
                }
                if (!buttonNext.GetComponent<UIButtonScale>().enabled)
                {
                    buttonNext.GetComponent<UIButtonScale>().enabled = true;
                }

                buttonNextBg.color = nextInnerColor;
                buttonNextIcon.spriteName = "MAK_Login Icons_Next 96x96";
                buttonNextIcon.SetDimensions(54, 54);
            }
            else
            {
                // The greyed state matches ReportOptionsScreen.ResetScreen: click and scale
                // behaviours off, grey sprite at 64×64.
                UIButton button = buttonNext.GetComponent<UIButton>();
                if (button.enabled)
                {
                    button.enabled = false;
                }
                UIButtonScale buttonScipt = buttonNext.GetComponent<UIButtonScale>();
                if (buttonScipt.enabled)
                {
                    buttonScipt.enabled = false;
                }
                buttonNextBg.color = defaultColor;
                buttonNextIcon.spriteName = "MAK_Challenges_Next 88px grey";
                buttonNextIcon.SetDimensions(64, 64);
            }
        }
        public void OnNextButtonClick()
        {
            // The text is stored before anything else so that both branches below see the final
            // text.
            ReportPopup.Instance.textInput = textInput.value;

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            // Print-shop problems finish here. The subject joins the asset id and the text with "
            // - ", the body describes the device from SystemInfo and Application.platform, and log
            // output is attached. A confirmation popup is then shown and the report popup
            // destroyed, so ToNextScreen is not reached.
            if (ReportPopup.Instance.type == EnuReportPopupType.ReportPrintShopProblem)
            {
                string logs = SocialManager.Instance.GetOutputLogData();
                string userInfo = "Device type: " + SystemInfo.deviceType.ToString() + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel.ToString() + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform.ToString();
                SocialManager.Instance.EmailUserQuestion(ReportPopup.Instance.assetID + " - " + textInput.value, userInfo, logs, false, null, null, true);
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ReportEmailInputTitle"), LanguageManager.Instance.GetTextValue("ReportPrintShopFeedback"), "", null, "", PopupType.message, "", "", false);
                ReportPopup.Instance.CloseReportPopup();
                return;
            }
            // Other types advance without writing screenFlow, so ToNextScreen branches on whatever
            // entry is already at the current index.
            ReportPopup.Instance.ToNextScreen();
        }
    }
}
