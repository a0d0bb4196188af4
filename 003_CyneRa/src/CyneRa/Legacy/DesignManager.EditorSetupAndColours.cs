/*
 * Switches the app from its home screens into the design editor once a design has loaded, and
 * holds helpers for editor tab state, owned-design queries, palette colours and the background
 * colour. FinishGoingToEditor reads many shared singletons and this class's own state
 * (designLoadReason, ownerOfCurrentDesign, currentModule, selectedDesign, creatingNewDesign).
 * Those fields must therefore be set before it runs with isReady true. From that state it sets up
 * cameras, the default tool, challenge labels, hero slots, competition finish buttons, purchase
 * prompts and game hooks, then resets the per-session counters. UpdateDynamicTabButtonShields runs
 * at the end of that sequence and can also be called alone. The Color32 overload of
 * SetBackgroundColor converts to hex and hands off to the string overload, which does the actual
 * work.
 */
using System;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;


using System.Collections.Generic;

using ArabicSupport;

using DarkTonic.MasterAudio;

using DataModel;

using Doozy.Engine.UI;

using FishNet.Object;


using CyneRa.Common;






using CyneRa.Legacy;


using CyneRa.PrintCheck;

using Obvious.Soap;

using SmartLocalization;

using UnityEngine;


namespace CyneRa.Legacy
{
    public partial class DesignManager : MonoBehaviour
    {
        /// <summary>
        /// Does nothing unless isReady is true. isNew only matters near the end: it chooses between
        /// the active game's DesignCreated and DesignLoaded, and quiz or talk-show challenges and
        /// tutorial games always get DesignLoaded.
        /// </summary>
        public void FinishGoingToEditor(bool isReady, bool isNew = false)
        {
            if (isReady)
            {
                AnalyticsManager.Instance.LogScreen("editor");
                TurnOnEditorLights();
                // The camera cube is shown only for the owner's own user design that is not a
                // HeroLook or Planet, and inside a competition only when the entry is still
                // editable. GetDesign() is null-checked before its designType is read.
                if (ReferenceManagerSplash.Instance.cameraCubeController != null && ownerOfCurrentDesign && 
                (currentModule != EnuDesignType.Competition || Competition.Instance.CanEditSelectedDesign()) &&
                ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.HeroLook && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Planet
                && designLoadReason == DesignLoadReason.userDesign)
                    ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
                if (ShapeManager.Instance.menuControl != null)
                    ShapeManager.Instance.menuControl.CloseInstant();
                // Falls back to currentModule when no design is loaded. Later type checks use this
                // value, while the competition checks use currentModule directly.
                EnuDesignType enuDesignType = ((ShapeManager.Instance.GetDesign() != null) ? ShapeManager.Instance.GetDesign().designType : currentModule);
                // Only a right-hand hero design with the body slot selected is flipped for the
                // left hand.
                if (enuDesignType == EnuDesignType.HeroRightHand && HeroEditor.Instance.selectedSlot == MeshType._01_body)
                    HeroEditor.Instance.FlipDesignForLeftHand();
                // Only the x of the anchor changes: -375 for Hero designs, -300 for every other
                // type. y and z are kept.
                ReferenceManagerSplash.Instance.cameraCubeAnchor.localPosition = new Vector3((enuDesignType == EnuDesignType.Hero) ? (-375) : (-300), ReferenceManagerSplash.Instance.cameraCubeAnchor.localPosition.y, ReferenceManagerSplash.Instance.cameraCubeAnchor.localPosition.z);
                // Becomes true only when the auto-pass intro popup below is shown. It is checked
                // later, where a true value stops the editor from opening the Challenge tab.
                bool showingArabicTutorial = false;
                // The video button appears only when there is an active challenge whose url is
                // neither null nor empty.
                ReferenceManagerStart.Instance.watchChallengeVideoEditorButton.SetActive(ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.url != null && ChallengeManager.Instance.activeChallenge.url != string.Empty);
                if (ChallengeManager.Instance.activeChallenge != null)
                {
                    string challengeTitle = ChallengeManager.Instance.activeChallenge.title;
                    // Uses the description when it has text, turning literal backslash-n pairs
                    // into real line breaks. Otherwise it falls back to the subtitle.
                    string challengeDescription = ((!string.IsNullOrEmpty(ChallengeManager.Instance.activeChallenge.description)) ? ChallengeManager.Instance.activeChallenge.description.Replace("\\n", "\n") : ChallengeManager.Instance.activeChallenge.subtitle);
                    // The shown values go to the labels. They differ from the challenge values
                    // only when Arabic text is wrapped below. The challenge values themselves are
                    // reshaped in place and reused by the intro popup.
                    string shownTitle = challengeTitle;
                    string shownDescription = challengeDescription;
                    if (ArabicFixer.IsCurrentLanguageArabic)
                    {
                        // Records that right alignment was applied, so a later non-Arabic call
                        // restores the original alignments once and then clears the flag.
                        hasBeenArabic = true;
                        UILabel challengeTitleLabel = ReferenceManagerStart.Instance.challengeTitleLabel;
                        UILabel challengeDescriptionLabel = ReferenceManagerStart.Instance.challengeDescriptionLabel;
                        // textBeforeFixes keeps the unshaped strings before any reshaping happens.
                        challengeTitleLabel.textBeforeFixes = challengeTitle;
                        challengeDescriptionLabel.textBeforeFixes = challengeDescription;
                        if (ArabicFixer.HasArabicCharacters(challengeTitle))
                        {
                            challengeTitle = ArabicFixer.Fix(challengeTitle, showTashkeel: true);
                            // The title is wrapped to the label width, while the description below
                            // is wrapped to overflowWidth.
                            shownTitle = ArabicFixer.GetCorrectMultiLineText(challengeTitle, challengeTitleLabel.width, challengeTitleLabel.font, challengeTitleLabel.ArabicFontSize);
                        }
                        if (ArabicFixer.HasArabicCharacters(challengeDescription))
                        {
                            challengeDescription = ArabicFixer.Fix(challengeDescription, showTashkeel: true);
                            shownDescription = ArabicFixer.GetCorrectMultiLineText(challengeDescription, challengeDescriptionLabel.overflowWidth, challengeDescriptionLabel.font, challengeDescriptionLabel.ArabicFontSize);
                        }
                        // Right alignment is set whenever Arabic is the current language, even if
                        // neither string contains Arabic characters.
                        ReferenceManagerStart.Instance.challengeTitleLabel.alignment = NGUIText.Alignment.Right;
                        ReferenceManagerStart.Instance.challengeDescriptionLabel.alignment = NGUIText.Alignment.Right;
                    }
                    else if (hasBeenArabic)
                    {
                        hasBeenArabic = false;
                        ReferenceManagerStart.Instance.challengeTitleLabel.alignment = originalTitleAlignment;
                        ReferenceManagerStart.Instance.challengeDescriptionLabel.alignment = originaleDescriptionAlignment;
                    }
                    ReferenceManagerStart.Instance.challengeTitleLabel.text = shownTitle;
                    ReferenceManagerStart.Instance.challengeDescriptionLabel.text = shownDescription;
                    // The mark button appears only for curriculum challenges whose status is
                    // "waiting" while local assessment is active.
                    ReferenceManagerStart.Instance.challengeMarkButton.SetActive(ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.curriculum && ChallengeManager.Instance.activeChallenge.Status == "waiting" && LocalAssessmentManager.Instance.LocalAssessmentActive());
                    ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(Onboarding.Instance.ShouldShowFinishPrompt());

                    // For an auto-pass challenge with an empty design, shows the challenge text
                    // followed by a localised post-intro line in an info popup.
                    if (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.autoPass && DesignIsEmpty(ShapeManager.Instance.GetDesign()))
                    {
                        string description = challengeDescription + "\n\n" + LanguageManager.Instance.GetTextValue("ChallengePostIntro");
                        PopupManager.Instance.ShowInfoPopup(challengeTitle, description, LanguageManager.Instance.GetTextValue("ChallengeGetStarted"));
                        showingArabicTutorial = true;
                    }
                    // Only custom and daily challenges that faded out fade back in. Clearing
                    // fadedOutMission stops the slide-in sound and fade from repeating on the next
                    // editor entry.
                    if (ChallengeManager.Instance.fadedOutMission && (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.custom || ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.daily))
                    {
                        MasterAudio.PlaySoundAndForget("SlideIn");
                        CameraFader.Instance.FadeBackIn();
                        ChallengeManager.Instance.fadedOutMission = false;
                    }
                }
                // hasPopupTutorial is true when the active challenge has a popup tutorial, matched by its
                // English title.
                bool hasPopupTutorial = ChallengeManager.Instance.activeChallenge != null && PopupTutorials.Instance.PopupTutorialExists(ChallengeManager.Instance.activeChallenge.englishTitle);
                if (PerfManager.Instance != null )
                {
                    // On low-memory devices or states, clears the gallery items and the game
                    // scroller before the editor takes over.
                    if (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState())
                    {
                        ClearGalleryItems();
                        GameBrowser.Instance.gameScroller.Clear();
                    }
                }
                if (SelectedGalleryItem.Instance)
                {
                    SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
                }
                // Home-screen cameras are switched off before the editor cameras are switched on.
                EventManager.EnableHomeScreenCameras(false, false, false, false);
                EventManager.EnableEditorCameras(true);
                if (SelectedGalleryItem.Instance && Instance.selectedGalleryItemRoot.activeSelf)
                {
                    Instance.selectedGalleryItemRoot.SetActive(false);
                }
                // Set early because later calls can depend on it. SetBackgroundColor, for example,
                // writes bgColor into the design only while this is true.
                ShapeManager.Instance.isEditorEnabled = true;
                if (TextPanelState.Instance != null)
                    TextPanelState.Instance.OnLayerSelect(null, false);
                ShapeManager.Instance.IsRotationHandlesOn = false;
                // Voxel designs apply stored dimensions when that feature is on. The tool is reset
                // to Add, except in tutorial games and the four named challenges, which keep their
                // current tool.
                if (enuDesignType == EnuDesignType.Voxel)
                {
                    if (DimensionsManager.Instance.IsDimensionsEnabled)
                    {
                            World.Instance.SetDimensionsFromData();
                    }
                    if (GameMaker.Instance.ActiveGame == null || !GameMaker.Instance.ActiveGame.tutorial)
                    {
                        if (ChallengeManager.Instance.activeChallenge == null || (ChallengeManager.Instance.activeChallenge.englishTitle != "Beard maker" && ChallengeManager.Instance.activeChallenge.englishTitle != "Open a present!" && ChallengeManager.Instance.activeChallenge.englishTitle != "Spooky painting" && ChallengeManager.Instance.activeChallenge.englishTitle != "Alien attack!"))
                        {
                            // When Add is not selected, clicks it and calls ChangeSelection on
                            // each other tool button. When Add is already selected, it only
                            // reapplies blocker mode for Add.
                            if (!ReferenceManagerStart.Instance.selectableAdd.GetComponent<UIButtonSelectable>().isSelected)
                            {
                                ReferenceManagerStart.Instance.selectableAdd.OnClick();
                                ReferenceManagerStart.Instance.selectableCamera.ChangeSelection();
                                ReferenceManagerStart.Instance.selectableSubtract.ChangeSelection();
                                ReferenceManagerStart.Instance.selectablePaint.ChangeSelection();
                                ReferenceManagerStart.Instance.selectableBoxAdd.ChangeSelection();
                                ReferenceManagerStart.Instance.selectableBoxSubtract.ChangeSelection();
                                ReferenceManagerStart.Instance.selectableBoxPaint.ChangeSelection();
                                ReferenceManagerStart.Instance.selectableFillPaint.ChangeSelection();
                                ReferenceManagerStart.Instance.selectableFace.ChangeSelection();
                            }
                            else
                            {
                                ReferenceManagerStart.Instance.SelectedBlockerMode(ReferenceManagerStart.Instance.selectableAdd);
                            }
                        }
                    }
                }
                // Both hero types move the editor hero onto the Shapes layer and turn it to (90,
                // 180, 0).
                if (enuDesignType == EnuDesignType.Hero || enuDesignType == EnuDesignType.HeroLook)
                {
                    NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Shapes"));
                    ReferenceManagerSplash.Instance.editorHero.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
                    if (enuDesignType == EnuDesignType.Hero)
                    {
                        // Slot choice: the look button for a normal hero not sent here to edit,
                        // the skin button for a temp hero not sent here to edit, and reselecting
                        // the current slot in every other case. A button already selected is not
                        // clicked again.
                        if (!HeroEditor.Instance.goToEditHero && !LoginManager.Instance.EditingTempHero && !HeroEditor.Instance.lookButton.isSelected)
                        {
                            HeroEditor.Instance.lookButton.OnClick();
                        }
                        else if (!HeroEditor.Instance.goToEditHero && LoginManager.Instance.EditingTempHero && !HeroEditor.Instance.skinButton.isSelected)
                        {
                            HeroEditor.Instance.skinButton.OnClick();
                        }
                        else
                        {
                            HeroEditor.Instance.ReselectSelectedSlot();
                        }
                    }
                    // goToEditHero is used once per editor entry and then cleared.
                    if (HeroEditor.Instance.goToEditHero)
                    {
                        HeroEditor.Instance.goToEditHero = false;
                    }
                    // A temp hero always starts the hero popup tutorial. Without data, its skin is
                    // set to "clear". With data, the tutorial is pushed past its current step.
                    if (LoginManager.Instance.EditingTempHero)
                    {
                        PopupTutorials.Instance.StartPopupTutorial("hero");
                        if (!LoginManager.Instance.TempHeroHasData)
                        {
                            HeroEditor.Instance.SelectPart(MeshType.HeroSkin, "clear", null, false, ReferenceManagerSplash.Instance.editorHero, true, false, true);
                        }
                        else
                        {
                            PopupTutorials.Instance.ForceTutorialToFinishStep();
                        }
                    }
                    // Buy-button locks are visible only while a temp hero is being edited.
                    // Destroyed or null entries are skipped.
                    foreach (GameObject bbl in HeroEditor.Instance.buyButtonLocks)
                    {
                        if (bbl)
                        {
                            bbl.SetActive(LoginManager.Instance.EditingTempHero);
                        }
                    }
                }
                ShapeManager.Instance.EvaluateMode();
                // isLockedCompetitionEntry is true when the design is a competition entry that cannot be edited.
                bool isLockedCompetitionEntry = currentModule == EnuDesignType.Competition && !Competition.Instance.CanEditSelectedDesign();
                 // Entering a competition design hides the zone panel if it is still open.
                 if(currentModule == EnuDesignType.Competition && Competition.Instance.zonePanel.activeSelf)
                {
                    Competition.Instance.zonePanel.SetActive(false);
                }
                Competition.Instance.SetCompetitionDescriptionPanelState(isLockedCompetitionEntry, enuDesignType);
                // isOwnCompetitionEntry is true when the open design is the user's own entry in the current
                // competition. In that case, the finish buttons read "Enter" and turn green
                // instead of purple.
                bool isOwnCompetitionEntry = ShapeManager.Instance.GetDesign() != null && Competition.Instance.currentCompetitionDetails != null && Competition.Instance.currentCompetitionDetails.userSubmission != null && Competition.Instance.currentCompetitionDetails.userSubmission.design_id == ShapeManager.Instance.GetDesign().globalUID;

                foreach (UILabel fl in ReferenceManagerStart.Instance.finishLabels)
                {
                    fl.text = LanguageManager.Instance.GetTextValue((isOwnCompetitionEntry) ? "ButtonEnter" : "ButtonFinish");
                }
                foreach (UISprite fs in ReferenceManagerStart.Instance.finishSprites)
                {
                    // Channel values are divided by 255 to fit Color's 0 to 1 range.
                    fs.color = (isOwnCompetitionEntry ? new Color(130f / 255f, 188f / 255f, 0f / 255f) : new Color(158f / 255f, 88f / 255f, 162f / 255f));
                }

                // Only designs the user does not own, opened as a user design, template edit or
                // match replay, reach the purchase and presentation logic below.
                if (!ownerOfCurrentDesign)
                {
                    if (designLoadReason == DesignLoadReason.userDesign || designLoadReason == DesignLoadReason.editTemplate || designLoadReason == DesignLoadReason.matchReplay)
                    {
                        // Auto-purchases when the challenge has a popup tutorial, when the design
                        // is the challenge template, or when a game is being edited rather than
                        // played. A running camera tutorial blocks the purchase.
                        if (hasPopupTutorial || (ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.templateDesignUID == selectedDesign.globalUID) || (GameMaker.Instance.ActiveGame != null && designLoadReason != DesignLoadReason.playGame))
                        {
                            if (PopupTutorials.Instance.ActiveTutorial == null || !PopupTutorials.Instance.ActiveTutorial.challenge.IsCameraTutorial)
                            {
                                // The second argument is true only when editing a game, not when
                                // playing one.
                                PurchaseActiveDesign(true, GameMaker.Instance.ActiveGame != null && designLoadReason != DesignLoadReason.playGame);
                            }
                        }
                        else if (currentModule != EnuDesignType.Competition && ((selectedDesign.cost != -1 && SocialManager.Instance.tokens >= selectedDesign.cost) || SocialManager.Instance.isTeacher))
                        {
                            ShowBuyDesignControls();
                        }
                        AnnotationsManager.Instance.ShowPresentationControls(selectedDesign);
                        // The gallery_open tally is sent only while connected.
                        if (SocialManager.Instance.m_bIsConnectedToInternet)
                        {
                            SocialManager.Instance.AddToUserMetricTally((int)EnuUserMetricTally.gallery_open, 1, null);
                        }
                    }
                }
                ReferenceManagerStart.Instance.presentationPanel.UpdateBadge(true);
                // Tab selection is skipped for video recording, image saving and Planet designs.
                if (designLoadReason != DesignLoadReason.recordVideo && designLoadReason != DesignLoadReason.saveImage && enuDesignType != EnuDesignType.Planet)
                {
                    // The Challenge tab opens only for challenges with id above 4, non-hero types
                    // ordered below LoadedHero, no popup tutorial, the owner's design, no match
                    // replay and no auto-pass popup. For example, a challenge with id 3 always
                    // gets the Tools tab.
                    if (ChallengeManager.Instance.activeChallenge != null && enuDesignType != EnuDesignType.Hero && enuDesignType < EnuDesignType.LoadedHero && ChallengeManager.Instance.activeChallenge.id > 4 && !hasPopupTutorial && ownerOfCurrentDesign && designLoadReason != DesignLoadReason.matchReplay && !showingArabicTutorial)
                    {
                        ChallengeManager.Instance.challengeGetStartedButton.SetActive(true);
                        SetVisibleTab(TabType.Challenge);
                    }
                    else
                    {
                        SetVisibleTab(TabType.Tools);
                    }
                    // The owner of a HeroLook design gets the wear-it-now button for that design.
                    if (ownerOfCurrentDesign && enuDesignType == EnuDesignType.HeroLook)
                    {
                        HeroEditor.Instance.SetDesignUidToWear(selectedDesign.globalUID);
                        wearItNowButton.SetActive(true);
                    }
                }
                // Empty designs and popup-tutorial designs (not Planet) get the default platform
                // when the PlateVisibility pref is 0, which is also GetInt's value when the key is
                // missing.
                if ((DesignIsEmpty(ShapeManager.Instance.GetDesign()) || hasPopupTutorial) && enuDesignType != EnuDesignType.Planet)
                {
                    if (PlayerPrefs.GetInt("PlateVisibility") == 0)
                        Instance.workspace.SetDefaultPlatform();
                    // In the Shaper, a popup tutorial switches the shape category to "_44" unless
                    // it is already selected.
                    if (hasPopupTutorial && currentModule == EnuDesignType.Shaper)
                    {
                        if (UserSettings.Instance.currentCategory != "_44")
                        {
                            ShapePanelManager.Instance.UserCategoryChanged("_44", false);
                        }
                    }
                }
                // UserEditingDesign is reported at most once per session, and only for a non-empty
                // owned user design or match replay while online. A null design counts as empty.
                if (SocialManager.Instance.m_bIsConnectedToInternet && ownerOfCurrentDesign && !userEditingDesignCalledThisSession)
                {
                    if (!((ShapeManager.Instance.GetDesign() == null) ? true : DesignIsEmpty(ShapeManager.Instance.GetDesign())) && (designLoadReason == DesignLoadReason.userDesign || designLoadReason == DesignLoadReason.matchReplay))
                    {
                        SocialManager.Instance.UserEditingDesign(duplicatedOthersDesign);
                        userEditingDesignCalledThisSession = true;
                    }
                }
                if (designLoadReason == DesignLoadReason.showReplay)
                {
                    // Replays spin the editor camera only when spin is enabled in the replay
                    // manager.
                    CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
                    if (ReplayManager.Instance.isSpinEnabled)
                        cameraOrbit.ActivateConstantRotation();
                }
                // Opening an existing own design outside a tutorial is logged. A duplicated design
                // of someone else instead refreshes the undo, redo and clear buttons, for voxel
                // terrain or shapes.
                if (!creatingNewDesign && ownerOfCurrentDesign && !hasPopupTutorial)
                {
                    AnalyticsManager.Instance.LogEvent("Designs:EditMyDesign", (int)enuDesignType);
                }
                else if (duplicatedOthersDesign)
                {
                    if (enuDesignType == EnuDesignType.Voxel)
                    {
                            World.Instance.modifyTerrain.RefreshUndoRedoClearButtons();
                    }
                    else
                    {
                        ShapeManager.Instance.RefreshUndoRedoClearButtons();
                    }
                }
                // Only the first (idx 0) hero challenge reached through the challenge flow starts
                // the hero tutorial.
                if (ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.module == EnuDesignType.Hero && ChallengeManager.Instance.cameThroughChallenge && ChallengeManager.Instance.activeChallenge.idx == 0)
                {
                    PopupTutorials.Instance.StartPopupTutorial("hero");
                }
                if (designLoadReason == DesignLoadReason.saveImage)
                {
                    CompleteStepsHandler.Instance.SaveShareButtonPressed();
                }
                // Shields are refreshed last so they see the final tutorial and load state. The
                // session timer and action count then restart from zero.
                UpdateDynamicTabButtonShields();
                ShapeManager.Instance.sessionTimeInEditor = 0f;
                actions = 0;
                if (GameMaker.Instance.ActiveGame != null)
                {
                    bool isQuizOrTalkShow = ChallengeManager.Instance.activeChallenge != null && (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.quiz || ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.talkShow);
                    if (isNew && !isQuizOrTalkShow && !GameMaker.Instance.ActiveGame.tutorial)
                    {
                        GameMaker.Instance.ActiveGame.DesignCreated(enuDesignType);
                    }
                    else
                    {
                        GameMaker.Instance.ActiveGame.DesignLoaded(enuDesignType);
                    }
                    // Editing, not playing, a MazeMaker game records the "edited_game" completion.
                    // This reads GetDesign() without a null check.
                    if (designLoadReason != DesignLoadReason.playGame && GameMaker.Instance.ActiveGame is MazeMaker) 
                    {
                        SocialManager.Instance.AddUserCompletionByName("edited_game", ShapeManager.Instance.GetDesign().globalUID, HandleSocialEvents.Instance.gameObject);
                    }
                }
                // Cancels any pending CreateNewAvatarTimeout invoke on the login manager, now that
                // the editor is up.
                LoginManager.Instance.CancelInvoke("CreateNewAvatarTimeout");
            }
        }

