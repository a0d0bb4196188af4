/*
 * Collects an optional email address for a report. ShowEmailInput activates the screen and fills
 * its labels from localization keys. The OK handler checks the address format, stores the address
 * on ReportPopup, hides the screen and asks ReportPopup to send the report.
 */
using UnityEngine;
using Obvious.Soap;
using SmartLocalization;
using CyneRa.Utilities;
using CyneRa.Common.ExternalLink;

namespace CyneRa.Legacy
{
    public class ReportEmailInputScreen : MonoBehaviour
    {
        public UILabel title;
        public UILabel message;
        public UILabel textFieldLabel;
        public UILabel parentsMessage;

        public UIInput emailInput;
        public UISprite emailInputBorder;
        public GameObject emailIncorrectLabel;

        void Awake()
        {

        }
        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// All four string parameters are localization keys, not display text. Only the message is
        /// wrapped for Arabic, using the label's width and Arabic font size.
        /// </summary>
        public void ShowEmailInput(string title, string message, 
        string textFieldLabel, string parentsMessage)
        {
            if(!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            LanguageManager languageManager = LanguageManager.Instance;
            this.title.text = languageManager.GetTextValue(title);
            this.textFieldLabel.text = languageManager.GetTextValue(textFieldLabel);
            this.parentsMessage.text = languageManager.GetTextValue(parentsMessage);

            string localisedText = languageManager.GetTextValue(message);

            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
                localisedText = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(localisedText, this.message.width, this.message.font, this.message.ArabicFontSize);
            }

            this.message.text = localisedText;
        }

        /// <summary>
        /// An empty address passes and is sent as it is. A non-empty address that fails the format
        /// check marks the border and shows the error label, and the screen stays open without
        /// sending.
        /// </summary>
        public void OnOkButtonClick()
        {
            string email = emailInput.value;

            // Check parent email format
            if(!string.IsNullOrEmpty(email) && 
            !InputUtilities.IsEmailCorrect(email))
            {
                Color borderColor;
                // The border colour changes only if the hex string parses.
                if(ColorUtility.TryParseHtmlString("#F27B7D", out borderColor))
                {
                    emailInputBorder.color = borderColor;
                }

                if(!emailIncorrectLabel.activeSelf)
                {
                    emailIncorrectLabel.SetActive(true);
                }
                
                return;
            }

            // Stored before the screen is hidden and before SendReport is called.
            ReportPopup.Instance.emailAddress = email;

            if(gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            // Send the report off through the popup
            ReportPopup.Instance.SendReport();
        }

        public void OnMoreInfoButtonClick()
        {
            // Show the player privacy policy
            ExternalLink.OpenLegalPrivacyLink();
        }
    }
}
