/*
 * Shows a report result screen with one of four icons. ShowMessageIcon logs the report to
 * analytics and the funnel, fills the labels from localization keys and turns on the icon for the
 * given type. The OK button hides the screen and closes the report popup.
 */
using UnityEngine;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public class ReportMessageIconScreen : MonoBehaviour
    {
        public UILabel title;
        public UILabel message;
        public UILabel suggestion;
        public GameObject iconLikeMind;
        public GameObject iconHard;
        public GameObject iconMissionStar;
        public GameObject iconBrokenHeart;

        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {

        }

        public void ShowMessageIcon(string title, string message, string suggestion, EnuMessageIconScreenType type, string assetID)
        {   
            // The event name is "Report:" plus the message key, with ":" and the asset id appended
            // only when an id is given. For example, message "Spam" with asset "42" gives
            // "Report:Spam:42", while the funnel event gets "Report:Spam" and the id separately.
            AnalyticsManager.Instance.LogEvent("Report:" + message + (string.IsNullOrEmpty(assetID) ? "" : ":" + assetID));
            SocialManager.Instance.HitFunnelEvent("Report:" + message, assetID);

            if(!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            LanguageManager languageManager = LanguageManager.Instance;
            this.title.text = languageManager.GetTextValue(title);
            this.message.text = languageManager.GetTextValue(message);
            this.suggestion.text = languageManager.GetTextValue(suggestion);
            
            // Icons from an earlier call are switched off first, so only the icon for this type is visible
            // if this object is reused.
            iconLikeMind.SetActive(false);
            iconHard.SetActive(false);
            iconMissionStar.SetActive(false);
            iconBrokenHeart.SetActive(false);
            // A type that no case matches leaves all four icons off.
            switch(type)
            {
                case EnuMessageIconScreenType.LikeMind:

                    if(!iconLikeMind.activeSelf)
                    {
                        iconLikeMind.SetActive(true);
                    }

                    break;
                case EnuMessageIconScreenType.Hard:
                    if(!iconHard.activeSelf)
                    {
                        iconHard.SetActive(true);
                    }
                    break;

                case EnuMessageIconScreenType.MissionStar:
                    if(!iconMissionStar.activeSelf)
                    {
                        iconMissionStar.SetActive(true);
                    }
                    break;

                case EnuMessageIconScreenType.BrokenHeart:

                    if(!iconBrokenHeart.activeSelf)
                    {
                        iconBrokenHeart.SetActive(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides this screen before asking ReportPopup to close the whole report popup.
        /// </summary>
        public void OnOkButtonClick()
        {
            if(gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            ReportPopup.Instance.CloseReportPopup();
        }
    }
}