        /// <summary>
        /// An active grid is repositioned at once. An inactive one gets repositionNow, so it lays
        /// itself out when it next runs.
        /// </summary>
        public void ResetEditorTabPosition()
        {
            if (tabButtonGrid.gameObject.activeInHierarchy)
            {
                tabButtonGrid.Reposition();
                return;
            }

            tabButtonGrid.repositionNow = true;
        }

        /// <summary>
        /// Does nothing without a design. Tabs are shielded when the design is empty or its type
        /// does not show AR, and also when a popup tutorial or match replay is active.
        /// </summary>
        public void UpdateDynamicTabButtonShields()
        {
            if (ShapeManager.Instance.GetDesign() != null)
            {
                bool shieldTabs = DesignIsEmpty(ShapeManager.Instance.GetDesign()) || !ARManager.DoesDesignTypeShowAR(ShapeManager.Instance.GetDesign().designType);
                if (!shieldTabs && (PopupTutorials.Instance.ActiveTutorial != null || designLoadReason == DesignLoadReason.matchReplay))
                {
                    shieldTabs = true;
                }
                foreach (GameObject tabShield in ReferenceManagerStart.Instance.dynamicTabShields)
                {
                    if (tabShield.name.Contains("Print"))
                    {
                        // && binds tighter than ||. So Print is shielded either for a school user
                        // with zero print slots, or for any design that is not a Shaper design,
                        // whatever shieldTabs is.
                        if (PrintCheckFSM.Instance.maxPrintSlots == 0 && UserSettings.Instance.IsSchoolUser || ShapeManager.Instance.GetDesign().designType != EnuDesignType.Shaper)
                        {
                            tabShield.SetActive(true);
                            continue;
                        }
                    }

                    tabShield.SetActive(shieldTabs);
                }

                // If the tabs just became shielded while the print-check or AR panel is open, the
                // editor falls back to the Tools tab.
                if (shieldTabs && (UIView.IsViewVisible("Editor", "PrintCheckPanel") || UIView.IsViewVisible("Editor", "ARPanel")))
                {
                    SetVisibleTab(TabType.Tools);
                }
            }
        }

