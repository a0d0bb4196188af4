/*
 * Handles the login screens' text inputs and the app-wide back button for this part of
 * LoginManager. OnBackButtonClicked runs an ordered chain of checks over the open panels and
 * editors, and only the first one that matches acts before it returns. The username, password,
 * licence and student-info handlers trim their input and store it in passwordInputText or
 * usernameInputText. They hash the password with SocialManager.GetMd5Hash into m_sPassword, then
 * either call SocialManager online or take an offline path that uses local users and a descending
 * offline id kept in PlayerPrefs. Every UI widget array is indexed by visibleIdx, so only the
 * currently shown layout's controls are read or changed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Common.Util;
using CyneRa.Utilities;
using CyneRa.Legacy.OldPlanet;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public partial class LoginManager : MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
	{
		/// <summary>
		/// Layout choices for the login screen; the loginOption field defaults to functional.
		/// </summary>
		public enum LoginOption
		{
			twoBigButtons,
			lineOfButtons,
			functional
		}

		/// <summary>
		/// Duration and iTween ease name for scale animations.
		/// </summary>
		public float scaleTime = 0.5f;

		public string scaleEaseType = "easeOutBounce";

		public string ttfTextScene = "TTFTextFontStore";

		/// <summary>
		/// Per-service labels, icons and spawned buttons for extra OAuth sign-in options, all keyed
		/// by the same service string.
		/// </summary>
		[HideInInspector]
		public Dictionary<string, string> moreOAuthServicesLabels = new Dictionary<string, string>();

		[HideInInspector]
		public Dictionary<string, Texture2D> moreOAuthServicesIcons = new Dictionary<string, Texture2D>();

		[HideInInspector]
		public Dictionary<string, OAuthButtonTemplate> moreOAuthServicesSpawnedButtons = new Dictionary<string, OAuthButtonTemplate>();

		public bool showLoginScreenOnStart = true;

		/// <summary>
		/// Latest trimmed username, set by OnLoginButtonPressed and capped at 80 characters.
		/// </summary>
		[HideInInspector]
		public string usernameInputText = "";

		/// <summary>
		/// Plain-text password last submitted or chosen as the default; it is hashed into
		/// SocialManager.m_sPassword before use.
		/// </summary>
		[HideInInspector]
		public string passwordInputText = "";

		/// <summary>
		/// Trimmed licence code last sent to VerifyUnlockCode by SubmitLicenceCode.
		/// </summary>
		private string licenceInputText = "";

		public string stlToLoadAfterLogin = "";

		public string designToLoadAfterLogin = "";

		/// <summary>
		/// Classes grouped by school, plus a flat list of classes that have been detected.
		/// </summary>
		public Dictionary<School, List<Class>> schoolInfo = new Dictionary<School, List<Class>>();

		public List<Class> _detectedClasses = new List<Class>();

		public bool loginScreenShowRequested = true;

		public bool inLoginProcess = true;

		private string DesignIdToLoad = "";

		private string _originalUsername = string.Empty;

		private bool _clearUsername = true;

		public LoginOption loginOption = LoginOption.functional;

		#region Back button

		/// <summary>
		/// Each check below handles one open layer and returns, so their order sets priority:
		/// popups close before the starmap, the starmap before precision tools, and so on, down to
		/// the home screen.
		/// </summary>
		public void OnBackButtonClicked()
		{
			// Back presses are ignored entirely in image-maker mode.
			if (SocialManager.Instance.isImageMaker) return;

			// Set before any branch runs, so even a press that only closes a popup holds off world
			// clicks until 0.2 seconds from now.
			DesktopInputManager.Instance.minTimeForWorldClick = Time.time + 0.2f;

			if (DesignManager.Instance.GetAnyOpenButtonPopup() != null)
			{
				DesignManager.Instance.GetAnyOpenButtonPopup().Close();
				return;
			}

			if (PlanetManager.Instance != null && PlanetManager.Instance.planetRoot.activeSelf)
			{
				if (PlanetManager.Instance.currentMissionControl != null && PlanetManager.Instance.currentMissionControl.starmap.isActive)
				{
					PlanetManager.Instance.currentMissionControl.starmap.BackFromStarmap();
					return;
				}
			}


			// The move, rotate and resize precision tools share one pattern: with the learn
			// comment visible, back leaves the editor; otherwise it toggles that tool's UI off.
			if (ShapeManager.Instance != null && ShapeManager.Instance.IsPreciseMoveUIOn)
			{
				if (ReplayManager.Instance.LearnCommentVisible)
				{
					DesignManager.Instance.LeaveEditor();
				}
				else
				{
					PrecisionToolUIManager.Instance.TogglePrecisionToolMoveUI();
				}

				return;
			}

			if (ShapeManager.Instance != null && ShapeManager.Instance.IsRotationHandlesOn)
			{
				if (ReplayManager.Instance.LearnCommentVisible)
				{
					DesignManager.Instance.LeaveEditor();
				}
				else
				{
					PrecisionToolUIManager.Instance.TogglePrecisionToolRotateUI();
				}

				return;
			}

			if (ShapeManager.Instance != null && ShapeManager.Instance.IsPreciseScaleUIOn)
			{
				if (ReplayManager.Instance.LearnCommentVisible)
				{
					DesignManager.Instance.LeaveEditor();
				}
				else
				{
					PrecisionToolUIManager.Instance.TogglePrecisionToolResizeUI();
				}

				return;
			}

			// Snapping is turned off as a step of its own, so the next press can reach the editor
			// checks below.
			if (ShapeManager.Instance != null && ShapeManager.Instance && ShapeManager.Instance.SnappingActive)
			{
				ShapeManager.Instance.SnappingTool.ForceDisableSnapping();
				return;
			}

			if (HeroEditor.Instance.inPartSubedit && !ShapeExplorer.Instance.rootObject.activeInHierarchy)
			{
				HeroEditor.Instance.CustomPartBackButtonPressed();
				return;
			}

			if (LevelUpStinger.Instance.rootObject.activeInHierarchy)
			{
				LevelUpStinger.Instance.Close(false);
				return;
			}

			if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
			{
				MeshImporter.Instance.CloseMeshImporter(false);
				return;
			}

			// On the home root panel there is nothing to go back to, so the press is consumed with
			// no effect.
			if (HomeMenu.Instance.OnRootPanel())
			{
				return;
			}

			// In the competition module, a shown gallery item is hidden and the zone UI restored,
			// with the home page camera and its UICamera switched off.
			if (DesignManager.Instance.currentModule == EnuDesignType.Competition &&
			    DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
			{
				ReferenceManagerStart.Instance.homePageCamera.enabled = false;
				ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = false;
				ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(false);

				ReferenceManagerStart.Instance.zoneUiPanel.SetActive(true);
				DesignManager.Instance.HideSelectedGalleryItem(true);
				return;
			}

			if (DesignManager.Instance.currentModule == EnuDesignType.Competition && ReferenceManagerStart.Instance
				    .competitionTermsAndConditionsPanel.activeSelf)
			{
				ReferenceManagerStart.Instance.competitionTermsAndConditionsPanel.SetActive(false);
				return;
			}
			
			// The rest of the chain runs only while the profile master panel is hidden.
			if (!UserSettings.Instance.profileMasterPanel.activeSelf)
			{
				if (ChallengeManager.Instance.rootObject.activeInHierarchy)
				{
					if (UserSettings.Instance.profileMasterPanel.activeSelf)
					{
						UserSettings.Instance.currentPageShowing = UserSettings.EnuSettingsPage.None;
						ChallengeManager.Instance.rootObject.transform.GetChild(0).gameObject.SetActive(true);
						ChallengeManager.Instance.rootObject.GetComponent<Camera>().enabled = true;
						ChallengeManager.Instance.rootObject.GetComponent<UICamera>().enabled = true;
						UserSettings.Instance.HideMasterPanel(false);
					}
					else
					{
						ChallengeManager.Instance.HideChallengeScreen();
						ChallengeManager.Instance.cameThroughChallenge = false;
						DesignManager.Instance.currentModule = EnuDesignType.NoModule;
					}
				}
				else if (loginStep1.activeInHierarchy && createNewUserPanel.activeInHierarchy)
				{
					// Creating a new user on login step 1 returns to the plain login form.
					OnBackToLoginButtonPressed();
				}
				else if (loginStep1_5.activeInHierarchy)
				{
					// Leaving step 1.5 clears the visible password field, so a typed password is
					// not kept after going back.
					loginStep1.SetActive(true);
					passwordStep1Input[visibleIdx].value = "";
					loginStep1_5.SetActive(false);
					UserSettings.Instance.UpdateProfileButton();
				}
				else if (loginStep3a.activeInHierarchy)
				{
					//don't allow to go back on step 3
				}
				else if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
				{
					// Inside the shape explorer, a card list that was not opened directly returns
					// to the sort buttons; otherwise the explorer closes.
					if (ShapeExplorer.Instance.cardsPanel.activeSelf && !ShapeExplorer.Instance.openedOnCard)
					{
						ShapeExplorer.Instance.BackToSelectedSortButton();
					}
					else
					{
						ShapeExplorer.Instance.Close();
					}
				}
				else if (ReferenceManagerSplash.Instance.infoPanel && ReferenceManagerSplash.Instance.infoPanel.activeSelf)
				{
					ReferenceManagerSplash.Instance.infoPanel.SetActive(false);
				}
				else if (Competition.Instance != null && Competition.Instance.zonePanel.activeSelf)
				{
					HomeMenu.Instance.ChallengeTabSelected(false);
				}
				else if (SelectedGalleryItem.Instance != null && DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
				{
					// The polaroid flag is read before the item is hidden, and each origin flag is
					// reset once used, so the next visit starts clean.
					bool fromPolaroid = SelectedGalleryItem.Instance.fromChallengePolaroid;
					DesignManager.Instance.HideSelectedGalleryItem();
					bool heroEditor = ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero;
					backButton.SetActive(heroEditor);

					// Coming from a notification, the home cameras and master panel are hidden,
					// and the press returns early when the world is available to the user.
					if (NotificationsManager.Instance.cameThroughNotification)
					{
						NotificationsManager.Instance.cameThroughNotification = false;
						EventManager.EnableHomeScreenCameras(false);
						UserSettings.Instance.HideMasterPanel(false);
						if (SocialManager.Instance.worldAvailableForUser)
						{
							HomeMenu.Instance.ChallengeTabSelected(false);
							return;
						}
					}
					else if (fromPolaroid)
					{
						SelectedGalleryItem.Instance.fromChallengePolaroid = false;
						ChallengeManager.Instance.ShowChallengeScreen();
					}
					else if (SelectedGalleryItem.Instance.fromUserChallenge)
					{
						SelectedGalleryItem.Instance.fromUserChallenge = false;
						HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.challengeTab);
						ChallengeManager.Instance.ShowChallengeScreen();
					}
					else
					{
						// With no current gallery, the search is submitted again with the current
						// search text to rebuild the results.
						if (DesignManager.Instance.currentGallery == null)
						{
							GallerySearch.Instance.OnSubmit(GallerySearch.Instance.searchInput.value, "");
						}
						else
						{
							// Only the My Designs gallery keeps its item page; in that case the UI
							// bars camera is turned back on as well.
							var rememberItemsPage = DesignManager.Instance.currentGallery == DesignManager.Instance.buttonMyDesigns;
							EventManager.EnableHomeScreenCameras(true, rememberItemsPage, true);

							if (rememberItemsPage)
							{
								ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = true;
								ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = true;
								ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(true);
							}
						}
					}
				}
				else if (!UserSettings.Instance.profileMasterPanel.activeInHierarchy)
				{
					if (ShapeManager.Instance != null &&
					    ShapeManager.Instance
						    .isEditorEnabled) // if we are in an editor gallery we want to go back to the editor
					{
						// While painting or editing a custom part, back first leaves that
						// sub-edit.
						if (HeroEditor.Instance._painting || HeroEditor.Instance.inPartSubedit)
						{
							HeroEditor.Instance.CustomPartBackButtonPressed();
						}
						else if (HeroEditor.Instance.meshTitlePanel.activeSelf)
						{
							HeroEditor.Instance.CompleteNewPart();
						}
						else if (ReferenceManagerStart.Instance.homePageCamera.enabled)
						{
							DesignManager.Instance.selectedDesign = ShapeManager.Instance.GetDesign();
							EventManager.EnableHomeScreenCameras(false);
							EventManager.EnableEditorCameras(true);
							ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
							ReferenceManagerEditor.Instance.directionalLighting.SetActive(true);
							ReferenceManagerStart.Instance.heroPanel.SetActive(true);
							HeroEditor.Instance.ReselectSelectedSlot();
						}
						else
						{
							// A running game is stopped first, and then at most one of the cases
							// below is handled on the same press.
							if (GameMaker.Instance.gameState == GameState.Playing)
							{
								GameMaker.Instance.SetState(GameState.Inactive);
							}

							if (ShapeManager.Instance.booleanMode != ModifierType.Null)
							{
								ShapeManager.Instance.CancelBoolean(true);
							}
							else if (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame is PlanetMaker &&
							         (GameMaker.Instance.ActiveGame as PlanetMaker).previousDesigns.Count > 0)
							{
								(GameMaker.Instance.ActiveGame as PlanetMaker).LeaveCurrentDesign();
							}
							else if (!CompleteStepsHandler.Instance.completeMasterPanel.activeInHierarchy)
							{
								if (ShapeEditor.IsShapeEditorEnabled)
								{
									if (ShapeEditor.Instance.drawShape)
									{
										ShapeEditor.Instance.DiscardChanges();
									}
									else
									{
										ShapeEditor.Instance.ShowSaveDialog();
									}
								}
								else
								{
									// The fade phase works as a guard: it is set to FadeToBlack
									// before LeaveEditor, so later presses while it is not Null do
									// nothing here.
									if (DesignManager.Instance.fadingPhase == DesignManager.FadingPhase.Null)
									{
										DesignManager.Instance.fadingPhase = DesignManager.FadingPhase.FadeToBlack;
										DesignManager.Instance.LeaveEditor();

										if (ShapeManager.Instance.GetDesign() != null)
										{
											// The analytics event name is built from the friendly
											// module name, followed by ":Button:Back".
											AnalyticsManager.Instance.LogEvent($"{ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType)}:Button:Back");
										}
									}
								}
							}
						}
					}
					else if (ReferenceManagerStart.Instance.homePageCamera.enabled)
					{
						// On the home page outside the editor, back returns to the competition
						// zone or the challenge screen, depending on where the user came from,
						// then turns the home cameras off.
						if (DesignManager.Instance.currentModule == EnuDesignType.Competition)
						{
							Competition.Instance.browsingCompetitionEntries = false;
							Competition.Instance.DisplayCompetitionZone();
						}
						else if (ChallengeManager.Instance.cameThroughChallenge)
						{
							ChallengeManager.Instance.ShowChallengeScreen();
						}
						else if (ReferenceManagerStart.Instance.challengeGallerySection.activeSelf)
						{
							HomeMenu.Instance.ChallengeTabSelected(false);
						}
						EventManager.EnableHomeScreenCameras(false);
					}
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Any character below a space (control characters) or at 127 and above is turned into a
		/// space; Replace changes every copy of that character at once, so "a\tb\tc" becomes "a b
		/// c".
		/// </summary>
		public void OnInputUsernameTextChanged()
		{
			for (var i = 0; i < newUsernameStep1[visibleIdx].value.Length; i++)
			{
				if (newUsernameStep1[visibleIdx].value[i] < ' ' || newUsernameStep1[visibleIdx].value[i] >= 127)
				{
					newUsernameStep1[visibleIdx].value =
						newUsernameStep1[visibleIdx].value.Replace(newUsernameStep1[visibleIdx].value[i], ' ');
				}
			}

			// Editing a suggested username resets the submit button, and the change is logged only
			// while the field is on screen.
			if (_usernameSuggested)
			{
				ResetSubmitUsernameButton();

                if (newUsernameStep1[visibleIdx].gameObject.activeInHierarchy)
				{
					AnalyticsManager.Instance.LogEvent("User:Login:ChangedSuggestedUsername");
				}
			}
		}

		/// <summary>
		/// Error cases set the header text and red colour, pop the question sprite in with an
		/// easeOutBack scale from zero, and cross-fade the hero animator.
		/// </summary>
		public void SubmitNewUsername()
		{
			string publicUsernameString = newUsernameInput[visibleIdx].value.Trim();

			if (!InputUtilities.IsUsernameCorrect(publicUsernameString))
			{
				usernameHeaderLabel[visibleIdx].text =
					LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
				usernameHeaderLabel[visibleIdx].color = new Color(239 / 255f, 55 / 255f, 66 / 255f);
				usernameSubHeaderLabel[visibleIdx].text =
					LanguageManager.Instance.GetTextValue("LoginUsernameSubHeaderSpecialChars");
				usernameQuestionSprite[visibleIdx].transform.localScale = Vector3.zero;
				iTween.Stop(usernameQuestionSprite[visibleIdx]);
				usernameQuestionSprite[visibleIdx].SetActive(true);
				iTween.ScaleTo(usernameQuestionSprite[visibleIdx],
					iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
				ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().CrossFade("whatever", 0.25f);
				return;
			}

			// Input passes the character check first, then is capped at 80 characters, then must
			// be longer than 3, so "abc" gets the too-short message while "abcd" goes on.
			if (publicUsernameString.Length > 80)
			{
				publicUsernameString = publicUsernameString.Substring(0, 80);
			}

			if (publicUsernameString.Length > 3)
			{
				if (SocialManager.Instance.m_bIsConnectedToInternet)
				{
					creatingUser = true;
					// The default password from PlayerPrefs is used unless the user is a teacher
					// with an email and no OAuth service or id; in that case a non-empty step 1
					// password replaces it.
					passwordInputText = PlayerPrefs.GetString("DefaultHumanPassword");
					if (SocialManager.Instance.userEmail != string.Empty && SocialManager.Instance.isTeacher &&
					    SocialManager.Instance.oAuthUIDRef == string.Empty &&
					    SocialManager.Instance.oAuthService == string.Empty)
					{
						string tempPassword = passwordStep1Input[visibleIdx].value.Trim();
						if (tempPassword != "")
						{
							passwordInputText = tempPassword;
						}
					}

					SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(passwordInputText);

					newUserLoadingIndicator[visibleIdx].SetActive(true);
					SocialManager.Instance.CreateAccountWithUsername(publicUsernameString, passwordInputText, gameObject);
				}
				else
				{
					// Offline, the name is checked against local usernames with an exact,
					// case-sensitive match; a taken name shows the error with the name highlighted
					// in the message.
					string[] strings = MakerAssets.Instance.GetLocalUserNames();
					if (strings.Contains(publicUsernameString))
					{
						usernameHeaderLabel[visibleIdx].text =
							LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
						usernameHeaderLabel[visibleIdx].color = new Color(239 / 255f, 55 / 255f, 66 / 255f);
						usernameSubHeaderLabel[visibleIdx].text =
							LanguageManager.Instance.GetTextValue("LoginUsernameSubHeaderTakenOffline")
								.Replace("<arg>", "[c][EF3742]" + publicUsernameString + "[-][/c]");
						usernameQuestionSprite[visibleIdx].transform.localScale = Vector3.zero;
						iTween.Stop(usernameQuestionSprite[visibleIdx]);
						usernameQuestionSprite[visibleIdx].SetActive(true);
						iTween.ScaleTo(usernameQuestionSprite[visibleIdx],
							iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
						ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>()
							.CrossFade("whatever", 0.25f);
						return;
					}

					// A free offline name is stored, and the flow moves to the offline password
					// panel instead of creating the account here.
					SocialManager.Instance.m_sUsername = publicUsernameString;
					creatingUser = true;
					usernamePanel.SetActive(false);
					offlineAddPasswordInput[visibleIdx].value = string.Empty;
					offlineAddPasswordPanel.SetActive(true);
					SocialManager.Instance.offlineFromLogin = true;
				}
			}
			else
			{
				usernameHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
				usernameHeaderLabel[visibleIdx].color = new Color(239 / 255f, 55 / 255f, 66 / 255f);
				usernameSubHeaderLabel[visibleIdx].text =
					LanguageManager.Instance.GetTextValue("LoginUsernameSubHeaderTooShort");
				usernameQuestionSprite[visibleIdx].transform.localScale = Vector3.zero;
				iTween.Stop(usernameQuestionSprite[visibleIdx]);
				usernameQuestionSprite[visibleIdx].SetActive(true);
				iTween.ScaleTo(usernameQuestionSprite[visibleIdx],
					iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
				ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().CrossFade("whatever", 0.25f);
			}
		}

		/// <summary>
		/// Undoes SubmitNewUsername's offline branch: clears the offline-from-login flag and swaps
		/// back to the username panel.
		/// </summary>
		public void BackFromOfflineAddPassword()
		{
			SocialManager.Instance.offlineFromLogin = false;
			offlineAddPasswordPanel.SetActive(false);
			usernamePanel.SetActive(true);
		}

		/// <summary>
		/// Needs a trimmed password of at least 2 characters; shorter input is ignored without a
		/// message.
		/// </summary>
		public void SubmitOfflinePassword()
		{
			string paString = offlineAddPasswordInput[visibleIdx].value.Trim();
			if (paString.Length > 1)
			{
				passwordInputText = paString;
				// Offline ids count down from -1 in PlayerPrefs: the first offline user gets -1
				// and leaves -2 stored, the next gets -2, and so on.
				int offlineId = PlayerPrefs.GetInt("NextOfflineId", -1);
				PlayerPrefs.SetInt("NextOfflineId", offlineId - 1);
				SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(paString);
				SocialManager.Instance.m_nUserID = offlineId;
				// Paths are renamed and set before the temporary hero is saved, so it is written
				// under the new user's id and name and marked unsynced.
				MakerAssets.Instance.RenameTempPath();
				MakerAssets.Instance.SetPaths(false);
				_tempHero.authorID = offlineId;
				_tempHero.authorName = SocialManager.Instance.m_sUsername;
				_tempHero.isSynced = false;
				_tempHero.Save(false, true);

				ChallengeManager.Instance.CompleteHeroChallenge();
				// The temporary hero is cleared after the hero challenge completes.
				_tempHero = null;

				offlineAddPasswordPanel.SetActive(false);
				// Curriculum is set to 4 for both UAE regions and to 1 otherwise, before
				// OnCreatedUser runs.
				if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
				{
					SocialManager.Instance.curriculum = 4; //UAE
				}
				else
				{
					SocialManager.Instance.curriculum = 1;
				}
				OnCreatedUser();
			}
		}

		/// <summary>
		/// Exactly one of the real and dummy login buttons is active: the real one only when the
		/// trimmed text is non-empty.
		/// </summary>
		public void UsernameTextChanged(string value)
		{
			loginButtonsC[visibleIdx].SetActive(value.Trim() != string.Empty);
			loginDummyButtonsC[visibleIdx].SetActive(value.Trim() == string.Empty);
		}

		/// <summary>
		/// Submitting the username moves hover and selection to the password field.
		/// </summary>
		public void OnInputLoginStep1Submit()
		{
			UICamera.hoveredObject = passwordStep1Input[visibleIdx].gameObject;
			UICamera.selectedObject = passwordStep1Input[visibleIdx].gameObject;
		}

		public void OnLoginButtonPressed(GameObject go = null)
		{
			UIInput usernameInput = existingUsernameInputStep1[visibleIdx];
			UIInput passwordInput = passwordStep1Input[visibleIdx];

			// Only an empty username stops here; the value is trimmed after this check.
			if (usernameInput.value == string.Empty)
			{
				return;
			}

			teacherPasswordPanel[visibleIdx].SetActive(false);
			creatingUser = false;

			usernameInputText = usernameInput.value.Trim();
			usernameInput.value = usernameInputText;
			// The cap to 80 characters happens after the trimmed value is written back, so the
			// field itself can still show a longer name.
			if (usernameInputText.Length > 80)
				usernameInputText = usernameInputText.Substring(0, 80);

			passwordInputText = passwordInput.value.Trim();
			passwordInput.value = passwordInputText;
			passwordInput.isSelected = false;

			// An empty password falls back to the default from PlayerPrefs, calling
			// MakerAssets.SetRunSettings first when that default is empty.
			if (!string.IsNullOrEmpty(passwordInputText))
			{
				SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(passwordInputText);
			}
			else
			{
				if (string.IsNullOrEmpty(PlayerPrefs.GetString("DefaultHumanPassword", "")))
				{
					MakerAssets.SetRunSettings();
				}

				SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultHumanPassword"));
			}

			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				ShowLoadingIndicator();

				// Online, LogInOffline(true) is tried first; only when it returns false is the
				// server login sent.
				if (SocialManager.Instance.LogInOffline(true))
					return;

				SocialManager.Instance.LoginUser(usernameInputText, gameObject, null, passwordInputText);
			}
			else
			{
				// IsUsernameValid returns true for a character outside A-Z, a-z, 0-9, '_', '-' and
				// '.', and any such character aborts offline login with a message.
				for (int i = 0; i < usernameInputText.Length; i++)
				{
					if (IsUsernameValid(usernameInputText[i]))
					{
						MaskedMakers.Instance.SaySomething(LanguageManager.Instance.GetTextValue("PopupTitleStlDownload"),
							LanguageManager.Instance.GetTextValue("ServerMessage8"), true);
						return;
					}
				}

				List<LocalUser> localUserList = MakerAssets.Instance.GetLocalUsers();
				int userID = 0;

				// Local users match case-insensitively; a match with a different password hash
				// shows the password error and stops.
				foreach (LocalUser u in localUserList)
				{
					if (usernameInputText.ToLower() == u.username.ToLower())
					{
						if (SocialManager.Instance.m_sPassword != u.password)
						{
							loginPasswordError.SetActive(true);
							return;
						}

						userID = u.id;
						break;
					}
				}

				// A userID of 0 means no local user matched, so a new offline id is taken from the
				// same descending counter and the session is marked as having created a user.
				if (userID != 0)
				{
					ShowLoadingIndicator();
					HandleSocialEvents.Instance.LoginOffline(usernameInputText, SocialManager.Instance.m_sPassword, userID);
				}
				else
				{
					ShowLoadingIndicator();
					int offlineId = PlayerPrefs.GetInt("NextOfflineId", -1);

					PlayerPrefs.SetInt("NextOfflineId", offlineId - 1);
					createdUserThisSession = true;
					HandleSocialEvents.Instance.LoginOffline(usernameInputText, SocialManager.Instance.m_sPassword, offlineId);
				}
			}
		}


		/// <summary>
		/// Returns true when the character is not a letter, digit, underscore, hyphen or dot, so
		/// "bob_1" gives false for every character and "bob!" gives true at '!'.
		/// </summary>
		private static bool IsUsernameValid(char ch)
		{
			return !( ( ch >= 'A' && ch <= 'Z' )
			          || ( ch >= 'a' && ch <= 'z' )
			          || ( ch >= '0' && ch <= '9' )
			          || ch == '_' || ch == '-' || ch == '.' );
		}

		/// <summary>
		/// Shows the choose-password message through MaskedMakers.
		/// </summary>
		private void OnSkipLicenceButtonStep2Clicked(GameObject go = null)
		{
			MaskedMakers.Instance.SaySomething(LanguageManager.Instance.GetTextValue("PopupTitleStlDownload"),
				LanguageManager.Instance.GetTextValue("MMChoosePassword"), true);
		}

		public void OnInputLicenceStep3aSubmit()
		{
		}

		/// <summary>
		/// Submitting the full name moves focus to the step 3a password field.
		/// </summary>
		public void OnInputFullNameStep3aSubmit()
		{
			inputPasswordStep3a[visibleIdx].isSelected = true;
		}

		public void OnInputPasswordStep3aSubmit()
		{
			UIInput.current.RemoveFocus();
		}

		/// <summary>
		/// Only school users can continue; others get an info popup. The password must be at least
		/// 6 characters, and a class name with no code (-1) is sent as class 0.
		/// </summary>
		public void OnOkButtonStep3aClicked(GameObject go = null)
		{
			passwordInputText = inputPasswordStep3a[visibleIdx].value.Trim();
			inputPasswordStep3a[visibleIdx].value = passwordInputText;

			if (!UserSettings.Instance.IsSchoolUser)
			{
				ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle81"),
					LanguageManager.Instance.GetTextValue("PopupContent75"));
				return;
			}

			if (passwordInputText.Length >= 6)
			{
				int value = UserSettings.Instance.GetClassCodeFromClassName(categoryListStep3a[visibleIdx].value);
				if (value == -1)
				{
					value = 0;
				}

				ShowLoadingIndicator();
				SocialManager.Instance.SetStudentInfo(passwordInputText, "", value,
					HandleSocialEvents.Instance.gameObject);
			}
			else
			{
				MaskedMakers.Instance.SaySomething(LanguageManager.Instance.GetTextValue("PopupTitleStlDownload"),
					LanguageManager.Instance.GetTextValue("MMPasswordLength"), true);
				// A short password also flashes the field's background 6 times.
				StartCoroutine(FlashSprite(inputPasswordStep3a[visibleIdx].gameObject, 6));
			}
		}

		/// <summary>
		/// Sets visibility of the worldwide gallery scope buttons to false, then completes the
		/// login through OnLoggedIn(true).
		/// </summary>
		public void NotInSchoolButtonPressed()
		{
			DesignManager.Instance.SetVisibleGalleryScopeButtons(EnuPolicyScope.Worldwide, false);
			HandleSocialEvents.Instance.OnLoggedIn(true);
		}

		/// <summary>
		/// The fail marker is hidden before each check; on success the tick icon is swapped for a
		/// loading indicator of the same scale, placed 3 units lower in z.
		/// </summary>
		public void SubmitLicenceCode()
		{
			productKeyFailObject[visibleIdx].SetActive(false);
			licenceInputText = enterKeyInput[visibleIdx].value.Trim();
			if (UserSettings.Instance.VerifyUnlockCode(licenceInputText, enterKeyInput[visibleIdx]))
			{
				enterKeyInput[visibleIdx].HideTouchScreenKeyboard();
				iconLicenceTick[visibleIdx].enabled = false;
				licenceInputLoadingIndicator =
					PopupManager.CreateLoadingIndicator(enterKeyInput[visibleIdx].gameObject, true)
						.GetComponent<LoadingIndicator>();
				licenceInputLoadingIndicator.SetSize(iconLicenceTick[visibleIdx].transform.localScale);
				licenceInputLoadingIndicator.transform.localPosition = iconLicenceTick[visibleIdx].transform.localPosition - new Vector3(0f, 0f, 3f);
			}
		}

		/// <summary>
		/// Toggles the alpha of the "flash_background" child's sprite every 0.15 seconds; an odd
		/// count is rounded down, so 5 becomes 4 steps of 1, 0, 1, 0, and the sprite ends
		/// transparent.
		/// </summary>
		IEnumerator FlashSprite(GameObject parentObject, int timesToFlash)
		{
			UISprite sprite = parentObject.transform.Find("flash_background").GetComponent<UISprite>();
			var myColour = sprite.color;

			if (timesToFlash % 2 != 0)
			{
				timesToFlash--;
			}

			bool _display = true;
			for (int i = 0; i < timesToFlash; i++)
			{
				myColour.a = _display ? 1 : 0;
				sprite.color = myColour;
				_display = !_display;
				yield return new WaitForSeconds(0.15f);
			}

		}

		/// <summary>
		/// Forwards the UAE ESE login event to LoginWithUAEESE.
		/// </summary>
		private void OnUAEESELoginEventTriggered()
		{
			LoginWithUAEESE();
		}

		/// <summary>
		/// Null or destroyed selectors are skipped in this method and in CloseLanguageIcon.
		/// </summary>
		private void SetCurrentLanguageIcon(string languageCode)
		{
			foreach (var currentLanguageSelector in languageSelectors)
			{
				if (currentLanguageSelector)
				{
					currentLanguageSelector.SetCurrentLanguage(languageCode);
				}
			}
		}

		private void CloseLanguageIcon()
		{
			foreach (var currentLanguageSelector in languageSelectors)
			{
				if (currentLanguageSelector)
				{
					currentLanguageSelector.CloseFlags();
				}
			}
		}
	}
}
