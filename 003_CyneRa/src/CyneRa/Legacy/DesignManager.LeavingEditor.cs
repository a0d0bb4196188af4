using System;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Doozy.Engine;
using Doozy.Engine.Progress;
using Doozy.Engine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;
using CyneRa.PrintCheck;
using CyneRa.PrintCheck.FSM;
using UnityEngine;
using UnityEngine.Networking;
using Custom.Tool;
using SmartLocalization;
using CyneRa.Common.InputSystem;
using CyneRa.FishNetModule.Client;
using Sketch.Core;

namespace CyneRa.Legacy
{
    public partial class DesignManager : MonoBehaviour
    {
        #region Private Methods

        /// <summary>
        /// Leaves the editor in ordered steps. The forced and forcedNoChallenge flags only skip the
        /// empty-design delete branch. fromNotification, fromTab and openSettings are passed on to
        /// SaveCanvas when a save starts. openSettings, viewMoreChallengeDesigns, fromNotification
        /// and fromCompleteButton then choose where the user lands. A pass that starts a save,
        /// shows a delete popup, opens the shape editor's dialog or resumes a paused game ends
        /// early, before the final fade-in.
        /// </summary>
        private IEnumerator LeaveEditorCoroutine(bool fromNotification = false, bool viewMoreChallengeDesigns = false, bool forced = false, bool forcedNoChallenge = false, UIButtonSelectable fromTab = null, bool openSettings = false, bool fromCompleteButton = false, bool dontSave = false)
		{
			// For hero designs, input on hero parts and any loading indicators are stopped before
			// the teardown that follows.
			if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)
			{
				HeroEditor.Instance.MakeHeroPartsUnclickable();
				if (ReferenceManagerSplash.Instance.editorHero != null)
				{
					ReferenceManagerSplash.Instance.editorHero.RemoveAllLoadingIndicators();
				}
			}

			var designType = EnuDesignType.Normal;
			
			// Replays, AR, game play and tutorial games are never saved on exit, whatever the
			// caller passed.
			dontSave = dontSave
			           || designLoadReason == DesignLoadReason.showReplay
			           || designLoadReason == DesignLoadReason.doAR
			           || designLoadReason == DesignLoadReason.playGame
			           || (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial);

			if (ReplayManager.Instance != null)
			{
				// The replay ends only when the design was loaded to show or match a replay. Other
				// load reasons leave ReplayManager alone.
				if (designLoadReason == DesignLoadReason.showReplay || designLoadReason == DesignLoadReason.matchReplay)
				{
					ReplayManager.Instance.EndReplay();
				}
			}

			// Disable AR
			if (ARManager.Instance != null && ARManager.Instance.arState != ARManager.ARState.None)
			{
				// AR mode is turned off first and the webcam second. Each check reads ARManager
				// state on its own, so either can run alone.
				ARManager.Instance.SetAREnabled(false);
			}

			if (ARManager.Instance != null && ARManager.Instance.isWebcamOn)
			{
				ARManager.Instance.TurnOffWebcam();
			}
			
			if (PrecisionToolUIManager.Instance)
			{
				PrecisionToolUIManager.Instance.ResetPrecisionUISettings();
			}

			// The design is fetched once and kept in a local. The save test, the delete test and
			// the routing below all use this reference, unless the leave override later replaces
			// it.
			var designInEditor = ShapeManager.Instance.GetDesign();

			if (designInEditor != null)
			{
				designType = designInEditor.designType;
			}

			ReferenceManagerStart.Instance.selectedShapeNameLabel.gameObject.SetActive(false);

			// HeroLook designs are never saved on exit. The HeroLook branch below reloads the
			// stored hero in their place.
			dontSave = dontSave || designType == EnuDesignType.HeroLook;

            if (ShapeManager.Instance.groupingActive)
            {
                ShapeManager.Instance.CancelSpecialMode();
            }

            if (ShapeManager.Instance.SnappingActive)
            {
                ShapeManager.Instance.SnappingTool.ForceDisableSnapping();
            }

            // Handle active finish panel
            if (CurrentFinishPanel != null && CurrentFinishPanel.inUse)
            {
	            CurrentFinishPanel.Close();
            }

            // Stops the orbit camera's constant rotation so it is not still spinning when the
            // editor closes.
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().StopConstantRotation();

            if (ChallengeManager.Instance.galleryRootObject.activeSelf)
            {
                ChallengeManager.Instance.CloseChallengeGallery();
            }

            if (ChallengeBrowser.Instance.editingTemplateDesign)
            {
                ChallengeBrowser.Instance.SetTemplateDesign(null, false);
            }