        public bool ShouldPaletteButtonsBeActive()
        {
            // With no design, ?. gives null, which is not Planet. In that case the other four
            // conditions alone decide the result.
            return ShapeManager.Instance.GetDesign()?.designType != EnuDesignType.Planet && !PrecisionToolUIManager.Instance.IsPrecisionOpen && !ShapeManager.Instance.groupingActive && ShapeManager.Instance.booleanMode == ModifierType.None && !UIView.IsViewVisible("Editor", "WorkspacePanel");
        }

        /// <summary>
        /// Loads the user's hero as selectedDesign and prepares the hero editor. Unlike
        /// FinishGoingToEditor, it always clicks the look button and points the viewport at the
        /// editor's bottom-right anchor.
        /// </summary>
        public void ShowHeroEditorControls()
        {
            selectedDesign = Instance.GetUserHero();
            EventManager.EnableEditorCameras(true);
            HeroEditor.Instance.heroPanel.SetActive(true);
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;
            SetVisibleTab(TabType.Tools);
            NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Shapes"));
            ReferenceManagerSplash.Instance.editorHero.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
            HeroEditor.Instance.lookButton.OnClick();
            if (HeroEditor.Instance.goToEditHero)
            {
                HeroEditor.Instance.goToEditHero = false;
            }
            ShapeManager.Instance.EvaluateMode();
        }

