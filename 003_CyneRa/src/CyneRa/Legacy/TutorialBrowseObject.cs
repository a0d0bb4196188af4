/*
 * Shows one challenge as a reusable cell in a browse list. SetData fills the title, author,
 * description and badges, switches the labels to right-aligned shrink mode for Arabic, and later
 * restores the alignment and overflow saved on first use. Clear blanks the cell and shows its
 * loading indicator. SetImage waits for ChallengeBrowser to load the design image, crops it, and
 * plays a pop-in sound only when the cell lies within its panel's clip area. OnClick starts the
 * challenge through a fade to black. ChallengeId, OnClick and SetImage all use the challenge
 * stored by the last SetData.
 */
using ArabicSupport;
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using SmartLocalization;
using System;

namespace CyneRa.Legacy 
{
    public class TutorialBrowseObject : WrapObject
    {
        /// <summary>
        /// The label settings are captured only on the first SetData, before any Arabic changes, so
        /// they hold the labels' starting values.
        /// </summary>
        private bool labelsInit = false;
        /// <summary>
        /// Marks that the Arabic layout was applied, so the saved values are restored only once
        /// when switching back.
        /// </summary>
        private bool hasBeenArabic = false;
        public UILabel titleLabel;
        public UILabel authorLabel;
        public UILabel descriptionLabel;
        public GameObject loading;

        public UITexture designTex;
        public GameObject designLoading;
        public GameObject noDesignImageObject;
        public GameObject newEgg;
        public GameObject adminFlag;

        private NGUIText.Alignment originalTitleAlignment;
        private NGUIText.Alignment originalAuthorAlignment;
        private Vector3 originalTitlePosition;
        private Vector3 originalAuthorPosition;
        private UILabel.Overflow originalTitleOverflow;
        private UILabel.Overflow originalAuthorOverflow;

        private Challenge _challenge;
        public int ChallengeId
        {
            get
            {
                // Returns -1 until SetData has stored a challenge.
                return _challenge != null ? _challenge.id : -1;
            }
        }

        public override void SetData(ISearchable isearchable)
        {
            if (!labelsInit)
            {
                originalTitleAlignment = titleLabel.alignment;
                originalAuthorAlignment = authorLabel.alignment;
                originalTitlePosition = titleLabel.transform.position;
                originalAuthorPosition = authorLabel.transform.position;
                originalTitleOverflow = titleLabel.overflowMethod;
                originalAuthorOverflow = authorLabel.overflowMethod;
                labelsInit = true;
            }
            var challenge = isearchable as Challenge;
            loading.SetActive(false);
            _challenge = challenge;
            var title = _challenge.title;
            if (ArabicFixer.IsCurrentLanguageArabic) {
                hasBeenArabic = true;
                titleLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
                authorLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
                titleLabel.width = 200;
                authorLabel.width = 200;
                titleLabel.alignment = NGUIText.Alignment.Right;
                authorLabel.alignment = NGUIText.Alignment.Right;
                title = ArabicFixer.Fix(title, true);
                // In Arabic the author name comes before the localized label; in other languages
                // it comes after.
                authorLabel.text = _challenge.authorName + " " + LanguageManager.Instance.GetTextValue("DetailsPanel1");
            } else {
                if (hasBeenArabic) {
                    titleLabel.overflowMethod = originalTitleOverflow;
                    authorLabel.overflowMethod = originalAuthorOverflow;
                    titleLabel.alignment = originalTitleAlignment;
                    authorLabel.alignment = originalAuthorAlignment;
                    hasBeenArabic = false;
                }
                authorLabel.text = LanguageManager.Instance.GetTextValue("DetailsPanel1") + " " + _challenge.authorName;
            }
            titleLabel.text = title;
            descriptionLabel.text = _challenge.description;
            // The new badge shows for challenges created within the last seven days, so one
            // created three days ago shows it.
            newEgg.SetActive(_challenge.creationDate > DateTime.Now.AddDays(-7));
            adminFlag.SetActive(challenge.hidden);
            // Clear stops this tween and resets the scale, so a reused cell does not keep a
            // partial punch scale.
            iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 0.2f, "time", 1f));
        }

        public override void Clear()
        {
            designTex.mainTexture = null;
            designTex.enabled = false;
            noDesignImageObject.SetActive(false);
            iTween.Stop(gameObject);
            transform.localScale = Vector3.one;
            titleLabel.text = string.Empty;
            descriptionLabel.text = string.Empty;
            designLoading.SetActive(false);
            loading.SetActive(true);
        }

        public void OnClick()
        {
            // The replay reason and the active challenge are set before the fade starts, so they
            // are already in place for the fade's LoadProTraining target on ReplayManager.
            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.matchReplay;
            ChallengeManager.Instance.HideChallengeScreen();
            ChallengeManager.Instance.cameThroughChallenge = true;
            ChallengeManager.Instance.activeChallenge = _challenge;
            MasterAudio.PlaySoundAndForget("SlideOut");
            
            CameraFader.Instance.FadeToBlack(1f, ReplayManager.Instance.gameObject, "LoadProTraining");
            AnalyticsManager.Instance.LogEvent("SGI:Button:Learn");
        }

        public override IEnumerator SetImage(ISearchable iSearchable)
        {
            // Yielding the nested IEnumerator pauses this coroutine until the image loader
            // finishes.
            yield return ChallengeBrowser.Instance.SetBrowseObjectDesignImage(designTex, noDesignImageObject, designLoading, _challenge);
            if (designTex.mainTexture != null)
            {
                designTex.enabled = true;
                // Crop image to fit, instead of stretching it
                var hor = (float) designTex.width / (float) designTex.mainTexture.width;
                var ver = (float) designTex.height / (float) designTex.mainTexture.height;
                designTex.uvRect = new Rect(0.5f * (1.0f - hor), 0.5f * (1.0f - ver), hor, ver);

                bool visible = true;
                if (transform.parent.GetComponent<UIWrapContent>() != null && transform.parent.parent.GetComponent<UIPanel>() != null) // WrapContent being used, check if object is visible
                {
                    var panel = transform.parent.parent.GetComponent<UIPanel>();
                    float clipHeight = panel.finalClipRegion.w;
                    float clipCenterY = panel.finalClipRegion.y;
                    float panelOffsetY = panel.clipOffset.y;
                    // The cell's y in panel space is its own local y plus the wrap container's
                    // local y. The cell counts as visible when its vertical span overlaps the clip
                    // region. For example, with a clip center of 0 and a height of 400, a cell at
                    // 250 with size 100 has its bottom at 200, which is not below 200, so it is
                    // not visible.
                    float posY = transform.localPosition.y + transform.parent.transform.localPosition.y;
                    float objectHeight = transform.parent.GetComponent<UIWrapContent>().itemSize;
                    float posTop = posY + 0.5f * objectHeight;
                    float posBottom = posY - 0.5f * objectHeight;
                    visible = posBottom < clipCenterY + 0.5f * clipHeight && posTop > clipCenterY - 0.5f * clipHeight;
                }
                if(visible)
                {
                    // Playing the sound only for visible cells keeps cells that load off-screen
                    // silent.
                    MasterAudio.PlaySoundAndForget("ItemPopIn", 1, HelperExtension.GetRandomMusicalPitch());
                }
            }
        }
    }
}
