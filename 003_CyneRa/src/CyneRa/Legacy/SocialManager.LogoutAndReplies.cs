/*
 * Resets the whole client session on logout and processes server replies for the social layer.
 * OnLoggedOut clears credentials, per-user flags, caches and UI across many singleton managers,
 * then shows the group login screen or the normal login screen depending on m_bGroupLoginActive.
 * HandleReply looks up the pending reply by id, fills in a default result when data is missing,
 * and applies per-method side effects such as export flags, censor setting and character caching.
 * It then forwards the dictionary to the receiver's HandleReplies and removes the entry from
 * _repliesPending. A reply with result -1 for the current user ends in OnLoggedOut, so this file's
 * two halves share the session fields. Helpers cover token counts, login-method checks, surrogate
 * escape removal and debug logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Custom.PriorityEventService;
using Custom.Tool;
using DataModel;
using CyneRa.Common;
using CyneRa.Settings;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CyneRa.Legacy
{
	public partial class SocialManager : MonoBehaviour
	{
		public void OnLoggedOut()
		{
            m_bIsLoggedIn = false;
            offlineFromLogin = false;
            LoginManager.Instance.createdUserThisSession = false;

            UserSettings.Instance.ClearPointsInformation();
            UserSettings.Instance.ClearChatHistory();

            m_sEmail = "";
            m_sUsername = "";

            // The delegate travels with the dispose event below. When it runs, it hides the
            // loading popup and, if the home page camera is on, clears searched designs and
            // disables that camera, its UICamera and its GameObject.
            var advanceModuleConfig = new AdvanceModuleConfig()
            {
                postProcessAction = delegate(object tempData)
                {
                    PopupGenerator.HidePopup("LoadingIconPopup", false);
                    if (ReferenceManagerStart.Instance)
                    {
                        if (ReferenceManagerStart.Instance.homePageCamera.enabled)
                        {
                            DesignManager.Instance.ClearSearchedDesigns();
                            ReferenceManagerStart.Instance.homePageCamera.enabled = false;
                            ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = false;
                            ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(false);
                        }
                        ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
                    }
                }
            };
            var subModuleConfigs = new SubModuleConfigs("AdvanceModuleLoader", advanceModuleConfig);
            ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new CustomEventData(subModuleConfigs));

            // Drops the challenge tab only when the home menu has a selected tab, so nothing is
            // toggled when no tab is open.
            if(HomeMenu.Instance != null && HomeMenu.Instance.GetSelectedTab() != null)
            {
                HomeMenu.Instance.ChallengeTabSelected(false, false);
            }
            if (HeroEditor.Instance != null)
            {
	            HeroEditor.Instance.goToEditHero = false;
                HeroEditor.Instance.ClearEditorHero();
                // Rebuilds the slot map with null placeholders for every slot from HeroHair up to,
                // but not including, background that can hold meshes. The next user's meshes then
                // fill the same keys.
                HeroEditor.Instance.meshesBySlot = new Dictionary<MeshType, List<DataModelMesh>>();
                // Loops over the integer values of MeshType from HeroHair up to background,
                // casting each back, so the range depends on the enum's declared order.
                for (var index = (int)MeshType.HeroHair; index < (int)MeshType.background; index++){
                    if (HeroEditor.PartHasMeshes((MeshType) index))
                        HeroEditor.Instance.meshesBySlot.Add((MeshType)index, null);
                }

                HeroEditor.Instance.lookScroller.Clear();
                HeroEditor.Instance.lookScroller.HideWrapObjects();
            }

            if(IsoWorld.Instance != null)
            {
                IsoWorld.Instance.ToggleVisibility(false);
                IsoWorld.Instance.RocketPad.Clear();
                IsoWorld.Instance.RocketFlight.Clear();
                if (IsoWorld.Instance.lookingAtDailyChallenge)
                {
                    IsoWorld.Instance.ResetLookingAtDailyChallenge();
                }
                // The top bar is restored only outside onboarding. Onboarding.Instance is not
                // null-checked here.
                if(Onboarding.Instance.phase == Onboarding.Phase.none)
                    HomeMenu.Instance.ShowTopBar();

                IsoWorld.Instance.SetCameraToDefaultView();
            }
            else
            {
                Debug.LogWarning("Isoworld instance was null?");
            }

            if (MECharacterManager.Instance)
            {
                MECharacterManager.Instance.ClearCharacters();
            }

            if(Onboarding.Instance != null && Onboarding.Instance.dummyCurriculumChallenge != null)
            {
                Onboarding.Instance.dummyCurriculumChallenge.userChallenges.Clear();
            }
            // With a group login still active, the password and group username are kept so the
            // group login screen shown at the end can reuse them.
            if (!m_bGroupLoginActive)
            {
                m_sPassword = "";
                m_sGroupUsername = "";
            }
            PauseManager.Instance.KillListener();
            NotificationsManager.Instance.messageScroller.Clear();
            NotificationsManager.Instance.messageScroller.Reset();
            NotificationsManager.Instance.messageScroller.selectedMessageScroll.Clear();
            NotificationsManager.Instance.messageScroller.selectedMessageScroll.HideWrapObjects();
            NotificationsManager.Instance.messageScroller.selectedNotification = false;
            UserSettings.Instance.unreadNotificationsBadge.SetActive(false);
            NotificationsManager.Instance.queuedNotifications.Clear();
            LoginManager.Instance.schoolInfo.Clear();
            // Clears the session token, user id and every export permission, so nothing from the
            // previous account carries into the next login.
            m_sSessionToken = "";
            m_nUserID = 0;
            m_bCanExportKeychain = false;
            m_bCanExportDoodler = false;
            m_bCanExportAvatar = false;
            m_bCanExportBlocker = false;
            m_bCanExportToyDesigner = false;
            m_bCanExportGears = false;
            userEmail = string.Empty;
            UserSettings.Instance.wasInShop = false;

            HomeMenu.Instance.newDesignsBadge.SetActive(false);

            localUserInfo = null;

            hasShownMemberPopup = false;

            UserSettings.Instance.heroTexture.mainTexture = null;
            if(HeroEditor.Instance != null)
            {
                HeroEditor.Instance.selectedSkinColour = Color.white;
                // Restores the editor's default skin and hair colours for the next user.
                HeroEditor.Instance.selectedHairColour = new Color(0.6078431372549019f, 0.37254901960784315f, 0.054901960784313725f);
            }
            TODOList.Instance.ClearTasks();
            if(Competition.Instance != null)
            {
                if(Competition.Instance.currentCompetitionDetails != null)
                {
                    Competition.Instance.ClearCurrentCompetition();
                }
                if(Competition.Instance.zonePanel != null && Competition.Instance.zonePanel.activeSelf)
                {
                    Competition.Instance.DisplayCompetitionZone(false, false, true, false);
                }
            }

            if(PopulateAssets.Instance != null)
            {
                PopulateAssets.Instance.hasPopulatedDrawers = false;
            }
            if(SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ResetPurchaseState();
            }
            if (ImageEditor.Instance != null)
            {
                ImageEditor.Instance.OnCancelButtonClicked(null);
            }
            UserSettings.Instance.blockPackDatas.Clear();
            UserSettings.Instance.shapePackDatas.Clear();
            UserSettings.Instance.heroPackDatas.Clear();
            UserSettings.Instance.dashboardButton.SetActive(false);
            if(ShapeExplorer.Instance != null)
            {
                if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
                {
                    ShapeExplorer.Instance.Close();
                }
                ShapeExplorer.Instance.ResetInternalPacks();
                ShapeExplorer.Instance.userHasNoShaperUnlocksLeft = false;
                ShapeExplorer.Instance.userHasNoBlockerUnlocksLeft = false;
                ShapeExplorer.Instance.userHasNoHeroUnlocksLeft = false;
                ShapeExplorer.Instance.StopCoroutine("GetSmallShapePackImagesCoroutine");
                ShapeExplorer.Instance.outOfOrderSign.SetActive(false);
            }
            if (ChallengeBrowser.Instance)
            {
                ChallengeBrowser.Instance.HideSelectedChallenge();
                ChallengeBrowser.Instance.ClearFavouriteUsers();
                ChallengeBrowser.Instance.ResetScopes();
                ChallengeBrowser.Instance.seenUserChallenges = false;
                ChallengeBrowser.Instance.newToUserChallengesPanel.SetActive(false);
            }
            if (DesignManager.Instance)
            {
                DesignManager.Instance.ResetScopes();
            }
            if(ChallengeManager.Instance != null)
            {
                ChallengeManager.Instance.isoChallenges.Clear();
                ChallengeManager.Instance.ClearChallenges();
                ChallengeManager.Instance.HideChallengeScreen();
                ChallengeManager.Instance.checkpointRoot.SetActive(false);
                ChallengeManager.Instance.firstTimeToWorld = true;
                // A fresh bool array sized to the number of ChallengeLocation values, all false,
                // so every location is fetched again next session.
                ChallengeManager.Instance.locationsFetchedThisSession = new bool[Enum.GetValues(typeof(ChallengeManager.ChallengeLocation)).Length];
                ChallengeManager.Instance.ClosePopupTutorials();
                ChallengeManager.Instance.skipChoiceScreen = false;
                if (ChallengeManager.CheckpointActive)
                {
                    // Indexes the checkpoint indicators by LoginManager.visibleIdx, the same index
                    // used for the login screen indicators below.
                    ChallengeManager.Instance.checkpointRealNameLoadingIndicator[LoginManager.Instance.visibleIdx].SetActive(false);
                }
                ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.navigationMap;
                // IsoWorld.Instance is null-checked here. Earlier code only logs a
                // warning when IsoWorld is null.
                if (IsoWorld.Instance != null)
                    IsoWorld.Instance.heroLocation = DoorType.academy;
            }
            if(ReplayManager.Instance != null)
            {
                ReplayManager.Instance.hasSeenRewindPrompt = false;
            }
            LoginManager.Instance.realNamePanel.SetActive(false);
            // The indicator arrays are indexed without a bounds check, so visibleIdx must be
            // within each array.
            if(LoginManager.Instance.realNameLoadingIndicator[LoginManager.Instance.visibleIdx] != null)
            {
                LoginManager.Instance.realNameLoadingIndicator[LoginManager.Instance.visibleIdx].SetActive(false);
            }
            if (LoginManager.Instance.newUserLoadingIndicator[LoginManager.Instance.visibleIdx] != null)
            {
                LoginManager.Instance.newUserLoadingIndicator[LoginManager.Instance.visibleIdx].SetActive(false);
            }
            if (ReferenceManagerStart.Instance)
            {
                ReferenceManagerStart.Instance.freeDesignPanel.SetActive(false);
            }

            if (ShapePanelManager.Instance != null)
            {
                ShapePanelManager.Instance.newShapesBadge.SetActive(false);
            }

            if (VoxelPanelManager.Instance != null)
            {
                VoxelPanelManager.Instance.newShapesBadge.SetActive(false);
            }

            NotificationsManager.Instance.ClearInAppNotifications();
            // Sets the last password notification time one hour in the past, for example 14:00
            // when logout happens at 15:00.
            NotificationsManager.Instance.lastSetPasswordNotification = System.DateTime.Now.Subtract(new TimeSpan(1, 0, 0));
            // Stops notification polling for the logged-out session.
            NotificationsManager.Instance.SwitchPollingStatus(false, false);
            if(DesignManager.Instance != null)
            {
                if (DesignManager.Instance.UIPanel3D && DesignManager.Instance.UIPanel3D.activeSelf)
                {
                    DesignManager.Instance.UIPanel3D.SetActive(false);
                }
                if (DesignManager.Instance.UIPanelVoxel && DesignManager.Instance.UIPanelVoxel.activeSelf)
                { 
                    DesignManager.Instance.UIPanelVoxel.SetActive(false);
                }
                DesignManager.Instance.ClearDesigns();
            }
            UserSettings.Instance.licenseKeyDescription.SetActive(false);
            UserSettings.Instance.sectionUnlocked.SetActive(false);
            UserSettings.Instance.sectionLocked.SetActive(true);

            userLinkedOAuthService = string.Empty;
            oAuthUIDRef = string.Empty;
            oAuthService = string.Empty;
            // Removes the stored OAuth link from PlayerPrefs as well as from memory, so a restart
            // does not reuse it.
            PlayerPrefs.DeleteKey("oAuthUIDRef");
            PlayerPrefs.DeleteKey("oAuthService");
            oAuthClasses.Clear();

            // This block runs only if the shape editor is open. It discards unsaved shape edits,
            // clears the snapshot flags and leaves the editor before the design data is cleared
            // further down.
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                if(BuyOptions.Instance != null)
                {
                    Destroy(BuyOptions.Instance.gameObject);
                }

                if (ShapeEditor.IsShapeEditorEnabled)
                {
                    ShapeEditor.Instance.DiscardChanges();
                }

                var designInfo = ShapeManager.Instance.GetDesign();
                if (designInfo != null)
                {
                    // Stamps the design with the last save time, so the discarded edits do not
                    // count as a newer change.
                    designInfo.lastChange = ShapeManager.Instance.lastChangeSaveTime;
                    ShapeManager.Instance.needsASnapshot = false;
                    ShapeManager.Instance.viewRotatedSinceSave = false;
                    HeroEditor.Instance.needsSnapshot = false;
                }
                DesignManager.Instance.LeaveEditor(false, false, false, false, null, false, false, false);
                ShapeManager.Instance.HideLoadingIndicator();
                DesignManager.Instance.HideLoadingIndicator();
            }

            if (GameMaker.Instance)
            {
                GameBrowser.Instance.HideSelectedGame();
                GameBrowser.Instance.ClearFavouriteUsers();
                GameBrowser.Instance.ResetScopes();
                // Resets the first game entry's template and tutorial progress; games must hold at
                // least one entry.
                GameMaker.Instance.games[0].templateDesign = null;
                GameMaker.Instance.games[0].tutorialStep = 0;
                GameBrowser.Instance.hasMadeMaze = false;
                GameBrowser.Instance.templatePanel.SetActive(false);
                GameBrowser.Instance.gameScroller.Clear();
                GameBrowser.Instance.gameScroller.searchInput.value = "";
                GameBrowser.Instance.ClearTemplateDesigns();
                GameMaker.Instance.HideGameBrowser();
            }
            MeshManager.Instance.ClearMeshes();
            UserSettings.Instance.Clear();
            if(ShapeManager.Instance)
            {
                ShapeManager.Instance.lastEditedDesignId = "";
            }
            HandleSocialEvents.Instance.ClearLists();
            if(DesignManager.Instance)
            {
                DesignManager.Instance.HideLoadingIndicator();
            }
            HandleSocialEvents.Instance.isWaitingForHeroMeshes = false;
            HandleSocialEvents.Instance.isLoggedIn = false;
            // Clears the in-progress flag that HandleReply sets before it calls this method on an
            // outdated token.
            m_bLoggingInOutInProgress = false;

            Application.runInBackground = false;
            // Hides the selected gallery item only when neither login step panel is showing and
            // the gallery root is active.
            if (!LoginManager.Instance.loginStep1_5.activeInHierarchy && !LoginManager.Instance.loginStep3a.activeInHierarchy &&
                SelectedGalleryItem.Instance != null && DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
            {
                DesignManager.Instance.HideSelectedGalleryItem(false, false, false);
            }

            // With group login, returns to the group login screen and turns on the splash login
            // camera. Otherwise auto-login and the stored display name and user id are cleared and
            // saved before the normal login screen is shown.
            if (Instance.m_bGroupLoginActive) {
	            LoginManager.Instance.ShowGroupLoginScreen();
	            LoginManager.Instance.userButtonLabel.text = "";
	            UserSettings.Instance.UpdateProfileButton(false, false, false);
	            UserSettings.Instance.HideMasterPanel(false, false);
	            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
	            ReferenceManagerSplash.Instance.loginScreenCamera.enabled = true;
	            ReferenceManagerSplash.Instance.loginScreenCamera.GetComponent<UICamera>().enabled = true;
	            LoginManager.Instance.loginScreenShowRequested = true;
            } else {
	            PlayerPrefs.SetInt("AutoLogin", 0);
	            PlayerPrefs.SetString("DisplayName", "");
	            PlayerPrefs.SetInt("UserID", 0);
	            PlayerPrefs.Save();
	            LoginManager.Instance.ShowLoginScreen(false);
            }

            AnalyticsManager.Instance.OnUserLoggedOut();
            // Stops the local content, design and mesh loaders if they were started, so they do
            // not keep filling data for the logged-out user.
            if (HandleSocialEvents.Instance.loadLocalContentCoroutine != null)
            {
                StopCoroutine(HandleSocialEvents.Instance.loadLocalContentCoroutine);
            }
            if (MakerAssets.Instance.loadLocalDesignCoroutine != null)
            {
                StopCoroutine(MakerAssets.Instance.loadLocalDesignCoroutine);
            }
            if (MakerAssets.Instance.loadLocalMeshCoroutine != null)
            {
                StopCoroutine(MakerAssets.Instance.loadLocalMeshCoroutine);
            }
        }
        
		public string CleanUnicode(string textStore)
		{
			var matches = new List<string>();
			var startIndex = -1;
			while (true)
			{
				// Each search starts one past the previous hit, so overlapping matches are found.
				// A miss returns -1 and breaks the loop.
				startIndex = textStore.IndexOf(@"\u", startIndex + 1);
				var endIndex = startIndex + 6;
				if (startIndex <= -1 || endIndex <= startIndex || endIndex > textStore.Length) break;

				var substr1Start = startIndex + 2;
				// Despite its name this is a length, always 4: for startIndex 1 and endIndex 7 it
				// gives 7 - 1 - 2.
				var substr1End = endIndex - startIndex - 2;
				var match = textStore.Substring(substr1Start, substr1End);
				// The substring is exactly four characters, so this unanchored pattern only
				// matches when all four are hex digits.
				if (Regex.IsMatch(match, "[a-fA-F0-9][a-fA-F0-9][a-fA-F0-9][a-fA-F0-9]"))
				{
					matches.Add(match);
				}
			}
			foreach (var s in matches)
			{
				// Parses the four hex digits, for example "D83D" to 55357, which lies in the
				// surrogate range and is removed.
				var i = int.Parse(s, NumberStyles.AllowHexSpecifier);
				if (0xD800 <= i && i <= 0xDFFF)
				{
					// Replace removes every occurrence of that escape, so duplicates found in the
					// first pass cost nothing extra.
					textStore = textStore.Replace(@"\u" + s, "");
				}
			}
			return textStore;
		}

		/// <summary>
		/// Accepts a name only if it is not "." or "..", has no invalid file name characters and
		/// has no slash or backslash. HandleReply relies on this before building file paths from a
		/// character id.
		/// </summary>
		private static bool IsPlainFileName(string name)
		{
			return name != "." && name != ".." &&
				name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
				name.IndexOfAny(new[] { '/', '\\' }) < 0;
		}

		/// <summary>
		/// Linear scan of _repliesPending returning the first reply with the same id, or null if
		/// none matches.
		/// </summary>
		private ReplyToProcess GetReplyById(string id)
		{
			foreach (var r in _repliesPending)
			{
				if (r.id == id)
				{
					return r;
				}
			}
			return null;
		}

        /// <summary>
        /// Rejects a spend larger than the balance and changes nothing. Otherwise it lowers the
        /// local count, updates the label and, when online, reports the spend as a negative award.
        /// For example 10 tokens and 3 spent leaves 7 and sends AwardTokens(-3).
        /// </summary>
        public void UsedTokens(int numSpent)
        {
            if(numSpent > tokens)
            {
                UnityEngine.Debug.LogError("user spent more tokens than they owen... shouldn't reach here");
                return;
            }
            tokens -= numSpent;
            UserSettings.Instance.profileSettingsTokenCountLabel.text = Instance.tokens.ToString();
            if (m_bIsConnectedToInternet) AwardTokens(-numSpent, null);
        }

        /// <summary>
        /// Adds tokens locally first. The server is told only when online and localOnly is false,
        /// and a teacher-given amount is also removed from the teacher group.
        /// </summary>
        public void GainedTokens(int numGained, bool updateLabel = true, bool localOnly = false, bool teacherGiven = false)
        {
            tokens += numGained;
            if (updateLabel)
                UserSettings.Instance.profileSettingsTokenCountLabel.text = tokens.ToString();
            if (m_bIsConnectedToInternet && !localOnly)
            {
                AwardTokens(numGained, null);
                if (teacherGiven)
                    RemoveTokensFromTeacherGroup(numGained, null);
            }
        }

        /// <summary>
        /// Lists the methods whose replies HandleReply processes even when no user is logged in.
        /// StartsWith lets any method named SendForgetPasswordLink plus a suffix pass.
        /// </summary>
        public bool IsValidLoginMethod(string sMethod)
		{
			return
				sMethod == "LoginUser" ||
				sMethod == "LogoutUser" ||
				sMethod == "CreateAccountWithUsername" ||
				sMethod == "LoginWithQR" ||
				IsValid3rdPartyLoginMethod(sMethod) ||
				sMethod.StartsWith("SendForgetPasswordLink") ||
				sMethod == "GetInitialHeroMeshUids" ||
				sMethod == "GetRandomUsername" ||
				sMethod == "SetUserCurriculum";
		}

		/// <summary>
		/// Only these exact OAuth login method names count as third-party logins.
		/// </summary>
		public bool IsValid3rdPartyLoginMethod(string sMethod)
		{
            return  sMethod == "LoginWithAppleOAuth" ||
                    sMethod == "LoginWithCleverOAuth" ||
                    sMethod == "LoginWithGoogleOAuth" ||
                    sMethod == "LoginWithMicrosoftOAuth" ||
                    sMethod == "LoginWithUAEMOEOAuth";
		}

		/// <summary>
		/// Logs every entry with the seconds since MakerAssets.ticksAtStart formatted to two
		/// decimals, for example 12.3456 as "12.35". Nested dictionary arrays, dictionaries and
		/// string arrays are expanded one level.
		/// </summary>
		public void LogDictionary(Dictionary<string, object> aData)
		{
			var strLog = new System.TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + "\n";
            if (aData == null) return;
			foreach (var item in aData)
			{
				// The result and request_type keys are not printed at the top level, but their
				// values still go through the nested checks below.
				if (item.Key != "result" && item.Key != "request_type")
					strLog += item.Key + "=\"" + item.Value + "\"\n";
				if (item.Value != null)
				{
					try
					{
                        // The cast succeeds only for an array of dictionaries. For any other value
                        // type it throws, the empty catch ignores it, and the checks below try the
                        // other shapes.
                        foreach (var data in (Dictionary<string, object>[])item.Value)
                        {
                            strLog += "\n";
                            foreach (var subItem in data)
                            {
                                strLog += subItem.Key + "    =\"" + subItem.Value + "\"\n";
                            }
                            strLog += "\n";
                        }
					}
					catch(Exception)
					{
					}
					if (item.Value is IDictionary)
					{
						foreach (var subItem in (Dictionary<string, object>)item.Value)
						{
							strLog += subItem.Key + "    =\"" + subItem.Value + "\"\n";
						}
						strLog += "\n";
					}
					else if (item.Value.GetType() == typeof(string).MakeArrayType())
					{
						foreach (var subItem in (string[])item.Value)
						{
							strLog += subItem + "\n";
						}
						strLog += "\n";
					}
				}
			}
			UnityEngine.Debug.Log(strLog);
		}

		/// <summary>
		/// Sends a form request for the character list with the app version. The reply reaches
		/// HandleReply under the method name AppGetMECharacters.
		/// </summary>
		public void AppGetMECharacters(GameObject pReceiver)
		{
			var form = new WWWForm();
			form.AddField("version", appVersion);
			form.AddField("method", "AppGetMECharacters");
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "AppGetMECharacters", pReceiver, 20f, 3, null, null));
		}

        /// <summary>
        /// The pending reply, if found by id, supplies receiver, method, client data and data.
        /// Otherwise the f-parameters are used and data starts as null.
        /// </summary>
        void HandleReply(string linkedReplyId, string fMethod = "", GameObject fReceiver = null, string fClientData = "")
		{
            // Despite its name, loginManager holds the LanguageManager instance used for localized
            // text below.
            var loginManager = LanguageManager.Instance;
            ReplyToProcess reply = GetReplyById(linkedReplyId);
			GameObject receiver = reply == null ? fReceiver : reply.pReceiver;
            string method = reply == null ? fMethod : reply.sMethod;
            string clientData = reply == null ? fClientData : reply.clientData;
			var data = reply == null ? null : reply.aData;
			// Drops the reply while logged out unless the method is a login method, the app runs
			// as image maker, or it is one of three methods allowed without a session.
			if(!IsValidLoginMethod(method) && !m_bIsLoggedIn 
                && !isImageMaker && method != "CheckTeacherPin" && method != "AppGetMECharacters" && method != "GetTextToSpeech")
            {
                return;
            }
            if(reply != null && reply.exception != null)
            {
                Debug.LogError("Exception from processing " + method + " : " + reply.exception.Message + " - text is: ");
                Debug.LogError(reply.responseData);
            }
			// Records the method followed by the result, for example "GetMeshData1", or "null" or
			// "no result" when data is missing.
			lastResponse = method + (data == null ? "null" : data.ContainsKey("result") ? data["result"] : "no result");
			// Missing data becomes a failed result (0) tagged with the method, so receivers always
			// get a dictionary with result.
			if (data == null)
			{
				data = new Dictionary<string, object>();
				data.Add("result", 0);
				data.Add("request_type", method);
			}
			if(!data.ContainsKey("result")) 
			{
				data.Add("result", 0);
				Debug.LogError("This shouldn't even happen - result added in PrepareReply");
			}
			// A connection error switches to the offline state, except for SuperPauseWaitForChange
			// replies.
			if (data.ContainsKey("connectionError") && method != "SuperPauseWaitForChange")
            {
                SetOfflineState("HandleReply", "connectionError");
			}
			if (data.ContainsKey("msg") && data["msg"].ToString().Contains("the remote name could not be resolved"))
			{
                SetOfflineState("HandleReply", data["msg"].ToString());
			}
            if (clientData != null) data.Add("clientData", clientData);
			var tokenOutdated = false;
			// Result -1 marks an outdated token. It is treated as this user's only when there is
			// no id or the id equals m_nUserID; the result is then reset to 0 and logout follows
			// after dispatch. A -1 for another id ends processing here.
			if ((int)data["result"] == -1)
			{
				if (!data.ContainsKey("id") || (string) data["id"] == m_nUserID.ToString())
				{
					LogDictionary(data);
					tokenOutdated = true;
					data["result"] = 0;
				}
                else
                { 
                    return;
                }
			}
			var displayMessage = "";
			// displayMessage is set only when msgKey is present: the localized text when a
			// LanguageManager exists, otherwise the raw msg. Without msgKey it stays empty.
			if (data.ContainsKey("msg"))
			{
				if (loginManager && data.ContainsKey("msgKey"))
				{
                    displayMessage = loginManager.GetTextValue((string)data["msgKey"]);
                }
				else if (data.ContainsKey("msgKey"))
				{
					displayMessage = (string) data["msg"];
				}
			}
			// The method-specific handling below applies only to methods outside the login list.
			if (!IsValidLoginMethod(method))
			{
				if (method == "ChangePassword")
				{
					if ((int) data["result"] != 0)
					{
						PasswordUpdated(m_sPasswordClear);
					}
				}
				else if (method == "GetMissingMeshes" || method == "GetDesignData" || method == "GetMeshData")
				{
					// These mesh and design replies go to HandleSocialEvents, with the original
					// receiver stored under "receiver" so it can be passed on from there.
					data.Add("receiver", receiver);
					receiver = HandleSocialEvents.Instance.gameObject;
				}
				else if (method == "AddMesh")
				{
					if (isImageMaker && ProductCreator.waitingOnAddMesh)
					{
						ProductCreator.waitingOnAddMesh = false;
					}
				}
				else if (method == "SetExportFlag")
				{
					if ((int)data["result"] != 0) {
						if (data.ContainsKey("CanExportKeychain"))
						{
							// The server sends each export flag as "t" for true. Keychain,
							// Doodler, Avatar and Blocker are required keys once CanExportKeychain
							// exists, and the last two default to false when absent.
							m_bCanExportKeychain = (string) data["CanExportKeychain"] == "t";
							m_bCanExportDoodler = (string) data["CanExportDoodler"] == "t";
							m_bCanExportAvatar = (string) data["CanExportAvatar"] == "t";
	                        m_bCanExportBlocker = (string) data["CanExportBlocker"] == "t";
	                        m_bCanExportToyDesigner = data.ContainsKey("CanExportToyDesigner") && (string)data["CanExportToyDesigner"] == "t";
							m_bCanExportGears = data.ContainsKey("CanExportGears") && (string) data["CanExportGears"] == "t";
						}
					} else {
						// A failed purchase shows the server message if there was one, else a
						// generic error. The text is localized when possible and English
						// otherwise.
						if (loginManager)
						{
							PopupManager.Instance.ShowInfoPopup(loginManager.GetTextValue("PopupTitle56"), (displayMessage != "" ? displayMessage : loginManager.GetTextValue("PopupContent11")) + "\n" + loginManager.GetTextValue("PopupContent44"), loginManager.GetTextValue("ButtonOk"));
						} else
						{
							PopupManager.Instance.ShowInfoPopup("Buy Export Addon Error", (displayMessage != "" ? displayMessage : "Unknown error has occurred.") + "\nPlease contact our support team.", "OK", null);
						}
					}
				}
				else if (method == "GetShouldCensor")
				{
					if ((int)data["result"] != 0)
					{
						// Stores the censor flag in PlayerPrefs as 1 or 0 so it survives restarts.
						m_bShouldCensorGirlCharacter = (bool)data["censor"];
						PlayerPrefs.SetInt("ShouldCensor", m_bShouldCensorGirlCharacter ? 1 : 0);
					}
				}
				else if (method == "AppGetMECharacters")
				{
					if ((int)data["result"] == 1 && data.ContainsKey("me_characters"))
					{
						if (!new DirectoryInfo(MakerAssets.PATH_ME_CHARACTERS).Exists) {
							Directory.CreateDirectory(MakerAssets.PATH_ME_CHARACTERS);
						}
						DateTime buildTime = new DateTime();
						// If the build time does not parse, buildTime stays at DateTime's minimum,
						// so the bundled-archive shortcut below never applies.
						if (!DateTime.TryParse(StaticSettings.buildInfo.buildTime, out buildTime))
						{
							Debug.Log("Failed to parse build built time " + StaticSettings.buildInfo.buildTime);
						}

						FileInfo cacheFile = new FileInfo(MakerAssets.PATH_ME_CHARACTERS + "MECharacters.cache");
						if (cacheFile.Exists)
						{
							// Loads the list of cached character names, one per line, written
							// earlier by the cache recorder.
							GetHeroDesignCache.cachedCharacters = File.ReadAllLines(cacheFile.FullName).ToList();
						}

						var MECharacters = (Dictionary<string, object>[]) data["me_characters"];
						foreach (var MECharacterJson in MECharacters)
						{
							string characterId = MECharacterJson["MECharacterID"].ToString();
							// Skips any id that could escape the characters folder, since it is
							// used directly in file paths below.
							if (!IsPlainFileName(characterId))
							{
								Debug.LogError("Invalid character id " + characterId);
								continue;
							}
							DateTime lastUpdate = DateTime.Now;
							// If parsing fails, TryParse sets lastUpdate to DateTime.MinValue, so
							// the character counts as not updated since any cache time.
							if (!DateTime.TryParse((string) MECharacterJson["MEHeroUpdatedAt"], out lastUpdate)) {
								Debug.LogError("Failed to parse character update time " + (string) MECharacterJson["MEHeroUpdatedAt"]);
							}

							// Cache entries are keyed by the Base64 of the UTF-8 id, for example
							// "ab" becomes "YWI=".
							string cacheName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(characterId));
							// Refresh when there is no cache list, no cache file, no entry for
							// this character, or the cache file was written at or before the
							// character's update time.
							if (GetHeroDesignCache.cachedCharacters == null || !cacheFile.Exists || !GetHeroDesignCache.cachedCharacters.Contains(cacheName) || cacheFile.LastWriteTime <= lastUpdate)
							{
								string bundledCharacter = Application.streamingAssetsPath + "/" + characterId + ".tar.gz";
								// A bundled archive is used only if the build is newer than the
								// character's update. The cache is generated from it and no
								// download is started.
								if ((new FileInfo(bundledCharacter)).Exists && buildTime > lastUpdate)
								{
									GetHeroDesignCache.GenerateCache(bundledCharacter, MakerAssets.PATH_ME_CHARACTERS + characterId, characterId);
									continue;
								}

								string characterPath = MakerAssets.PATH_ME_CHARACTERS + characterId + ".tar.gz";
								FileInfo fileInfo = new FileInfo(characterPath);
								// Downloads only when no local archive exists or it was created
								// before the update. Each started download's id goes into
								// GetHeroDesignCache.coroutines.
								if (!fileInfo.Exists || fileInfo.CreationTime < lastUpdate)
								{
									StartCoroutine(GetHeroDesignCache.GetFileFromUrl((string)MECharacterJson["MECharacterDataUrl"], characterPath, MakerAssets.PATH_ME_CHARACTERS + characterId, characterId));
									GetHeroDesignCache.coroutines.Add(characterId);
								}
							}
						}

						// Records the cache time for the file and hands the full character list to
						// MECharacterManager, including entries skipped above.
						StartCoroutine(GetHeroDesignCache.RecordCacheTime(cacheFile.FullName));
						MECharacterManager.Instance.CachedMECharacters = MECharacters;
					}
				}
			}

			if (data.ContainsKey("new_points_info"))
			{
				var pointsInfo = (Dictionary<string, object>)data["new_points_info"];
				int pointsAdded = (int)pointsInfo["points_added"];
				int currentPoints = (int)pointsInfo["current_points"];
				// These fields arrive as strings and are parsed with int.Parse, while points_added
				// and current_points are cast as ints.
				int levelRequired = int.Parse((string)pointsInfo["level_end"]);
				int pointsRequired = int.Parse((string)pointsInfo["points_required"]);
				int levelReached = int.Parse((string)pointsInfo["level"]);
				string title = (string)pointsInfo["title"];

				int tokens = 0;
				if(pointsInfo.ContainsKey("tokens"))
                {
					tokens = (int)pointsInfo["tokens"];
				}

                // Flags a challenge reward only when the reply carries challengeReward and the
                // shape editor is open.
                bool isChallengeReward = data.ContainsKey("challengeReward") && ShapeManager.Instance.isEditorEnabled;

                // The third argument is level_end minus points_required, for example "500" and
                // "120" give 380.
                UserSettings.Instance.AwardPoints(pointsAdded, currentPoints, levelRequired - pointsRequired, levelRequired, levelReached, title, tokens, isChallengeReward);
			}

			if (receiver != null)
            {
                // SendMessage is skipped for receivers that are inactive in the hierarchy, so they
                // never see this reply.
                if(receiver.activeInHierarchy)
				    receiver.SendMessage("HandleReplies", data);
			}

			// The outdated-token logout runs after the receiver got its reply. It is skipped for
			// LogoutUser and when already logged out; m_bLoggingInOutInProgress is set before
			// OnLoggedOut, which clears it again.
			if (!isImageMaker && tokenOutdated && method != "LogoutUser" && IsLoggedIn)
            {
                AnalyticsManager.Instance.LogEvent("User:LogOutDueToToken");
				m_bLoggingInOutInProgress = true;
				OnLoggedOut();
				if (m_bIsConnectedToInternet)
				{
                    LoginManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle79"), LanguageManager.Instance.GetTextValue("PopupContent73"));
				}
			}
			else if (isImageMaker && tokenOutdated)
			{
				Debug.Log("token outdated for method " + method);
			}
			// Scans from the end and removes only one entry with this id, leaving any duplicates
			// in the list.
			for (var i = _repliesPending.Count - 1; i >= 0; i--)
			{
				if (_repliesPending[i].id == linkedReplyId)
				{
					_repliesPending.RemoveAt(i);
					break;
				}
			}
		}
	}
}