        /// <summary>
        /// Returns the owned design with the given challengeType that has linkedId -1 and no parent
        /// UID, choosing the latest creationDate. On equal dates the first one found wins, and null
        /// is returned when none match.
        /// </summary>
        public DesignInfo GetNewestUnfinishedDesign(int challengeType)
        {
            DesignInfo designInfo = null;
            foreach (DesignInfo ownedDesign in ownedDesigns.Values)
            {
                if (ownedDesign.challengeType == challengeType && ownedDesign.linkedId == -1 && string.IsNullOrEmpty(ownedDesign.parentUID) && (designInfo == null || ownedDesign.creationDate > designInfo.creationDate))
                {
                    designInfo = ownedDesign;
                }
            }

            return designInfo;
        }

        public List<DesignInfo> GetOwnedDesignsMatchingSearch(string searchTerm)
        {
            List<DesignInfo> matchingDesigns = new List<DesignInfo>();
            foreach (DesignInfo ownedDesign in ownedDesigns.Values)
            {
                // Both sides are lowercased for a case-insensitive substring match, so an empty
                // searchTerm matches every title. GallerySearch's type filter must also pass.
                if (ownedDesign.title.ToLower().Contains(searchTerm.ToLower()) && GallerySearch.Instance.DoesDesignMatchType(ownedDesign))
                {
                    matchingDesigns.Add(ownedDesign);
                }
            }

            return matchingDesigns;
        }

