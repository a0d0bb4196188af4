/*
 * Shows one comment in a recycled list row. SetData writes the name, relative time and text and
 * keeps the data for SetImage, which loads the author's picture; Clear empties the row.
 */
using System.Collections;
using System.Collections.Generic;
using CyneRa.Extensions;
using CyneRa.UI;
using UnityEngine;

namespace CyneRa.Legacy {
    public class CommentDisplay : WrapObject {
        public UILabel usernameLabel;
        public UILabel createdAtLabel;
        public UILabel commentLabel;
        public UITexture authorTexture;
        public GameObject authorLoading;
        public CommentSummary commentSummary;
        public UISprite likeButtonSprite, dislikeButtonSprite;

        private Comment.CommentData _commentData;

        public override void SetData(ISearchable iSearchable) {
            Comment.CommentData commentData = iSearchable as Comment.CommentData;
            _commentData = commentData;
            usernameLabel.text = commentData.username;
            createdAtLabel.text = DesignManager.Instance.GetRelativeTimespan(commentData.date);
            commentLabel.text = commentData.text;
            // The summary is shown only for top-level comments, those with parentId 0.
            commentSummary.gameObject.SetActive((_commentData.parentId == 0));

        }

        public override void Clear() {
            if (PerfManager.Instance != null) {
                // The author texture is destroyed only on a low-memory device, or when
                // IsInLowMemoryState reports true for the given threshold; otherwise only the
                // reference is dropped.
                if (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState(15728640L)) {
                    Destroy(authorTexture.mainTexture);
                }
            }

            authorTexture.mainTexture = null;
            usernameLabel.text = string.Empty;
            createdAtLabel.text = string.Empty;
            commentLabel.text = string.Empty;
            authorLoading.SetActive(false);
            _commentData = null;
        }

        public override IEnumerator SetImage(ISearchable iSearchable) {
            // The download runs as a coroutine on SocialManager and reads _commentData, so SetData
            // must come first.
            yield return SocialManager.Instance.StartCoroutine(SocialManager.Instance.GetUserPicture(_commentData.userPictureUrl, authorTexture, true, authorLoading));
        }
    }
}
