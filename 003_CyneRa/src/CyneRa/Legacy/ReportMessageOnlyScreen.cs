/*
 * Works like the icon report screen but has no icons. It logs the report event, shows the
 * localized title, message and suggestion, and the OK button hides the screen and closes the
 * report popup.
 */
using UnityEngine;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public class ReportMessageOnlyScreen : MonoBehaviour
    {
        public UILabel title;
        public UILabel message;
        public UILabel suggestion;

        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// The keys are looked up as given. The analytics event uses the message key, with ":" and
        /// the asset id added only when the id is non-empty, for example "Report:Spam" when there
        /// is no id.
        /// </summary>
        public void ShowMessageOnly(string title, string message, string suggestion, string assetID)
        {
            AnalyticsManager.Instance.LogEvent("Report:" + message + (string.IsNullOrEmpty(assetID) ? "" : ":" + assetID));
            SocialManager.Instance.HitFunnelEvent("Report:" + message, assetID);

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            LanguageManager languageManager = LanguageManager.Instance;
            this.title.text = languageManager.GetTextValue(title);
            this.message.text = languageManager.GetTextValue(message);
            this.suggestion.text = languageManager.GetTextValue(suggestion);
        }

        public void OnOkButtonClick()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            ReportPopup.Instance.CloseReportPopup();
        }
    }
}
