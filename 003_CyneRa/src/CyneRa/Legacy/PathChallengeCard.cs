/*
 * Fills a challenge card on the path from a Challenge. It sets the title and subtitle (reshaped
 * and right-aligned when they contain Arabic), a corner icon per challenge type, a gallery button,
 * a start button wired to ChallengeManager, and the lock, loading and offline states. SetValues is
 * the entry point and calls ConfigureToStatus, which picks the status icon, background colour,
 * score label and waiting spinners from the challenge's type and Status string. Highlighting
 * pulses the play button and, on the tutorial card at index 1, shows a tap gesture.
 */
using System.Linq;
using ArabicSupport;
using Custom.Tool;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PathChallengeCard : PathCardBase
    {
        [Header("Path Card Components")]
        public UILabel titleLabel;
        public UILabel subtitleLabel;
        public UISprite borderSprite;
        public UIButton startButton;

        [Header("Button Panel Components")]
        public Animator playButtonAnim;
        public GameObject galleryButton;
        public UISprite statusIcon;
        public UISprite statusBackground;
        public UILabel statusLabel;
        public GameObject selected;
        public GameObject buttonsPanel;

        public GameObject iconButton;
        public GameObject waitingLabel;
        public GameObject practice;

        [Header("Conner Icon Components")]
        public GameObject videoIcon;
        public GameObject planetCollabIcon;
        public GameObject proTrainingIcon;
        public GameObject quizIcon;
        public GameObject talkShowIcon;
        public GameObject freeDesignIcon;
        public GameObject iconShields;
        

        private NGUIText.Alignment originalTitleAlignment;
        private NGUIText.Alignment originalDescriptionAlinment;
        private bool hasBeenArabic = false;

        private void Awake()
        {
            // Captures the inspector alignments before any text is set, so SetValues can restore
            // them after Arabic text forced right alignment.
            originalTitleAlignment = titleLabel.alignment;
            originalDescriptionAlinment = subtitleLabel.alignment;
        }

        public override void SetLoadingState(bool loading)
        {
            // Loading swaps the icon button for the loading panel and also blanks both labels and
            // hides every corner icon, the gallery button, lock, shields and waiting label.
            // Turning loading off restores only the two toggles, so the hidden elements stay off
            // until SetValues or ConfigureToStatus sets them again.
            loadingPanel.SetActive(loading);
            iconButton.SetActive(!loading);
            if (loading)
            {
                titleLabel.text = string.Empty;
                subtitleLabel.text = string.Empty;
                galleryButton.SetActive(false);
                videoIcon.SetActive(false);
                planetCollabIcon.SetActive(false);
                proTrainingIcon.SetActive(false);
                quizIcon.SetActive(false);
                talkShowIcon.SetActive(false);
                lockedPanel.SetActive(false);
                iconShields.SetActive(false);

                freeDesignIcon.SetActive(false);
                waitingLabel.SetActive(false);
            }
        }

        public override void SetValues(Challenge challenge)
        {
            // A null challenge is logged and leaves the card as it was.
            if (challenge == null)
            {
                Debug.LogError("Challenge object null in SetValues");
                return;
            }

            // The status label is hidden here; ConfigureToStatus shows it again only for states
            // that display a score.
            titleLabel.gameObject.SetActive(true);
            subtitleLabel.gameObject.SetActive(true);
            buttonsPanel.gameObject.SetActive(true);
            statusLabel.gameObject.SetActive(false);

            // The practice marker appears only on the card holding the onboarding dummy curriculum
            // challenge.
            if (practice != null) practice.SetActive(Onboarding.Instance.dummyCurriculumChallenge != null && Onboarding.Instance.dummyCurriculumChallenge == challenge);

            this.challenge = challenge;
            string title = this.challenge.title;
            string subtitle = this.challenge.subtitle;

            if (ArabicFixer.HasArabicCharacters(title))
            {
                // Arabic text is passed through ArabicFixer, then laid out over lines using the
                // label's width, font and Arabic font size, and the label is right-aligned.
                title = ArabicFixer.Fix(title);
                title = ArabicFixer.GetCorrectMultiLineText(title, titleLabel.width, titleLabel.font, titleLabel.ArabicFontSize);
                titleLabel.alignment = NGUIText.Alignment.Right;

            }
            else
            {
                titleLabel.alignment = originalTitleAlignment;
            }

            if (ArabicFixer.HasArabicCharacters(subtitle))
            {
                subtitle = ArabicFixer.Fix(subtitle);
                subtitle = ArabicFixer.GetCorrectMultiLineText(subtitle, subtitleLabel.width, subtitleLabel.font, subtitleLabel.ArabicFontSize);
                subtitleLabel.alignment = NGUIText.Alignment.Right;

            }
            else
            {
                subtitleLabel.alignment = originalDescriptionAlinment;
            }

            titleLabel.text = title;
            subtitleLabel.text = subtitle;
            // SetValues can run more than once on a card, so earlier click handlers are cleared;
            // otherwise one click would fire a handler for each earlier call.
            startButton.onClick.Clear();
            startButton.GetComponent<Collider>().enabled = true;
            // Each type activates one corner icon, with autoPass and curriculum sharing the
            // free-design icon; unassigned icons are skipped.
            if (videoIcon) videoIcon.SetActive(challenge.challengeType == Challenge.ChallengeType.video);
            if (planetCollabIcon) planetCollabIcon.SetActive(challenge.challengeType == Challenge.ChallengeType.planetCollab);
            if (proTrainingIcon) proTrainingIcon.SetActive(challenge.challengeType == Challenge.ChallengeType.advanced);
            if (quizIcon) quizIcon.SetActive(challenge.challengeType == Challenge.ChallengeType.quiz);
            if (talkShowIcon) talkShowIcon.SetActive(challenge.challengeType == Challenge.ChallengeType.talkShow);
            if (freeDesignIcon) freeDesignIcon.SetActive(challenge.challengeType == Challenge.ChallengeType.autoPass || challenge.challengeType == Challenge.ChallengeType.curriculum);
            titleLabel.color = new Color(0, (173f / 255), (168f / 255));
            // The gallery button appears only for a completed, non-Hero challenge that is not
            // video, planet collab, quiz or talk show, and only while online.
            galleryButton.SetActive(challenge.challengeType != Challenge.ChallengeType.video && challenge.challengeType != Challenge.ChallengeType.planetCollab && challenge.challengeType != Challenge.ChallengeType.quiz && challenge.challengeType != Challenge.ChallengeType.talkShow && challenge.module != EnuDesignType.Hero && challenge.Status == "complete" && SocialManager.Instance.m_bIsConnectedToInternet);

            //This is called within this method
            ConfigureToStatus();

            EventDelegate clickAction = new EventDelegate();
            // Binds ChallengeManager's ChallengeActionButtonPressed by name and fills its first
            // parameter with this card, so the manager receives the clicked card.
            clickAction.Set(ChallengeManager.Instance, "ChallengeActionButtonPressed");
            clickAction.parameters[0].value = this;
            startButton.onClick.Add(clickAction);

            // Query if showing a loading panel then resume that instead of overriding
            if (ChallengeManager.Instance.currentLocation != ChallengeManager.ChallengeLocation.navigationMap)
            {
                // The card waits while online and the current location's challenges have not been
                // fetched this session; the location enum indexes that array. Hero challenges also
                // wait for owned designs or for a missing user hero or hero data. On the
                // navigation map the loading state is left unchanged.
                bool waitingForRequest = SocialManager.Instance.m_bIsConnectedToInternet && !ChallengeManager.Instance.locationsFetchedThisSession[(int)ChallengeManager.Instance.currentLocation];
                if (!waitingForRequest && challenge.module == EnuDesignType.Hero) waitingForRequest = HandleSocialEvents.Instance.isWaitingForOwnedDesigns || DesignManager.Instance.GetUserHero() == null || DesignManager.Instance.GetUserHero().heroData == null;
                SetLoadingState(waitingForRequest);
            }

            idx = challenge.idx;
            // A card is unlocked when its index is at most numCompleted: with numCompleted 3,
            // index 3 is open and index 4 is locked.
            bool unlocked = (challenge.idx <= ChallengeManager.Instance.numCompleted);
            lockedPanel.SetActive(!unlocked);
            // This is set after SetLoadingState, so the lock state survives loading. Shields need
            // an active corner icon, so a card just put into loading shows none.
            if (iconShields) iconShields.SetActive(!unlocked && (this.proTrainingIcon.activeSelf || this.videoIcon.activeSelf || this.planetCollabIcon.activeSelf || this.quizIcon.activeSelf || this.freeDesignIcon.activeSelf || this.talkShowIcon.activeSelf));

        }

        public override void ConfigureToStatus(bool fromEditor = false)
        {
            DesignInfo design = DesignManager.Instance.GetDesign(challenge.UserDesignUID);
            // The offline image replaces the icon button only outside the editor flow, for a
            // non-tutorial challenge with a design UID, while offline, and when that design is
            // missing or not yet loaded.
            bool showOffline = !fromEditor && challenge.challengeType != Challenge.ChallengeType.tutorial && challenge.UserDesignUID != "" && !SocialManager.Instance.m_bIsConnectedToInternet && (design == null || !design.isDataLoaded);

            offlineImage.SetActive(showOffline);
            iconButton.gameObject.SetActive(!showOffline);

            if (challenge.challengeType == Challenge.ChallengeType.video || challenge.challengeType == Challenge.ChallengeType.advanced || challenge.challengeType == Challenge.ChallengeType.quiz || challenge.challengeType == Challenge.ChallengeType.talkShow)
            {
                // These types use the muskPink background when complete and sunny otherwise, with
                // a 52px green flag until completion.
                this.statusBackground.color = challenge.Status == "complete" ? Colours.Instance.muskPink : Colours.Instance.sunny;
                if (challenge.Status != "complete")
                {
                    this.statusIcon.spriteName = "MAK_Challenge - Green Flag 80px";
                    this.statusIcon.width = 52;
                    this.statusIcon.height = 52;
                }
                else if (this.challenge.challengeType == Challenge.ChallengeType.video)
                {
                    this.statusIcon.spriteName = "tick";
                    this.statusIcon.width = 36;
                    this.statusIcon.height = 27;
                }
                else
                {
                    this.statusIcon.spriteName = "";
                    if (challenge.challengeType == Challenge.ChallengeType.advanced)
                    {
                        // Advanced shows accuracy as a percentage, e.g. 85 gives 85%, or a dash
                        // when accuracy is -1. Quiz shows score over question count, e.g. 7/10,
                        // and talk show shows quizScore alone.
                        this.statusLabel.text = challenge.accuracy == -1 ? "-" : challenge.accuracy.ToString() + "%";
                    }
                    else if (challenge.challengeType == Challenge.ChallengeType.quiz)
                    {
                        this.statusLabel.text = challenge.quizRegularScore.ToString() + "/" + challenge.quizRegularQuestions.ToString();
                    }
                    else if (challenge.challengeType == Challenge.ChallengeType.talkShow)
                    {
                        this.statusLabel.text = challenge.quizScore.ToString();
                    }
                    this.statusLabel.gameObject.SetActive(true);
                }
            }
            else if (challenge.englishTitle == "Catch the rabbit")
            {
                // This challenge is singled out by its English title. It shows a best score copied
                // from the user's challenge record, or -1 when there is no record.
                if (challenge.UserChallenge == null)
                {
                    challenge.bestScore = -1;
                }
                else
                {
                    challenge.bestScore = challenge.UserChallenge.bestScore;
                }

                if (challenge.Status != "complete")
                {
                    this.statusIcon.spriteName = "MAK_Challenge - Green Flag 80px";
                    this.statusBackground.color = new Color(253f / 255f, 190f / 255f, 56f / 255f);
                    this.statusIcon.width = 52; this.statusIcon.height = 52;
                }
                else
                {
                    this.statusIcon.spriteName = "";
                    this.statusBackground.color = Colours.Instance.muskPink;
                    this.statusLabel.text = challenge.bestScore.ToString();
                    this.statusLabel.gameObject.SetActive(true);
                }

            }
            else
            {
                // Status chooses icon and background together: complete gives the finish flag,
                // waiting the hourglass, pass the token and fail the pencil. Any other status
                // shows a green flag before a design UID exists and a yellow flag once one does.
                // Only complete uses 48px; the rest use 52px.
                this.statusIcon.spriteName = challenge.Status == "complete" ? "MAK_Finish Buttons_Finish Flag" : challenge.Status == "waiting" ? "MAK_Challenges_Hourglass" : challenge.Status == "pass" ? "MAK_Modal_Big M Token" : challenge.Status == "fail" ? "MAK_Gallery Icons_Edit pencil" : string.IsNullOrEmpty(challenge.UserDesignUID) ? "MAK_Challenge - Green Flag 80px" : "MAK_Challenge - Yellow Flag 80px";
                this.statusBackground.color = challenge.Status == "complete" ? Colours.Instance.muskPink : challenge.Status == "waiting" ? new Color(127f / 255f, 214f / 255f, 211f / 255f) : challenge.Status == "pass" ? new Color(127f / 255f, 214f / 255f, 211f / 255f) : challenge.Status == "fail" ? new Color(44f / 255f, 171f / 255f, 226f / 255f) : string.IsNullOrEmpty(challenge.UserDesignUID) ? new Color(253f / 255f, 190f / 255f, 56f / 255f) : new Color(130f / 255f, 188f / 255f, 0f);
                this.statusIcon.width = challenge.Status == "complete" ? 48 : 52; this.statusIcon.height = challenge.Status == "complete" ? 48 : 52;
            }

            // Set up the waiting spinners
            waitingLabel.SetActive(challenge.Status == "waiting");
            // The rotation tween runs only for waiting and is reset on every call, so each status
            // update starts it from the beginning; statusIcon must carry a TweenRotation.
            statusIcon.gameObject.GetComponent<TweenRotation>().enabled = challenge.Status == "waiting";
            statusIcon.gameObject.GetComponent<TweenRotation>().ResetToBeginning();
            if (statusIcon.transform.childCount > 0)
            {
                // An optional child sprite copies the icon and runs its alpha tween only while
                // waiting.
                statusIcon.transform.GetChild(0).GetComponent<UISprite>().spriteName = statusIcon.spriteName;
                statusIcon.transform.GetChild(0).GetComponent<TweenAlpha>().enabled = challenge.Status == "waiting";
                statusIcon.transform.GetChild(0).GetComponent<TweenAlpha>().ResetToBeginning();
            }

            // Uses the same location rule as PathCardBase.ShowPath, but with alpha 200/255; the
            // true argument lets an inactive sprite under the lock panel be found.
            Color dotColour = (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.basicChallenges ? new Color(117f / 255f, 199f / 255f, 195f / 255f, 200f / 255f) : (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.curriculumChallenges ? new Color(255f / 255f, 228f / 255f, 171f / 255f, 200f / 255f) : new Color(218f / 255f, 158f / 255f, 221f / 255f, 200f / 255f)));
            lockedPanel.GetComponentInChildren<UISprite>(true).color = dotColour;
        }

        public override void SetHighlightedState(bool highlight)
        {
            selected.SetActive(highlight);
            playButtonAnim.Play(highlight ? "pulse" : "idle");

            // The tap gesture shows only on the highlighted tutorial card at index 1. The gesture
            // camera is switched on when needed but never switched off here.
            bool showTutorial = highlight && idx == 1 && challenge != null && challenge.challengeType == Challenge.ChallengeType.tutorial;
            tapGesture.SetActive(showTutorial);
            if (showTutorial && !ChallengeManager.Instance.gestureCamera.enabled) ChallengeManager.Instance.gestureCamera.enabled = true;
        }

        public override void Unlock()
        {
            // Removes the lock, highlights the card and drops the shields without re-running
            // ConfigureToStatus.
            lockedPanel.SetActive(false);
            SetHighlightedState(true);
            if (iconShields != null) iconShields.SetActive(false);
        }
        //called from PathChallengeCard button panel
        public void TexturePressed()
        {
            ChallengeManager.Instance.ChallengeActionButtonPressed(this);
        }
        //called from PathChallengeCard button panel
        public void GalleryButtonPressed()
        {
            // The first-action event is logged only while the flag is unset, and it is logged
            // before the offline check, so it is recorded even when the gallery cannot open.
            if (AnalyticsManager.Instance.loggedFirstAction == false)
            {
                AnalyticsManager.Instance.LogEvent("User:FirstAction:ChallengeGallery");
                AnalyticsManager.Instance.loggedFirstAction = true;
            }

            if (SocialManager.Instance.m_bIsConnectedToInternet == false)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionErrorTitle"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"), null, "");
                return;
            }

            AnalyticsManager.Instance.LogEvent("Challenge:Button:ViewGallery", challenge.idx);
            // Switches to the button gallery before UpdateDesignButtons runs. It then opens the
            // gallery searched by _challenge plus the id, e.g. _challenge42 for id 42, and hides
            // the challenge screen.
            if (DesignManager.Instance.currentGallery != DesignManager.Instance.buttonGallery) DesignManager.Instance.currentGallery = DesignManager.Instance.buttonGallery;
            DesignManager.Instance.createNewDesignInfoPanel.SetActive(false);
            DesignManager.Instance.UpdateDesignButtons(false, false);
            ReferenceManagerStart.Instance.challengeGalleryLabel.text = challenge.title;
            ReferenceManagerStart.Instance.challengeSprite.spriteName = "New Challenge Module_1803_map 2";
            EventManager.EnableHomeScreenCameras(true, false, false);
            DesignManager.Instance.galleryRoot.SetActive(true);
            SelectedGalleryItem.Instance.ToggleItemsOnSelectedGalleryScreen(true, false);
            GallerySearch.Instance.OnSubmit("_challenge" + challenge.id, challenge.title);
            ChallengeManager.Instance.cameThroughChallenge = true;
            ChallengeManager.Instance.HideChallengeScreen();
        }

        public void WatchVideoButtonPressed()
        {
            // The clicked challenge is recorded even without a URL; the video popup opens only for
            // a non-empty URL.
            ChallengeManager.Instance.lastClickedChallenge = challenge;
            if (challenge != null && !string.IsNullOrEmpty(challenge.url))
            {
                PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", challenge.url);
            }
        }
    }

}
