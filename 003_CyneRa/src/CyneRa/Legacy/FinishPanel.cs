/*
 * Drives the panel shown when a user finishes a design, in either a challenge-complete mode or a
 * competition-entry mode chosen by panelType. OpenOnCurrentDesign starts CompleteReadyForSnapshot,
 * which saves pending changes and snapshots the design behind a fade, then either shows the panel
 * through ShowCompletePanel or ends the process at once. From the panel, FinishButtonPressed sends
 * custom challenges through a star-rating step that ends in CloseChallengeRating, and everything
 * else to EndCompleteDesignProcess, which for competitions first validates and submits the entry.
 * ContinueCompleteDesignProcess writes the edited title and description back to the design, closes
 * the panel and moves on to the challenge gallery or out of the editor. Shared state includes
 * inUse, the rating flag and the remembered age-group placeholder.
 */
using Custom.Tool;
using DarkTonic.MasterAudio;
using CyneRa;
using CyneRa.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartLocalization;
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class FinishPanel : MonoBehaviour
    {
        /// <summary>
        /// Selects the mode: complete drives the shared CompleteStepsHandler panels and challenge
        /// logic, while competition uses the email, age and agreement fields and submits an entry.
        /// </summary>
        public PanelType panelType;
        /// <summary>
        /// Set when the panel is opened; Close clears it unless the challenge gallery is about to
        /// be shown.
        /// </summary>
        public bool inUse;
        
        public GameObject rateChallengePanel;
        public UISprite[] rateChallengeStars;

        public GameObject rootPanel;

        public UIInput titleInput, descriptionInput;
        public Renderer authorRenderer;
        public UITexture polaroidUITexture;
        public UISprite polaroidOverlaySprite;
        public UILabel polaroidAuthorLabel;
        
        public SpeechBubble speechBubble;
        public UIInput emailInput;
        public UIPopupList ageRangePopup;
        public UIToggle agreementToggle;
        public GameObject missingEmailError, missingDescriptionError, missingTitleError, notAgreedError, ageGroupError, cancelButton;

        public UISlider micSensitivitySlider, recordingTimeSlider;

        private Coroutine videoCaptureCoroutine;
        /// <summary>
        /// Placeholder text of the age popup, captured the first time a competition panel opens; an
        /// age value still equal to it means no group was picked.
        /// </summary>
        private string _defaultAgeGroupValue = string.Empty;
        /// <summary>
        /// True only after a star was pressed since the rating panel last opened, so
        /// CloseChallengeRating sends no rating if the user just confirms.
        /// </summary>
        private bool _ratedChallenge;
        
        public void OpenOnCurrentDesign()
        {
            // The panel is not made visible here; CompleteReadyForSnapshot does that after the
            // snapshot is saved, and only in some cases.
            StartCoroutine("CompleteReadyForSnapshot");

            inUse = true;
        }

        /// <summary>
        /// slideInPanel restores the editor's slide-in panel and viewport for going back to
        /// editing; showChallengeGallery keeps inUse set because the flow continues into the
        /// gallery.
        /// </summary>
        public void Close(bool slideInPanel = false, bool showChallengeGallery = false)
        {
            StopRotatingEditorShapesCamera();

            if (panelType == PanelType.complete) 
            {
                CompleteStepsHandler.Instance.completeMasterPanel.SetActive(false);
                CompleteStepsHandler.Instance.inputTutorialObject.SetActive(false);
            }
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);
            if (rateChallengePanel != null) 
            {
                rateChallengePanel.SetActive(false);
            }
            rootPanel.SetActive(false);

            if (slideInPanel)
            {
                ShapeManager.Instance.ShowHideEditorSlidePanel(true);
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
                // The finish prompt is shown again only if onboarding still asks for it.
                ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(Onboarding.Instance.ShouldShowFinishPrompt());

                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {                
                    ReplayManager.Instance.ReplayerUIManager.GetLearnUI().descriptionPanel.SetActive(true);
                }
            }
            
            MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(false);
            if (showChallengeGallery == false)
            {
                inUse = false;
            }
            
            // Leaving without the slide-in panel during the ReadyForUnlockWorldIntro onboarding
            // phase also exits the challenge map.
            if (slideInPanel == false && Onboarding.Instance.phase == Onboarding.Phase.ReadyForUnlockWorldIntro)
            {
                ChallengeManager.Instance.ExitChallengeMap();
            }
        }

        public IEnumerator CompleteReadyForSnapshot()
        {
            var designInfo = ShapeManager.Instance.GetDesign();

            // Marks the design shared when membership is optional, or when it is mandatory and the
            // user is a full member; otherwise isShared keeps its existing value.
            if ((SocialManager.Instance.CurrentUserHasFullMemberPrivileges &&
                 SocialManager.Instance.MembershipMandatory) || (!SocialManager.Instance.MembershipMandatory))
            {
                designInfo.isShared = true;
            }

            titleInput.value = designInfo.title.Trim();
            descriptionInput.value = designInfo.description.Trim();

            ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(false);

            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
            {               
                ReplayManager.Instance.ReplayerUIManager.GetLearnUI().descriptionPanel.SetActive(false);
            }

            // Only a design changed since the last recorded save, where lastChange differs from
            // lastChangeSaveTime, is prepared for saving and gets a new modification date; a
            // neverSaved design also flags that a new design is being created.
            if (ShapeManager.Instance != null && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().lastChange != ShapeManager.Instance.lastChangeSaveTime)                                             
            {
                if (designInfo.neverSaved)
                {
                    DesignManager.Instance.creatingNewDesign = true;
                }

                ShapeManager.Instance.PrepareCanvasToSave();
                designInfo.modificationDate = DateTime.Now;
            }

            // The 0.5 s wait outlasts the 0.3 s fade, so the snapshot is taken once the screen is
            // black; the fade back starts only after GetSnapshotAndSave has finished.
            CameraFader.Instance.FadeToBlack(0.3f, gameObject);
            yield return new WaitForSeconds(0.5f);

            yield return StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, true));
            CameraFader.Instance.FadeBackIn(0.5f);
            
            // True only in complete mode with an active, not yet complete challenge while online.
            bool ChallengeNotComplete()
            {
                if (panelType == PanelType.complete && 
                    ChallengeManager.Instance.activeChallenge != null && 
                    ChallengeManager.Instance.activeChallenge.Status != "complete" && 
                    SocialManager.IsConnectedToInternet)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // The panel appears for an unfinished online challenge or in the competition module;
            // in every other case the design process ends straight away and no panel is shown.
            if (ChallengeNotComplete() || DesignManager.Instance.currentModule == EnuDesignType.Competition)
            {
                ShowCompletePanel(ShapeManager.Instance.GetDesign().GetFullResSnapshot(false), designInfo.title, SocialManager.Instance.m_sUsername);
            }
            else
            {
                DesignManager.Instance.EndCompleteDesignProcess();
            }
        }

        public void ShowCompletePanel(Texture2D texture, string picName, string authorName, bool resetPolaroidIcons = true)
        {
            var designInfo = ShapeManager.Instance.GetDesign();
            var designTitle = designInfo.title;
            var designDescription = designInfo.description;
            
            // Arabic text is shaped for display, and the SL_NGUIInput, when present, gets both the
            // original and the shaped text; ContinueCompleteDesignProcess later reads
            // textBeforeFixes back so the saved title is the unshaped original.
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(designTitle))
            {
                var temp = designTitle;
                designTitle = ArabicSupport.ArabicFixer.Fix(designTitle);

                if (titleInput.GetComponent<SL_NGUIInput>())
                {
                    titleInput.GetComponent<SL_NGUIInput>().UpdateTextBeforeFixes(temp);
                    titleInput.GetComponent<SL_NGUIInput>().UpdateFixedText(designTitle);
                }
            }

            if (ArabicSupport.ArabicFixer.HasArabicCharacters(designDescription))
            {
                var temp = designDescription;         // To cache the original to apply to input, as the input box behaves differently
                designDescription = ArabicSupport.ArabicFixer.Fix(designDescription);
                // The description is also rewrapped to the label's width and font so shaped
                // multi-line text breaks at the right places.
                designDescription = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(designDescription, descriptionInput.label.width, descriptionInput.label.bitmapFont, descriptionInput.label.ArabicFontSize);
                
                if (descriptionInput.GetComponent<SL_NGUIInput>())
                {
                    descriptionInput.GetComponent<SL_NGUIInput>().UpdateTextBeforeFixes(temp);
                    descriptionInput.GetComponent<SL_NGUIInput>().UpdateFixedText(designDescription);
                }
            }
            
            titleInput.value = designTitle;
            descriptionInput.value = designDescription;

            // sharedMaterial changes the material asset used by every renderer that shares it,
            // which is why ContinueCompleteDesignProcess sets both textures back to null.
            authorRenderer.sharedMaterial.mainTexture = UserSettings.Instance.heroTexture.mainTexture;
            authorRenderer.sharedMaterial.SetTexture("_EmissionMap", UserSettings.Instance.heroTexture.mainTexture);

            // The standard bottom panel needs an active, unfinished, online challenge that is
            // neither curriculum nor custom and has a reward value; ResetToStandardPanel receives
            // this flag.
            bool shouldShowStandardBottomPanel = panelType == PanelType.complete
                                                 && ChallengeManager.Instance.activeChallenge != null 
                                                 && ChallengeManager.Instance.activeChallenge.Status != "complete" 
                                                 && ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.curriculum
                                                 && ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.custom
                                                 && SocialManager.IsConnectedToInternet 
                                                 && !string.IsNullOrEmpty(ChallengeManager.Instance.activeChallenge.rewardValue);

            if (panelType == PanelType.complete)
            {
                CompleteStepsHandler.Instance.hasDoneLastStep = false;
                CompleteStepsHandler.Instance.cancelButton.SetActive(true);
                CompleteStepsHandler.Instance.strikethroughPublic.SetActive(!ShapeManager.Instance.GetDesign().isShared);
                CompleteStepsHandler.Instance.tutorial = false;
                CompleteStepsHandler.Instance.completeMasterPanel.SetActive(true);
            }
            else
            {
                emailInput.value = SocialManager.Instance.m_sEmail;     // Read-only (active/default text color) for UAE users
                // Besides greying the text, disabling the collider stops the field from being
                // clicked for editing.
                if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging || SocialManager.Instance.oAuthService == "uaemoe" || SocialManager.Instance.oAuthService == "uaeese")
                {
                    emailInput.defaultColor = ReferenceManagerSplash.Instance.colourMidGrey;
                    emailInput.activeTextColor = ReferenceManagerSplash.Instance.colourMidGrey;
                    emailInput.GetComponent<BoxCollider>().enabled = false;
                }
            }

            CompleteStepsHandler.Instance.ResetToStandardPanel(shouldShowStandardBottomPanel);
            
            // With no snapshot, MAK_Logo.png from StreamingAssets is loaded instead; a failed
            // decode or an image of 8 pixels or less on a side is discarded, leaving the polaroid
            // without a texture.
            if (texture == null)
            {
                string path = Application.streamingAssetsPath + "/MAK_Logo.png";
                if (File.Exists(path))
                {
                    byte[] fileData = File.ReadAllBytes(path);
                    // The 4x4 size is only a starting size; LoadImage resizes the texture to the
                    // decoded image.
                    texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
                    if (!texture.LoadImage(fileData) || texture.width <= 8 || texture.height <= 8)
                    {
                        Destroy(texture);
                        texture = null;
                        Debug.LogError("File MAK_Logo.png is not a valid texture.");
                    }
                    else
                    {
                        texture.name = "Full res - MAK_Logo.png " + texture.width.ToString() + "x" + texture.height.ToString() + "";
                    }
                }
                else
                {
                    Debug.LogError("Missing default image: " + path);
                }
            }
            polaroidUITexture.mainTexture = texture;
            
            if (texture != null)
            {
                // Fits the image by a centred crop: each ratio is widget size over texture size,
                // and when either exceeds 1 both are divided by the larger so it becomes 1. E.g.
                // widget 400x300 with texture 200x300 gives w=2, h=1, so w=1, h=0.5 and uvRect (0,
                // 0.25, 1, 0.5), the middle half of the height. Widget 400x300 with texture
                // 800x600 gives w=h=0.5, no rescale, and uvRect (0.25, 0.25, 0.5, 0.5), the
                // central 400x300 pixels.
                float w = (float)polaroidUITexture.width / texture.width, h = (float)polaroidUITexture.height / texture.height;
                if (w > 1f || h > 1f)
                {
                    if (w > h)
                    {
                        h /= w;
                        w = 1f;
                    }
                    else
                    {
                        w /= h;
                        h = 1f;
                    }
                }
                polaroidUITexture.uvRect = new Rect(0.5f * (1f - w), 0.5f * (1f - h), w, h);
            }

            polaroidOverlaySprite.color = ReferenceManagerStart.Instance.polaroidOverlayColour;
            polaroidOverlaySprite.gameObject.SetActive(true);
            polaroidUITexture.gameObject.SetActive(true);
            // An empty author name hides the label; in Arabic the name goes before the localized
            // "created by" text instead of after it.
            if (authorName != "")
            {
                polaroidAuthorLabel.gameObject.SetActive(true);
                string createdBy = LanguageManager.Instance.GetTextValue("DetailsPanel1");
                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
                {
                    polaroidAuthorLabel.text = authorName + " " + createdBy;
                }
                else
                {
                    polaroidAuthorLabel.text = createdBy + " " + authorName;
                }
            }
            else
            {
                polaroidAuthorLabel.gameObject.SetActive(false);
            }

            rootPanel.SetActive(true);

            if (panelType == PanelType.competition)
            {
                // The placeholder is read only once per panel instance, because
                // _defaultAgeGroupValue stays set afterwards.
                if (_defaultAgeGroupValue == string.Empty)
                {
                    ageRangePopup.value = LanguageManager.Instance.GetTextValue("CompChooseAgeGroup");
                    _defaultAgeGroupValue = ageRangePopup.value;
                }
            }

            
            // The overlay sprite was just made visible in the configured overlay colour, and this
            // coroutine fades it out.
            StartCoroutine(FadeOutPolaroidOverlay());
        }

        /// <summary>
        /// Only custom challenges get a rating step; with no active challenge or another type,
        /// nothing changes.
        /// </summary>
        void ShowRateChallengePanel()
        {
            var aChallenge = ChallengeManager.Instance.activeChallenge;
            if (aChallenge == null || aChallenge.challengeType != Challenge.ChallengeType.custom)
            {
                return;
            }

            // A myRating of -1 means not yet rated and shows no stars; otherwise the first
            // myRating stars are lit, e.g. 3 lights indices 0, 1 and 2.
            if (aChallenge.myRating != -1)
            {
                for (int i = 0; i < rateChallengeStars.Length; i++)
                {
                    rateChallengeStars[i].gameObject.SetActive(i < aChallenge.myRating);
                }
            }
            else
            {
                for (int i = 0; i < rateChallengeStars.Length; i++)
                {
                    rateChallengeStars[i].gameObject.SetActive(false);
                }
            }

            _ratedChallenge = false;
            
            MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(false);
            
            // The polaroid and bottom panels are hidden while rating; CancelRateChallenge restores
            // them along with the masked makers.
            CompleteStepsHandler.Instance.standardBottomPanel.SetActive(false);
            CompleteStepsHandler.Instance.polaroidPanel.SetActive(false);

            rateChallengePanel.SetActive(true);
        }

        public void CancelRateChallenge()
        {
            MaskedMakers.Instance.ShowMaskedMakersOnCompleteScreen();
            rateChallengePanel.SetActive(false);
            CompleteStepsHandler.Instance.polaroidPanel.SetActive(true);
            CompleteStepsHandler.Instance.standardBottomPanel.SetActive(true);
        }

        public void RateStarPressed(GameObject star)
        {
            // The star GameObject's name must parse as an integer and gives the number of stars to
            // light, so a star named 4 lights the first four; Int32.Parse throws on a non-numeric
            // name.
            MasterAudio.PlaySoundAndForget("RateStar", 1f, null, 0f, "RateStar" + star.name);
            RateChallenge(ChallengeManager.Instance.activeChallenge, Int32.Parse(star.name));
        }

        public void RateChallenge(Challenge challenge, int stars)
        {
            for (int i = 0; i < rateChallengeStars.Length; i++)
            {
                rateChallengeStars[i].gameObject.SetActive(i < stars);
            }

            _ratedChallenge = true;
        }

        /// <summary>
        /// Stars are lit as a prefix by both RateChallenge and ShowRateChallengePanel, so the index
        /// of the first hidden star equals the lit count; with every star lit it returns 5.
        /// </summary>
        int GetRatingFromPanel()
        {
            for (int i = 0; i < rateChallengeStars.Length; i++)
            {
                if (rateChallengeStars[i].gameObject.activeSelf == false)
                {
                    return i;
                }
            }
            return 5;
        }

        public void CloseChallengeRating()
        {
            var aChallenge = ChallengeManager.Instance.activeChallenge;

            if (_ratedChallenge)
            {
                int rating = GetRatingFromPanel();
                // Aggregates change only when the rating differs. A first rating adds one to
                // rateCount and the value to rateSum; a change swaps old for new in rateSum, e.g.
                // 2 to 4 gives rateSum minus 2 plus 4 with rateCount unchanged. The server is then
                // told the new rating.
                if (rating != aChallenge.myRating)
                {
                    if (aChallenge.myRating == -1)
                    {
                        aChallenge.rateCount++;
                        aChallenge.rateSum += rating;
                    }
                    else
                    {
                        aChallenge.rateSum -= aChallenge.myRating;
                        aChallenge.rateSum += rating;
                    }

                    aChallenge.myRating = rating;

                    SocialManager.Instance.RateChallenge(aChallenge.id, rating, HandleSocialEvents.Instance.gameObject);
                }
            }

            // Closing the rating also completes the challenge if it was not already complete,
            // bumping the local completes count and refreshing the browser's selected entry before
            // the normal end of the process.
            if (aChallenge.Status != "complete")
            {
                ChallengeManager.Instance.CompleteActiveChallenge();
                aChallenge.completes++;
                ChallengeBrowser.Instance.UpdateSelectedChallenge();
            }

            rateChallengePanel.SetActive(false);
            EndCompleteDesignProcess();
        }

        IEnumerator FadeOutPolaroidOverlay()
        {
            // Nothing to fade when the overlay is hidden.
            if (polaroidOverlaySprite.gameObject.activeSelf == false)
            {
                yield break;
            }


            // Alpha drops by deltaTime/0.8 each frame, so a fully opaque overlay clears in about
            // 0.8 s; the last step clamps to 0 so the loop ends.
            while (polaroidOverlaySprite.color.a > 0)
            {
                Color col = polaroidOverlaySprite.color;
                float alphaChange = Time.deltaTime / 0.8f;
                if ((col.a - alphaChange) > 0)
                {
                    col.a -= alphaChange;
                }
                else
                {
                    col.a = 0;
                }
                polaroidOverlaySprite.color = col;
                yield return null;
            }
        }

        public void FinishButtonPressed()
        {
            if (ChallengeManager.Instance.activeChallenge != null 
                && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.custom)
            {
                ShowRateChallengePanel();
            }
            else
            {
                EndCompleteDesignProcess();
            }
        }

        public void EndCompleteDesignProcess(bool skipGallery = false, bool viewMoreChallengeDesigns = false)
        {
            // The first finish ever is recorded in the local user info and, when online, rewarded
            // with points under "used_finish_process".
            if (panelType == PanelType.complete)
            {
                // Mark that the Personal Details process has been completed
                if (!SocialManager.Instance.userHasUsedFinishProcess)
                {
                    SocialManager.Instance.userHasUsedFinishProcess = true;
                    SocialManager.Instance.localUserInfo.hasUsedFinishProcess = true;
                    SocialManager.Instance.localUserInfo.Save();
                    if (SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        SocialManager.Instance.AwardPoints("used_finish_process", null, false);
                    }
                }
            }
            
            if (panelType == PanelType.complete)
            {
                CompleteStepsHandler.Instance.completeMasterPanel.SetActive(false);
                CompleteStepsHandler.Instance.CurrentCompleteStep = 1;
                CompleteStepsHandler.Instance.tutorial = false;
            }
            else if (panelType == PanelType.competition)
            {
                // For competitions the process goes on only after a successful submission, and
                // only when the reminder popup's callback runs, which then shows the thank-you
                // popup; a failed submission returns with the panel still open for corrections.
                if (SubmitCompetitionEntry())
                {
                    PopupGenerator.ShowViewPopup("CompetitionReminderPopup",
                        (System.Action)(() =>
                        {
                            ContinueCompleteDesignProcess(skipGallery, viewMoreChallengeDesigns);
                            PopupGenerator.ShowViewPopup("CompetitionThankYouPopup");
                        })
                    );
                    return;
                }
                else
                {
                    return;
                }
            }

            ContinueCompleteDesignProcess(skipGallery, viewMoreChallengeDesigns);
        }

        void ContinueCompleteDesignProcess(bool skipGallery, bool viewMoreChallengeDesigns)
        {
            Competition.Instance.editingEntryViaArena = false;
            Competition.Instance.creatingNewEntry = false;

            authorRenderer.sharedMaterial.mainTexture = null;
            authorRenderer.sharedMaterial.SetTexture("_EmissionMap", null);


            // The gallery follows only if not skipped, a challenge is active, the user is online,
            // and the challenge is neither the onboarding dummy curriculum challenge nor advanced;
            // Close gets the same flag so inUse stays set on that path.
            bool showChallengeGallery = 
                skipGallery == false && 
                ChallengeManager.Instance.activeChallenge != null && 
                SocialManager.Instance.m_bIsConnectedToInternet && 
                ChallengeManager.Instance.activeChallenge != Onboarding.Instance.dummyCurriculumChallenge &&
                ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.advanced;
            Close(false, showChallengeGallery);

            ChallengeManager.Instance.ClearMeshReward();
            var designInfo = ShapeManager.Instance.GetDesign();
            // Arabic values read from the inputs are shaped display text, so the original stored
            // by ShowCompletePanel through SL_NGUIInput is used instead when that component
            // exists.
            var titleValue = titleInput.value.Trim();
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(titleValue))
            {
                if (titleInput.GetComponent<SL_NGUIInput>())
                {
                    titleValue = titleInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
                }
            }

            var descriptionValue = descriptionInput.value.Trim();
            if (ArabicSupport.ArabicFixer.HasArabicCharacters(descriptionValue))
            {
                if (descriptionInput.GetComponent<SL_NGUIInput>())
                {
                    descriptionValue = descriptionInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
                }
            }
            
            if (designInfo != null)
            {
                // Saves only when the title or description actually changed; lastChangeSaveTime is
                // synced to lastChange so the design counts as saved for the check in
                // CompleteReadyForSnapshot.
                if (titleValue != designInfo.title || designInfo.description != descriptionValue)
                {
                    designInfo.title = titleValue;
                    designInfo.description = descriptionValue;
                    designInfo.modificationDate = DateTime.Now;
                    ShapeManager.Instance.lastChangeSaveTime = designInfo.lastChange;
                    HandleSocialEvents.Instance.SaveChanges(designInfo, false, 0f, false);
                }
            }
            

            if (showChallengeGallery)
            {
                ChallengeManager.Instance.ShowChallengeGallery();
            }
            else
            {
                ShapeManager.Instance.ShowHideEditorSlidePanel(true);
                // On the user's first design, the flag is saved locally and reported to the server
                // when online.
                if (!SocialManager.Instance.userHasCreatedFirstDesign)
                {
                    SocialManager.Instance.userHasCreatedFirstDesign = true;
                    SocialManager.Instance.localUserInfo.hasCreatedFirstDesign = true;
                    SocialManager.Instance.localUserInfo.Save();
                    if (SocialManager.Instance.m_bIsConnectedToInternet)
                        SocialManager.Instance.UserCreatedFirstDesign();
                }

                DesignManager.Instance.LeaveEditor(false, viewMoreChallengeDesigns);
            }
        }

        /// <summary>
        /// Validates the competition form and submits the entry; returns false on a validation
        /// error or when the no-connection popup is shown, and reports only the first failing
        /// check.
        /// </summary>
        bool SubmitCompetitionEntry()
        {
            bool showSpeech = false;
            GameObject errorWarning = null;
            string thingInQuestion = string.Empty;
            
            // Accepts a local part of letters, digits and ._%+-, then @, one or more labels each
            // ending in a dot, and a final label of two or more letters or "museum", ignoring
            // case; a domain with no dot fails.
            var regex = new Regex(@"^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+(?:[A-Z]{2,}|museum)$", RegexOptions.IgnoreCase);
            bool isEmailValid = regex.IsMatch(emailInput.value.Trim());
            
            // A title is required whenever the title input is empty; the inner non-empty branch
            // can never run under that test.
            if (titleInput.value.Trim() == string.Empty)
            {
                if (titleInput.value.Trim() != string.Empty)
                {
                    var design = ShapeManager.Instance.GetDesign();
                    design.title = titleInput.value.Trim();
                    design.modificationDate = DateTime.Now;
                    ShapeManager.Instance.lastChangeSaveTime = design.lastChange;
                    HandleSocialEvents.Instance.SaveChanges(design);
                }
                else
                {
                    showSpeech = true;
                    errorWarning = missingTitleError;
                    thingInQuestion = "MissingTitle";
                }
            }
            else
            {
                // Checks run in order and stop at the first failure: description, email unless a
                // school user, age group, then agreement.
                if (descriptionInput.value.Trim() == "")
                {
                    showSpeech = true;
                    errorWarning = missingDescriptionError;
                    thingInQuestion = "MissingDescription";
                }
                
                else if (!isEmailValid && !UserSettings.Instance.IsSchoolUser)          // Temporary bypass for School User's until sponsors provide new rules
                {
                    showSpeech = true;
                    errorWarning = missingEmailError;
                    thingInQuestion = "InvalidEmail";
                }
                else if (ageRangePopup.value == _defaultAgeGroupValue)
                {
                    showSpeech = true;
                    errorWarning = ageGroupError;
                    thingInQuestion = "MissingAgeGroup";
                }
                
                else if (agreementToggle.value == false)
                {
                    showSpeech = true;
                    errorWarning = notAgreedError;
                    thingInQuestion = "NotAgreed";
                }
            }

            if (showSpeech == false)
            {
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    // A stored design_id means the user already has a submission, which is logged
                    // as an update and passed along; otherwise an empty id is sent.
                    var existingDesignId = Competition.Instance.currentCompetitionDetails != null && Competition.Instance.currentCompetitionDetails.userSubmission != null
                                           ? Competition.Instance.currentCompetitionDetails.userSubmission.design_id : "";

                    if (existingDesignId != string.Empty)
                    {
                        AnalyticsManager.Instance.LogEvent("Competition:Entry:Updated");
                    }
                    var designInfo = ShapeManager.Instance.GetDesign();
                    SocialManager.Instance.SubmitDesignToCompetition(Competition.Instance.currentCompetitionDetails.id, designInfo.globalUID, descriptionInput.value, ageRangePopup.value, false, Competition.Instance.gameObject, existingDesignId);
                    DesignManager.Instance.ShowLoadingIndicator(false);
                    Competition.Instance.justSubmitEntry = true;

                    TODOList.Instance.DidTask(TODOList.Objective.EnterCompetition);
                }
                else if (SocialManager.IsConnectedToInternet == false)
                {
                    var lang = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lang.GetTextValue("PopupTitle17"),
                                        lang.GetTextValue("ConnectionError"),
                                        lang.GetTextValue("ButtonOk"));
                    return false;
                }
            }

            // The speech bubble is given the key of the failed check, and that check's error
            // object restarts its colour tween from the beginning so it flashes on every failed
            // attempt.
            if (showSpeech)
            {
                speechBubble.SaySomething(thingInQuestion);
                errorWarning.GetComponent<TweenColor>().ResetToBeginning();
                errorWarning.GetComponent<TweenColor>().PlayForward();
                return false;
            }

            return true;
        }

        void StartRotateEditorShapesCamera()
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().ActivateConstantRotation(0);
        }

        void StopRotatingEditorShapesCamera()
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().StopConstantRotation();
        }
    }
}