            if (ShapePanelManager.Instance && ShapePanelManager.Instance.categoryRootPanel.activeSelf)
            {
                ShapePanelManager.Instance.CloseCategoryPanel();
            }
            if (VoxelPanelManager.Instance && VoxelPanelManager.Instance.categoryRootPanel.activeSelf)
            {
                VoxelPanelManager.Instance.CloseCategoryPanel();
            }

            // Empty notes are deleted before notes are hidden further down, so blank annotations
            // do not stay in the design.
            AnnotationsManager.Instance.DeleteEmptyNotes();
            AnnotationsManager.Instance.DisableViewDesignButtons();

            if (AnnotationsManager.Instance.isPresenting)
            {
                AnnotationsManager.Instance.EndPresentation();
            }
            
            // While the shape editor is open, leaving goes through it and nothing else happens
            // this pass. A drawn shape is discarded. Otherwise the save dialog is shown. In both
            // cases the editor stays open.
            if (ShapeEditor.IsShapeEditorEnabled)
            {
                if (ShapeEditor.Instance.drawShape)
                {
                    ShapeEditor.Instance.DiscardChanges();
                    yield break;
                }

                ShapeEditor.Instance.ShowSaveDialog();
                yield break;
            }

            // This value is captured here and used only at the end, to decide whether the active
            // challenge is cleared. The other hero checks read HeroEditor live.
            bool goingToEditHero = HeroEditor.Instance.goToEditHero;

            // An active popup tutorial is ended unless the user is heading to the hero editor.
            // First, the challenge reward is granted when the challenge is neither complete nor
            // newly completed and the tutorial is unlocked.
            if (PopupTutorials.Instance.PopupTutorialActive && !HeroEditor.Instance.goToEditHero)
            {
	            // Grant reward if challenge is finished
	            if (ChallengeManager.Instance.activeChallenge != null
	                && ChallengeManager.Instance.activeChallenge.Status != "complete"
	                && !ChallengeManager.Instance.activeChallenge.newlyCompleted 
	                && PopupTutorials.Instance.ActiveTutorial != null
	                && PopupTutorials.Instance.ActiveTutorial.unlocked)
	            {
		            ChallengeManager.Instance.GrantActiveReward();
	            }
	            
                PopupTutorials.Instance.EndCurrentTutorial();
            }
            
            // Resets the editor to its Tools tab so the next editor session opens there.
            SetVisibleTab(TabType.Tools, true);
            
            AnnotationsManager.Instance.HideNotes();
            AnnotationsManager.Instance.notesVisible = false;

            //Ensure Draw Button is off
            if (!ShapeEditor.IsShapeEditorEnabled &&
                ShapePanelManager.Instance != null &&
                ShapePanelManager.Instance.drawButton.isSelected)
            {
                // Both the button's selected look and the draw handler are reset. Changing only
                // one would leave them out of step.
                ShapePanelManager.Instance.drawButton.ChangeSelection(false);
                ShapePanelManager.Instance.OnDrawButtonClicked(false);
            }

            MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen();
            
            HideBuyDesignControls();

            wearItNowButton.SetActive(false);

            // Clears the pending hero-look uid so a later session does not pick it up.
            waitingOnHeroLookUid = string.Empty;

            if (ShapeCapture.Instance.rootPanel.activeInHierarchy)
            {
                ShapeCapture.Instance.Cancel();
            }

            HighlightManager.Instance.HideHighlight();

            PopupGenerator.HidePopup("EditorMessagePopup");

            // Hides all Doozy UI views in the "Editor" category at once.
            UIView.HideViewCategory("Editor");

            // When a fade to black was requested, the fade lasts 0.3 s and the wait lasts 0.5 s.
            // The screen is therefore dark before the scene is torn down.
            if (fadingPhase == FadingPhase.FadeToBlack)
            {
                CameraFader.Instance.FadeToBlack(0.3f, gameObject);
                yield return new WaitForSeconds(.5f);
            }
            
			// HeroLook changes are never saved (see dontSave), so the hero is rebuilt from the
			// user's stored hero data and the unsaved look is thrown away.
			if (designType == EnuDesignType.HeroLook)
			{
				var userHero = Instance.GetUserHero();

				if (userHero != null && userHero.heroData != null)
				{
					HeroEditor.Instance.LoadHeroFromData(userHero.heroData);
				}
			}
			
			// Reset feedback safety check
			PrintCheckFSM.Instance.ChangeState(new PrintCheckState_CleanUp());
			
			// Short pause after asking the print-check state machine to clean up, before the
			// editor scene is touched further.
			yield return new WaitForSeconds(0.1f);

            //reset camera cube location
            if (ReferenceManagerSplash.Instance.cameraCubeController != null)
            {
                ReferenceManagerSplash.Instance.cameraCubeController.SetActive(false);
            }

