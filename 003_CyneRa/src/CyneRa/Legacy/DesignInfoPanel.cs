/*
 * Fills a design's detail panel from one DesignInfo. SetData writes the title, author credit,
 * date, description, counters, like icon and price marks in one pass, using localized strings and
 * right-to-left handling for Arabic text. It also keeps the DesignInfo so that LikeButtonPressed
 * can act on it later, which means SetData must run before the like button is used.
 */
using System;

using ArabicSupport;
using UnityEngine;
using UnityEngine.UI;
using CyneRa.Legacy;
using CyneRa.Legacy.OldPlanet;
using TMPro;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public class DesignInfoPanel : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI descriptionText;

        public ProfileImage profileImage;
        public TextMeshProUGUI authorText;
        public TextMeshProUGUI createdAtText;
        public TextMeshProUGUI tokenText;

        public TextMeshProUGUI likesText;
        public Image likeButtonIcon;
        public Sprite isLikedSprite;
        public Sprite isNotLikedSprite;

        public TextMeshProUGUI viewsText;
        public GameObject isPrivateMark;

        public GameObject[] commentObjects;
        public TextMeshProUGUI commentsText;
        public GameObject commentsDisabledMark;

        public GameObject notForSaleMark;
        public TextMeshProUGUI costText;

        private DesignInfo _designInfo;

        /// <summary>
        /// The two localized strings are read up front because more than one author-credit branch
        /// below uses them.
        /// </summary>
        public void SetData(DesignInfo designInfo)
        {
            LanguageManager lm = LanguageManager.Instance;
            string madeBy = lm.GetTextValue("DetailsPanel1");
            string untitled = lm.GetTextValue("DetailsPanel31");

            // A title that is only whitespace trims to empty and shows the localized untitled text
            // instead. A title that is kept is passed through ArabicFixer only when it contains
            // Arabic characters.
            string title = designInfo.title.Trim();
            if (title == string.Empty)
            {
                title = untitled;
            }
            else if (ArabicFixer.HasArabicCharacters(title))
            {
                title = ArabicFixer.Fix(title, true);
            }
            
            titleText.text = title;

            profileImage.Load(designInfo.authorID, designInfo.authorPictureUrl);

            int challengeType = designInfo.challengeType;
            int sceneID = designInfo.linkedId;


            // A single author is credited when there is no base parent (ID 0), when the base
            // parent is the author, or when the design is linked to a scene (linkedId not -1) with
            // challengeType 0. In Arabic, the name comes before the made-by word. Each name is
            // wrapped in a link tag with an ID that separates the author from the base author.
            if (designInfo.baseParentAuthorID == 0 || designInfo.baseParentAuthorID == designInfo.authorID || 
                ((sceneID != -1) && (challengeType == 0)))
            {
                if (ArabicFixer.IsCurrentLanguageArabic)
                    authorText.text = "<link=viewAuthor><color=#F27B7D>" + designInfo.authorName + "</color></link> " + madeBy;
                else
                    authorText.text = madeBy + " <link=viewAuthor><color=#F27B7D>" + designInfo.authorName + "</color></link>";
            }
            else
            {
                if (ArabicFixer.IsCurrentLanguageArabic)
                    authorText.text = "<link=viewAuthor><color=#F27B7D>" + designInfo.authorName + "</color></link>, <link=viewBaseAuthor><color=#9E58A2>" + designInfo.baseParentAuthorName + "</color></link> " + madeBy;
                else
                    authorText.text = madeBy + " <link=viewBaseAuthor><color=#9E58A2>" + designInfo.baseParentAuthorName + "</color></link> and <link=viewAuthor><color=#F27B7D>" + designInfo.authorName + "</color></link>";
            }

            // The others link is added only when a base parent exists, is not the signed-in user,
            // and differs from the direct parent. The linked-scene, challengeType 0 case is
            // excluded here just as it is in the credit above.
            if (designInfo.baseParentAuthorID != 0 && designInfo.baseParentAuthorID != SocialManager.Instance.m_nUserID && designInfo.parentUID != designInfo.baseParentUID) // checking base parent ID here instead of name as could be null.
            {
                // campaign - only show others if not a campaign challenge or test
                if (!((sceneID != -1) && (challengeType == 0)))
                {
                    authorText.text += " <link=viewOthers><u>others</u></link>";
                }
            }

            createdAtText.text = DesignManager.Instance.GetRelativeTimespan(designInfo.creationDate);

            string designDescription = designInfo.description.Trim();
            if (string.IsNullOrEmpty(designDescription)) { designDescription = LanguageManager.Instance.GetTextValue("ShapeExplorerEmptyDescription"); }
            bool textIsRightAligned = false;
            // Arabic descriptions are fixed and aligned top-right, and all other descriptions are
            // aligned top-left. Both branches set the alignment because the panel can be refilled
            // with a different design.
            if (ArabicFixer.HasArabicCharacters(designDescription))
            {
                designDescription = ArabicFixer.Fix(designDescription, true);
                descriptionText.alignment = TMPro.TextAlignmentOptions.TopRight;
                textIsRightAligned = true;
            }
            else
            {
                descriptionText.alignment = TMPro.TextAlignmentOptions.TopLeft;
                textIsRightAligned = false;
            }
            descriptionText.text = designDescription;

            isPrivateMark.SetActive(!designInfo.isShared);
            // Private designs show the private mark and an empty view count.
            viewsText.text = designInfo.isShared ? UserSettings.Instance.NumberToShortString(designInfo.views) : string.Empty;

            likesText.text = UserSettings.Instance.NumberToShortString(designInfo.likes);

            // With zero comments every comment object is hidden, but the count text is still
            // written.
            for (int i = 0; i < commentObjects.Length; i++)
            {
                commentObjects[i].SetActive(designInfo.comments > 0);
            }
            commentsDisabledMark.SetActive(false);
            commentsText.text = UserSettings.Instance.NumberToShortString(designInfo.comments);
            
            likeButtonIcon.sprite = designInfo.isLikedByMe ? isLikedSprite : isNotLikedSprite;

            // A cost of -1 shows only the not-for-sale mark. A cost of 0 or more shows the number,
            // for example 25 shows "25". Any other negative value shows neither the mark nor a
            // number.
            notForSaleMark.SetActive(designInfo.cost == -1);
            costText.text = designInfo.cost >= 0 ? designInfo.cost.ToString() : string.Empty;

            _designInfo = designInfo;
        }

        public void LikeButtonPressed()
        {
            EventManager.LikeOrUnlikeDesign(_designInfo);
            // The icon is read from the stored DesignInfo after the like event call, so it
            // reflects whatever the isLikedByMe flag holds at that point.
            likeButtonIcon.sprite = _designInfo.isLikedByMe ? isLikedSprite : isNotLikedSprite;
        }
    }
}
