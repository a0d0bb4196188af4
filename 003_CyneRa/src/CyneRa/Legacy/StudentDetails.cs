/*
 * Holds one student's record and fills a card with it. SetDetails copies the fields from another
 * instance, shows the name, and either loads the default hero image or starts a picture download
 * through SocialManager while a loading indicator is visible.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CyneRa;

namespace CyneRa.Legacy
{
    public class StudentDetails : MonoBehaviour
    {
        // Public member variables
        public UILabel labelName;
        public UILabel labelClass;
        public UITexture heroTexture;
        public GameObject imageLoadingIndicator;

        public string userUID;
        public string userName;
        public string pictureUrl;
        public string level;
        public string numDesigns;
        public string className;

        public StudentDetails() {}

        public StudentDetails(string _userUID, string _userName, string _pictureUrl, string _level, string _numDesigns, string _className){ 
            userUID = _userUID;
            userName = _userName;
            pictureUrl = _pictureUrl;
            level = _level;
            numDesigns = _numDesigns;
            className = _className;
        }

        public void SetDetails(StudentDetails student)
        {
            userUID = student.userUID;
            userName = student.userName;

            // Only URLs containing "thumbnail/" are kept, with that segment removed:
            // "pics/thumbnail/a.png" becomes "pics/a.png". A null or other URL becomes empty and
            // falls back to the default picture.
            pictureUrl = student.pictureUrl != null && student.pictureUrl.Contains("thumbnail/") ?
                student.pictureUrl.Replace("thumbnail/", "") : string.Empty;

            numDesigns = student.numDesigns;
            level = student.level;
            className = student.className;

            labelName.text = userName;

            // Atlas references cannot be downloaded, so they use the default image too, and the
            // indicator is hidden.
            if (string.IsNullOrEmpty(pictureUrl) || pictureUrl.Contains("atlas://"))
            {
                imageLoadingIndicator.SetActive(false);
                heroTexture.mainTexture = Resources.Load("default_hero_pics/full") as Texture2D;
            }
            else
            {
                imageLoadingIndicator.SetActive(true);
                // The coroutine is started on SocialManager, so it is owned by that object and not
                // by this card.
                SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(pictureUrl, heroTexture, false, imageLoadingIndicator));
            }
        }
    }
}
