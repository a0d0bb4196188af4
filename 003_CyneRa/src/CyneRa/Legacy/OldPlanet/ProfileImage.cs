/*
 * Picks a profile picture source for a user. The signed-in user gets the local hero texture. Empty
 * URLs, URLs containing "atlas" and URLs of 40 characters or fewer get a bundled default. Other
 * URLs try a cached picture found by the uid parsed from the URL, and download through
 * SocialManager only when nothing is cached and the device is online. TextureReceived is the
 * download callback.
 */
using CyneRa.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy.OldPlanet
{
    public class ProfileImage : MonoBehaviour
    {
        public GameObject loadingIndicator;
        public Image avatarImage;

        public void Load(int userId, string authorPictureUrl)
        {
            if (userId == SocialManager.Instance.m_nUserID)
            {
                loadingIndicator.SetActive(false);
                if (UserSettings.Instance.heroTexture != null && UserSettings.Instance.heroTexture.mainTexture != null)
                {
                    avatarImage.sprite = UserSettings.Instance.heroTexture.mainTexture.TextureToSprite();
                }
                else
                {
                    avatarImage.sprite = null;
                }

                return;
            }

            // Length is checked as at most 40, so a 40-character URL uses the default and a
            // 41-character URL continues on.
            if (string.IsNullOrEmpty(authorPictureUrl) || authorPictureUrl.Contains("atlas") || authorPictureUrl.Length <= 40) 
            {
                loadingIndicator.SetActive(false);
                avatarImage.sprite = (Resources.Load("default_hero_pics/full") as Texture).TextureToSprite();
                return;
            }
            
            // The sprite is cleared first so that a null sprite afterwards means no cached picture
            // was found, which is what triggers the download.
            avatarImage.sprite = null;
            string uid = SocialManager.Instance.GetUIDFromURL(authorPictureUrl);
            if (uid != null)
            {
                Texture2D cached = SelectedGalleryItem.Instance.FindUserPicture(userId, uid);
                if (cached != null)
                {
                    avatarImage.sprite = cached.TextureToSprite();
                }
            }

            if (SocialManager.Instance.m_bIsConnectedToInternet && avatarImage.sprite == null)
            {
                SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(authorPictureUrl, null,
                    false, null, null, TextureReceived));
            }
            else
            {
                loadingIndicator.SetActive(false);
            }

          
        }

        /// <summary>
        /// Always hides the loading indicator. A null texture falls back to the "thumb" default,
        /// whereas Load's early fallback uses "full".
        /// </summary>
        public void TextureReceived(Texture tex)
        {
            loadingIndicator.SetActive(false);
            if (tex != null)
            {
                avatarImage.sprite = tex.TextureToSprite();
            }
            else
            {
                avatarImage.sprite = (Resources.Load("default_hero_pics/thumb") as Texture2D).TextureToSprite();
            }
        }
    }
}
