/*
 * Shows one user's name, optionally prefixed with '@', and their hero picture. SetUser looks up a
 * missing id or picture URL from SocialManager's user list. SetHeroPic then uses the local hero
 * texture for the current user, a default resource when there is no usable URL, a picture found by
 * SelectedGalleryItem, or a download.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AtUserButton : MonoBehaviour
    {
        public UILabel label;

        public UITexture texture;

        public GameObject textureLoading;

        public GameObject selected;

        public UIButton button;

        public bool includeAt = true;

        public GameObject done;

        public int userId;

        private void Start()
        {
            // The loading spinner makes one full turn every seven seconds and loops forever.
            iTween.RotateBy(textureLoading, iTween.Hash("z", -1f, "time", 7f, "easetype", "linear", "looptype", "loop"));
        }

        public void SetUser(string username, int userId = -1, string picUrl = "")
        {
            label.text = (includeAt ? "@" : "") + username;
            // An empty picUrl or a userId of -1 means the value is looked up by username.
            string heroUrl = ((picUrl == "") ? SocialManager.Instance.userList.GetHeroUrlForUsername(username) : picUrl);
            this.userId = ((userId == -1) ? SocialManager.Instance.userList.GetUserIdForUsername(username) : userId);
            SetHeroPic(heroUrl, this.userId);
        }

        private void SetHeroPic(string heroUrl, int userId)
        {
            if (userId == SocialManager.Instance.m_nUserID)
            {
                textureLoading.SetActive(value: false);
                texture.mainTexture = UserSettings.Instance.heroTexture.mainTexture;
                return;
            }

            // A URL containing "atlas" is treated like no picture and shows the default hero
            // image.
            if (heroUrl == null || heroUrl == string.Empty || heroUrl.Contains("atlas"))
            {
                textureLoading.SetActive(value: false);
                texture.mainTexture = Resources.Load("default_hero_pics/full") as Texture2D;
                return;
            }

            texture.mainTexture = SelectedGalleryItem.Instance.FindUserPicture(userId);
            if (texture.mainTexture == null)
            {
                // The download runs on SocialManager, so its lifetime is tied to that object and
                // not to this button.
                SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(heroUrl, texture, isComment: false, textureLoading, null, null));
            }
            else
            {
                textureLoading.SetActive(value: false);
            }
        }
    }
}
