/*
 * Handles the server replies and button presses of login and onboarding: third-party sign-on
 * linking, random usernames, QR and group login, real name and grade, following a user as a
 * parent, the user-type choice, the "tell me more" form and the teacher password panel. Every
 * per-layout widget is an array read at visibleIdx, so the same code drives whichever copy of the
 * screen is showing. The user-type buttons store _lastUserTypePressed, and the no-key and form
 * handlers read it later to choose their path. _clearUsername and _originalUsername carry state
 * from the username input callbacks to RandomiseName. _selectedSchool and _selectedClass carry
 * state from the step 1.5.1 dropdowns to its OK button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	public partial class LoginManager : MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
	{
		/// <summary>
		/// Returns true when this reply was fully handled here. That happens during an active
		/// challenge checkpoint, after the class info is parsed and the password hash is stored, or
		/// while the settings panel is open. It returns false when neither case applies.
		/// </summary>
		private bool Handle3rdPartySSOLinking(Dictionary<string, object> aData)
		{
			HideLoadingIndicator();
			// The link is recorded only when both the OAuth UID and the service name are
			// non-empty.
			if (SocialManager.Instance.oAuthUIDRef != string.Empty && SocialManager.Instance.oAuthService != string.Empty)
			{
				UserSettings.Instance.UpdateLinkWithOAuth2Service(SocialManager.Instance.oAuthService);
			}
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ParseUnlockCodeInfo(aData);
				ChallengeManager.Instance.ShowClassFlowIfNeeded(aData);
				// A reply without a password stores an empty hash; otherwise the hash from an
				// earlier login would stay in PlayerPrefs.
				if (aData.ContainsKey("password"))
				{
					PlayerPrefs.SetString("PasswordHash", (string)aData["password"]);
					SocialManager.Instance.m_sPassword = (string)aData["password"];
				}
				else
				{
					PlayerPrefs.SetString("PasswordHash", string.Empty);
					SocialManager.Instance.m_sPassword = string.Empty;
				}
				// Save writes PlayerPrefs now rather than waiting for the application to quit.
				PlayerPrefs.Save();
				return true;
			}
			if (UserSettings.Instance.settingsSettings.activeSelf)
			{
				HomeMenu.Instance.topBar.SetActive(true);
				ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends a random username to one of two places: the sync popup while a sync is running,
		/// otherwise the onboarding username field. The "result" entry is cast straight to int, so
		/// it must arrive as a boxed int.
		/// </summary>
		private void GetRandomUsernameResponse(Dictionary<string, object> aData)
		{
			if (SocialManager.Instance.syncInProgress)
			{
				if (PopupManager.Instance.currentSyncUserPopup != null)
				{
					if ((int)aData["result"] == 1 && aData.ContainsKey("randomUsername"))
					{
						PopupManager.Instance.currentSyncUserPopup.SetRandomisedName((string)aData["randomUsername"]);
					}
					if ((int)aData["result"] == 0)
					{
						PopupManager.Instance.currentSyncUserPopup.ShowError();
					}
				}
				// Returning here leaves the onboarding loading indicator alone during a sync; in
				// the sync path a result other than 0 or 1 changes nothing.
				return;
			}
			if (usernamePanel.activeSelf && aData.ContainsKey("randomUsername"))
			{
				newUsernameInput[visibleIdx].value = (string)aData["randomUsername"];
			}
			// The indicator shown by RandomiseName is hidden whatever the reply was, even if no
			// name came back.
			newUserLoadingIndicator[visibleIdx].SetActive(false);
		}

		/// <summary>
		/// On success it builds the group student list at most once, then logs in with the
		/// credentials from the reply. On failure it closes the QR panel and either reports a
		/// failed class code to the checkpoint or returns to login step 1 with an invalid-QR
		/// message.
		/// </summary>
		private void LoginWithQRResponse(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] == 1)
			{
				// Once m_bGroupLoginActive is true, later QR replies skip the list and go straight
				// to the login.
				if (!SocialManager.Instance.m_bGroupLoginActive && aData.ContainsKey("UserInfos"))
				{
					Dictionary<string, object>[] userInfos = (Dictionary<string, object>[])aData["UserInfos"];
					if (userInfos.Length != 0)
					{
						SocialManager.Instance.studentDetailsList = new List<StudentDetails>();
						SocialManager.Instance.m_bGroupLoginActive = true;
						// The group credentials are copied from the current login before
						// m_sPassword is overwritten with the QR password below, so this order
						// matters.
						SocialManager.Instance.m_sGroupUsername = SocialManager.Instance.m_sUsername;
						SocialManager.Instance.m_sGroupPassword = SocialManager.Instance.m_sPassword;
					}
					else
					{
						// With an empty UserInfos array the old student list is kept and the loop
						// does nothing, but classNamesList is still reset to empty.
						SocialManager.Instance.m_bGroupLoginActive = false;
					}
					classNamesList = new List<string>();
					foreach (Dictionary<string, object> userInfo in userInfos)
					{
						string userUid = (string)userInfo["UserUID"];
						string userName = (string)userInfo["UserName"];
						string pictureUrl = (string)userInfo["PictureUrl"];
						string level = (string)userInfo["Level"];
						string numDesigns = (string)userInfo["NumDesigns"];
						// An entry without CategoryName takes the class of the first student
						// added. For example, if A has "5B" and B has none, B also gets "5B"; if
						// the first entry itself lacks it, its class is empty.
						string className = userInfo.ContainsKey("CategoryName") ? (string)userInfo["CategoryName"] : (SocialManager.Instance.studentDetailsList.Count > 0 ? SocialManager.Instance.studentDetailsList[0].className : string.Empty);
						StudentDetails details = new StudentDetails(userUid, userName, pictureUrl, level, numDesigns, className);
						SocialManager.Instance.studentDetailsList.Add(details);
						// Empty names are skipped and repeats are kept out, so classNamesList
						// holds each class once.
						if (!string.IsNullOrEmpty(className) && !classNamesList.Contains(className))
						{
							classNamesList.Add(className);
						}
					}
					// Both lists are sorted with the default string ordering, so students appear
					// by username and classes alphabetically.
					SocialManager.Instance.studentDetailsList = SocialManager.Instance.studentDetailsList.OrderBy(s => s.userName).ToList();
					classNamesList = classNamesList.OrderBy(s => s).ToList();
				}
				string username = (string)aData["username"];
				string password = (string)aData["password"];
				SocialManager.Instance.m_sPassword = password;
				SocialManager.Instance.LoginUser(username, gameObject, null, "", "", true);
				return;
			}
			qrUIPanel.SetActive(false);
			// Inside a checkpoint the failure goes to the challenge flow and the login screen is
			// not shown.
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.ClassCodeResponse(false, "");
				return;
			}
			HideLoadingIndicator();
			loginStep1.SetActive(true);
			string message = LanguageManager.Instance.GetTextValue("MaskedMakerInvalidQr", true, null);
			MaskedMakers.Instance.SaySomething(LanguageManager.Instance.GetTextValue("PopupTitleStlDownload", true, null), message, true);
		}

		/// <summary>
		/// On success the curriculum number from the reply is parsed (int.Parse throws on
		/// non-numeric text) and saved to the local user info, and both real-name panels are
		/// closed. On failure only the matching loading indicator is hidden, so the panel stays
		/// open for another try.
		/// </summary>
		private void SubmitRealNameAndGradeResponse(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] == 1)
			{
				SocialManager.Instance.curriculum = int.Parse((string)aData["curriculum"]);
				SocialManager.Instance.localUserInfo.curriculum = SocialManager.Instance.curriculum;
				SocialManager.Instance.localUserInfo.Save();
				realNamePanel.SetActive(false);
				if (ChallengeManager.Instance != null)
				{
					ChallengeManager.Instance.checkpointRealNamePanel.SetActive(false);
				}
				// A user being created takes precedence; the checkpoint branch runs only for
				// existing users.
				if (creatingUser)
				{
					OnCreatedUser();
					return;
				}
				if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
				{
					ChallengeManager.Instance.CloseCheckpoint();
					if (HomeMenu.Instance != null && HomeMenu.Instance.challengeTab.isSelected)
					{
						ChallengeManager.Instance.EnterCurriculumChallenges();
					}
				}
				return;
			}
			if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
			{
				ChallengeManager.Instance.checkpointRealNameLoadingIndicator[visibleIdx].SetActive(false);
				return;
			}
			realNameLoadingIndicator[visibleIdx].SetActive(false);
		}

		/// <summary>
		/// The search button and indicator are restored for either result. On success the followed
		/// name is added as a new label in the grid; on failure a message and the not-found error
		/// appear.
		/// </summary>
		private void SearchForUserAndFollowResponse(Dictionary<string, object> aData)
		{
			parentUsernameSearchLoadingIndicator[visibleIdx].SetActive(false);
			parentUsernameSearchButton[visibleIdx].GetComponent<Collider>().enabled = true;
			if ((int)aData["result"] == 1)
			{
				parentUsernameSearchInput[visibleIdx].value = string.Empty;
				string followedUsername = (string)aData["followedUsername"];
				// The panel is switched on by the first follow; later follows add more rows to the
				// same grid.
				if (!youAreFollowingPanel[visibleIdx].activeSelf)
				{
					youAreFollowingPanel[visibleIdx].SetActive(true);
				}
				NGUITools.AddChild(followingUsersGrid[visibleIdx].gameObject, followingUsernamePrefab[visibleIdx]).GetComponent<UILabel>().text = followedUsername;
				// Reposition lays out the grid again so the new child takes its place in the list.
				followingUsersGrid[visibleIdx].Reposition();
				return;
			}
			MaskedMakers.Instance.SaySomething(LanguageManager.Instance.GetTextValue("PopupTitleStlDownload", true, null), "There's nobody with that username!", true);
			followUsernameNotFoundError[visibleIdx].SetActive(true);
		}

		/// <summary>
		/// Clears the detected classes and the class popup, then refills them from one of two
		/// sources. An UnlockCode reply supplies its Categories. Outside the UAE regions, the
		/// IP-detected PossibleCode fields are used. detectedKnownIp ends true only on the IP path.
		/// </summary>
		private void ParseUnlockCodeInfo(Dictionary<string, object> aData)
		{
			detectedKnownIp = false;
			_detectedClasses.Clear();
			classChoicePopup[visibleIdx].Clear();
			if (aData.ContainsKey("UnlockCode"))
			{
				foreach (Dictionary<string, object> category in (Dictionary<string, object>[])aData["Categories"])
				{
					int categoryUid = int.Parse((string)category["CategoryUID"]);
					string friendlyCode = (string)category["friendly_code"];
					string categoryName = (string)category["CategoryName"];
					// Classes and popup items are added in the same order, so a popup index
					// matches the same index in _detectedClasses.
					Class detectedClass = new Class(categoryUid, categoryName, friendlyCode);
					_detectedClasses.Add(detectedClass);
					classChoicePopup[visibleIdx].AddItem(categoryName);
				}
				return;
			}
			// In UAE and UAEStaging IP detection is skipped, so detectedKnownIp stays false and no
			// classes are listed.
			if (SocialManager.Instance.activeRegion != EnuRegion.UAE && SocialManager.Instance.activeRegion != EnuRegion.UAEStaging)
			{
				if (aData.ContainsKey("PossibleCodeDescription"))
				{
					detectedKnownIp = true;
					ipDetectedClassName[visibleIdx].text = (string)aData["PossibleCodeDescription"];
					foreach (Dictionary<string, object> category in (Dictionary<string, object>[])aData["PossibleCodeCategories"])
					{
						int categoryUid = int.Parse((string)category["CategoryUID"]);
						string friendlyCode = (string)category["friendly_code"];
						string categoryName = (string)category["CategoryName"];
						Class detectedClass = new Class(categoryUid, categoryName, friendlyCode);
						_detectedClasses.Add(detectedClass);
						classChoicePopup[visibleIdx].AddItem(categoryName);
					}
					AnalyticsManager.Instance.LogEvent("User:Create:DetectedIp", -1f);
					return;
				}
				// Over the limit, a known IP is flagged but no class list is given.
				if (aData.ContainsKey("PossibleCodesOverLimit"))
				{
					detectedKnownIp = true;
				}
			}
		}

		public void AdjustCameraOrthoSize(float orthoSize)
		{
			ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = orthoSize;
		}

		/// <summary>
		/// The Next button appears 1.5 seconds of scaled game time after the coroutine starts;
		/// visibleIdx is read after the wait.
		/// </summary>
		private IEnumerator ShowWelcomeNextButton()
		{
			yield return new WaitForSeconds(1.5f);
			welcomeUserNextButton[visibleIdx].gameObject.SetActive(true);
		}

		/// <summary>
		/// Offline it does nothing. For example, if the user types "Sam" after selecting an empty
		/// field, the first press stores "Sam" as the base. A second press sends "Sam" again, not
		/// the random name now in the field.
		/// </summary>
		public void RandomiseName()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				if (_clearUsername)
				{
					_originalUsername = newUsernameInput[visibleIdx].value;
					_clearUsername = false;
				}
				newUserLoadingIndicator[visibleIdx].SetActive(true);
				SocialManager.Instance.GetRandomUsername(_originalUsername, gameObject);
				AnalyticsManager.Instance.LogEvent("User:Create:RandomiseName", -1f);
			}
		}

		public void SelectNewUsernameInput()
		{
			if (newUsernameInput[visibleIdx].value.Length == 0)
			{
				_clearUsername = true;
			}
		}

		/// <summary>
		/// Cutting the text to 0 or 1 characters counts as starting over, so the next randomise
		/// takes the newly typed text as its base.
		/// </summary>
		public void NewUsernameInputUpdated()
		{
			if (newUsernameInput[visibleIdx].value.Length <= 1)
			{
				_clearUsername = true;
			}
		}

		/// <summary>
		/// Finds the school whose title matches the dropdown. It shows a fixed label for a single
		/// class, or fills the class popup for several, then selects the first class. The school
		/// must have at least one class, since Value[0] is read.
		/// </summary>
		public void SchoolDropdown1_5_1Updated()
		{
			step1_5_1ClassPopup.Clear();
			foreach (KeyValuePair<School, List<Class>> school in schoolInfo)
			{
				if (school.Key.title == step1_5_1SchoolPopup.value)
				{
					step1_5_1ClassPopup.gameObject.SetActive(school.Value.Count > 1);
					step1_5_1ClassLabel.gameObject.SetActive(school.Value.Count == 1);
					if (school.Value.Count == 1)
					{
						step1_5_1ClassLabel.text = school.Value[0].title;
					}
					else
					{
						foreach (Class schoolClass in school.Value)
						{
							step1_5_1ClassPopup.AddItem(schoolClass.title);
						}
					}
					// Height is one label row per class, between one row and 200. With 40-pixel
					// rows, 3 classes give 120 and 6 give 240, clamped to 200.
					step1_5_1ClassPopup.popupHeight = Mathf.Clamp(school.Value.Count * step1_5_1ClassLabel.height, step1_5_1ClassLabel.height, 200f);
					_selectedSchool = school.Key;
					step1_5_1ClassPopup.value = school.Value[0].title;
					return;
				}
			}
		}

		/// <summary>
		/// The first class whose title equals the popup value is chosen; with no match the previous
		/// _selectedClass stays. _selectedSchool must already be a key of schoolInfo.
		/// </summary>
		public void ClassDropdown1_5_1Updated()
		{
			foreach (Class schoolClass in schoolInfo[_selectedSchool])
			{
				if (schoolClass.title == step1_5_1ClassPopup.value)
				{
					_selectedClass = schoolClass;
					return;
				}
			}
		}

		/// <summary>
		/// The verify reply is delivered to the HandleSocialEvents object, not to this one.
		/// </summary>
		public void OkButtonStep1_5_1Pressed()
		{
			SocialManager.Instance.VerifyCode(_selectedSchool.code, HandleSocialEvents.Instance.gameObject, _selectedClass.id);
			ShowLoadingIndicator();
		}

		/// <summary>
		/// Each user-type button hides the type panel and records _lastUserTypePressed; student and
		/// educator share the key panel with their own texts.
		/// </summary>
		public void IsStudentButtonPressed()
		{
			userTypePanel.SetActive(false);
			enterKeyInput[visibleIdx].value = string.Empty;
			enterKeyHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginKeyHeaderStudent", true, null);
			dontHaveAKeyButtonLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginNoKeyStudent", true, null);
			productKeyFailObject[visibleIdx].SetActive(false);
			enterKeyPanel.SetActive(true);
			_lastUserTypePressed = UserType.Student;
		}

		public void IsEducatorButtonPressed()
		{
			userTypePanel.SetActive(false);
			enterKeyInput[visibleIdx].value = string.Empty;
			enterKeyHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginKeyHeaderTeacher", true, null);
			dontHaveAKeyButtonLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginNoKeyTeacher", true, null);
			productKeyFailObject[visibleIdx].SetActive(false);
			enterKeyPanel.SetActive(true);
			_lastUserTypePressed = UserType.Educator;
		}

		public void IsParentButtonPressed()
		{
			userTypePanel.SetActive(false);
			parentUsernameSearchButton[visibleIdx].GetComponent<Collider>().enabled = true;
			parentUsernameSearchLoadingIndicator[visibleIdx].SetActive(false);
			parentUsernameSearchInput[visibleIdx].value = string.Empty;
			parentCarerPanel.SetActive(true);
			_lastUserTypePressed = UserType.Parent;
		}

		public void IsOtherButtonPressed()
		{
			userTypePanel.SetActive(false);
			moreInfoPanel.SetActive(true);
			_lastUserTypePressed = UserType.Other;
		}

		/// <summary>
		/// Students without a key go straight into the app with worldwide gallery scope; every
		/// other type goes to the more-info panel.
		/// </summary>
		public void DontHaveProductKeyPressed()
		{
			enterKeyPanel.SetActive(false);
			if (_lastUserTypePressed == UserType.Student)
			{
				DesignManager.Instance.SetVisibleGalleryScopeButtons(EnuPolicyScope.Worldwide, false);
				HandleSocialEvents.Instance.OnLoggedIn(true, false, 0);
				return;
			}
			moreInfoPanel.SetActive(true);
		}

		/// <summary>
		/// Clears all fields and error marks so a reopened form starts blank.
		/// </summary>
		public void TellMeMoreButtonPressed()
		{
			moreInfoPanel.SetActive(false);
			tellMeMoreNameInput[visibleIdx].value = string.Empty;
			tellMeMoreEmailInput[visibleIdx].value = string.Empty;
			tellMeMoreYearLevelInput[visibleIdx].value = string.Empty;
			tellMeMoreSchoolInput[visibleIdx].value = string.Empty;
			tellMeMoreErrorEmail[visibleIdx].SetActive(false);
			tellMeMoreErrorName[visibleIdx].SetActive(false);
			tellMeMoreErrorSchool[visibleIdx].SetActive(false);
			tellMeMorePanel.SetActive(true);
		}

		/// <summary>
		/// Online with a username it requests a reset link, and online without one it shows a
		/// popup. Offline it opens the teacher password panel if a teacher password is set,
		/// otherwise a connection message.
		/// </summary>
		public void PressedForgotPassword()
		{
			if (SocialManager.IsConnectedToInternet)
			{
				string username = existingUsernameInputStep1[visibleIdx].value.Trim();
				if (username != "")
				{
					RequestingPasswordReset();
					SocialManager.Instance.SendForgetPasswordLink(username, HandleSocialEvents.Instance.gameObject);
					return;
				}
				LanguageManager languageManager = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle5", true, null), languageManager.GetTextValue("PopupContent6", true, null), languageManager.GetTextValue("ButtonOk", true, null), null, "", PopupType.message, "", "", false);
				return;
			}
			if (TeacherPasswordAccess.Instance.password != string.Empty)
			{
				ShowTeacherPasswordPanel("ForgotPasswordOffline");
				return;
			}
			LanguageManager localization = LanguageManager.Instance;
			MaskedMakers.Instance.SaySomething(localization.GetTextValue("PopupTitleStlDownload", true, null), localization.GetTextValue("ConnectionError", true, null), true);
		}

		/// <summary>
		/// Stopping any running tween before resetting the scale to zero keeps an earlier bounce
		/// from fighting this one. The panel then grows to full size over 0.5 s with the border set
		/// back to its neutral colour.
		/// </summary>
		public void ShowTeacherPasswordPanel(string labelKey)
		{
			teacherPasswordInput[visibleIdx].value = string.Empty;
			teacherPasswordLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue(labelKey, true, null);
			iTween.Stop(teacherPasswordPanel[visibleIdx]);
			teacherPasswordPanel[visibleIdx].transform.localScale = Vector3.zero;
			teacherPasswordBorder[visibleIdx].color = new Color(0.8117647f, 0.827451f, 0.827451f);
			teacherPasswordPanel[visibleIdx].SetActive(true);
			iTween.ScaleTo(teacherPasswordPanel[visibleIdx], iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));
		}

		/// <summary>
		/// A correct password opens text file input; a wrong one only turns the border to the error
		/// colour, and the panel stays open.
		/// </summary>
		public void SubmitTeacherPassword()
		{
			string password = teacherPasswordInput[visibleIdx].value.Trim();
			if (TeacherPasswordAccess.Instance.CheckPassword(password))
			{
				StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Text, 0));
				return;
			}
			teacherPasswordBorder[visibleIdx].color = new Color(0.9372549f, 0.21568628f, 0.25882354f);
		}

		public void CloseTeacherPasswordPanel()
		{
			teacherPasswordPanel[visibleIdx].SetActive(false);
		}

		/// <summary>
		/// RequestingPasswordReset and PasswordResetDone swap the same label and indicator in
		/// opposite directions.
		/// </summary>
		public void RequestingPasswordReset()
		{
			forgotPasswordLabel[visibleIdx].gameObject.SetActive(false);
			forgotPasswordLoadingIndicator[visibleIdx].SetActive(true);
		}

		public void PasswordResetDone()
		{
			forgotPasswordLoadingIndicator[visibleIdx].SetActive(false);
			forgotPasswordLabel[visibleIdx].gameObject.SetActive(true);
		}

		/// <summary>
		/// Ends the same way as ThanksOkayButtonPressed and the student no-key path.
		/// </summary>
		public void TakeMeToAppButtonPressed()
		{
			moreInfoPanel.SetActive(false);
			parentCarerPanel.SetActive(false);
			DesignManager.Instance.SetVisibleGalleryScopeButtons(EnuPolicyScope.Worldwide, false);
			HandleSocialEvents.Instance.OnLoggedIn(true, false, 0);
		}

		/// <summary>
		/// Checks name, email and school in that order and shows only the first failing error, with
		/// a bouncing scale-in; the year level is optional.
		/// </summary>
		public void TellMeMoreOkButtonPressed()
		{
			tellMeMoreErrorEmail[visibleIdx].SetActive(false);
			tellMeMoreErrorName[visibleIdx].SetActive(false);
			tellMeMoreErrorSchool[visibleIdx].SetActive(false);
			if (tellMeMoreNameInput[visibleIdx].value.Trim() == string.Empty)
			{
				iTween.Stop(tellMeMoreErrorName[visibleIdx]);
				tellMeMoreErrorName[visibleIdx].transform.localScale = Vector3.zero;
				iTween.ScaleTo(tellMeMoreErrorName[visibleIdx], iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutCubic"));
				tellMeMoreErrorName[visibleIdx].SetActive(true);
				return;
			}
			if (tellMeMoreEmailInput[visibleIdx].value.Trim() == string.Empty || !Regex.IsMatch(tellMeMoreEmailInput[visibleIdx].value, "^[A-Z0-9._%+-]+@(?:[A-Z0-9-]+\\.)+(?:[A-Z]{2,}|museum)$", RegexOptions.IgnoreCase))
			{
				iTween.Stop(tellMeMoreErrorEmail[visibleIdx]);
				tellMeMoreErrorEmail[visibleIdx].transform.localScale = Vector3.zero;
				iTween.ScaleTo(tellMeMoreErrorEmail[visibleIdx], iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutCubic"));
				tellMeMoreErrorEmail[visibleIdx].SetActive(true);
				return;
			}
			if (tellMeMoreSchoolInput[visibleIdx].value.Trim() == string.Empty)
			{
				iTween.Stop(tellMeMoreErrorSchool[visibleIdx]);
				tellMeMoreErrorSchool[visibleIdx].transform.localScale = Vector3.zero;
				iTween.ScaleTo(tellMeMoreErrorSchool[visibleIdx], iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutCubic"));
				tellMeMoreErrorSchool[visibleIdx].SetActive(true);
				return;
			}
			string yearLevel = tellMeMoreYearLevelInput[visibleIdx].value.Trim();
			// The educator flag comes from the last user-type button pressed.
			SocialManager.Instance.SendSchoolDetails(_lastUserTypePressed == UserType.Educator, tellMeMoreNameInput[visibleIdx].value, tellMeMoreEmailInput[visibleIdx].value, tellMeMoreSchoolInput[visibleIdx].value, yearLevel, HandleSocialEvents.Instance.gameObject);
			tellMeMorePanel.SetActive(false);
			thanksPanel.SetActive(true);
		}

		public void ThanksOkayButtonPressed()
		{
			thanksPanel.SetActive(false);
			DesignManager.Instance.SetVisibleGalleryScopeButtons(EnuPolicyScope.Worldwide, false);
			HandleSocialEvents.Instance.OnLoggedIn(true, false, 0);
		}

		/// <summary>
		/// Creates the popup only once. Later calls just set its border to red for a wrong password
		/// or back to its stored colour. A destroyed popup tests false in Unity, so a new one is
		/// made then.
		/// </summary>
		public void ShowUserPasswordPopup(bool incorrectPassword = false)
		{
			if (popupPasswordAsk)
			{
				PopupUserPassword popup = popupPasswordAsk.GetComponent<PopupUserPassword>();
				popup.passwordUIInputBorder.color = incorrectPassword ? Color.red : popup.passwordUIInputBorderColor;
				return;
			}
			popupPasswordAsk = PopupManager.CreatePopup(popupPasswordAskPrefab);
			popupPasswordAsk.transform.localPosition -= new Vector3(0f, 0f, 3f);
			popupPasswordAsk.name = popupPasswordAskPrefab.name;
		}

		public void SetDesignToLoadAfterLoadingEditorScene(GameObject caller, EnuDesignType type)
		{
			loadDesignCaller = caller;
			loadDesignType = type;
		}

		/// <summary>
		/// Category ids are sorted ascending and their names listed in that order, with the first
		/// one selected. For example, {7:"B", 3:"A"} gives ["A","B"] with "A" selected, and an
		/// empty map gives an empty list and no value.
		/// </summary>
		public void UpdateLicenceSection(ref Dictionary<int, string> categories, string codeDescription)
		{
			if (categories.Count > 0)
			{
				List<int> categoryIds = new List<int>(categories.Keys);
				categoryIds.Sort((c1, c2) => c1.CompareTo(c2));
				List<string> categoryNames = new List<string>();
				foreach (int categoryId in categoryIds)
				{
					categoryNames.Add(categories[categoryId]);
				}
				categoryListStep3a[visibleIdx].items = categoryNames;
				categoryListStep3a[visibleIdx].value = categoryNames[0];
			}
			else
			{
				categoryListStep3a[visibleIdx].items = new List<string>();
				categoryListStep3a[visibleIdx].value = "";
			}
			categorySectionStep3a[visibleIdx].SetActive(true);
			labelLicenceDescriptionStep3a[visibleIdx].text = codeDescription;
			HideLicenceInputLoadingIndicator(true);
			if (!UserSettings.Instance.IsSchoolUser)
			{
				iconLicenceTick[visibleIdx].enabled = false;
			}
			inputPasswordStep3a[visibleIdx].value = "";
			// The switch to step 3a happens only when the key panel is showing; otherwise the
			// section is updated where it is.
			if (enterKeyPanel.activeSelf)
			{
				enterKeyPanel.SetActive(false);
				loginStep3a.SetActive(true);
				string message = LanguageManager.Instance.GetTextValue("LoginChoosePassword", true, null);
				MaskedMakers.Instance.SaySomething(LanguageManager.Instance.GetTextValue("FinishOkay", true, null), message, true);
				AnalyticsManager.Instance.LogScreen("enterSchoolInfo");
			}
		}

		/// <summary>
		/// With step1Msg set, the pick goes into the existing-username field. Otherwise it goes
		/// into the new-username field, where the first item counts as a placeholder and leaves the
		/// field empty.
		/// </summary>
		public void OnUsernameDropdownOptionChanged()
		{
			string selectedUsername = usernameListStep1[visibleIdx].value;
			if (step1Msg != null)
			{
				existingUsernameInputStep1[visibleIdx].value = selectedUsername;
				return;
			}
			newUsernameStep1[visibleIdx].value = selectedUsername == usernameListStep1[visibleIdx].items[0] ? "" : selectedUsername;
		}

		/// <summary>
		/// Works only on step 3a and toggles between masked and plain text. The label reads HIDE
		/// while the password shows and SHOW while it is masked. Focus is given back to the field
		/// after the redraw.
		/// </summary>
		public void ShowHidePasswordButtonPressed(UILabel label)
		{
			if (loginStep3a.activeSelf)
			{
				inputPasswordStep3a[visibleIdx].inputType = inputPasswordStep3a[visibleIdx].inputType == UIInput.InputType.Standard ? UIInput.InputType.Password : UIInput.InputType.Standard;
				label.text = inputPasswordStep3a[visibleIdx].inputType == UIInput.InputType.Standard ? LanguageManager.Instance.GetTextValue("ButtonHide", true, null).ToUpper() : LanguageManager.Instance.GetTextValue("ButtonShow", true, null).ToUpper();
				inputPasswordStep3a[visibleIdx].UpdateLabel();
				UIInput.selection = inputPasswordStep3a[visibleIdx];
			}
		}
	}
}
