/*
 * Handles logging out and the server replies to login-related requests for the login screen
 * controller. LogOut clears stored credentials unless group login was chosen, then either tears
 * down the group login screen or signs the user out and resets workspace preferences; both paths
 * end with SocialManager.Instance.OnLoggedOut. HandleReplies is the entry point for reply
 * dictionaries: it dispatches on "request_type" to a specific handler, or, for any method
 * SocialManager accepts as a login method, to ValidLoginMethodResponse, which stores diagnostic
 * flags and splits on "result" into success and error paths. The error path tests reply keys and
 * UI state in a fixed priority order, and the first matching condition wins. State is shared
 * through SocialManager singleton flags, PlayerPrefs keys, and visibleIdx, which indexes parallel
 * arrays of UI widgets.
 */
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class LoginManager :MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
    {
        #region Startup

        // *************************************************************************************************************************
        // Log Out
        // *************************************************************************************************************************
        public void LogOut()
        {
            // When group login was chosen these keys are left as they are; otherwise the saved
            // password, its hash and the auto-login flag are blanked and flushed with Save, so
            // AutoLogin reads 0 from then on.
            if (!SocialManager.Instance.m_bGroupLoginChosen)
            {
                PlayerPrefs.SetString("Password", "");
                PlayerPrefs.SetString("PasswordHash", "");
                PlayerPrefs.SetInt("AutoLogin", 0);
                PlayerPrefs.Save();
            }

            // An active mass login screen selects the group logout path: the student list is
            // dropped, group login is marked inactive, the screen is hidden, and settings and the
            // student grid are cleared, with no server logout request.
            if (massLoginScreen.activeSelf)
            {
                SocialManager.Instance.studentDetailsList = null;
                SocialManager.Instance.m_bGroupLoginActive = false;

                massLoginScreen.SetActive(false);
                ShowLoginScreen(false);
                UserSettings.Instance.licenseKeyDescription.SetActive(false);

                UserSettings.Instance.Clear();
                ClearStudentsGrid();
                SocialManager.Instance.OnLoggedOut();
            }
            else
            {
                // DesignManager.Instance is null-checked here and again below, so this branch also
                // runs when no design manager exists.
                if (DesignManager.Instance != null)
                {
                    DesignManager.Instance.ShowLoadingIndicator(false);
                }

                // The server logout request is sent only while SocialManager reports a connection;
                // offline, only local state is reset.
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    SocialManager.Instance.LogoutUser(null);
                }

                if (ReferenceManagerSplash.Instance.poweredBySprite != null)
                {
                    ReferenceManagerSplash.Instance.poweredBySprite.SetActive(false);
                }

                if (DesignManager.Instance != null)
                {
                    // Returns the editor to the Shaper module, together with its popup index, for
                    // whoever logs in next.
                    DesignManager.Instance.currentModule = EnuDesignType.Shaper;
                    DesignManager.Instance.currentModulePopupIndex = 2;
                }

                // Removes the stored platform and blocker dimensions so they do not carry over to
                // the next login.
                ResetWorkSpaceSettings();

                // Both branches notify SocialManager only after the local UI and preferences have
                // been reset.
                SocialManager.Instance.OnLoggedOut();
            }
        }

        private void ResetWorkSpaceSettings()
        {
            PlayerPrefs.DeleteKey("PlatformSizeX");
            PlayerPrefs.DeleteKey("PlatformSizeY");
            PlayerPrefs.DeleteKey("PlatformSizeZ");
            PlayerPrefs.DeleteKey("BlockerEditingSizeX");
            PlayerPrefs.DeleteKey("BlockerEditingSizeY");
            PlayerPrefs.DeleteKey("BlockerEditingSizeZ");
        }

        // *************************************************************************************************************************
        // Follow a User
        // *************************************************************************************************************************
        public void SearchForUser()
        {
            // The button collider is disabled and the loading indicator shown before the request
            // goes out, so repeated presses cannot send a second search. The reply comes back to
            // this object through HandleReplies as "SearchForUserAndFollow".
            parentUsernameSearchButton[visibleIdx].GetComponent<Collider>().enabled = false;
            parentUsernameSearchLoadingIndicator[visibleIdx].SetActive(true);
            string sSearchString = parentUsernameSearchInput[visibleIdx].value;
            SocialManager.Instance.SearchForUserAndFollow(sSearchString, this.gameObject);
        }

        public void FollowUsernameInputChanged()
        {
            // Hides the not-found error as soon as the user edits the username, so a stale error
            // does not stay next to new input.
            if (followUsernameNotFoundError[visibleIdx].activeSelf)
            {
                followUsernameNotFoundError[visibleIdx].SetActive(false);
            }
        }

        public void BackFromParentPanel()
        {
            parentCarerPanel.SetActive(false);
            userTypePanel.SetActive(true);
        }

        /// <summary>
        /// Coroutine that polls once per frame until ReferenceManagerStart.Instance exists, then
        /// resets the login UI and opens the create-user flow.
        /// </summary>
        private IEnumerator ShowCreateUserFlow(string sMethod, Dictionary<string, object> aData)
        {
            while (ReferenceManagerStart.Instance == null)
            {
                yield return null; // wait for instance to be available
            }

            HideLoadingIndicator();
            HideErrors();
            ConfigureLoginScreen();
            loginUserPanel.SetActive(false);

            CreateNewButtonPressed();

            // For Google OAuth replies carrying "schoolsInfo", schoolInfo is rebuilt from scratch.
            // The value must be a Dictionary array, or the cast throws InvalidCastException.
            if (sMethod == "LoginWithGoogleOAuth" && aData.ContainsKey("schoolsInfo"))
            {
                schoolInfo.Clear();
                foreach (Dictionary<string, object> school in (Dictionary<string, object>[])aData["schoolsInfo"])
                {
                    // Ids arrive as strings and are parsed, so "12" becomes 12; a non-numeric id
                    // throws FormatException and ends the coroutine partway through the list.
                    School schoolData = new School(int.Parse((string)school["id"]), (string)school["code"], (string)school["name"]);

                    List<Class> classesInfo = new List<Class>();
                    if (school.ContainsKey("classes"))
                    {
                        foreach (Dictionary<string, object> classInfo in (Dictionary<string, object>[])school["classes"])
                        {
                            classesInfo.Add(new Class(int.Parse((string)classInfo["id"]), (string)classInfo["name"]));
                        }
                    }
                    // A school with no "classes" key is still added, with an empty class list.
                    schoolInfo.Add(schoolData, classesInfo);
                }
            }
        }

        // *************************************************************************************************************************
        // Update Auto Login
        // *************************************************************************************************************************
        public bool UpdateAutoLoginFlag()
        {
            // Auto-login counts as on only when every checkbox is ticked; a single unticked box
            // turns it off, and an empty checkbox list leaves it on. Example: stored 1 with boxes
            // [true, false] gives false, writes 0, and returns false.
            bool autoLoginPref = (PlayerPrefs.GetInt("AutoLogin", 0) == 1);
            bool autoLogin = true;
            foreach (var autoLoginCheckbox in autoLoginCheckboxes)
            {
                if (!autoLoginCheckbox.value)
                {
                    autoLogin = false;
                }
            }


            if (autoLoginPref != autoLogin)
            {
                // PlayerPrefs is written only when the value changes, and Save is not called here.
                PlayerPrefs.SetInt("AutoLogin", autoLogin ? 1 : 0);
                autoLoginPref = autoLogin;
            }

            return autoLoginPref;
        }

        private void ClearPendingIDs()
        {
            // Clears the pending OAuth identifier and service so a later request does not reuse
            // them.
            SocialManager.Instance.oAuthUIDRef = string.Empty;
            SocialManager.Instance.oAuthService = string.Empty;
        }

        // *************************************************************************************************************************
        // Replies
        // *************************************************************************************************************************
        public void HandleReplies(Dictionary<string, object> aData)
        {
            // "request_type" must be present and must be a string, or this throws. Replies that
            // match no case and fail IsValidLoginMethod are ignored.
            string sMethodName = (string)aData["request_type"];
            switch (sMethodName)
            {
                case "GetRandomUsername":
                    GetRandomUsernameResponse(aData);
                    break;

                case "LoginWithQR":
                    LoginWithQRResponse(aData);
                    break;

                case "SubmitRealNameAndGrade":
                    SubmitRealNameAndGradeResponse(aData);
                    break;

                case "SearchForUserAndFollow":
                    SearchForUserAndFollowResponse(aData);
                    break;

                default:

                    if (SocialManager.Instance.IsValidLoginMethod(sMethodName))
                    {
                        ValidLoginMethodResponse(sMethodName, aData);
                    }
                    break;
            }
        }

        // *********************************************
        // Valid Login Methods Response
        // *********************************************
        private void ValidLoginMethodResponse(string sMethod, Dictionary<string, object> aData)
        {
            // Every login reply, success or failure, first ends the in-progress state; the
            // TokenError branch below sets it back to true.
            HideLoadingIndicator();
            SocialManager.Instance.m_bLoggingInOutInProgress = false;

            // Each flag is copied to PlayerPrefs only when present, and its value must be a boxed
            // int for the cast to succeed.
            foreach (string erroredFunctionName in new[] { "sendExceptions", "sendExceptionLogs", "sendLauncherLogs" })
            {
                if (aData.ContainsKey(erroredFunctionName))
                {
                    PlayerPrefs.SetInt(erroredFunctionName, (int)aData[erroredFunctionName]);
                }
            }

            // "result" is required; values other than 0 or 1 get only the cleanup above.
            if ((int)aData["result"] == 0) //login request failed
            {
                ValidLoginMethodResponseError(sMethod, aData);
            }
            else if ((int)aData["result"] == 1) //login request succeeded
            {
                ValidLoginMethodResponseSuccess(sMethod, aData);
            }
        }

        private void ValidLoginMethodResponseError(string sMethod, Dictionary<string, object> aData)
        {
            // Hides the create-user loading indicator for the layout currently shown.
            if (newUserLoadingIndicator[visibleIdx] != null)
            {
                newUserLoadingIndicator[visibleIdx].SetActive(false);
            }
         
            if (newUserLoadingIndicator != null && newUserLoadingIndicator[visibleIdx] != null)
            {
                newUserLoadingIndicator[visibleIdx].SetActive(false);
            }

            LanguageManager lm = LanguageManager.Instance;

            // A connection error marks the app offline, then retries through the offline route:
            // submitting the new username if the username panel is open, otherwise pressing login.
            if (aData.ContainsKey("connectionError"))
            {
                SocialManager.Instance.m_bIsConnectedToInternet = false;

                if (usernamePanel.activeSelf)
                {
                    SubmitNewUsername(); //go to login panel, try to login
                }
                else
                {
                    OnLoginButtonPressed(null);
                }
            }
            else if (SocialManager.Instance.m_bGroupLoginActive && sMethod == "CreateAccountWithUsername")
            {
                // In group login, any failed CreateAccountWithUsername is shown as a taken
                // username, whatever the message says.
                popupCreateStudent.GetComponent<PopupCreateAccount>().ShowUsernameTakenError();
            }
            else if (aData.ContainsKey("other_user_linked"))
            {
                // A missing linked_username becomes an empty string; if neither the checkpoint nor
                // the settings panel is open, nothing is shown.
                string linkedUsername = aData.ContainsKey("linked_username") ? (string)aData["linked_username"] : "";
                if (ChallengeManager.CheckpointActive)
                {
                    ChallengeManager.Instance.CheckpointUserLinkedError(linkedUsername);
                }
                else if (UserSettings.Instance.settingsSettings.activeSelf)
                {
                    UserSettings.Instance.OAuth2AlreadyLinkedWithAnotherUser(linkedUsername);
                }
            }
            else if (aData.ContainsKey("TokenError"))
            {
                // Token failure logs the user out locally and sets the in-progress flag back to
                // true after ValidLoginMethodResponse cleared it.
                SocialManager.Instance.m_bLoggingInOutInProgress = true;                

                SocialManager.Instance.OnLoggedOut();

                if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
                {
                    ChallengeManager.Instance.checkpointDoYouUse.SetActive(false);
                }
                else if (UserSettings.Instance.settingsSettings.activeSelf)
                {
                    UserSettings.Instance.linkOAuthServicePanel.SetActive(true);
                    UserSettings.Instance.OnLinkWithOAuth2ServicesChange();
                    ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                }

                // The explanatory popup appears only while online; the analytics event is logged
                // either way.
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    ShowInfoPopup(lm.GetTextValue("PopupTitle79"), lm.GetTextValue("PopupContent73"));
                }

                AnalyticsManager.Instance.LogEvent("User:LogOutDueToToken", -1);
            }
            else if (aData.ContainsKey("UserDoesNotExist"))
            {
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("LoginAccountDoesntExistError"));
                }
            }
            else if (sMethod == "CreateAccountWithUsername" && aData.ContainsKey("possibleTeacher"))
            {
                // A teacher-looking account creation ends the create flow and drops the pending
                // OAuth ids.
                string sText = lm.GetTextValue("MMWantToLogIn");
                MaskedMakers.Instance.SaySomething(lm.GetTextValue("PopupTitleStlDownload"), sText, true);
                creatingUser = false;
                ClearPendingIDs();
            }
            else
            {
                // sMsgLower is taken from the server's raw msg before msgKey replaces msg with
                // localized text. The substring checks below therefore match the server wording,
                // while popups show the localized text.
                string msg = aData.ContainsKey("msg") ? (string)aData["msg"] : "";
                string msgKey = aData.ContainsKey("msgKey") ? (string)aData["msgKey"] : "";
                string sMsgLower = msg.ToLower();

                if (msgKey != "")
                {
                    msg = lm.GetTextValue(msgKey);
                }

                // An active checkpoint takes precedence over every other fallback case, restoring
                // its panel and showing the message.
                if (ChallengeManager.Instance != null && ChallengeManager.CheckpointActive)
                {
                    ChallengeManager.Instance.ToggleDoYouUseLoadingIndicators(false);
                    ChallengeManager.Instance.checkpointDoYouUse.SetActive(true);

                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle3"), msg, lm.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
                }

                else if (SocialManager.Instance.syncInProgress && sMsgLower.Contains("account with selected username already exists in the database"))
                {
                    // During sync, a taken username is passed to the sync popup with the requested
                    // and suggested names, so both keys must be present. Without a popup, the sync
                    // flag is simply cleared.
                    if (PopupManager.Instance.currentSyncUserPopup != null)
                    {
                        PopupManager.Instance.currentSyncUserPopup.LoginUserResponse(false, 0, (string)aData["requested_username"], (string)aData["suggested_username"]);
                    }
                    else
                    {
                        SocialManager.Instance.syncInProgress = false;
                    }
                }
                else if (creatingUser && step1Msg != null)
                {
                    if (!aData.ContainsKey("connectionError"))
                    {
                        // Any non-connection failure ends the create-user flow.
                        creatingUser = false;

                        // Taken username: the header turns red, the "<arg>" placeholder in the
                        // subheader becomes the requested name in the same colour (239, 55, 66 is
                        // EF3742 in hex), and the suggested name is prefilled.
                        if (sMsgLower.Contains("account with selected username already exists in the database"))
                        {
                            string userName = (string)aData["requested_username"];

                            newUserLoadingIndicator[visibleIdx].SetActive(false);
                            usernameHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
                            usernameHeaderLabel[visibleIdx].color = new Color(239.0f / 255.0f, 55.0f / 255.0f, 66.0f / 255.0f);
                            usernameSubHeaderLabel[visibleIdx].text = LanguageManager.Instance.GetTextValue("LoginUsernameSubHeaderTaken").Replace("<arg>", "[c][EF3742]" + userName + "[-][/c]");
                            newUsernameInput[visibleIdx].value = (string)aData["suggested_username"];
                            usernameQuestionSprite[visibleIdx].transform.localScale = Vector3.zero;
                            // Stopping any running tween first lets the sprite restart from zero
                            // scale and grow to full size over 0.5 s with an easeOutBack
                            // overshoot.
                            iTween.Stop(usernameQuestionSprite[visibleIdx]);
                            usernameQuestionSprite[visibleIdx].SetActive(true);
                            iTween.ScaleTo(usernameQuestionSprite[visibleIdx], iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
                            ReferenceManagerSplash.Instance.editorHero.GetComponent<Animator>().CrossFade("whatever", 0.25f);

                            // Keeps the name the user asked for after the input has been
                            // overwritten with the suggestion.
                            _originalUsername = userName;

                            AnalyticsManager.Instance.LogEvent("User:Create:UsernameTaken", -1);
                        }
                        else
                        {
                            ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle3"), msg);
                        }
                    }
                }
                // non-create account response
                else
                {
                    // Every other failure clears the pending OAuth ids before the message is
                    // examined.
                    ClearPendingIDs();

                    if (sMsgLower.Contains("password incorrect"))
                    {
                        if (sMethod == "LoginUser")
                        {
                            if (!SocialManager.Instance.syncInProgress)
                            {
                                if (loginStep1.activeSelf)
                                {
                                    // With auto-login on, a rejected stored password just returns
                                    // to the login screen.
                                    if (PlayerPrefs.GetInt("AutoLogin", 0) == 1)
                                    {
                                        ShowLoginScreen(false);
                                    }
                                    else
                                    {
                                        // If the password sent was the MD5 of
                                        // DefaultHumanPassword, one retry is made with the MD5 of
                                        // DefaultUserPassword. If that retry also fails, the
                                        // comparison no longer matches, so the error is shown
                                        // instead of retrying again.
                                        if (SocialManager.Instance.m_sPassword == SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultHumanPassword")))
                                        {
                                            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword"));

                                            ShowLoadingIndicator();

                                            SocialManager.Instance.LoginUser(usernameInputText, this.gameObject, null, "", "", true);
                                        }
                                        else
                                        {
                                            // Apply wrong password visual feedback
                                            loginPasswordError.SetActive(true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Outside step 1, group login reopens the password popup,
                                    // passing whether popupPasswordAsk already exists; individual
                                    // login goes back to the login screen.
                                    if (SocialManager.Instance.m_bGroupLoginChosen)
                                    {
                                        if (popupPasswordAsk != null)
                                        {
                                            ShowUserPasswordPopup(true);
                                        }
                                        else
                                        {
                                            ShowUserPasswordPopup(false);
                                        }
                                    }
                                    else
                                    {
                                        ShowLoginScreen(false);
                                    }

                                    AnalyticsManager.Instance.LogEvent("User:Login:WrongPassword", -1);
                                }
                            }
                            else
                            {
                                if (PopupManager.Instance.currentSyncUserPopup != null)
                                {
                                    // The sync popup receives code 0 for a wrong password, and
                                    // code 1 for a missing user in the branch below.
                                    PopupManager.Instance.currentSyncUserPopup.LoginUserResponse(false, 0, "", "");
                                }
                                else
                                {
                                    SocialManager.Instance.syncInProgress = false;
                                }
                            }
                        }
                        else
                        {
                            ShowLoginScreen(false);
                        }
                    }
                    else if (sMsgLower.Contains("user cannot be found") && sMethod == "LoginUser" && !loginStep1.activeSelf)
                    {
                        if (SocialManager.Instance.syncInProgress)
                        {
                            if (PopupManager.Instance.currentSyncUserPopup != null)
                            {
                                PopupManager.Instance.currentSyncUserPopup.LoginUserResponse(false, 1, "", "");
                            }
                            else
                            {
                                SocialManager.Instance.syncInProgress = false;
                            }
                        }
                        else
                        {
                            ShowLoginScreen(false);
                        }
                    }
                    else if (sMsgLower.Contains("user must be at") || sMsgLower.Contains("用户必须在"))
                    {
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle3"), msg, lm.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
                        ShowLoginScreen(false);
                    }
                    else if (!aData.ContainsKey("connectionError"))
                    {
                        if (SocialManager.Instance.syncInProgress)
                        {
                            if (PopupManager.Instance.currentSyncUserPopup != null)
                            {
                                PopupManager.Instance.currentSyncUserPopup.ShowError();
                            }
                            else
                            {
                                SocialManager.Instance.syncInProgress = false;
                            }
                        }
                        else if (SocialManager.Instance.offlineFromLogin && SocialManager.Instance.m_nUserID > 0)
                        {
                            // User has been offline since login: reset the connect count so that another attempt is triggered later.
                            SocialManager.Instance.offlineFromLogin = true;

                            SocialManager.Instance._connectCount = 0;
                            Debug.LogWarning("Regained connection using an online user who has been offline since login, but LoginUser failed... resetting connectCount");
                        }
                        else
                        {
                            // On step 1, a generic server message is shown. If auto-login was on,
                            // LogOut is called, which also sets AutoLogin to 0 unless group login
                            // was chosen.
                            if (loginStep1.activeSelf)
                            {   
                                MaskedMakers.Instance.SaySomething(lm.GetTextValue("PopupTitleStlDownload"), lm.GetTextValue("ServerMessage8"), true);
                                HideLoadingIndicator();
                                if (PlayerPrefs.GetInt("AutoLogin") != 0)
                                {
                                    LogOut();                                    
                                }
                            }
                            else
                            {
                                // respond with a popup if in dashboard
                                ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle3"), msg);
                                // On the dashboard, if auto-login is on and no one is logged in,
                                // the login screen returns; otherwise AutoLogin is set to 0,
                                // without Save.
                                if (PlayerPrefs.GetInt("AutoLogin") != 0 && !SocialManager.Instance.m_bIsLoggedIn)
                                {
                                    ShowLoginScreen(false);
                                }
                                else
                                {
                                    PlayerPrefs.SetInt("AutoLogin", 0);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