            // Save the design if any changes have been made since it was last saved.
            if (designInEditor != null && (!Competition.Instance.browsingCompetitionEntries || Competition.Instance.CanEditSelectedDesign()))
            {
                // Any one of four things calls for a save: the last change differs from the last
                // save time; a hero needs a snapshot; the view was rotated on a design saved
                // before; or a snapshot is needed, including a saved design with no thumbnail
                // while no login or logout is running.
                if (designInEditor.lastChange != ShapeManager.Instance.lastChangeSaveTime
                    || (designInEditor.designType == EnuDesignType.Hero && HeroEditor.Instance.needsSnapshot)
                    || (ShapeManager.Instance.viewRotatedSinceSave && !designInEditor.neverSaved)
                    || (ShapeManager.Instance.needsASnapshot || (!designInEditor.neverSaved && designInEditor.snapshotThumbnail == null && !SocialManager.Instance.m_bLoggingInOutInProgress)))
                {
                    // only save if design is not empty - ignore warnings. 
                    if (!DesignIsEmpty(designInEditor) && !dontSave)
                    {
	                    // The temporary hero of the hero creator is still saved, but it does not
	                    // set the first-design flag and logs no analytics.
	                    if (!LoginManager.Instance.EditingTempHero)
	                    {
		                    if (!SocialManager.Instance.userHasCreatedFirstDesign 
		                        && designInEditor.designType != EnuDesignType.Hero)
		                    {
			                    // The first-design flag is stored locally in every case. The
			                    // server is told only when the device is online.
			                    SocialManager.Instance.localUserInfo.hasCreatedFirstDesign = true;
			                    SocialManager.Instance.localUserInfo.Save();
			                    if (SocialManager.Instance.m_bIsConnectedToInternet)
			                    {
				                    SocialManager.Instance.UserCreatedFirstDesign();
			                    }
		                    }

		                    if (designInEditor.neverSaved)
		                    {
			                    Instance.creatingNewDesign = true;
		                    }

		                    AnalyticsManager.Instance.designsSaved++;

		                    AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(designType) + ":EditorActionCount", actions);
	                    }

                        // Once a save has started, this pass ends here. The flag records that the
                        // save came from leaving the editor. It goes back to false at the next
                        // pass that gets past the save step.
                        ShapeManager.Instance.SaveCanvas(true, fromNotification, fromTab, openSettings);
                        savingDesignInLeaveEditor = true;

                        // A pending fade-in would otherwise be lost because the final fade-in
                        // below is not reached, so it runs now and the phase is cleared.
                        if (fadingPhase == FadingPhase.FadeBackIn)
                        {
                            CameraFader.Instance.FadeBackIn();
                            fadingPhase = FadingPhase.None;
                        }
                        
                        yield break;
                    }
                }
            }

			savingDesignInLeaveEditor = false;
			
			// The reason is kept before it is reset to normal. The game hooks below use it to skip
			// SetTemplateDesign after play mode and pass it to LeftEditor.
			DesignLoadReason loadReasonAtExit = designLoadReason;
			designLoadReason = DesignLoadReason.normal;
			// The override replaces the design used from here on only when the user is not going
			// to the hero editor, the override has a non-empty globalUID and it is a different
			// object. It is cleared once used, so it applies to one exit only.
			if (!HeroEditor.Instance.goToEditHero && leaveEditorDesignOverride != null && !string.IsNullOrEmpty(leaveEditorDesignOverride.globalUID) && leaveEditorDesignOverride != designInEditor)
			{
				ShapeManager.Instance.SetDesign(leaveEditorDesignOverride);
				selectedDesign = leaveEditorDesignOverride;
				designInEditor = leaveEditorDesignOverride;
				designType = leaveEditorDesignOverride.designType;
				leaveEditorDesignOverride = null;
			}