        /// <summary>
        /// Clicking a swatch selects it. Clicking the current swatch again while the edit icon
        /// shows opens the custom colour picker instead.
        /// </summary>
        public void ChangeColour(PaletteColor paletteColor)
        {
            if (!ReferenceManagerStart.Instance.colorEditIconShowing || ReferenceManagerStart.Instance.currentColor != paletteColor.transform)
            {
                ReferenceManagerStart.Instance.SetCurrentColor(paletteColor.transform);
                Color color = paletteColor.GetComponent<Renderer>().material.color;
                // Voxel designs send the colour to the terrain tool by transform. Other designs
                // set the shape colour from the swatch's material colour.
                if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                        World.Instance.modifyTerrain.SelectColour(paletteColor.transform);
                }
                else
                {
                    ShapeManager.Instance.SetMaker3DColor(color, paletteColor);
                }
            }
            else
            {
                // The picker opens in Shape mode for the Shaper, a module value of 0 or a hero
                // part sub-edit, and in Blocks mode otherwise.
                customColour.OpenCustomColourPicker(paletteColor.GetComponent<Renderer>().material.color, Instance.currentModule == EnuDesignType.Shaper || (int)Instance.currentModule == 0 || HeroEditor.Instance.inPartSubedit ? CustomColourType.Shape : CustomColourType.Blocks);
            }

