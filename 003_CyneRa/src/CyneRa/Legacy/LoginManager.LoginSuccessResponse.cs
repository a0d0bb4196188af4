/*
 * Turns a successful login or account-creation reply into client state by copying fields from the
 * reply dictionary into shared singletons (SocialManager, UserSettings, Onboarding,
 * ChallengeManager and others) and into PlayerPrefs. Replies that carry only an email are first
 * sent to the create-user or sync flow. Third-party account linking, or an already logged-in
 * single-user session, can stop processing early. Otherwise session, group, policy, level and
 * category state are filled in a fixed order, and the remembered usernames and credentials are
 * saved. Processing ends in the new-user path, the sync-popup path, or a call to
 * HandleSocialEvents.OnLoggedIn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Linq;
using SmartLocalization;
using CyneRa.Legacy;
using DataModel;
using Obvious.Soap;
using CyneRa.OAuth2;

namespace CyneRa.Legacy
{
	public partial class LoginManager : MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
	{
		/// <summary>
		/// sMethod is the name of the server call being answered, such as "LoginUser",
		/// "CreateAccountWithUsername" or a third-party login method, and aData is its decoded
		/// reply. Most numeric fields arrive as strings and are read with int.Parse.
		/// </summary>
		private void ValidLoginMethodResponseSuccess(string sMethod, Dictionary<string, object> aData)
		{
			// Either email key marks an account whose profile is not complete, so nothing below
			// this block runs. The email is stored, and then either the sync popup or the
			// create-user coroutine takes over.
			if (aData.ContainsKey("existing_teacher_email") || aData.ContainsKey("user_email"))
			{
				SocialManager.Instance.isTeacher = aData.ContainsKey("is_teacher");

				if (aData.ContainsKey("existing_teacher_email"))
				{
					SocialManager.Instance.userEmail = (string)aData["existing_teacher_email"];
				}

				if (aData.ContainsKey("user_email"))
				{
					// When both keys are present, user_email wins because it is assigned last.
					SocialManager.Instance.userEmail = (string)aData["user_email"];
				}

				if (SocialManager.Instance.syncInProgress == true)
				{
					string sUsernameSuggestion = (string)aData["user_name_suggestion"];

					// The sync popup gets the CompleteProfile error together with the suggested
					// name. If the popup is gone, the sync flag is cleared so that it does not
					// stay set with no handler.
					if (PopupManager.Instance.currentSyncUserPopup != null)
					{
						PopupManager.Instance.currentSyncUserPopup.LoginUserResponse(false, (int)LoginError.CompleteProfile, string.Empty, sUsernameSuggestion);
					}
					else
					{
						SocialManager.Instance.syncInProgress = false;
					}
				}
				else
				{
					StartCoroutine(ShowCreateUserFlow(sMethod, aData));
				}

				return;
			}

			// For a plain LoginUser the OAuth reference and service are restored from PlayerPrefs.
			// Other methods keep the values already held on SocialManager and write them back
			// below.
			if (sMethod == "LoginUser")
			{
				SocialManager.Instance.oAuthUIDRef = PlayerPrefs.GetString("oAuthUIDRef", string.Empty);
				SocialManager.Instance.oAuthService = PlayerPrefs.GetString("oAuthService", string.Empty);
			}

			// Only a complete pair is persisted, so a reply without OAuth data never stores one
			// blank half.
			if (SocialManager.Instance.oAuthUIDRef != string.Empty && SocialManager.Instance.oAuthService != string.Empty)
			{
				PlayerPrefs.SetString("oAuthUIDRef", SocialManager.Instance.oAuthUIDRef);
				PlayerPrefs.SetString("oAuthService", SocialManager.Instance.oAuthService);
			}

			// onboardingActive is reset first, so it is true only when the reply's Onboarding
			// object has Active equal to "t". Only in that case are the character and practice
			// challenge ids parsed.
			Onboarding.Instance.onboardingActive = false;
			if (aData.ContainsKey("Onboarding"))
			{
				Dictionary<string, object> onboardingObj = (Dictionary<string, object>)aData["Onboarding"];
				Onboarding.Instance.onboardingActive = ((string)onboardingObj["Active"] == "t");
				if (Onboarding.Instance.onboardingActive)
				{
					int id = int.Parse((string)onboardingObj["CharacterId"]);
					Onboarding.Instance.SetCharacterId(id);
					int idChallenge = int.Parse((string)onboardingObj["PracticeChallengeId"]);
					Onboarding.Instance.SetPracticeChallengeId(idChallenge);
				}
			}

			if (aData.ContainsKey("setARMode"))
			{
				// setARMode arrives as a boxed int and is cast directly to the enum rather than
				// parsed.
				int setARMode = (int)aData["setARMode"];
				ARManager.Instance.arMode = (ARManager.ARMode)setARMode;
			}

			if (aData.ContainsKey("news"))
			{
				// The news object is a dictionary whose keys are ignored. Each value is one item's
				// field dictionary, and a null url becomes an empty string.
				var newsArray = (Dictionary<string, object>)aData["news"];
				var newsDatas = new List<NewsData>();

				foreach (KeyValuePair<string, object> kvp in newsArray)
				{
					var nd = (Dictionary<string, object>)kvp.Value;
					var newsdata = new NewsData(int.Parse((string)nd["id"]), (string)nd["title"], (string)nd["text_short"], (string)nd["text_long"],
												(string)nd["image_url"], (string)nd["video_url"], nd["url"] != null ? (string)nd["url"] : "");
					newsDatas.Add(newsdata);
				}

				NewsManager.Instance.NewsItemsReceived(newsDatas);
			}

			if (SocialManager.Instance.IsValid3rdPartyLoginMethod(sMethod))
			{
				// When the third-party reply was handled as account linking, the method returns
				// before any session state changes.
				if (Handle3rdPartySSOLinking(aData) == true)
				{
					return;
				}
			}

			// A single, non-group user who is already logged in with a positive id, and who is not
			// returning from offline mode, has their session left untouched. The rest of the reply
			// is ignored.
			if ((SocialManager.Instance.m_bIsLoggedIn == true) && (SocialManager.Instance.m_bGroupLoginActive == false) && (SocialManager.Instance.m_nUserID > 0) && (SocialManager.Instance.offlineFromLogin == false))
			{
				return;
			}

			// The asset root falls back to the application server address when the reply names no
			// asset URL.
			SocialManager.Instance.m_sAssetRootUrl = aData.ContainsKey("asset_url") ? (aData["asset_url"] as string) : SocialManager.Instance.m_sApplicationServerAddress;
			SocialManager.Instance.m_sEmail = aData.ContainsKey("Email") ? (aData["Email"] as string) : "";

			// A reply without UserName cannot set up a session, so it is logged and the login
			// screen is shown again.
			if (aData.ContainsKey("UserName") == false)
			{
				SocialManager.Instance.LogDictionary(aData);
				ShowLoginScreen(false);
				return;
			}

			SocialManager.Instance.m_sUsername = aData["UserName"] as string;

			// The password from the reply is taken only when group login was not chosen. Otherwise
			// the password already held is kept.
			if (aData.ContainsKey("Password") && SocialManager.Instance.m_bGroupLoginChosen == false)
			{
				SocialManager.Instance.m_sPassword = aData["Password"] as string;
			}

			SocialManager.Instance.m_sSessionToken = aData["SessionToken"] as string;
			SocialManager.Instance.m_nUserID = int.Parse(aData["UserUID"] as string);
			SocialManager.Instance.m_sUserPictureUrl = aData.ContainsKey("PictureUrl") ? (string)aData["PictureUrl"] : "";

			// "none" is passed when the reply names no SSO service, so the settings show no linked
			// service.
			string oAuthService = "none";
			if (aData.ContainsKey("sso_service") && aData["sso_service"] != null)
			{
				oAuthService = OAuth2Utils.OAuthEnumToName((string)aData["sso_service"]);
			}

			UserSettings.Instance.UpdateLinkWithOAuth2Service(oAuthService);

			// The curriculum defaults to 1 and a parsed 0 also becomes 1. For example, "0" gives 1
			// and "3" gives 3. In the UAE regions, values outside Elemantry..Secondary are first
			// replaced by Elemantry and then passed to SetUserCurriculum.
			SocialManager.Instance.curriculum = 1;
			if (aData.ContainsKey("curriculum") && aData["curriculum"] != null)
			{
				int curriculum = int.Parse((string)aData["curriculum"]);

				if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
				{
					if (curriculum < (int)UAECurriculum.Elemantry || curriculum > (int)UAECurriculum.Secondary)
					{
						curriculum = (int)UAECurriculum.Elemantry;
					}

					SocialManager.Instance.SetUserCurriculum(curriculum, HandleSocialEvents.Instance.gameObject);
				}

				SocialManager.Instance.curriculum = (curriculum == 0 ? 1 : curriculum);
			}

			// A non-empty UserInfos array, when no group login is active yet, turns this session
			// into a group login. The student list is reset, and the current username and password
			// become the group credentials. An empty array leaves group login off and adds
			// nothing.
			if (SocialManager.Instance.m_bGroupLoginActive == false && aData.ContainsKey("UserInfos"))
			{
				Dictionary<string, object>[] userInfos = (Dictionary<string, object>[])aData["UserInfos"];

				if (userInfos.Length != 0)
				{
					SocialManager.Instance.studentDetailsList = new List<StudentDetails>();
					SocialManager.Instance.m_bGroupLoginActive = true;
					SocialManager.Instance.m_sGroupUsername = SocialManager.Instance.m_sUsername;
					SocialManager.Instance.m_sGroupPassword = SocialManager.Instance.m_sPassword;
				}
				else
				{
					SocialManager.Instance.m_bGroupLoginActive = false;
				}

				Instance.classNamesList = new List<string>();
				foreach (var userInfo in userInfos)
				{
					// A row without CategoryName takes the class of the first student already
					// collected, or an empty name if there is none. Empty names are not added to
					// the class list.
					string className = userInfo.ContainsKey("CategoryName") ? (string)userInfo["CategoryName"] : (SocialManager.Instance.studentDetailsList.Count > 0 ? SocialManager.Instance.studentDetailsList[0].className : string.Empty);

					if (!string.IsNullOrEmpty(className) && !Instance.classNamesList.Contains(className))
					{
						Instance.classNamesList.Add(className);
					}

					string id = "0";
					if (userInfo.ContainsKey("UserUID"))
					{
						id = (string)userInfo["UserUID"];
					}

					// Rows with no UserUID, or with "0", can add a class name but never a student.
					if (id != "0")
					{
						string name = (string)userInfo["UserName"];
						string imageUrl = (string)userInfo["PictureUrl"];
						string level = (string)userInfo["Level"];
						string designs = (string)userInfo["NumDesigns"];
						StudentDetails studentDetails = new StudentDetails(id, name, imageUrl, level, designs, className);
						SocialManager.Instance.studentDetailsList.Add(studentDetails);
					}
				}

				// The students end up sorted by user name and the class names alphabetically,
				// whatever order the server used.
				SocialManager.Instance.studentDetailsList = SocialManager.Instance.studentDetailsList.OrderBy(s => s.userName).ToList();
				Instance.classNamesList = Instance.classNamesList.OrderBy(s => s).ToList();
			}
			else
			{
				// Reached when group login is already active or no UserInfos came back.
				// Image-maker sessions are not marked as logged in.
				if (SocialManager.Instance.isImageMaker == false)
				{
					SocialManager.Instance.m_bIsLoggedIn = true;
				}
			}

			// hasCreatedDesign arrives as an int, and a missing key counts as having created a
			// design.
			SocialManager.Instance.userHasCreatedFirstDesign = aData.ContainsKey("hasCreatedDesign") ? ((int)aData["hasCreatedDesign"] == 1) : true;

			// A null value or "t" counts as finished. Finished users get the to-do tasks added
			// directly, and the others have them prepared for saving.
			TODOList.Instance.hasCompletedOnboardingTasks = aData["finished_onboarding_tasks"] == null || ((string)aData["finished_onboarding_tasks"] == "t");
			if (aData.ContainsKey("todo_tasks"))
			{
				if (TODOList.Instance.hasCompletedOnboardingTasks)
				{
					TODOList.Instance.AddTasks((Dictionary<string, object>[])aData["todo_tasks"]);
				}
				else
				{
					TODOList.Instance.PrepareOnboardingUserTasksForSave((Dictionary<string, object>[])aData["todo_tasks"]);
				}
			}

			if (aData.ContainsKey("user_promised"))
			{
				SocialManager.Instance.hasPromised = ((int)aData["user_promised"] == 1);
			}

			// The list is reset before parsing. For example, "4,7" gives [4, 7] and "12" gives
			// [12]. A single value that is not a number logs a warning and leaves the list empty.
			SocialManager.Instance.waitingMissions = new List<int>();
			if (aData.ContainsKey("waiting_missions"))
			{
				string waitingMissionsText = ((string)aData["waiting_missions"]);

				if (waitingMissionsText.Contains(","))
				{
					SocialManager.Instance.waitingMissions = new List<int>(Array.ConvertAll(waitingMissionsText.Split(','), int.Parse));
				}
				else
				{
					try
					{
						int i = int.Parse(waitingMissionsText);
						SocialManager.Instance.waitingMissions.Add(i);
					}
					catch (FormatException)
					{
						Debug.LogWarning("Unable to parse '" + waitingMissionsText + "'");
					}
				}
			}

			// isAdmin is true only when accountType is exactly "admin".
			SocialManager.Instance.isAdmin = (aData.ContainsKey("accountType") && aData["accountType"] != null) ? (string)aData["accountType"] == "admin" : false;

			// These flags depend only on whether a key is present. A missing tutorial-prompt key
			// means the tutorial is done and its prompt closed.
			SocialManager.Instance.doneCustomPartTutorial = !aData.ContainsKey("showCustomPartsTutorialPrompt");
			SocialManager.Instance.closedCustomPartPrompt = SocialManager.Instance.doneCustomPartTutorial;
			SocialManager.Instance.userHasUsedFinishProcess = aData.ContainsKey("HasUsedFinishProcess");

			SocialManager.Instance.newToTabbedUi = aData.ContainsKey("newToTabbedUi");

			// A missing or null onboarding_step means Unlocked. Unlocked then forces
			// onboardingActive off, overriding the Onboarding block above.
			if (aData.ContainsKey("onboarding_step") && aData["onboarding_step"] != null)
			{
				Onboarding.Instance.phase = (Onboarding.Phase)int.Parse((string)aData["onboarding_step"]);
			}
			else
			{
				Onboarding.Instance.phase = Onboarding.Phase.Unlocked;
			}

			if (Onboarding.Instance.phase == Onboarding.Phase.Unlocked)
			{
				Onboarding.Instance.onboardingActive = false;
			}

			if (aData.ContainsKey("who_can_comment") && aData["who_can_comment"] != null)
			{
				string whoCanComment = (string)aData["who_can_comment"];

				// "everyone" and "nobody" become "Everyone" and "Nobody" by upper-casing the first
				// letter, and "followed" becomes "Followed". Any other value leaves the popup as
				// it was.
				if (whoCanComment == "everyone" || whoCanComment == "nobody")
				{

					string name = char.ToUpper(whoCanComment[0]) + whoCanComment.Substring(1);
					UserSettings.Instance.whoCanCommentPopupList.SetValueSilently(name);
				}
				else if (whoCanComment == "followed")
				{
					UserSettings.Instance.whoCanCommentPopupList.SetValueSilently("Followed");
				}
			}

			LanguageManager lm = LanguageManager.Instance;
			string sLanguageCode = aData.ContainsKey("language_code") ? (aData["language_code"] as string) : "";

			// The language changes only when a culture is loaded, the reply's code differs from it
			// and the code is supported. switchingLanguageOnLogin is true only while
			// ChangeLanguage runs.
			if (lm.CurrentlyLoadedCulture != null && sLanguageCode != lm.CurrentlyLoadedCulture.languageCode)
			{
				if (lm.IsCultureSupported(sLanguageCode) == true)
				{
					SocialManager.Instance.switchingLanguageOnLogin = true;
					lm.ChangeLanguage(sLanguageCode);
					SocialManager.Instance.switchingLanguageOnLogin = false;
				}

			}

			// The censor setting is fetched when none is stored yet, or when the stored value is 0
			// and the language is fa-IR.
			if (!PlayerPrefs.HasKey("ShouldCensor") || (PlayerPrefs.GetInt("ShouldCensor") == 0 && sLanguageCode == "fa-IR"))
			{
				SocialManager.Instance.GetShouldCensor();
			}

			// CanExportKeychain gates every export flag. The first four are read as soon as it is
			// present, while the toy-designer and gears flags stay false when their own keys are
			// missing.
			if (aData.ContainsKey("CanExportKeychain"))
			{
				SocialManager.Instance.m_bCanExportKeychain = ((string)aData["CanExportKeychain"] == "t");
				SocialManager.Instance.m_bCanExportDoodler = ((string)aData["CanExportDoodler"] == "t");
				SocialManager.Instance.m_bCanExportAvatar = ((string)aData["CanExportAvatar"] == "t");
				SocialManager.Instance.m_bCanExportBlocker = ((string)aData["CanExportBlocker"] == "t");
				SocialManager.Instance.m_bCanExportToyDesigner = aData.ContainsKey("CanExportToyDesigner") && ((string)aData["CanExportToyDesigner"] == "t");
				SocialManager.Instance.m_bCanExportGears = aData.ContainsKey("CanExportGears") && aData["CanExportGears"] != null && ((string)aData["CanExportGears"] == "t");
			}
			if (aData.ContainsKey("SharingPolicy"))
			{
				int sharingPolicy = Int32.Parse((string)aData["SharingPolicy"]);
				// Values from 0 to the number of enum names minus one are accepted as they are.
				// Anything else falls back to Class for accounts with an unlock code and to
				// Worldwide otherwise. ViewingPolicy below follows the same rule.
				if (sharingPolicy >= 0 && sharingPolicy < Enum.GetNames(typeof(EnuPolicyScope)).Length)
				{
					SocialManager.Instance.m_eSharingPolicy = (EnuPolicyScope)sharingPolicy;
				}
				else
				{
					if (aData.ContainsKey("UnlockCode"))
					{
						SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Class;
					}
					else
					{
						SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Worldwide;
					}
				}
			}
			if (aData.ContainsKey("ViewingPolicy"))
			{
				int viewingPolicy = Int32.Parse((string)aData["ViewingPolicy"]);
				if (viewingPolicy >= 0 && viewingPolicy < Enum.GetNames(typeof(EnuPolicyScope)).Length)
				{
					SocialManager.Instance.m_eViewingPolicy = (EnuPolicyScope)viewingPolicy;
				}
				else
				{
					if (aData.ContainsKey("UnlockCode"))
					{
						SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Class;
					}
					else
					{
						SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Worldwide;
					}
				}
			}

			// Both STL counters are reset so that a reply without stl_limit leaves no values from
			// an earlier session. The download count is read only when a limit is given.
			SocialManager.Instance.stlLimit = 0;
			SocialManager.Instance.stlDownloads = 0;
			if (aData.ContainsKey("stl_limit"))
			{
				SocialManager.Instance.stlLimit = int.Parse((string)aData["stl_limit"]);
				if (aData["stl_download_count"] != null)
				{
					SocialManager.Instance.stlDownloads = int.Parse((string)aData["stl_download_count"]);
				}
			}
			if (aData.ContainsKey("PrintSlots"))
			{
				// PrintSlots may arrive as a string or an int. Any other type leaves maxPrintSlots
				// unchanged.
				if (aData["PrintSlots"] is string)
				{
					CyneRa.PrintCheck.PrintCheckFSM.Instance.maxPrintSlots = int.Parse((string)aData["PrintSlots"]);
				}
				else if (aData["PrintSlots"] is int)
				{
					CyneRa.PrintCheck.PrintCheckFSM.Instance.maxPrintSlots = (int)aData["PrintSlots"];
				}
			}

			ChallengeBrowser.Instance.seenUserChallenges = aData.ContainsKey("hasSeenUserChallenges");
			GameBrowser.Instance.hasMadeMaze = aData.ContainsKey("hasMadeMaze");

			// determine if user has completed tutorials
			ChallengeManager.Instance.totalTutorials = 10;
			// Without tutorialProgress the defaults of 10 total and 0 done remain. A null total or
			// done inside it becomes 0.
			ChallengeManager.Instance.tutorialsComplete = 0;
			if (aData.ContainsKey("tutorialProgress"))
			{
				var tutorialProgressObject = aData["tutorialProgress"] as Dictionary<string, object>;
				if (tutorialProgressObject != null)
				{
					ChallengeManager.Instance.totalTutorials = tutorialProgressObject["total"] == null ? 0 : int.Parse((string)tutorialProgressObject["total"]);
					ChallengeManager.Instance.tutorialsComplete = tutorialProgressObject["done"] == null ? 0 : int.Parse((string)tutorialProgressObject["done"]);
				}
			}

			// determine if user is a trial user
			SocialManager.Instance.trialUser = aData.ContainsKey("trial_user");
			SocialManager.Instance.banComments = aData.ContainsKey("ban_comments");
			SocialManager.Instance.banAudio = aData.ContainsKey("ban_audio");
			// isTeacher is recomputed here from the "isTeacher" key, replacing the value derived
			// from "is_teacher" in the email branch.
			SocialManager.Instance.isTeacher = aData.ContainsKey("isTeacher");

			// The logout button moves to x = -260 for teachers and x = -40 otherwise, keeping its
			// y.
			UserSettings.Instance.logoutButton.transform.localPosition = new Vector2(SocialManager.Instance.isTeacher ? -260 : -40, UserSettings.Instance.logoutButton.transform.localPosition.y);

			if (SocialManager.Instance.isTeacher)
			{
				// The dashboard button is only switched on here, when the profile panel or iso
				// world is visible. It is never switched off in this method.
				if (UserSettings.Instance.profileMasterPanel.activeInHierarchy || IsoWorld.Instance.isoWorldRoot.activeInHierarchy)
				{
					UserSettings.Instance.dashboardButton.SetActive(true);
				}
			}

			UserSettings.Instance.UpdateAppVersionInfo(aData.ContainsKey("latestVersion") ? (string)aData["latestVersion"] : string.Empty);

			if (aData.ContainsKey("level_info"))
			{
				Dictionary<string, object> level_info_data = (Dictionary<string, object>)aData["level_info"];
				SocialManager.Instance.tokens = level_info_data.ContainsKey("tokens") ? int.Parse((string)level_info_data["tokens"]) : 0;
				int levelNumber = int.Parse((string)level_info_data["level"]);
				int currentPoints = level_info_data.ContainsKey("current_points") ? int.Parse((string)level_info_data["current_points"]) : 0;
				int nextLevelPoints = int.Parse((string)level_info_data["level_end"]);
				int currentLevelPoints = int.Parse((string)level_info_data["points_required"]);
				string levelTitle = (string)level_info_data["title"];
				int medals = level_info_data.ContainsKey("medals") ? int.Parse((string)level_info_data["medals"]) : 0;
				// The second argument is the point span of the current level. For example,
				// points_required "100" and level_end "250" give 150, with current_points "180"
				// passed as is.
				UserSettings.Instance.UpdateProfilePoints(currentPoints, nextLevelPoints - currentLevelPoints, nextLevelPoints, true);
				UserSettings.Instance.UpdateLevel(levelNumber, levelTitle, SocialManager.Instance.tokens);
				UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
				UserSettings.Instance.profileSettingsMedalCount.text = medals.ToString();

				// Any has_seen_level_up value other than "f" counts as seen, and a missing key
				// counts as not seen.
				SocialManager.Instance.userHasLevelledUpBefore = aData.ContainsKey("has_seen_level_up") ? (string)aData["has_seen_level_up"] != "f" : false;

				if (aData.ContainsKey("tokensForPreviousUse"))
				{
					int tokensForPreviousUse = (int)aData["tokensForPreviousUse"];
					StartCoroutine(UserSettings.Instance.LevelUpWhenLoginComplete(levelNumber, levelTitle, tokensForPreviousUse));
				}

				// The world unlocks from level 3. Without level_info this flag keeps its previous
				// value.
				SocialManager.Instance.worldAvailableForUser = (levelNumber >= 3);
			}

			SocialManager.Instance.tempMemberLevel = 0;
			if (aData.ContainsKey("member_level") && aData["member_level"] != null)
			{
				SocialManager.Instance.tempMemberLevel = int.Parse((string)aData["member_level"]);
			}

			// This default applies unless the reply has a parseable cutoff date. A parsed date is
			// treated as UTC and converted to local time.
			SocialManager.Instance.MembershipCutoffDate = new DateTime(2021, 04, 25);
			if (aData.ContainsKey("member_cutoff_date"))
			{
				if (DateTime.TryParse((string)aData["member_cutoff_date"], out var result))
				{
					SocialManager.Instance.MembershipCutoffDate = DateTime.SpecifyKind(result, DateTimeKind.Utc).ToLocalTime();
				}
			}

			// Tabs follow world availability, but while onboarding is active they follow whether
			// the phase is past UnlockShape instead.
			HomeMenu.Instance.SetUnlockableTabsEnabledState(SocialManager.Instance.worldAvailableForUser);

			if (Onboarding.Instance.onboardingActive)
			{
				HomeMenu.Instance.SetUnlockableTabsEnabledState(Onboarding.Instance.phase > Onboarding.Phase.UnlockShape);
			}

			// Both flags are set true on every login that reaches this point.
			SocialManager.Instance.gameZoneAvailableForUser = true;

			SocialManager.Instance.proTrainingTimerOnForUser = true;

			// The no-unlocks-left flags are only ever set true here, never cleared.
			if (aData.ContainsKey("noUnlocksLeft"))
			{
				ShapeExplorer.Instance.userHasNoShaperUnlocksLeft = true;
			}

			if (aData.ContainsKey("noVoxelUnlocksLeft"))
			{
				ShapeExplorer.Instance.userHasNoBlockerUnlocksLeft = true;
			}

			if (aData.ContainsKey("noHeroUnlocksLeft"))
			{
				ShapeExplorer.Instance.userHasNoHeroUnlocksLeft = true;
			}

			// The parent PIN becomes empty when the key is missing or null.
			UserSettings.Instance.parentPIN = (aData.ContainsKey("parent_pin") && aData["parent_pin"] != null) ? (string)aData["parent_pin"] : string.Empty;

			SocialManager.Instance.polarAccessToken = string.Empty;
			if (aData.ContainsKey("polar_access_token") && aData["polar_access_token"] != null)
			{
				SocialManager.Instance.polarAccessToken = (string)aData["polar_access_token"];
			}

			// Display Saved designs
			UserSettings.Instance.currentCategory = "_44"; // shape
			UserSettings.Instance.currentCategoryVoxel = "_23"; // voxel

			// Placeholder "_offline" categories from an offline session are dropped once the
			// server answers. The shape editor panels are refreshed only when the editor is
			// enabled.
			if (UserSettings.Instance.userCategories.Contains("_offline"))
			{
				UserSettings.Instance.userCategories.Clear();
				HandleSocialEvents.Instance.meshInCategoriesIds.Remove("_offline");
				if (ShapeManager.Instance.isEditorEnabled)
				{
					ShapePanelManager.Instance.RefreshUserCategories();
					ShapePanelManager.Instance.UserCategoryChanged(UserSettings.Instance.currentCategory, true);
				}
			}

			if (UserSettings.Instance.userCategoriesVoxel.Contains("_offline"))
			{
				UserSettings.Instance.userCategoriesVoxel.Clear();
				HandleSocialEvents.Instance.meshInVoxelCategoriesIds.Remove("_offline");
				if (ShapeManager.Instance.isEditorEnabled)
				{
					VoxelPanelManager.Instance.RefreshUserCategories();
					VoxelPanelManager.Instance.UserCategoryChanged(UserSettings.Instance.currentCategoryVoxel, true);
				}
			}

			if (aData.ContainsKey("isoChallenges"))
			{
				Dictionary<string, object>[] isoChallenges = (Dictionary<string, object>[])aData["isoChallenges"];
				ChallengeManager.Instance.AddIsoChallenges(isoChallenges);
			}

			// Category lists are extended unless this is a group login whose reply lists students
			// or creates an account. Internal categories go in first, then the featured packs for
			// each design type.
			if ((SocialManager.Instance.m_bGroupLoginActive && (aData.ContainsKey("UserInfos") || sMethod == "CreateAccountWithUsername")) == false)
			{
				UserSettings.Instance.userCategories.AddRange(UserSettings.Instance.internalCategories);

				if (aData.ContainsKey("currentShapeCategories"))
				{
					Dictionary<string, object>[] shapeCategories = (Dictionary<string, object>[])aData["currentShapeCategories"];
					UserSettings.Instance.AddFeaturedPacks(shapeCategories, EnuDesignType.Shaper);
				}

				UserSettings.Instance.userCategoriesVoxel.AddRange(UserSettings.Instance.internalCategoriesVoxel);

				if (aData.ContainsKey("currentVoxelCategories"))
				{
					Dictionary<string, object>[] voxelCategories = (Dictionary<string, object>[])aData["currentVoxelCategories"];
					UserSettings.Instance.AddFeaturedPacks(voxelCategories, EnuDesignType.Voxel);
				}

				UserSettings.Instance.userCategoriesHero.AddRange(UserSettings.Instance.internalCategoriesHero);
				if (aData.ContainsKey("currentHeroCategories"))
				{
					Dictionary<string, object>[] heroCategories = (Dictionary<string, object>[])aData["currentHeroCategories"];
					UserSettings.Instance.AddFeaturedPacks(heroCategories, EnuDesignType.Hero);
				}


				if (ShapePanelManager.Instance != null)
				{
					ShapePanelManager.Instance.RefreshUserCategories();
				}
			}

			if (SocialManager.Instance.m_bGroupLoginActive)
			{

				// During group login a CreateAccountWithUsername reply adds a new student. Its
				// popup is closed and the student is added with level "1", zero designs and the
				// selected class, where "All Classes" maps to "General".
				if (sMethod == "CreateAccountWithUsername")
				{
					Destroy(Instance.popupCreateStudent);

					string id = (string)aData["UserUID"];
					string name = (string)aData["UserName"];
					string className = Instance.classesPopup.value;
					if (className == "All Classes") className = "General";
					StudentDetails studentDetails = new StudentDetails(id, name, "", "1", "0", className);
					SocialManager.Instance.studentDetailsList.Add(studentDetails);
					Instance.AddStudentToGrid(studentDetails);
				}

			}
			else
			{
				// Only non-group sessions store their user id for the next launch.
				PlayerPrefs.SetInt("UserID", SocialManager.Instance.m_nUserID);
			}

			PlayerPrefs.Save();

			// Prints the seconds elapsed since MakerAssets.ticksAtStart, to two decimals.
			if (MakerAssets.showTimeStamps) { Debug.LogWarning("Timestamp: " + TimeSpan.FromTicks(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - login user response"); }

			if (popupPasswordAsk)
				Destroy(popupPasswordAsk);

			FillLoadingCube();

			if (!SocialManager.Instance.m_bGroupLoginChosen)
			{
				// When the user typed an email, the email rather than the username is remembered.
				string newEntry = SocialManager.Instance.m_sUsername;
				if (SocialManager.IsEmail(usernameInputText))
				{
					newEntry = SocialManager.Instance.m_sEmail;
				}

				// Index 0 of the list is never saved. The login moves to index 1, and the list is
				// cut to 11 items, which is index 0 plus ten names. For example, [X, a, b] logging
				// in as b becomes [X, b, a] and is saved as "b,a".
				usernameListStep1[visibleIdx].items.Remove(newEntry);
				usernameListStep1[visibleIdx].items.Insert(1, newEntry);

				while (usernameListStep1[visibleIdx].items.Count > 11)
				{
					usernameListStep1[visibleIdx].items.RemoveAt(11);
				}

				string combinedItems = usernameListStep1[visibleIdx].items[1];

				for (int i = 2; i < usernameListStep1[visibleIdx].items.Count; ++i)
				{
					combinedItems = combinedItems + ',' + usernameListStep1[visibleIdx].items[i];
				}

				PlayerPrefs.SetString("UserList", combinedItems);
				usernameListStep1[visibleIdx].value = newEntry;
				UserSettings.Instance.profileUsernameLabel.text = SocialManager.Instance.m_sUsername;

				// When auto-login is off, the stored password, display name and user id are
				// blanked. The "Password" key is deleted in every case.
				bool bStoreCredentials = UpdateAutoLoginFlag();

				// Store login credentials in PlayerPrefs
				PlayerPrefs.SetString("Username", SocialManager.Instance.m_sUsername);
				PlayerPrefs.SetString("PasswordHash", bStoreCredentials ? SocialManager.Instance.m_sPassword : "");
				PlayerPrefs.DeleteKey("Password");

				if (bStoreCredentials == false)
				{
					PlayerPrefs.SetString("DisplayName", "");
					PlayerPrefs.SetInt("UserID", 0);
				}

				PlayerPrefs.Save();
			}

			if (Competition.Instance != null)
			{
				if (aData.ContainsKey("ValidCompetition"))
				{
					Dictionary<string, object> validCompetition = (Dictionary<string, object>)aData["ValidCompetition"];
					Competition.Instance.SetCompetitionFromArray(validCompetition);
				}
			}

			// creatingExistingUser clears creatingUser, so the new-user path further down is
			// skipped.
			if (aData.ContainsKey("creatingExistingUser"))
			{
				creatingUser = false;
			}

			if (aData.ContainsKey("UnlockCode"))
			{
				string unlockCode = (string)aData["UnlockCode"];
				// A null unlock code gives id 0, which skips the whole block. CategoryUID is
				// preferred over CodeCategory.
				int unlockCodeId = 0;
				if (unlockCode != null)
				{
					unlockCodeId = int.Parse(unlockCode);
				}

				if (unlockCodeId > 0 && aData.ContainsKey("CodeDescription"))
				{
					string codeDescription = (string)aData["CodeDescription"];
					int categoryUID;
					if (aData.ContainsKey("CategoryUID"))
					{
						categoryUID = int.Parse((string)aData["CategoryUID"]);
					}
					else
					{
						categoryUID = int.Parse((string)aData["CodeCategory"]);
					}

					Dictionary<int, string> categoryNamesDict = new Dictionary<int, string>();
					if (aData.ContainsKey("Categories"))
					{
						foreach (var cat in (Dictionary<string, object>[])aData["Categories"])
						{
							int categoryID = int.Parse((string)cat["CategoryUID"]);
							string categoryName = (string)cat["CategoryName"];
							categoryNamesDict.Add(categoryID, categoryName);
						}
					}

					UserSettings.Instance.UpdateClassNameList(ref categoryNamesDict);
					UserSettings.Instance.UpdateUserCategorySettings(unlockCodeId, codeDescription, categoryUID);
				}
			}

			if (aData.ContainsKey("GoogleClasses") || aData.ContainsKey("CleverClasses") || aData.ContainsKey("UAEMOEClasses"))
			{
				// The first key present, in the order checked, picks the class type, and only that
				// array is read. Classes are appended to oAuthClasses, not replacing earlier
				// entries.
				var type = aData.ContainsKey("GoogleClasses") ? OAuthClass.OAuthType.Google : aData.ContainsKey("CleverClasses") ? OAuthClass.OAuthType.Clever : OAuthClass.OAuthType.UAEMOE;
				var location = type == OAuthClass.OAuthType.Clever ? "CleverClasses" : type == OAuthClass.OAuthType.Google ? "GoogleClasses" : "UAEMOEClasses";
				var idLocation = type == OAuthClass.OAuthType.Clever ? "clever_id" : type == OAuthClass.OAuthType.Google ? "google_id" : "uaemoe_id";
				foreach (var googleClass in (Dictionary<string, object>[])aData[location])
				{
					int id = int.Parse((string)googleClass["id"]);
					var sourceId = (string)googleClass[idLocation];
					string name = (string)googleClass["name"];
					SocialManager.Instance.oAuthClasses.Add(new OAuthClass(id, sourceId, name, type));
				}


				// The first class is made active for users who are not school users, or who are
				// not assigned to any class yet.
				if (SocialManager.Instance.oAuthClasses.Count > 0 && (!UserSettings.Instance.IsSchoolUser || !UserSettings.Instance.IsAssignedToAnyClass))
				{
					SocialManager.Instance.oAuthClasses[0].isActive = true;
				}
			}

			string description = aData.ContainsKey("Description") ? (string)aData["Description"] : "";
			DateTime creationDate = DateTime.Now;

			// A parseable creation date is treated as UTC and shown in local time. A missing or
			// unparseable date falls back to now. It is formatted as day, abbreviated month and
			// year.
			if (aData.ContainsKey("AccountCreationDate"))
			{
				bool isCreationDateParsed = DateTime.TryParse((string)aData["AccountCreationDate"], out creationDate);
				if (isCreationDateParsed == true)
				{
					creationDate = DateTime.SpecifyKind(creationDate, DateTimeKind.Utc).ToLocalTime();
				}
				else
				{
					creationDate = DateTime.Now;
				}
			}

			string avatarUrl = aData.ContainsKey("PictureUrl") ? (string)aData["PictureUrl"] : "";
			string creationDateString = creationDate.ToString("d MMM, yyyy");
			string heroUID = "";
			DateTime heroDate = DateTime.Now;
			// New-user path: the temporary hero is given the new account as its author, marked
			// shared, saved locally and saved through HandleSocialEvents. The current local data
			// is then moved to the new user before the method returns.
			if (creatingUser && !SocialManager.Instance.syncInProgress)
			{
				newUserLoadingIndicator[visibleIdx].SetActive(false);
				usernamePanel.SetActive(false);
				heroUID = _tempHero.globalUID;
				heroDate = _tempHero.modificationDate;
				_tempHero.authorID = SocialManager.Instance.m_nUserID;
				_tempHero.authorName = SocialManager.Instance.m_sUsername;
				_tempHero.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
				_tempHero.isShared = true;
				_tempHero.Save();

				MakerAssets.Instance.MoveCurrentDataToNewUser();

				HandleSocialEvents.Instance.SaveChanges(_tempHero, false, ShapeManager.Instance.CurrentTime, true);
				_tempHero = null;
				ChallengeManager.Instance.CompleteHeroChallenge();

				// Services other than "uaemoe" and "uaeese" read the unlock code info, then open a
				// checkpoint when no password was set or show the class flow when one was. The
				// other two only set local user info and finish creation.
				if (SocialManager.Instance.oAuthService != "uaemoe" && SocialManager.Instance.oAuthService != "uaeese")
				{
					ParseUnlockCodeInfo(aData);

					if (!SocialManager.Instance.WasPasswordSet())
					{
						ChallengeManager.Instance.OpenCheckpointOfType(false);
					}
					else
					{
						ChallengeManager.Instance.ShowClassFlowIfNeeded(aData);
					}
				}
				else if (creatingUser == true)
				{
					MakerAssets.Instance.SetLocalUserInfo();
					OnCreatedUser();
				}

				if (ChallengeManager.Instance != null)
				{
					ChallengeManager.Instance.ClearChallenges();
					ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.navigationMap;
				}

				HandleSocialEvents.Instance.GetInfoForNewAccount();
				HandleSocialEvents.Instance.isLoggedIn = true;
				NotificationsManager.Instance.SwitchPollingStatus(true, false);
				UserSettings.Instance.SetInfo(SocialManager.Instance.m_sUsername, description, creationDateString, avatarUrl, heroUID, heroDate.ToString(), true);
				return;
			}

			// Existing users take their hero id and update time from the reply, with empty strings
			// when these are missing.
			heroUID = aData.ContainsKey("heroUID") ? (string)aData["heroUID"] : string.Empty;
			string heroUpdatedAt = aData.ContainsKey("heroUpdatedAt") ? (string)aData["heroUpdatedAt"] : string.Empty;
			UserSettings.Instance.SetInfo(SocialManager.Instance.m_sUsername, description, creationDateString, avatarUrl, heroUID, heroUpdatedAt, false);

			if (sMethod == "LoginUser" || sMethod == "CreateAccountWithUsername")
			{
				// An active sync popup is told that the login succeeded and takes over, so
				// OnLoggedIn is not called.
				if (PopupManager.Instance.currentSyncUserPopup != null && SocialManager.Instance.syncInProgress)
				{
					PopupManager.Instance.currentSyncUserPopup.LoginUserResponse(true, -1, "", "");
					return;
				}
			}

			//Success login to the server
			if (SocialManager.Instance.offlineFromLogin && SocialManager.Instance.m_nUserID > 0)
			{
				// A session that started offline is switched to online and synced once the server
				// has answered with a valid user.
				SocialManager.Instance.m_bIsConnectedToInternet = true;
				UserSettings.Instance.SetConnectionState((int)ConnectionStates.ONLINE_SYNCD);
				UserSettings.Instance.UpdateProfileOnlineStatus();
			}


			// The last step for ordinary logins, reached only after all state above is filled in.
			HandleSocialEvents.Instance.OnLoggedIn(false);
		}
	}
}
