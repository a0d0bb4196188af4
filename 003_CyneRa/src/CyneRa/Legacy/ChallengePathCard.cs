/*
 * Shows one challenge course in a recycled list card. SetData fills it from a ChallengePathData,
 * switching title and description to right-aligned layouts when they hold Arabic text and
 * otherwise restoring the layouts captured in Awake. Clear empties the card back to a loading
 * state, and SetImage then downloads the course picture using the _pathData that SetData stored.
 * Clicking opens the course on the navigation map, while locked courses offer either a free trial
 * or an info message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyneRa.Common.ExternalLink;
using CyneRa.Extensions;
using DarkTonic.MasterAudio;
using SmartLocalization;
using ArabicSupport;

namespace CyneRa.Legacy {
    public class ChallengePathCard : WrapObject {
        public GameObject filledRoot;
        public UILabel titleLabel, descriptionLabel;
        public GameObject loading;
        public UITexture pathImageTex;
        public GameObject designLoading;
        public GameObject startButton;
        public MEButton playButton;
        public GameObject LockedPanel;

        private ChallengePathData _pathData;

        /// <summary>
        /// Track whether each label currently uses the right-aligned Arabic layout, so a recycled
        /// card knows to restore the originals.
        /// </summary>
        private bool titlePivotChanged = false;
        private bool descriptionPivotChanged = false;

        private UIWidget.Pivot originalTitlePivot;
        private UIWidget.Pivot originalDescriptionPivot;
        private Vector3 originalTitlePosition;
        private Vector3 originalDescriptionPosition;
        private Vector2 originalTweenPositions;

        /// <summary>
        /// Captures the prefab layout before any SetData changes it.
        /// </summary>
        void Awake() {
            originalTitlePivot = titleLabel.pivot;
            originalDescriptionPivot = descriptionLabel.pivot;
            originalTitlePosition = titleLabel.transform.localPosition;
            originalDescriptionPosition = descriptionLabel.transform.localPosition;
        }

        public override void SetData(ISearchable isearchable) {
            var pathData = isearchable as ChallengePathData;
            // Locked courses show LockedPanel and have their UIButton disabled.
            LockedPanel.SetActive(pathData.isLocked);
            filledRoot.SetActive(true);
            loading.SetActive(false);
            _pathData = pathData;

            var title = _pathData.title;
            var description = _pathData.description;

            // The right-aligned positions keep the original z, and the description also keeps its
            // original y.
            Vector3 titleLabelPosition = new Vector3(200f, -7f, originalTitlePosition.z);
            Vector3 descriptionLabelPosition = new Vector3(100f, originalDescriptionPosition.y, originalDescriptionPosition.z);

            titleLabel.text = ArabicFixer.HasArabicCharacters(title)
                ? ArabicFixer.Fix(title, true)
                : title;


            GetComponent<UIButton>().enabled = !pathData.isLocked;

            // Arabic titles are right-pivoted at x 200, with the scroller starting there too. A
            // card previously laid out that way reverts to the stored pivot and position and a
            // scroller start of 0.
            if (ArabicFixer.HasArabicCharacters(title)) {
                titleLabel.pivot = UIWidget.Pivot.Right;
                titleLabel.transform.localPosition = titleLabelPosition;
                titleLabel.GetComponent<LabelScroller>().startX = 200;
                titlePivotChanged = true;
            } else if (titlePivotChanged) {
                titleLabel.GetComponent<LabelScroller>().startX = 0;
                titleLabel.pivot = originalTitlePivot;
                titleLabel.transform.localPosition = originalTitlePosition;
                titlePivotChanged = false;
            }

            // Arabic descriptions are shaped, then split into lines that fit the label's
            // overflowWidth, using its bitmap font and ArabicFontSize.
            if (ArabicFixer.HasArabicCharacters(description)) {
                description = ArabicFixer.Fix(description, true);
                description = ArabicFixer.GetCorrectMultiLineText(
                    description,
                    descriptionLabel.overflowWidth,
                    descriptionLabel.bitmapFont,
                    descriptionLabel.ArabicFontSize
                );
            }

            descriptionLabel.text = description;

            // Tested on the already shaped text.
            if (ArabicFixer.HasArabicCharacters(description)) {
                descriptionLabel.pivot = UIWidget.Pivot.TopRight;
                descriptionLabel.transform.localPosition = descriptionLabelPosition;
                descriptionPivotChanged = true;
            } else if (descriptionPivotChanged ) {
                descriptionLabel.pivot = originalDescriptionPivot;
                descriptionLabel.transform.localPosition = originalDescriptionPosition;
            }

            // Gives the card a short scale punch as it fills; Clear stops it and resets the scale.
            iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 0.2f, "time", 1f));
            startButton.SetActive(true);
            // Completed courses show the play button's finish state.
            playButton.SetState(_pathData.isComplete ? "finish" : "play");
        }

        /// <summary>
        /// Returns the card to its empty loading state for reuse. The downloaded picture is
        /// destroyed here because SetImage removed it from SocialManager's request dictionary.
        /// </summary>
        public override void Clear() {
            var existingTexture = pathImageTex.mainTexture;
            if (existingTexture != null) {
                Destroy(existingTexture);
                pathImageTex.mainTexture = null;
            }

            iTween.Stop(gameObject);
            // Resets the scale in case the punch was stopped part way.
            this.transform.localScale = Vector3.one;
            titleLabel.text = string.Empty;
            descriptionLabel.text = string.Empty;
            designLoading.SetActive(false);
            startButton.SetActive(false);
            playButton.SetState("play");
            loading.SetActive(true);
            filledRoot.SetActive(false);
        }

        /// <summary>
        /// While the Arabic title layout is on, it is reapplied every frame after Update,
        /// overriding any other change to that label's pivot, position or scroller start.
        /// </summary>
        private void LateUpdate() {
            if (titlePivotChanged) {
                Vector3 titleLabelPosition = new Vector3(200f, -7f, originalTitlePosition.z);
                Vector3 descriptionLabelPosition = new Vector3(100f, originalDescriptionPosition.y, originalDescriptionPosition.z);

                titleLabel.pivot = UIWidget.Pivot.Right;
                titleLabel.transform.localPosition = titleLabelPosition;
                titleLabel.GetComponent<LabelScroller>().startX = 200;
            }
        }

        public void OnClick() {
            // Selects the course in ChallengeManager and shows its title in the header. The title
            // is shaped only when the current language is Arabic, unlike SetData, which checks the
            // text itself.
            ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.curriculumChallenges;
            ChallengeManager.Instance.selectedCourseId = _pathData.id;
            var title = _pathData.title;
            if (ArabicFixer.IsCurrentLanguageArabic) {
                title = ArabicFixer.Fix(title, true);
            }
            ChallengeManager.Instance.headerLabel.text = title;

            // Navigate to local challenges page if needed
            ChallengeManager.Instance.ConfigureChallengeTab(
                noSearch: false,
                fromRocketDesign: false,
                challengesFilled: false,
                ChallengeManager.ChallengeLocation.navigationMap
            );
        }

        /// <summary>
        /// Non-school users get a yes/no popup whose answer is passed to this GameObject's
        /// FreeTrialRequested. School users get an info popup with the ChallengeCourseAskTeacher
        /// text.
        /// </summary>
        public void OnLockedChallengeClicked() {
            var languageManager = LanguageManager.Instance;

            if (!UserSettings.Instance.IsSchoolUser) {
                PopupManager.Instance.ShowYesNoPopup(
                    languageManager.GetTextValue("ChallengeCourseLocked"),
                    languageManager.GetTextValue("ChallengeCourseFreeTrialQ"),
                    languageManager.GetTextValue("ButtonYes"),
                    languageManager.GetTextValue("ButtonNo"),
                    gameObject,
                    "FreeTrialRequested",
                    PopupType.message,
                    10,
                    false
                );

                return;
            }

            PopupManager.Instance.ShowInfoPopup(
                languageManager.GetTextValue("ChallengeCourseLocked"),
                languageManager.GetTextValue("ChallengeCourseAskTeacher"),
                languageManager.GetTextValue("ButtonOk"),
                null,
                "",
                PopupType.message,
                "",
                "",
                false
            );
        }

        /// <summary>
        /// Opens the free trial link only on a yes.
        /// </summary>
        public void FreeTrialRequested(bool confirm) {
            if (confirm) {
                ExternalLink.OpenFreeTrialLink();
            }
        }

        /// <summary>
        /// Must follow SetData, since the path comes from _pathData: id 12 requests
        /// "curriculum_paths/get_image/12.jpg". LoadTexture stores its result under the active
        /// server address plus "/" plus that path; the entry is read and removed, and a null
        /// texture leaves the image empty.
        /// </summary>
        public override IEnumerator SetImage(ISearchable iSearchable) {
            designLoading.SetActive(true);
            string _filePath = "curriculum_paths/get_image/" + _pathData.id + ".jpg";
            yield return StartCoroutine(SocialManager.Instance.LoadTexture(_filePath));
            string rawRequestKey = SocialManager.Instance.activeWebServerAddress + "/" + _filePath;
            var texture = SocialManager.Instance.m_dRequestedTextures[rawRequestKey];
            SocialManager.Instance.m_dRequestedTextures.Remove(rawRequestKey);

            if (texture != null) {
                pathImageTex.mainTexture = texture;
                MasterAudio.PlaySoundAndForget("ItemPopIn", 1, HelperExtension.GetRandomMusicalPitch());
            }

            designLoading.SetActive(false);
        }
    }
}