            // In a game, picking a colour deselects game items. If a start or end point tool was
            // active, the tools reset to Add the same way FinishGoingToEditor does.
            if (GameMaker.Instance.ActiveGame != null)
            {
                GameMaker.Instance.ActiveGame.DeselectItems();
                if (ReferenceManagerStart.Instance.addStartPointButton.isSelected || ReferenceManagerStart.Instance.addEndPointButton.isSelected)
                {
                    ReferenceManagerStart.Instance.selectableAdd.OnClick();
                    ReferenceManagerStart.Instance.selectableCamera.ChangeSelection();
                    ReferenceManagerStart.Instance.selectableSubtract.ChangeSelection();
                    ReferenceManagerStart.Instance.selectablePaint.ChangeSelection();
                    ReferenceManagerStart.Instance.selectableBoxAdd.ChangeSelection();
                    ReferenceManagerStart.Instance.selectableBoxSubtract.ChangeSelection();
                    ReferenceManagerStart.Instance.selectableBoxPaint.ChangeSelection();
                    ReferenceManagerStart.Instance.selectableFillPaint.ChangeSelection();
                    ReferenceManagerStart.Instance.selectableFace.ChangeSelection();
                }
            }
        }

        /// <summary>
        /// Adds a leading '#' when it is missing, so "1A2B3C" becomes "#1A2B3C". That prefixed
        /// string is what gets stored in bgColor. TryParseHtmlString's return value is not checked.
        /// </summary>
        public void SetBackgroundColor(string hexCode, bool updateData = true)
        {
            string htmlString = hexCode.StartsWith("#") ? hexCode : "#" + hexCode;
            ColorUtility.TryParseHtmlString(htmlString, out var color);
            ReferenceManagerEditor.Instance.baseInnerRenderer.sharedMaterial.color = color;
            // The camera gets a slightly shifted version of the base colour.
            ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = ChangeColorBrightness(color);
            if (ShapeManager.Instance.isEditorEnabled && updateData)
            {
                ShapeManager.Instance.GetDesign().bgColor = htmlString;
            }
        }