			// Empty designs owned by the current user can be discarded, unless the caller forced
			// the exit or the design is a HeroLook.
			if (designInEditor != null && DesignIsEmpty(designInEditor) 
                && designInEditor.authorID == SocialManager.Instance.m_nUserID 
                && !forced && !forcedNoChallenge
				// Issue #9182 - Don't allow deleting heroes from the editor as it would lead to an empty gallery
				&& designType != EnuDesignType.HeroLook
				)
            {
                // A design saved before needs confirmation. The Yes/No popup reports back through
                // "ConfirmDeleteDesignFromPopup" on this object, and the editor stays open until
                // then.
                if (!designInEditor.neverSaved)
                {
                    // Is empty - there is nothing worth saving - discard, yet ask user to confirm discard! (if the design isn't new)
	                
	                LanguageManager languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowYesNoPopup(languageManager.GetTextValue("DialogTitle7"),
                        languageManager.GetTextValue("DialogContent9"),
                        languageManager.GetTextValue("ButtonYes"),
                        languageManager.GetTextValue("ButtonNo"),
                        gameObject,
                        "ConfirmDeleteDesignFromPopup",
                        PopupType.delete);
                    yield break;
                }
                else if (ShapeManager.Instance.lastEditedDesignId == designInEditor.globalUID)
                {
                    // A never-saved empty design that is the last edited one is deleted without
                    // asking, and that call takes over the rest of the exit.
                    DeleteDesignConfirmation(true);
                    yield break;
                }
                else
                {
                    if (Competition.Instance.currentCompetitionDetails != null
                        && Competition.Instance.currentCompetitionDetails.userSubmission != null
                        && designInEditor.globalUID == Competition.Instance.currentCompetitionDetails.userSubmission.design_id)
                    {
                        // Other never-saved empty designs fall through. A matching competition
                        // submission is dropped, and an open hero part sub-edit is closed.
                        Competition.Instance.currentCompetitionDetails.userSubmission = null;
                    }

					if (HeroEditor.Instance.inPartSubedit)
					{
						HeroEditor.Instance.PartCreateEditCancelComplete();
					}
                }
            }

            // Both competition flags are cleared on every full exit, so the next editor entry
            // starts without them.
            if (Competition.Instance.creatingNewEntry)
            {
                Competition.Instance.creatingNewEntry = false;
            }

            if (Competition.Instance.editingEntryViaArena)
            {
                Competition.Instance.editingEntryViaArena = false;
            }
            
            // Stops every sound on the MasterAudio "EditorBus" so editor audio does not play on
            // the home screen.
            MasterAudio.StopBus("EditorBus");

            Competition.Instance.SetCompetitionDescriptionPanelState(false);

            ShapeManager.Instance.ResetMode();
            ShapeManager.Instance.HideMessageAtTop();
            // The canvas is cleared only after the save and delete decisions above, which still
            // need the shapes in it.
            ShapeManager.Instance.ClearCanvas(true, true);

            if (ReferenceManagerSplash.Instance.editorHero != null)
            {
                // The editor hero is moved back onto the "Hero" layer so home-screen cameras that
                // render that layer can show it.
                NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Hero"));
            }
            
