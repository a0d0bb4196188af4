/*
 * Drives one entry in the news modal. SetData copies a NewsData into the labels, shows the play
 * marker only when a video URL exists, and starts a coroutine that downloads the image into a new
 * texture. OnClick then opens the video, in a popup for addresses containing .mp4 and externally
 * otherwise, or shows the long text in an info popup. The downloaded texture belongs to this
 * component and is destroyed when it is replaced or when the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Custom.Tool;
using SmartLocalization;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{

    public class NewsItem : MonoBehaviour
    {
        public int notificationId;
        public UILabel titleLabel;
        public UILabel messageLabel;
        public UILabel buttonLabel;
        public UITexture texture;
        public GameObject playSprite;
        public string linkUrl;
        private NewsData _newsData;
        private Texture2D _loadedTexture;

        private void OnDestroy()
        {
            if (_loadedTexture != null)
                Destroy(_loadedTexture);
        }

        public void OnClick()
        {
            // _newsData is assigned only in SetData, so this handler expects SetData to have run
            // before any click.
            if (!string.IsNullOrEmpty(_newsData.videoUrl))
            {
                if (_newsData.videoUrl.Contains(".mp4"))
                {
                    PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", _newsData.videoUrl);
                    return;
                }
                Application.OpenURL(_newsData.videoUrl);
                return;
            }
            PopupManager.Instance.ShowInfoPopup(
                _newsData.title,
                _newsData.textLong,
                LanguageManager.Instance.GetTextValue("ButtonOk"),
                null,
                "",
                PopupType.message,
                "",
                linkUrl);
        }

        public void SetData(NewsData newsData)
        {
            notificationId = newsData.id;
            titleLabel.text = newsData.title;
            messageLabel.text= newsData.textShort;
            SetPictureUrl(newsData.imageUrl);
            // The play marker follows the same test OnClick uses, so it is visible exactly when a
            // click opens a video.
            playSprite.SetActive(!string.IsNullOrEmpty(newsData.videoUrl));
            linkUrl = newsData.linkUrl;
            _newsData = newsData;
        }

        private void SetPictureUrl(string url)
        {
            StartCoroutine(SetTexture(url));
        }

        private IEnumerator SetTexture(string url)
        {
            var www = new WWW(url);
            yield return www;
            // On a failed download the texture already on the widget stays in place and nothing
            // new is allocated.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("News item image failed to load: " + www.error);
                www.Dispose();
                yield break;
            }
            // The 4x4 size is only a starting size, since LoadImageIntoTexture resizes the texture
            // to the downloaded image.
            var texture2d = new Texture2D(4, 4);
            www.LoadImageIntoTexture(texture2d);
            www.Dispose();
            texture2d.name = "News item "+url;
            // Destroying the previous texture before storing the new one keeps repeated SetData
            // calls from leaving textures behind.
            if (_loadedTexture != null)
                Destroy(_loadedTexture);
            _loadedTexture = texture2d;
            texture.mainTexture = texture2d;
        }

    }

}