        public void SetBackgroundColor(Color32 color, bool updateData = true)
        {
            // Each channel becomes two uppercase hex digits and alpha is dropped. For example,
            // (255, 128, 0) gives "FF8000".
            string hexCode = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            SetBackgroundColor(hexCode, updateData);
        }

        /// <summary>
        /// Lowers saturation and raises value by 0.01 each, clamped to 0 to 1. For example, V = 1
        /// stays 1 and S = 0 stays 0.
        /// </summary>
        public static Color ChangeColorBrightness(Color color)
        {
            Color.RGBToHSV(color, out var H, out var S, out var V);
            return Color.HSVToRGB(H, Mathf.Clamp01(S - 0.01f), Mathf.Clamp01(V + 0.01f));
        }

        private void FadedOut()
        {
        }

        /// <summary>
        /// All flags are passed to LeaveEditorCoroutine, which does the actual work. The coroutine
        /// runs on this component, so it can span frames.
        /// </summary>
        public void LeaveEditor(bool fromNotification = false, bool viewMoreChallengeDesigns = false, bool forced = false, bool forcedNoChallenge = false, UIButtonSelectable fromTab = null, bool openSettings = false, bool fromCompleteButton = false, bool dontSave = false)
        {
            StartCoroutine(LeaveEditorCoroutine(fromNotification, viewMoreChallengeDesigns, forced, forcedNoChallenge, fromTab, openSettings, fromCompleteButton, dontSave));
        }
    }
}