            // The same three editor scene objects are switched off here as in
            // SoftEnableHomeScreenCameras. Each is checked first, since any of them may be unset.
            if (ReferenceManagerEditor.Instance.voxelObject)
            {
                ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
            }
            if (ReferenceManagerEditor.Instance.platformRoot)
            {
                ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
            }
            if (ReferenceManagerEditor.Instance.directionalLighting)
            {
                ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);
            }

            if (WarningManager.Instance != null)
            {
                WarningManager.Instance.ClearAllWarnings(true);
            }
            
            ChallengeManager.Instance.pressFinishWhenDonePrompt.SetActive(false);

            if (World.Instance != null)
            {
                World.Instance.isActive = false;
            }
            
            if (ReferenceManagerSplash.Instance.poweredBySprite != null)
            {
                ReferenceManagerSplash.Instance.poweredBySprite.SetActive(false);
            }
            
            NotificationsManager.Instance.AddQueuedNotifications();

            ColorPicker.EnableOrDisableDropper(false);

            customColour.CloseColourPanel(true);

            // From here the editor counts as closed: no shape action, the editor flag is off and
            // the editor cameras are disabled.
            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            ShapeManager.Instance.isEditorEnabled = false;
            EventManager.EnableEditorCameras(false);

            LoginManager.Instance.backButton.SetActive(false);

            // In the hero creator, fading is handled by its own branch below. Otherwise a fade-in
            // is marked as pending. It stays set if the paused-game branch exits, and the final
            // lines clear it.
            if (LoginManager.Instance.EditingTempHero)
            {
                fadingPhase = FadingPhase.None;
            }
            else
            {
                fadingPhase = FadingPhase.FadeBackIn;
            }

            // Skip the "home screen" things if we're in the hero creator.
            if (LoginManager.Instance.EditingTempHero)
            {
                // The hero creator returns to the login flow instead of the home screen. It sets
                // the turquoise background, turns the hero to 180 degrees about Y and shows the
                // login camera.
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = HomeScreenBackgroundColour.TurquoiseTop;
                ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = HomeScreenBackgroundColour.TurquoiseBottom;

                ReferenceManagerSplash.Instance.editorHero.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

                if (HeroEditor.Instance.finishedHero)
                {
                    AnalyticsManager.Instance.LogEvent("User:Create:FinishHero");

                    HeroEditor.Instance.finishedHero = false;

                    CameraFader.Instance.FadeBackIn();

                    // After a finished hero, the user picks a username unless the sign-in service
                    // is one of the two named here. For those two, an account is created at once
                    // with the password stored in PlayerPrefs. Its MD5 hash is kept in
                    // SocialManager and the loading indicator is shown meanwhile.
                    if (SocialManager.Instance.oAuthService != "belvolin" && SocialManager.Instance.oAuthService != "veltano")
                    {
                        LoginManager.Instance.OpenUsernamePanel();
                    }
                    else
                    {
                        LoginManager.Instance.creatingUser = true;
                        LoginManager.Instance.passwordInputText = UnityEngine.PlayerPrefs.GetString("DefaultHumanPassword");
                        SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(LoginManager.Instance.passwordInputText);
                        LoginManager.Instance.letsCreatePanel.SetActive(false);
                        LoginManager.Instance.newUserLoadingIndicator[LoginManager.Instance.visibleIdx].SetActive(true);
                        SocialManager.Instance.CreateAccountWithUsername("uae", LoginManager.Instance.passwordInputText, LoginManager.Instance.gameObject, null);
                    }
                }
                else
                {
                    // Going back without finishing the hero returns to the creation panel and
                    // hides the username panel.
                    AnalyticsManager.Instance.LogEvent("User:Create:BackFromHero");

                    LoginManager.Instance.letsCreatePanel.SetActive(true);
                    LoginManager.Instance.usernamePanel.SetActive(false);

                    CameraFader.Instance.FadeBackIn();
                }

                ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);

                yield break;
            }

            HomeMenu.Instance.topBar.SetActive(true);

			// The dashboard button is shown only to teachers.
			UserSettings.Instance.dashboardButton.SetActive(SocialManager.Instance.isTeacher);

            // A paused game decides the exit by itself, and no home-screen routing follows. If the
            // game is setting up a challenge, only the starting platform is hidden. Otherwise the
            // game becomes active again with its current design, the active challenge id is
            // recorded as completed, and the editor is re-entered in play mode.
            if (GameMaker.Instance.PausedGame != null)
            {
                // Only start game if not setting up a challenge - otherwise go back into editor
                GameKit gameKit = GameMaker.Instance.PausedGame as GameKit;

                if (gameKit.startingChallenge)
                {
                    // Make sure starting platform is off
                    ReferenceManagerEditor.Instance.simplePlatformObject.SetActive(false);
                }
                else
                {
                    Instance.designLoadReason = DesignLoadReason.playGame;

                    GameMaker.Instance.ActiveGame = GameMaker.Instance.PausedGame;
                    selectedDesign = gameKit.currentDesign;   // Make sure back button and selection works
                    gameKit.completedChallengeID = ChallengeManager.Instance.activeChallenge.id;

                    StartGoToEditor("Edit", gameObject);

                    GameMaker.Instance.PausedGame = null;
                }

                yield break;
            }

            // The challenge origin flag stays set only when the user is heading to the hero
            // editor.
            if (!HeroEditor.Instance.goToEditHero)
            {
                ChallengeManager.Instance.cameThroughChallenge = false;
            }

            if (ReferenceManagerSplash.Instance.editorHero != null)
            {
                // The editor hero is visible only while the profile panel is open, or while My
                // Designs is selected with no gallery item open.
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(UserSettings.Instance.profileMasterPanel.activeSelf ||
                                                                                (HomeMenu.Instance.myDesignsTab.isSelected && !Instance.selectedGalleryItemRoot.activeSelf));
            }

            // Update progress data for TODO if work was made in own design crated during assignment
            if (designInEditor != null)
            {
                if (designInEditor.baseParentAuthorID == 0 || designInEditor.baseParentAuthorID == SocialManager.Instance.m_nUserID)
                {
                    if (TODOList.Instance.WasCreatedThisTODOAssignment(designInEditor.creationDate))
                    {
                        TODOList.Instance.DidTask(TODOList.Objective.SecondsOnDesign, (int) ShapeManager.Instance.sessionTimeInEditor);
                        TODOList.Instance.DidTask(TODOList.Objective.ColoursInDesign, GetColoursInDesign(designInEditor));
                    }
                }
            }

            // Make sure we have no active feedback zone submission
            PrintCheckFSM.Instance.currentSubmission = null;
            
            // The destination is chosen in this order: settings, hero editor, more challenge
            // designs, notification, then the selected home tab.
            if (openSettings)
            {
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);

                UserSettings.Instance.OnShowProfileMasterPanelClicked();
                UserSettings.Instance.buttonSettings.OnClick();
            }
			else if (HeroEditor.Instance.goToEditHero)
			{
				// The user's hero is opened for editing if it exists. Otherwise the hero editor
				// starts in create mode.
				if (GetUserHero() != null)
				{
					selectedDesign = GetUserHero();
					StartGoToEditor("Edit", UserSettings.Instance.gameObject);
				}
				else
				{
					StartGoToEditor("Create", UserSettings.Instance.gameObject);
				}
            }
            else if (viewMoreChallengeDesigns)
            {
                // Shows the public gallery: it switches to its button, deselects My Designs,
                // enables the home cameras with the flags given, and resets the gallery to the
                // origin.
                if (currentGallery != buttonGallery)
                {
                    currentGallery = buttonGallery;
                }

                buttonMyDesigns.ChangeSelection(false);
                EventManager.EnableHomeScreenCameras(true, false, false, false);
                SetVisibleGalleryScopeButtons(SocialManager.Instance.m_eViewingPolicy, true);
                galleryRoot.transform.localPosition = Vector3.zero;
                galleryRoot.SetActive(true);
            }
            else if (fromNotification)
            {
                // Notifications are routed in order. Shared games and challenges open that
                // challenge. Challenge notifications open the curriculum challenges. Competitions
                // open the competition zone. Effort rewards open messages filtered to "CyneRa".
                // Chatbot notifications fill in the response. Then a targeted design, and last the
                // selected design.
                var notification = NotificationsManager.Instance.currentlyDisplayedInAppNotification;

                if (notification != null &&
                    (notification.type == "game_share" || notification.type == "challenge_share"))
                {
                    ChallengeManager.Instance.OpenChallengeById(notification.targetId);
                }
                else if (NotificationsManager.Instance.lastNotificationTypeClicked == "teacher_challenge" ||
                    NotificationsManager.Instance.lastNotificationTypeClicked.StartsWith("challenge"))
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
                    HomeMenu.Instance.ChallengeTabSelectedAtLocation(ChallengeManager.ChallengeLocation.curriculumChallenges, true, false);
                    IsoWorld.Instance.ToggleVisibility(false);
                }
                else if (NotificationsManager.Instance.lastNotificationTypeClicked == "competition")
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
                    Competition.Instance.DisplayCompetitionZone();
                }
                else if (NotificationsManager.Instance.lastNotificationClickWasEffortReward)
                {
                    HomeMenu.Instance.OpenTab(HomeMenu.Instance.meTab);
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                    UserSettings.Instance.buttonMessages.OnClick();
                    NotificationsManager.Instance.messageScroller.SelectedFilter("CyneRa");
                    UserSettings.Instance.buttonMessagesPopup.SetSelectedByTitle("CyneRa");
                }
                else if (NotificationsManager.Instance.lastNotificationClickedWasChatbot)
                {
                    HomeMenu.Instance.OpenTab(HomeMenu.Instance.meTab);
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                    NotificationsManager.Instance.FillChatbotResponse();
                }
                else if (NotificationsManager.Instance.currentlyDisplayedInAppNotification != null && NotificationsManager.Instance.currentlyDisplayedInAppNotification.target_uid != null)
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                    // When the target design is not held locally, selectedDesign is null and the
                    // item view opens with no replay. A loading indicator is shown and the design
                    // is requested with PreviewDesign.
                    selectedDesign = GetDesign(NotificationsManager.Instance.currentlyDisplayedInAppNotification.target_uid);
                    EventManager.EnableHomeScreenCameras();
                    ShowSelectedGalleryItem(selectedDesign != null ? selectedDesign.hasReplayData : false);
                    if (selectedDesign == null)
                    {
                        SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                        SelectedGalleryItem.Instance.loadReason = SelectedGalleryItem.enuLoadReason.Notification; // a comment is opened by OpenTargetDesign from lastNotificationTypeClicked
                        StartCoroutine(SocialManager.Instance.PreviewDesign(NotificationsManager.Instance.currentlyDisplayedInAppNotification.target_uid, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
                    }
                }
                else if (selectedDesign != null)
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                    EventManager.EnableHomeScreenCameras();
                    ShowSelectedGalleryItem(selectedDesign != null ? selectedDesign.hasReplayData : false);
                }
            }
            else
            {
                // The new-design badge is shown for designs just created or copied from another
                // user. They must not be heroes, must not be deleted and must have been saved at
                // least once. The badge only lights when no game is active and the world is
                // available.
                if (designInEditor != null
                    && (creatingNewDesign || duplicatedOthersDesign)
                    && designInEditor.designType != EnuDesignType.Hero
                    && !designInEditor.isDeleted
                    && !designInEditor.neverSaved)
                {
                    // Notify the user that they completed a new design.
                    if (designInEditor != null)
                    {
                        designInEditor.isNew = true;
                    }

                    if (GameMaker.Instance.ActiveGame == null && SocialManager.Instance.worldAvailableForUser)
                    {
                        HomeMenu.Instance.newDesignsBadge.SetActive(true);
                    }
                }

                // if the nav map button is pressed, the current design shouldnt be selected
                if (fromCompleteButton)
                {
                    // After the complete button, the edited design becomes the selection and My
                    // Designs is opened. This is skipped on the challenge tab during an active
                    // challenge, in the competition module and while editing a challenge template.
                    if (!HomeMenu.Instance.challengeTab.isSelected || ChallengeManager.Instance.activeChallenge == null)
                    {
                        // we do not want to select the edited design when playing in school zone
                        if (currentModule != EnuDesignType.Competition && !ChallengeBrowser.Instance.editingTemplateDesign)
                        {
                            selectedDesign = designInEditor;
                            if (!HomeMenu.Instance.myDesignsTab.isSelected)
                            {
                                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
                                SetGalleryType(GalleryType.Regular);
                                ChangeGallery(buttonMyDesigns);
                            }
                        }
                    }
                }

                // A MazeMaker game gets its template and leave notice before tab routing. Any
                // other active game gets them after it, at the end of this branch. Neither sets
                // the template after play mode.
                if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is MazeMaker)
                {
                    if (loadReasonAtExit != DesignLoadReason.playGame)
                    {
                        GameMaker.Instance.ActiveGame.SetTemplateDesign(designInEditor);
                    }
                    GameMaker.Instance.ActiveGame.LeftEditor(loadReasonAtExit);
                }
                else if (HomeMenu.Instance.challengeTab.isSelected)
                {
                    // On the challenge tab, the exit returns to the competition zone, the
                    // challenge browser, the gallery item the design came from, or the rebuilt
                    // challenge tab, in that order of checks.
                    if (currentModule == EnuDesignType.Competition)
                    {
                        //returning to to competition zone after design saved
                        Competition.Instance.DisplayCompetitionZone(true, false, true, true);
                    }
                    else if (ChallengeBrowser.Instance.editingTemplateDesign)
                    {
                        ChallengeManager.Instance.rootObject.SetActive(true);
                        ChallengeBrowser.Instance.editingTemplateDesign = false;
                    }
                    else if (selectedDesign != null && designFromGallery)
                    {
                        EventManager.EnableHomeScreenCameras();
                        ShowSelectedGalleryItem(selectedDesign != null ? selectedDesign.hasReplayData : false);
                        designFromGallery = false;
                    }
                    else
                    {
                        // True only when the user's own design is linked to the rocket ship
                        // challenge. It is passed on when the challenge tab is rebuilt.
                        bool newRocketshipCompleted = designInEditor != null && designInEditor.authorID == SocialManager.Instance.m_nUserID && designInEditor.linkedId == ChallengeManager.Instance.GetRocketShipChallenge().id;

                        ChallengeManager.Instance.ConfigureChallengeTab(false, newRocketshipCompleted);

                        if (designInEditor != null && ChallengeManager.Instance.activeChallenge != null)
                        {
                            if (ChallengeManager.Instance.activeChallenge.newlyCompleted &&
                                ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.daily)
                            {
                                TODOList.Instance.DidTask(TODOList.Objective.CompleteChallenge,
                                    ChallengeManager.Instance.activeChallenge.englishTitle);
                                ChallengeManager.Instance.CenterOnNextChallengeObject(ChallengeManager.Instance.activeChallenge.id);
                            }
                            else if (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.daily)
                            {
                                IsoWorld.Instance.UpdateNoticeBoard();
                            }
                        }
                    }
                }
                else if (HomeMenu.Instance.meTab.isSelected)
                {
                    UserSettings.Instance.OnShowProfileMasterPanelClicked();

                    // Don't switch out to settings if this is a hero design we've just been editing.
                    if (selectedDesign != null && selectedDesign.designType != EnuDesignType.Hero &&
                        selectedDesign.designType < EnuDesignType.NoModule)
                    {
                        UserSettings.Instance.OnHideProfileSettingsClicked();
                        UserSettings.Instance.buttonProfile.ChangeSelection(false);
                        UserSettings.Instance.OnShowMyDesignsClicked();
                        ShowSelectedGalleryItem(selectedDesign.hasReplayData);
                    }
                }
                else if (HomeMenu.Instance.galleryTab.isSelected)
                {
                    EventManager.EnableHomeScreenCameras(true, false, false, true);
                    ShowSelectedGalleryItem(selectedDesign != null ? selectedDesign.hasReplayData : false);
                    designFromGallery = false;
                }
                else if (HomeMenu.Instance.designTab.isSelected)
                {
                    HomeMenu.Instance.OpenTab(HomeMenu.Instance.designTab);
                }
                else if (HomeMenu.Instance.myDesignsTab.isSelected)
                {
                    // Forces the regular gallery. When no design is selected and the gallery is
                    // hidden, the My Designs tab is selected again to rebuild its view.
                    Instance.galleryType = GalleryType.Regular;

                    if (HomeMenu.Instance.myDesignsTab.isSelected && currentGallery != buttonMyDesigns)
                    {
                        currentGallery = buttonMyDesigns;
                    }
                    else if (HomeMenu.Instance.galleryTab.isSelected && currentGallery != buttonGallery)
                    {
                        currentGallery = buttonGallery;
                    }

                    // The last camera flag follows whether a gallery item is currently selected.
                    EventManager.EnableHomeScreenCameras(true, true, false, selectedGalleryItem != null);
                    if (selectedDesign != null)
                    {
                        ShowSelectedGalleryItem(selectedDesign.hasReplayData);
                    }
                    designFromGallery = false;

                    if (selectedDesign != null & fromCompleteButton)
                    {
                        SelectedGalleryItem.Instance.EditDesignDetails();
                    }

                    if (selectedDesign == null && !galleryRoot.activeSelf && currentGallery == buttonMyDesigns)
                    {
                        HomeMenu.Instance.MyDesignsTabSelected();
                    }
                }

                if (GameMaker.Instance.ActiveGame != null && !(GameMaker.Instance.ActiveGame is MazeMaker))
                {
                    if (loadReasonAtExit != DesignLoadReason.playGame)
                    {
                        GameMaker.Instance.ActiveGame.SetTemplateDesign(designInEditor);
                    }
                    GameMaker.Instance.ActiveGame.LeftEditor(loadReasonAtExit);
                }
            }

            // The copied-design flag is cleared on every full exit so the next badge check does
            // not reuse it.
            duplicatedOthersDesign = false;

            // On low-memory devices, Unity is asked to unload assets that are no longer
            // referenced, now that the editor scene is cleared.
            if (PerfManager.Instance.IsLowMemoryDevice())
                Resources.UnloadUnusedAssets();

            // Leaving a challenge that is not complete is logged as a quit, with the challenge id.
            if (ChallengeManager.Instance.activeChallenge != null &&
                ChallengeManager.Instance.activeChallenge.Status != "complete")
                AnalyticsManager.Instance.LogEvent("Challenge:Quit",
                    ChallengeManager.Instance.activeChallenge.id);

            // The active challenge is kept only when the user was heading to the hero editor,
            // using the value captured at the start.
            if (!goingToEditHero)
            {
                ChallengeManager.Instance.activeChallenge = null;
            }


            UserSettings.Instance.LeftEditor();
            ShapeExplorer.Instance.Reset();


            // The full exit ends with a fade-in and clears the phase, so the next entry starts
            // with no pending fade.
            CameraFader.Instance.FadeBackIn();
            fadingPhase = FadingPhase.None;
        }

        /// <summary>
        /// Counts distinct primary colours, reading only the first keyframe of each shape. For
        /// example, shapes coloured red, blue and red give 2. An empty shape list gives 0. Colours
        /// go through a Color32 conversion before they are compared, and the count always equals
        /// the list's length.
        /// </summary>
        private int GetColoursInDesign(DesignInfo designInfo)
        {
            int count = 0;

            List<Color> colorList = new List<Color>();

            foreach (var shapeData in designInfo.shapeList)
            {
                Color shapeColor = DataModelShape.SerializableColorToColor32(shapeData.modelBase.keyframes[0].colorPrimary);

                if (!colorList.Contains(shapeColor))
                {
                    colorList.Add(shapeColor);
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Despite its name, this only turns off the voxel object, platform root and directional
        /// lighting when each one is set. It touches no camera.
        /// </summary>
        private void SoftEnableHomeScreenCameras()
        {
            if (ReferenceManagerEditor.Instance.voxelObject)
            {
                ReferenceManagerEditor.Instance.voxelObject.SetActive(false);
            }
            if (ReferenceManagerEditor.Instance.platformRoot)
            {
                ReferenceManagerEditor.Instance.platformRoot.SetActive(false);
            }
            if (ReferenceManagerEditor.Instance.directionalLighting)
            {
                ReferenceManagerEditor.Instance.directionalLighting.SetActive(false);
            }
        }

        #endregion

        public void EditorTabButtonPressed(string tabTypeString)
        {
	        TabType parsedTab;
	        // The name must match a TabType member, for example "Tools". The parse result is not
	        // checked, so a name that fails leaves parsedTab at TabType's zero value, and that tab
	        // is shown.
	        Enum.TryParse(tabTypeString, out parsedTab);
	        
	        SetVisibleTab(parsedTab, false);
        }
    }

}
