/*
 * Drives a popup that links the local player's data to a server account, switching among its
 * panels as each asynchronous reply comes back from SocialManager through LoginManager or
 * HandleSocialEvents. Awake either offers the UAE login or, when no user ID is set yet, tests the
 * stored offline credentials. TestOfflineCredentialsReply then logs in directly, submits a merged
 * teacher's username automatically, or asks whether the user already has an account. Both the
 * login path (SubmitSyncCredentials) and the creation path (CreateNewUser, SubmitNewUsername)
 * store the syncing user ID and password hash in PlayerPrefs. LoginUserResponse reads these back
 * on success, and the _creating flag decides how a failure is shown. Once owned designs arrive,
 * having more than one hero opens a pick-one panel whose choice deletes the other, and
 * SyncComplete shows the final username.
 */
namespace CyneRa.Legacy
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using SmartLocalization;

    public class PopupSyncUser : MonoBehaviour
    {
        public GameObject overlay;
        public GameObject loadingPanel;
        public GameObject doYouHaveAccountPanel;
        public GameObject loginToUserPanel;
        public GameObject loginToUAEPanel;
        public GameObject successPanel;
        public GameObject multiHeroPanel;
        public GameObject cancelButton;
        public UILabel syncLabel;
        public UILabel successLabel;
        public UIInput usernameInput;
        public UIInput passwordInput;
        public GameObject loginErrorObject;
        public UILabel loginErrorLabel;
        public GameObject nameTakenPanel;
        public UILabel nameTakenHeaderLabel;
        public UILabel nameTakenLabel;
        public UIInput nameTakenInput;
        public GameObject nameTakenLoading;
        public GameObject nameTakenError;
        /// <summary>
        /// Per-slot arrays: ChooseHero uses index 0 for the left slot and 1 for the right in
        /// heroParents and heroSelectBorders, and the coroutine loads the i-th owned hero design
        /// onto heroes[i].
        /// </summary>
        public Transform[] heroParents;
        public UISprite[] heroSelectBorders;
        public Hero[] heroes;
        public GameObject errorPanel;

        public GameObject enterPasswordPanel;
        public UILabel enterPasswordEmailLabel;
        public UIInput enterPasswordInput;
        public GameObject enterPasswordLoadingIndicator;
        public GameObject enterPasswordError;

        /// <summary>
        /// Set true by CreateNewUser and false by both login paths; LoginUserResponse reads it to
        /// choose between the name prompt and the login error on failure.
        /// </summary>
        private bool _creating;
        private bool _isTeacher;
        /// <summary>
        /// Only ShowTeacherEnterPassword sets this, and nothing here clears it, so once set, Back
        /// from the login panel keeps returning to the enter-password panel.
        /// </summary>
        private bool _cameFromEnterPassword; // Track if coming from enter password panel
        /// <summary>
        /// Owned designs of type Hero, rebuilt on each coroutine run; their order decides which
        /// slot shows each design and which one HeroChoiceComplete deletes.
        /// </summary>
        private List<DesignInfo> _heroes = new List<DesignInfo>();
        /// <summary>
        /// -1 means no slot chosen yet; the buttons only pass 0 or 1.
        /// </summary>
        private int _selectedHeroIdx = -1;
        /// <summary>
        /// Username in use when creation started, captured in CreateNewUser and passed to
        /// GetRandomUsername.
        /// </summary>
        private string _originalUsername = "";
        /// <summary>
        /// An empty value means no override; CreateNewUser then falls back to the stored hash and
        /// the decoded local secret.
        /// </summary>
        private string _teacherPasswordOverride = ""; // Password from sync panel (overrides device/saved password for teacher accounts)

        void Awake()
        {
            // UAE regions skip the credential test entirely and only offer the UAE login panel.
            if( SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
            {
                loginToUAEPanel.SetActive(true);
                loadingPanel.SetActive(false);
                return;
           }

            // A negative m_nUserID means no server user is attached yet; otherwise no panel is
            // toggled here.
            if (SocialManager.Instance.m_nUserID < 0)
            {
                InitialTestOfflineCredentials();
            }
            else
            {
                Debug.LogWarning("we've already done this... ");
            }
        }

        void InitialTestOfflineCredentials()
        {
            // first try the offline settings for the username / password...
            // if the test comes back correct, sync will start, and all is well
            SocialManager.Instance.TestOfflineCredentials(SocialManager.Instance.m_sUsername, SocialManager.Instance.m_sPassword, LoginManager.Instance.passwordInputText, false, HandleSocialEvents.Instance.gameObject);
            loadingPanel.SetActive(true);
        }

        /// <summary>
        /// A match reuses the stored hash, which is why LoginUser gets empty plain and hashed
        /// passwords and a final true flag. A miss with a merged teacher username fills the login
        /// form and submits it; any other miss opens the have-account question.
        /// </summary>
        public void TestOfflineCredentialsReply(bool matchingCredentials, bool startSync, string teacherExistingUsername = "")
        {
            if (matchingCredentials)
            {
                // Saved before the request so LoginUserResponse can restore the user ID and hash
                // when the asynchronous reply arrives.
                PlayerPrefs.SetInt("SyncingUserId", SocialManager.Instance.m_nUserID);
                PlayerPrefs.SetString("SyncPasswordHash", SocialManager.Instance.m_sPassword);

                syncLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncSyncing");
                // Cancel stays hidden while syncing; LoginUserResponse shows it again only on some
                // failures.
                cancelButton.SetActive(false);
                SocialManager.Instance.syncInProgress = true;
                _creating = false;

                SocialManager.Instance.LoginUser(SocialManager.Instance.m_sUsername, LoginManager.Instance.gameObject, null, "", "", true); // empty for true hash and md5hash because it's already hashed!
            }
            else
            {
                if (teacherExistingUsername != "")
                {
                    // special case for teachers / students that have merged using Support > "Merge ML accounts" > (existing account) login
                    usernameInput.value = teacherExistingUsername;
                    // The local secret is stored Base64-encoded; decoding it as UTF-8 gives the
                    // plain password that SubmitSyncCredentials then trims and hashes.
                    passwordInput.value = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(SocialManager.Instance.localUserInfo.secret));
                    SubmitSyncCredentials();
                }
                else
                {
                    // re-configure for manual sync, as per form questions
                    loadingPanel.SetActive(false);
                    doYouHaveAccountPanel.SetActive(true);

                    // startSync only affects logging here; the panels change the same way either
                    // way.
                    if (startSync)
                    {
                        Debug.LogWarning("tried to login for sync but failed");
                    }
                }
            }
        }

        // ─── Teacher Enter Password Panel ───────────────────────────────────────────

        // Show the enter password panel for teacher login
        public void ShowTeacherEnterPassword()
        {
            // Stops any bounce still running from EnterPasswordIncorrectPassword before the error
            // is hidden.
            iTween.Stop(enterPasswordError);
            enterPasswordError.SetActive(false);
            // <arg> in the localized text is replaced with m_sUsername.
            enterPasswordEmailLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncEnterPasswordEmail").Replace("<arg>", SocialManager.Instance.m_sUsername);
            enterPasswordInput.value = string.Empty;

            loadingPanel.SetActive(false);
            enterPasswordLoadingIndicator.SetActive(false);
            enterPasswordPanel.SetActive(true);
            // Makes Back on the login panel return here instead of to the have-account question.
            _cameFromEnterPassword = true;
        }

        // "I'm not this teacher" button pressed
        public void EnterPasswordUseDifferentAccountPressed()
        {
            enterPasswordPanel.SetActive(false);
            loginToUserPanel.SetActive(true);
        }

        public void EnterPasswordSubmit()
        {
            string passwordSubmitted = enterPasswordInput.value.Trim();
            // Same test as InitialTestOfflineCredentials, but with the typed password in place of
            // LoginManager's input text. The indicator stays on until
            // EnterPasswordIncorrectPassword or another reply method hides it.
            SocialManager.Instance.TestOfflineCredentials(
                SocialManager.Instance.m_sUsername,
                SocialManager.Instance.m_sPassword,
                passwordSubmitted,
                false,
                HandleSocialEvents.Instance.gameObject);
            enterPasswordLoadingIndicator.SetActive(true);
            enterPasswordError.SetActive(false);
        }

        public void EnterPasswordIncorrectPassword()
        {
            enterPasswordLoadingIndicator.SetActive(false);

            iTween.Stop(enterPasswordError);
            // The error starts at zero scale and bounces to full size over 0.5 s; stopping first
            // keeps two scale tweens from running at once.
            enterPasswordError.transform.localScale = Vector3.zero;
            enterPasswordError.SetActive(true);

            iTween.ScaleTo(enterPasswordError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));

        }

        /// <summary>
        /// Reuses the name-taken panel as a welcome prompt, prefilled with the suggested username,
        /// so that submitting it goes through SubmitNewUsername and creates the teacher's account.
        /// </summary>
        public void TeacherWithNoUserAccount(string suggestedUsername, string teacherEmail)
        {
            enterPasswordPanel.SetActive(false);
            loadingPanel.SetActive(false);

            nameTakenHeaderLabel.color = Colours.Instance.turquoise;
            nameTakenHeaderLabel.text = LanguageManager.Instance.GetTextValue("NewToHeroesHello");
            nameTakenLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncCanICallYou").Replace("<arg>", suggestedUsername);
            nameTakenInput.value = suggestedUsername;

            nameTakenPanel.SetActive(true);

            _isTeacher = true;
            SocialManager.Instance.userEmail = teacherEmail;

            // save password submitted so we can use it to create the teacher account with the chosen username
            _teacherPasswordOverride = passwordInput.value.Trim();
        }

        public void HaveAccountButtonPressed()
        {
            doYouHaveAccountPanel.SetActive(false);
            loginToUserPanel.SetActive(true);
        }

        public void DontHaveAccountButtonPressed()
        {
            doYouHaveAccountPanel.SetActive(false);
            // SubmitNewUsername rejects email-shaped names, so an email username makes the user
            // type a new one; any other username is used as-is for the new account.
            if (SocialManager.IsEmail(SocialManager.Instance.m_sUsername))
            {
                nameTakenHeaderLabel.color = Colours.Instance.turquoise;
                nameTakenHeaderLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncInputUsername");
                nameTakenLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncNoEmail");
                nameTakenInput.value = string.Empty;
                nameTakenPanel.SetActive(true);
            }
            else
            {
                CreateNewUser(SocialManager.Instance.m_sUsername);
            }
        }

        public void BackFromLoginToUserPressed()
        {
            loginToUserPanel.SetActive(false);
            if (_cameFromEnterPassword)
            {
                // Coming from teacher enter password flow
                enterPasswordPanel.SetActive(true);
            }
            else
            {
                doYouHaveAccountPanel.SetActive(true);
            }
        }

        public void SubmitSyncCredentials()
        {
            // An empty username makes this do nothing.
            string usernameSubmitted = usernameInput.value.Trim();
            if (usernameSubmitted != string.Empty)
            {
                string passwordSubmitted = passwordInput.value.Trim();
                string passwordHashed = "";

                // An empty password falls back to the MD5 of the DefaultHumanPassword pref; either
                // hash is stored for LoginUserResponse to restore.
                if (passwordSubmitted == string.Empty)
                {
                    passwordHashed = SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultHumanPassword"));
                }
                else
                {
                    passwordHashed = SocialManager.Instance.GetMd5Hash(passwordSubmitted);
                }
                PlayerPrefs.SetInt("SyncingUserId", SocialManager.Instance.m_nUserID);
                PlayerPrefs.SetString("SyncPasswordHash", passwordHashed);
                syncLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncSyncing");
                loginToUserPanel.SetActive(false);
                loadingPanel.SetActive(true);
                cancelButton.SetActive(false);
                SocialManager.Instance.syncInProgress = true;
                _creating = false;

                // The trimmed plain text is passed along with its hash; it is empty when the
                // default password was used.
                string teacherPasswordPlainText = passwordSubmitted;

                // The last argument is false here, unlike the true passed by the auto-login with
                // an already-hashed password.
                SocialManager.Instance.LoginUser(usernameSubmitted, LoginManager.Instance.gameObject, null, teacherPasswordPlainText, passwordHashed, false);
            }
        }

        /// <summary>
        /// Hands the whole login to LoginManager; this popup only clears its overlay and UAE panel
        /// and marks a sync as in progress.
        /// </summary>
        public void LoginWithUAEMOEPressed()
        {
            overlay.SetActive(false);
            DesignManager.Instance.ShowLoadingIndicator(false);
            SocialManager.Instance.syncInProgress = true;
            loginToUAEPanel.SetActive(false);

            LoginManager.Instance.LoginWithUAEMOE();
        }

        public void CreateNewUser(string username)
        {
            PlayerPrefs.SetInt("SyncingUserId", SocialManager.Instance.m_nUserID);

            // With a teacher override, the hash is computed from the typed password; otherwise the
            // existing m_sPassword hash is reused.
            if (!string.IsNullOrEmpty(_teacherPasswordOverride))
            {
                PlayerPrefs.SetString("SyncPasswordHash", SocialManager.Instance.GetMd5Hash(_teacherPasswordOverride));
            }
            else
            {
                PlayerPrefs.SetString("SyncPasswordHash", SocialManager.Instance.m_sPassword);
            }

            // The desired username is also stored in PlayerPrefs for later use.
            PlayerPrefs.SetString("SyncUsername", username);
            syncLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncSyncing");
            doYouHaveAccountPanel.SetActive(false);
            loadingPanel.SetActive(true);
            SocialManager.Instance.syncInProgress = true;
            // Makes a failure with failReason 0 reopen the name panel with a suggestion instead of
            // showing the login error.
            _creating = true;
            _originalUsername = SocialManager.Instance.m_sUsername;

            // The plain password sent to the server is the override if there is one, otherwise the
            // decoded local secret.
            string passwordToUse = _teacherPasswordOverride != string.Empty
                ? _teacherPasswordOverride
                : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(SocialManager.Instance.localUserInfo.secret));

            SocialManager.Instance.CreateAccountWithUsername(username, passwordToUse, LoginManager.Instance.gameObject, null, "");
        }

        public void LoginUserResponse(bool success, int failReason = -1, string requestedUsername = "", string suggestedUsername = "")
        {
            if (success)
            {
               
                // Read back from PlayerPrefs because this reply arrives after
                // SubmitSyncCredentials, CreateNewUser or the auto-login has stored it. The hash
                // becomes both the live password and PasswordHash before local data moves to the
                // new user.
                SocialManager.Instance.m_sPassword = PlayerPrefs.GetString("SyncPasswordHash");
                PlayerPrefs.SetString("PasswordHash", SocialManager.Instance.m_sPassword);
                
                MakerAssets.Instance.MoveCurrentDataToNewUser();
                int syncingUserId = PlayerPrefs.GetInt("SyncingUserId");
                SocialManager.Instance.m_bIsConnectedToInternet = true;
                // OnLoggedIn gets the user ID saved before the request, not the one current at
                // reply time.
                HandleSocialEvents.Instance.OnLoggedIn(false, false, syncingUserId);
            }
            else
            {
                loadingPanel.SetActive(false);
                if (_creating)
                {
                    // During creation, only failReason 0 reopens the name panel, with the
                    // requested name in the message and the server's suggestion in the input. Any
                    // other code leaves just the cancel button showing.
                    if (failReason == 0)
                    {
                        nameTakenLoading.SetActive(false);
                        nameTakenLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncDoYouLike").Replace("<arg>", requestedUsername);
                        nameTakenInput.value = suggestedUsername;
                        nameTakenHeaderLabel.text = LanguageManager.Instance.GetTextValue("PopupTitleStlDownload");
                        nameTakenPanel.SetActive(true);
                    }
                }
                else
                {
                    // Codes 0 and 1 only change the error text and fall through to the bounce
                    // below; code 2 branches and returns early, so the cancel button stays hidden.
                    if (failReason == 0)
                    {
                        loginErrorLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncPasswordWrong");
                    }
                    else if (failReason == 1)
                    {
                        loginErrorLabel.text = LanguageManager.Instance.GetTextValue("MMUserNotFound");
                    }
                    else if (failReason == 2)
                    {
                        // no account was found with then supplied email

                        // if they logged in with a teacher username / class code, we are going to build the account and assign the username immediately (delayed onto here)
                        if (!SocialManager.IsEmail(SocialManager.Instance.m_sUsername))
                        {
                            loadingPanel.SetActive(true);
                            nameTakenInput.value = SocialManager.Instance.m_sUsername;
                            // save password submitted so we can use it to create the teacher account with the chosen username
                            _teacherPasswordOverride = passwordInput.value.Trim();
                            SubmitNewUsername();
                            return;
                        }
                        else
                        {
                            // if is an email, they got the email wrong, so prompt to respond with it
                            nameTakenHeaderLabel.color = Colours.Instance.turquoise;
                            nameTakenHeaderLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncInputUsername");
                            nameTakenLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncNoEmail");
                            nameTakenInput.value = suggestedUsername;
                            nameTakenPanel.SetActive(true);
                            // save password submitted so we can use it to create the teacher account with the chosen username
                            _teacherPasswordOverride = passwordInput.value.Trim();
                            return;
                        }
                    }

                    // Any other failReason, including codes not listed above, keeps the previous
                    // error text and bounces the error in on the reopened login panel.
                    iTween.Stop(loginErrorObject);
                    loginErrorObject.transform.localScale = Vector3.zero;
                    loginToUserPanel.SetActive(true);
                    loginErrorObject.SetActive(true);
                    iTween.ScaleTo(loginErrorObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));
                }
                cancelButton.SetActive(true);
            }

        }

        public void RandomiseName()
        {
            // Offline this does nothing; online the spinner stays on until SetRandomisedName is
            // called with a result.
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                nameTakenLoading.SetActive(true);
                SocialManager.Instance.GetRandomUsername(_originalUsername, LoginManager.Instance.gameObject);
            }
        }

        public void SetRandomisedName(string randomUsername)
        {
            nameTakenLoading.SetActive(false);
            nameTakenInput.value = randomUsername;
        }

        public void SubmitNewUsername()
        {
            string usernameSubmitted = nameTakenInput.value.Trim();
            // Names are capped at 80 characters, so an 85-character entry keeps only its first 80.
            if(usernameSubmitted.Length > 80)
            {
                usernameSubmitted = usernameSubmitted.Substring(0, 80);
            }
            // Empty input is ignored; an email-shaped name bounces in the error instead of
            // creating the account.
            if (usernameSubmitted.Length > 0)
            {
                iTween.Stop(nameTakenError);
                nameTakenError.SetActive(false);

                if (SocialManager.IsEmail(usernameSubmitted))
                {
                    iTween.Stop(nameTakenError);
                    nameTakenError.transform.localScale = Vector3.zero;
                    nameTakenError.SetActive(true);
                    iTween.ScaleTo(nameTakenError, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));
                }
                else
                {
                    nameTakenPanel.SetActive(false);
                    loadingPanel.SetActive(true);

                    CreateNewUser(usernameSubmitted);

                }
            }
        }

        public void GotOwnedDesignsAfterSync(bool ownedDesignsRetrieved)
        {
            // Runs as a coroutine because previewing a hero may wait across several frames.
            StartCoroutine(GotOwnedDesignsAfterSyncCoroutine(ownedDesignsRetrieved));
        }

        public IEnumerator GotOwnedDesignsAfterSyncCoroutine(bool ownedDesignsRetrieved)
        {
            HomeMenu.Instance.topBar.SetActive(true); // show the top bar
            ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true); // show the editor

            overlay.SetActive(true);
            DesignManager.Instance.HideLoadingIndicator();

            // Cleared first so that repeated syncs don't accumulate entries.
            _heroes.Clear();
            foreach (var design in DesignManager.Instance.ownedDesigns.Values)
            {
                if (design.designType == EnuDesignType.Hero)
                {
                    _heroes.Add(design);
                }
            }

            // The user only picks when there are two or more heroes; the loop fills at most
            // heroes.Length slots, and designs beyond that are not displayed.
            if (_heroes.Count > 1)
            {
                doYouHaveAccountPanel.SetActive(false);
                loadingPanel.SetActive(false);
                multiHeroPanel.SetActive(true);
                for (int i = 0; (i < _heroes.Count) && (i < heroes.Length); i++)
                {
                    if (_heroes[i].heroData != null)
                    {
                        HeroEditor.Instance.LoadHeroDataOnHero(heroes[i], _heroes[i].heroData, false);
                    }
                    else
                    {
                        // A design without data is previewed first, and the coroutine then polls
                        // each frame until heroData is set before loading it into its slot.
                        yield return StartCoroutine(SocialManager.Instance.PreviewDesign(_heroes[i].globalUID, System.DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
                        while (_heroes[i].heroData == null)
                        {
                            yield return null;
                        }

                        HeroEditor.Instance.LoadHeroDataOnHero(heroes[i], _heroes[i].heroData, false);
                    }
                }
            }
            else
            {
                // With one or no hero, the local design is synced and loaded straight away.
                HandleSocialEvents.Instance.SyncLocalToServerDesign();
                StartCoroutine(UserSettings.Instance.LoadHero(ownedDesignsRetrieved));
                SyncComplete();
            }
        }

        public void ChoseLeftHero()
        {
            ChooseHero(0);
        }

        public void ChoseRightHero()
        {
            ChooseHero(1);
        }

        private void ChooseHero(int idx)
        {
            // Reselecting the current slot does nothing. Otherwise the old slot scales back to 1
            // with the plain border tint, and the new one grows to 1.5 with the highlight tint,
            // each over 0.5 s.
            if (_selectedHeroIdx != idx)
            {
                if (_selectedHeroIdx != -1)
                {
                    iTween.Stop(heroParents[_selectedHeroIdx].gameObject);
                    iTween.ScaleTo(heroParents[_selectedHeroIdx].gameObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutQuad"));
                    heroSelectBorders[_selectedHeroIdx].color = new Color(0.8117647f, 0.827451f, 0.827451f);
                }

                iTween.Stop(heroParents[idx].gameObject);
                iTween.ScaleTo(heroParents[idx].gameObject, iTween.Hash("scale", Vector3.one * 1.5f, "time", 0.5f, "easetype", "easeOutQuad"));
                heroSelectBorders[idx].color = new Color(0.9490196f, 0.48235294f, 0.49019608f);
                _selectedHeroIdx = idx;
            }
        }

        public void HeroChoiceComplete()
        {
            // Only the first two heroes take part: a selection of 0 deletes _heroes[1], while 1 or
            // no choice (-1) deletes _heroes[0]. Any heroes past index 1 are left untouched.
            int deleteIndex = 0;
            if (_selectedHeroIdx == 0)
            {
                deleteIndex = 1;
            }

            DesignManager.Instance.DeleteDesignConfirmation(true, _heroes[deleteIndex]);
            HandleSocialEvents.Instance.SyncLocalToServerDesign();
            StartCoroutine(UserSettings.Instance.LoadHero(true));
            SyncComplete();
        }

        /// <summary>
        /// Final step of both sync paths: it refreshes the profile button, closes the work panels,
        /// shows the now-current username and clears syncInProgress.
        /// </summary>
        public void SyncComplete()
        {
            UserSettings.Instance.UpdateProfileButton(true, true, false);
            Texture2D heroPic = UserSettings.Instance.GetHeroPicForCurrentUser();
            // The hero picture is only replaced when one is returned.
            if (heroPic)
            {
                UserSettings.Instance.heroTexture.mainTexture = heroPic;
            }
            multiHeroPanel.SetActive(false);
            doYouHaveAccountPanel.SetActive(false);
            loadingPanel.SetActive(false);
            successLabel.text = LanguageManager.Instance.GetTextValue("PopupSyncUsernameIsNow").Replace("<arg>", SocialManager.Instance.m_sUsername);
            successPanel.SetActive(true);
            SocialManager.Instance.syncInProgress = false;
            LoginManager.Instance.HideLoadingIndicator();
        }

        public void ShowError()
        {
            // Once success is showing, a late error is ignored; otherwise every work panel is
            // hidden and the error panel is shown.
            if (successPanel.activeSelf)
            {
                return;
            }

            loadingPanel.SetActive(false);
            doYouHaveAccountPanel.SetActive(false);
            nameTakenPanel.SetActive(false);
            loginToUserPanel.SetActive(false);
            multiHeroPanel.SetActive(false);
            errorPanel.SetActive(true);
        }
    }
}
