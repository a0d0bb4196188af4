/*
 * Runs the login side of the app: it reads deep-link query strings into pending login state,
 * builds and tears down the login screen and the classroom "group login" grid of students, and
 * moves the app from the login screen into the editor or home screen once a user is in.
 * ShowLoginScreen sets inLoginProcess and loginScreenShowRequested and lays out the panels through
 * ConfigureLoginScreen; the HideLoginScreen coroutine later reads and clears both flags, along
 * with openParentPINAfterLogin, which ProcessUriData may set while a login is in progress. In
 * group login, ShowGroupLoginScreen fills the grid (directly or through the class popup's
 * handler), each row's button calls OnStudentSelected, and OnSubmitStudentPassword repeats that
 * call when a password has to be entered. Many UI fields are parallel arrays indexed by
 * visibleIdx, so only the layout currently shown is read or changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine;
using Custom.PriorityEventService;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;

namespace CyneRa.Legacy

{
    public partial class LoginManager : MonoBehaviour, IAndroidDeepLinking, IMessageReplyHandler
    {
        /// <summary>
        /// Looks for each key on its own, so one link can set a design, a challenge, a parent
        /// token, a region flag and credentials together; an empty result from GetURISubstring
        /// counts as the key being absent. Returns true when a login query with at least one
        /// non-empty part is found, otherwise returns bAutoLogIn unchanged.
        /// </summary>
        bool ProcessUriData(string uriData, bool bAutoLogIn)
        {
            var activeDesignID = GetURISubstring(uriData, "design_uid=");
            if (activeDesignID != "")
            {
                // Only the first 36 characters are kept, which is the length of a hyphenated GUID
                // string; for example, a 37-character value ending in "/" is cut to its first 36
                // characters. Values shorter than 36 are ignored, so designToLoadAfterLogin keeps
                // whatever value it had before.
                if (activeDesignID.Length > 36)
                {
                    designToLoadAfterLogin = activeDesignID.Substring(0, 36);
                }
                else if (activeDesignID.Length == 36)
                {
                    designToLoadAfterLogin = activeDesignID;
                }
            }

            var challengeIdString = GetURISubstring(uriData, "challenge_id=");
            if (challengeIdString != "")
            {
                // Slashes are removed so "12/" parses as 12; if parsing fails, TryParse sets
                // challengeToLoadAfterLogin to 0 rather than keeping its old value.
                challengeIdString = challengeIdString.Replace("/", "");
                Int32.TryParse(challengeIdString, out challengeToLoadAfterLogin);
            }

            var parentToken = GetURISubstring(uriData, "parent_token=");
            if (parentToken != "")
            {
                UserSettings.Instance.parentToken = parentToken.Replace("/", "");

                // While a login is running, the PIN screen is deferred until HideLoginScreen,
                // which checks openParentPINAfterLogin after the user is in; otherwise it opens
                // straight away.
                if (inLoginProcess)
                {
                    openParentPINAfterLogin = true;
                }
                else
                {
                    UserSettings.Instance.OnDeepLinkToParentPIN();
                }
            }

            var uaemoe = GetURISubstring(uriData, "uaemoe=");
            if (uaemoe != "")
            {
                // Only the first character counts: "1..." stores 1 and anything else stores 0.
                // ConfigureLoginScreen reads this flag later to choose the public UAE login panel.
                var isInUAE = uaemoe[0] == '1';
                PlayerPrefs.SetInt("IsInUAE", isInUAE ? 1 : 0);
            }

            // The slash form is tried first, and the form without a slash is tried only when the
            // first gives nothing.
            var credentials = GetURISubstring(uriData, "login/?");
            if (credentials == "")
            {
                credentials = GetURISubstring(uriData, "login?"); //need to check both for null/empty cases
            }

            if (credentials != "")
            {
                // A signed-in named user is logged out first, so the link's credentials do not mix
                // with the current session.
                if (SocialManager.Instance.m_bIsLoggedIn && !string.IsNullOrEmpty(SocialManager.Instance.m_sUsername))
                {
                    LogOut();
                }

                usernameInputText = "";
                existingUsernameInputStep1[visibleIdx].value = "";

			
                // RemoveEmptyEntries drops the empty pieces produced by "&&" or a trailing "&";
                // for example, "a=1&&b=2&" gives two parts.
                var credentialsList = credentials.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                if (credentialsList.Length > 0)
                {
                    // This branch is taken only when some part begins with client_session_token=.
                    // Splitting a part on its own key leaves the value in s[0]; a bare
                    // "client_session_token=" gives an empty array, so the field keeps its
                    // previous value.
                    var sessionTokenList = credentialsList.Where(s => s.StartsWith("client_session_token="));
                    if (sessionTokenList != null && sessionTokenList.Count() > 0)
                    {
                        var s = sessionTokenList.FirstOrDefault().Split(new string[] { "client_session_token=" }, StringSplitOptions.RemoveEmptyEntries);

                        if (s.Length > 0)
                            SocialManager.Instance.m_sClientSessionToken = s[0];

                        // StartsWith requires the key at the very start of the part, so
                        // "client_session_token=..." does not match "session_token=" here.
                        s = credentialsList.Where(s => s.StartsWith("session_token=")).FirstOrDefault().Split(new string[] { "session_token=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (s.Length > 0)
                            SocialManager.Instance.m_sSessionToken = s[0];

                        s = credentialsList.Where(s => s.StartsWith("user_id=")).FirstOrDefault().Split(new string[] { "user_id=" }, StringSplitOptions.RemoveEmptyEntries);
                        // The user id is stored only when its value is not empty; for example,
                        // "user_id=42" sets m_nUserID to 42.
                        if (s.Length > 0 && s[0].Length > 0)
                            SocialManager.Instance.m_nUserID = int.Parse(s[0]);

                        // The OAuth identity, username and password are cleared, so the tokens
                        // from the link are the only credentials left in SocialManager.
                        SocialManager.Instance.oAuthService = string.Empty;
                        SocialManager.Instance.oAuthUIDRef = string.Empty;
                        SocialManager.Instance.m_sUsername = string.Empty;
                        SocialManager.Instance.m_sPassword = string.Empty;
                    }
                    else
                    {
                        // Contains("id=") matches any part holding that text, including user_id=
                        // or design_uid=. When it matches, username and password are cleared but
                        // no tokens are set.
                        sessionTokenList = credentialsList.Where(s => s.Contains("id="));
                        if (sessionTokenList != null && sessionTokenList.Count() > 0)
                        {
                            SocialManager.Instance.m_sUsername = "";
                            SocialManager.Instance.m_sPassword = "";
                        }
                    }

                    // True as soon as the login query has any part, even when neither branch above
                    // matched.
                    return true;
                }
            }

            return bAutoLogIn;
        }
	
        /// <summary>
        /// Can be called repeatedly: the indicator is removed only if present, and the field is
        /// reset to null so ShowLoadingIndicator creates a fresh one next time. The gallery's
        /// full-screen indicator is hidden as well when a gallery item exists.
        /// </summary>
        public void HideLoadingIndicator()
        {
            if (loadingIndicator)
            {
                loadingIndicator.DeleteMe();
                loadingIndicator = null;
            }

            if (SelectedGalleryItem.Instance != null)
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
        }

        /// <summary>
        /// The tick sprite shows the outcome of the product-key check. On failure, the fail object
        /// grows from zero to full size over 0.75 s with easeOutBack; iTween.Stop first clears any
        /// tween still running on that object so two tweens do not compete.
        /// </summary>
        public void HideLicenceInputLoadingIndicator(bool hasSucceeded)
        {
            if (licenceInputLoadingIndicator)
            {
                licenceInputLoadingIndicator.DeleteMe();
                licenceInputLoadingIndicator = null;
            }

            iconLicenceTick[visibleIdx].spriteName = hasSucceeded ? "MAK_LicenseTick" : "MAK_LicenseCross";
            iconLicenceTick[visibleIdx].enabled = true;

            if (!hasSucceeded)
            {
                productKeyFailObject[visibleIdx].transform.localScale = Vector3.zero;
                productKeyFailObject[visibleIdx].SetActive(true);
                iTween.Stop(productKeyFailObject[visibleIdx]);
                iTween.ScaleTo(productKeyFailObject[visibleIdx], iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBack"));
            }
        }

        /// <summary>
        /// At most one indicator exists at a time. Its size keeps a 768-unit height and scales the
        /// width to the screen's aspect ratio using integer division; for example, a 1920x1080
        /// screen gives 1920*768/1080 = 1365, so the size is (1365, 768, 1). Panel depth 11 sets
        /// its NGUI draw order.
        /// </summary>
        public void ShowLoadingIndicator()
        {
            if (loadingIndicator == null)
            {
                loadingIndicator = PopupManager.CreateLoadingIndicator(loadingIndicatorParent, true).GetComponent<LoadingIndicator>();
                loadingIndicator.GetComponent<UIPanel>().depth = 11;
                loadingIndicator.SetSize(new Vector3(Screen.width * 768 / Screen.height, 768, 1)); // scale to fit the screen
            }
        }

        /// <summary>
        /// The info popup reports back to this object. Afterwards, the create-student popup's
        /// colliders are switched off so its buttons take no input while the info popup is open.
        /// </summary>
        public void ShowInfoPopup(string sTitle, string sMessage)
        {
            PopupManager.Instance.ShowInfoPopup(sTitle, sMessage, SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOk"), gameObject, "");

            // disable the no student now & create student buttons
            if (popupCreateStudent)
                popupCreateStudent.GetComponent<PopupCreateAccount>().EnableDisableColliders(false);
        }

        /// <summary>
        /// Shows the cube and plays its colour tween forward from the start state.
        /// </summary>
        private void ShowLoadingCube(GameObject cube)
        {
            cube.SetActive(true);
            cube.GetComponent<TweenColor>().PlayForward();
        }

        /// <summary>
        /// Swaps login step 1 for the mass-login screen and hides the speech bubble, back button
        /// and top bar. With more than one class, the popup lists a localised "all classes" entry
        /// first and then each class name; the grid is left empty here and filled by
        /// OnClassesPopupSelectionChanged when the popup's onChange runs. With a single class, its
        /// name is shown as a label and every student is loaded. classNamesList must contain at
        /// least one entry.
        /// </summary>
        public void ShowGroupLoginScreen()
        {
            SocialManager.Instance.m_bGroupLoginChosen = false;
            massLoginScreen.SetActive(true);
            loginStep1.SetActive(false);
            MaskedMakers.Instance.leftSpeechBubble.SetActive(false);
            backButton.SetActive(false);
            HomeMenu.Instance.topBar.SetActive(false);
            HideSlowLoginWarning();
            HideLoadingIndicator();

            numStudentsLabel.text = SocialManager.Instance.studentDetailsList.Count.ToString();

            ClearStudentsGrid();
            if (classNamesList.Count > 1)
            {
                classNameLabel.gameObject.SetActive(false);
                classesPopup.gameObject.SetActive(true);
                classesPopup.items.Clear();

                // The handler is added only while onChange holds a single delegate. After the
                // first add the count becomes 2, so later calls to this method do not stack
                // duplicate handlers.
                if (classesPopup.onChange.Count == 1)
                {
                    EventDelegate ed = new EventDelegate(this, "OnClassesPopupSelectionChanged");

                    EventDelegate.Add(classesPopup.onChange, ed);
                }

                string firstOption = SmartLocalization.LanguageManager.Instance.GetTextValue("LoginStepGroupAllClasses");
                classesPopup.items.Add(firstOption);
                classesPopup.items.AddRange(classNamesList);
                classesPopup.value = firstOption;
            }
            else
            {
                classNameLabel.text = classNamesList[0];
                classNameLabel.gameObject.SetActive(true);
                classesPopup.gameObject.SetActive(false);
                LoadGrid(SocialManager.Instance.studentDetailsList);
            }

            studentsGrid.Reposition();
        }

        /// <summary>
        /// Linear search comparing userId with each student's userUID parsed as an int; only the
        /// first match is updated, then the loop stops.
        /// </summary>
        public void SetStudentInfoPictureUrl(int userId, string pictureUrl)
        {
            foreach (StudentDetails student in SocialManager.Instance.studentDetailsList)
            {
                if (userId == int.Parse(student.userUID))
                {
                    student.pictureUrl = pictureUrl;
                    break;
                }
            }

        }

        /// <summary>
        /// The first popup item is the "all classes" entry and loads every student. Any other
        /// choice keeps only the students whose className equals it; for example, with classes A
        /// and B, choosing B shows only B's students, and the count label shows their number. The
        /// empty-items guard covers calls made while ShowGroupLoginScreen has cleared the list and
        /// not yet refilled it.
        /// </summary>
        public void OnClassesPopupSelectionChanged()
        {
            if (classesPopup.items.Count == 0)
                return;

            string selectedClass = classesPopup.value;

            ClearStudentsGrid();

            if (classesPopup.value == classesPopup.items[0])
            {
                numStudentsLabel.text = SocialManager.Instance.studentDetailsList.Count.ToString();
                LoadGrid(SocialManager.Instance.studentDetailsList);
            }
            else
            {
                List<StudentDetails> studentsInThisClass = SocialManager.Instance.studentDetailsList.Where(s => s.className == selectedClass).ToList();
                numStudentsLabel.text = studentsInThisClass.Count().ToString();
                LoadGrid(studentsInThisClass);
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the children are still present for the
        /// rest of the current frame.
        /// </summary>
        public void ClearStudentsGrid()
        {
            foreach (Transform child in studentsGrid.GetChildList())
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// The new row's name starts with "0", and the prefix is removed from every other row, so
        /// only the newest row carries it; for example, an existing "0amy" becomes "amy" and the
        /// new row is "0ben". The count label shows the full student list, not a filtered class.
        /// </summary>
        public void AddStudentToGrid(StudentDetails student)
        {
            GameObject studentGo = Instantiate(studentDetailsPrefab) as GameObject;
            studentGo.transform.parent = studentsGrid.transform;
            studentGo.transform.localPosition = Vector3.zero;
            studentGo.transform.localScale = Vector3.one;
            studentGo.name = "0" + student.userName;
            foreach (Transform trans in studentsGrid.GetChildList())
            {
                if (trans.gameObject != studentGo && trans.name.StartsWith("0"))
                {
                    trans.name = trans.name.Substring(1);
                }
            }

            // Each row's button calls OnStudentSelected with that row's name label; the label's
            // text is the username sent to the login.
            UIButton btn = studentGo.GetComponentInChildren<UIButton>();
            UILabel nameLabel = studentGo.transform.Find("LabelName").GetComponent<UILabel>();

            EventDelegate ed = new EventDelegate(this, "OnStudentSelected");
            ed.parameters[0].value = nameLabel;
            EventDelegate.Add(btn.onClick, ed);

            studentGo.GetComponent<StudentDetails>().SetDetails(student);

            studentsGrid.enabled = true;
            studentsGrid.Reposition();
            numStudentsLabel.text = SocialManager.Instance.studentDetailsList.Count().ToString();

        }

        /// <summary>
        /// Builds rows in the same way as AddStudentToGrid but without the "0" prefix, then
        /// repositions the grid and resets the scroll view on the grid's parent, which must have a
        /// UIScrollView.
        /// </summary>
        private void LoadGrid(List<StudentDetails> selectedStudents)
        {
            foreach (StudentDetails student in selectedStudents)
            {
                GameObject studentGo = Instantiate(studentDetailsPrefab) as GameObject;
                studentGo.transform.parent = studentsGrid.transform;
                studentGo.transform.localPosition = Vector3.zero;
                studentGo.transform.localScale = Vector3.one;
                studentGo.name = student.userName;

                UIButton btn = studentGo.GetComponentInChildren<UIButton>();
                UILabel nameLabel = studentGo.transform.Find("LabelName").GetComponent<UILabel>();

                EventDelegate ed = new EventDelegate(this, "OnStudentSelected");
                ed.parameters[0].value = nameLabel;
                EventDelegate.Add(btn.onClick, ed);

                studentGo.GetComponent<StudentDetails>().SetDetails(student);
            }

            studentsGrid.enabled = true;
            studentsGrid.Reposition();
            studentsGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
        }

        public void OnCreateStudentUserButtonPressed()
        {
            popupCreateStudent = PopupManager.CreatePopup(createStudentPopupPrefab);
        }

        /// <summary>
        /// The typed password is stored as its MD5 hash from GetMd5Hash. The login is then repeated
        /// for the last selected student with userEnteredPassword true, so the group password does
        /// not overwrite the typed one.
        /// </summary>
        public void OnSubmitStudentPassword(GameObject go = null)
        {
            PopupUserPassword popupPassword = popupPasswordAsk.GetComponent<PopupUserPassword>();
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(popupPassword.newPasswordInput.value);
            OnStudentSelected(selectedStudentName, true);
        }

        /// <summary>
        /// The label is kept so OnSubmitStudentPassword can retry the same student. Unless a
        /// password was typed, the group password is used, and the login is sent under the group
        /// username, with this object receiving the reply.
        /// </summary>
        public void OnStudentSelected(UILabel usernameLabel, bool userEnteredPassword = false)
        {
            selectedStudentName = usernameLabel;
            SocialManager.Instance.m_bGroupLoginChosen = true;
            if (userEnteredPassword == false)
            {
                SocialManager.Instance.m_sPassword = SocialManager.Instance.m_sGroupPassword;
            }
            SocialManager.Instance.LoginUser(usernameLabel.text, this.gameObject, SocialManager.Instance.m_sGroupUsername, "", "", true);
            ShowLoadingIndicator();
        }

        /// <summary>
        /// Stops the login-timeout count, and closes the current popup only when it is one of the
        /// two connection warnings; any other popup is left open.
        /// </summary>
        private void HideSlowLoginWarning()
        {
            HandleSocialEvents.Instance.countingForLoginTimeout = false;

            if (PopupManager.Instance.currentPopupData == "SlowConnectionOnLogin" || PopupManager.Instance.currentPopupData == "ConnectionErrorInfoDuringLogin")
            {
                PopupManager.Instance.currentPopupData = "";
                if (PopupManager.Instance.CurrentPopup != null)
                {
                    PopupManager.Instance.CurrentPopup.gameObject.SetActive(false);
                    Destroy(PopupManager.Instance.CurrentPopup.gameObject);
                }
            }
        }

        /// <summary>
        /// Coroutine run once a user is in. It loads the editor scene if needed, waits for the logo
        /// fade, hides the login UI, and, when the login screen had been shown, restores the view
        /// that was behind it. It then sets up the profile button, onboarding and the first home
        /// tab, and finally shows in-app notifications.
        /// </summary>
        public IEnumerator HideLoginScreen(bool showMakersIntro = false, bool newUser = false)
        {
            if (MakerAssets.showTimeStamps)
                Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - LoginRegistrationManager->HideLoginScreen beginning");

            hasLoggedInThisSession = true;

            // A missing ShapeManager means the editor scene has not been loaded yet, so the rest
            // waits until LoadEditorScene has finished.
            if (ShapeManager.Instance == null)
            {
                yield return MakerAssets.Instance.StartCoroutine(LoadEditorScene());
            }

            HideSlowLoginWarning();

            yield return new WaitForSeconds(0.2f);

            autoLoginLabel.gameObject.SetActive(false);
            CloseLanguageIcon();

            if (makersLogoTweener != null)
            {
                makersLogoTweener.enabled = true;
            }

            if (mainPanelTweener != null)
            {
                mainPanelTweener.enabled = true;
            }

            if (ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.poweredBySprite)
            {
                ReferenceManagerSplash.Instance.poweredBySprite.SetActive(true);
            }

            // Waits one frame at a time until the logo tween has stopped and its material alpha
            // has reached 0, so the login UI is not removed while the logo is still fading.
            if (!SocialManager.Instance.isImageMaker)
            {
                while (makersLogoTweener != null && (makersLogoTweener.enabled || makersLogoTweener.gameObject.GetComponent<Renderer>().sharedMaterial.color.a > 0))
                {
                    yield return null;
                }
            }

            debugLabel.SetActive(false);

            // The student grid is cleared only when the mass-login screen was visible.
            if (massLoginScreen.activeSelf)
            {
                ClearStudentsGrid();
            }
            massLoginScreen.SetActive(false);
            HideLoadingIndicator();
            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);


            // The image-maker build goes straight to the editor: the logo tween is finished at
            // once with a duration of 0, the home cameras are turned off and the editor cameras
            // on.
            if (SocialManager.Instance.isImageMaker)
            {
                if (makersLogoTweener != null)
                {
                    makersLogoTweener.duration = 0;
                    makersLogoTweener.enabled = true;
                }

                EventManager.EnableHomeScreenCameras(false, false, false);
                EventManager.EnableEditorCameras(true);
                ShapeManager.Instance.isEditorEnabled = true;
            }

            // Runs only after ShowLoginScreen set the flag, and clears it so later calls skip this
            // block. In the editor, the 3D shapes panel is shown again for Normal and Shaper
            // designs and an open gallery item is hidden.
            if (loginScreenShowRequested)
            {
                loginScreenShowRequested = false;

                if (ShapeManager.Instance.isEditorEnabled)
                {
                    if (!SocialManager.Instance.isImageMaker)
                    {
                        DesignInfo d = ShapeManager.Instance.GetDesign();

                        if (d != null)
                        {
                            if (d.designType == EnuDesignType.Normal || d.designType == EnuDesignType.Shaper)
                            {
                                if (ShapeManager.Instance.scrollViewShapes3DPanel)
                                {
                                    ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(true);
                                }
                            }
                        }

                        if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                        {
                            DesignManager.Instance.selectedGalleryItemRoot.SetActive(false);
                        }
                    }

                    EventManager.EnableEditorCameras(true);
                }
                else if (SocialManager.Instance.isImageMaker)
                {
                }
                else
                {
                    // On the home screen, when no gallery item is open, currentModule is reset to
                    // NoModule; otherwise the home cameras come back on for the open item.
                    if (SelectedGalleryItem.Instance == null || !DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                        DesignManager.Instance.currentModule = EnuDesignType.NoModule;
                    else
                    {
                        EventManager.EnableHomeScreenCameras(true, false, false);
                        if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                        {
                            DesignManager.Instance.selectedGalleryItemRoot.SetActive(true);
                        }
                    }
                }

                // Low-memory devices free assets that were only used by the login screen.
                if (PerfManager.Instance.IsLowMemoryDevice())
                {
                    Resources.UnloadUnusedAssets();
                }

                HideLoadingIndicator();
                ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(false);

                if (ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.poweredBySprite)
                {
                    ReferenceManagerSplash.Instance.poweredBySprite.SetActive(true);
                }

                showSharePanelAfterLoggingIn = false;
                loginStep3a.SetActive(false);
                // Clearing inLoginProcess ends the window in which ProcessUriData defers the
                // parent PIN screen.
                inLoginProcess = false;

                if (!SocialManager.Instance.isImageMaker)
                {
                    Application.runInBackground = false;
                }
            }

            // creatingUser is passed negated as the first argument, so a user created during this
            // login is reported differently from an existing one.
            UserSettings.Instance.UpdateProfileButton(creatingUser == false, true, false);

            if (!SocialManager.Instance.isImageMaker)
            {
                bool forNewlyCreatedUser = newUser;

                // The hero is reset for existing users when their owned designs are still awaited.
                if (!forNewlyCreatedUser && HandleSocialEvents.Instance.isWaitingForOwnedDesigns)
                {
                    HeroEditor.Instance.ResetHero(false, false);
                }

                Onboarding.Instance.userHasBeenToWorld = false;
                // Only new users with onboarding switched on start at the NewUserIntro phase.
                if (newUser && Onboarding.Instance.onboardingActive)
                {
                    Onboarding.Instance.phase = Onboarding.Phase.NewUserIntro;
                    Onboarding.Instance.StartPhase();
                }

                TODOList.Instance.LoadOnboardingTasksForUser(false);

                // When online, the points bars are shown and either the PIN screen deferred from a
                // deep link or the challenge tab opens. When offline, the points bars are hidden
                // and the challenge tab opens.
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    UserSettings.Instance.pointsFill.gameObject.SetActive(true);
                    UserSettings.Instance.incomingPointsFill.gameObject.SetActive(true);
                    HomeMenu.Instance.topBar.SetActive(true);

                    if (openParentPINAfterLogin)
                    {
                        UserSettings.Instance.OnDeepLinkToParentPIN();
                    }
                    else
                    {
                        HomeMenu.Instance.challengeTab.OnClick();
                    }
                }
                else
                {
                    UserSettings.Instance.pointsFill.gameObject.SetActive(false);
                    UserSettings.Instance.incomingPointsFill.gameObject.SetActive(false);
                    HomeMenu.Instance.topBar.SetActive(true);
                    HomeMenu.Instance.challengeTab.OnClick();
                }
            }

            NotificationsManager.Instance.ShowInAppNotifications();
        }

        /// <summary>
        /// Waits for the end of the frame, then loads the scene additively: asynchronously, polled
        /// each frame, when HasProLicense is true, and synchronously otherwise.
        /// </summary>
        [Obsolete("Replaced with MakersSceneManager and event trigger")]
        public IEnumerator LoadScene(string sceneName)
        {
            yield return new WaitForEndOfFrame();

            if (Application.HasProLicense()) //	Checks for pro, does the screen terminate or transition gracefully? async ...Screen.
            {
                AsyncOperation ao = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive); //only pro version supports async loading so seek
                while (ao.isDone == false)
                {
                    yield return null;
                }
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            }
        }


        /// <summary>
        /// Waits for the start scene's reference manager, asks for Maker3DEditor to be opened
        /// additively through the "ME_TryOpenScene" event, and then waits until the editor's
        /// reference manager exists and has started.
        /// </summary>
        private IEnumerator LoadEditorScene()
        {
            while (ReferenceManagerStart.Instance == null)
            {
                yield return null;
            }

            CustomEventData eventData = new CustomEventData(new CyneRa.Common.SceneChangeConfig("Maker3DEditor", UnityEngine.SceneManagement.LoadSceneMode.Additive));
            CyneRa.Utilities.ME_EventService.TriggerEvent("ME_TryOpenScene", eventData);
            while (ReferenceManagerEditor.Instance == null || !ReferenceManagerEditor.Instance.hasStarted)
            {
                yield return null;
            }

            // The World is made inactive when the editor shapes camera is off.
            if (!ReferenceManagerSplash.Instance.editorShapesCamera.enabled && Singleton<World>.Instance != null)
            {
                Singleton<World>.Instance.isActive = false;
            }

            if (loadDesignCaller != null)
            {
                // The editor gets three more frames before a pending design load is retried; the
                // caller is then cleared so the retry happens only once.
                yield return null;

                yield return null;

                yield return null;
                DesignManager.Instance.RetryLoadingDesign(loadDesignCaller);
                loadDesignCaller = null;
            }
        }


        /// <summary>
        /// Marks a login as in progress, turns auto-login off in PlayerPrefs, and blanks
        /// LastMeshInfoUpdateForCurrentUser. loginScreenShowRequested tells HideLoginScreen to
        /// restore the view behind the login screen afterwards. A first run logs an event; any
        /// other run logs the "login" screen.
        /// </summary>
        public void ShowLoginScreen(bool firstRun = false)
        {
            if (autoLoginLabel.gameObject.activeSelf)
            {
                autoLoginLabel.gameObject.SetActive(false);
            }

            inLoginProcess = true;
            moreOptionsUAEPressed = false;

            PlayerPrefs.SetInt("AutoLogin", 0);
            PlayerPrefs.SetString("LastMeshInfoUpdateForCurrentUser", ""); //force bbox to be updated next time

            HomeMenu.Instance.topBar.SetActive(false);

            PasswordResetDone();

            if (!SocialManager.Instance.isImageMaker)
            {
                Application.runInBackground = false;
            }

            loginScreenShowRequested = true;
            ConfigureLoginScreen();

            if (firstRun)
            {
                AnalyticsManager.Instance.LogEvent("User:FirstRunOnDevice", -1);
            }
            else
            {
                AnalyticsManager.Instance.LogScreen("login");
            }
        }

        /// <summary>
        /// In the UAE and UAEStaging regions, the standard login buttons are hidden and the UAE
        /// buttons shown. The spawned "uaemoe" and "uaeese" buttons are moved under the active
        /// container and stacked from its first child's position: under loginButtonsUAE[0] each one
        /// adds 64 units of y (first, first+64, first+128), and under the public anchor each one
        /// subtracts 62.
        /// </summary>
        public void ConfigureLoginButtons()
        {
            bool uaeRegion = (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging);

            foreach (GameObject btn in loginButtons)
            {
                btn.SetActive(!uaeRegion);
            }

            if (uaeRegion && !loginUAEPublic.activeSelf)
            {
                SetUpMoreOptionsButtons();

                int i = 0;
                Vector3 offset = new Vector3(0f, 64f, 0f);
                Vector3 firstButtonPosition = loginButtonsUAE[0].transform.GetChild(0).localPosition;
                foreach (var item in moreOAuthServicesSpawnedButtons)
                {
                    if (item.Key == "uaemoe" || item.Key == "uaeese")
                    {
                        item.Value.transform.SetParent(loginButtonsUAE[0].transform);
                        item.Value.transform.localPosition = firstButtonPosition + (offset * i);
                        i++;
                    }
                }
            }
            else if (loginUAEPublic.activeSelf)
            {
                SetUpMoreOptionsButtons();

                int i = 0;
                Vector3 offset = new Vector3(0f, 62f, 0f);
                Vector3 firstButtonPosition = uaePublicSSOButtonAnchor.transform.GetChild(0).localPosition;
                foreach (var item in moreOAuthServicesSpawnedButtons)
                {
                    if (item.Key == "uaemoe" || item.Key == "uaeese")
                    {
                        item.Value.transform.SetParent(uaePublicSSOButtonAnchor.transform);
                        item.Value.transform.localPosition = firstButtonPosition - (offset * i);
                        i++;
                    }
                }
            }

            foreach (GameObject btn in loginButtonsUAE)
            {
                btn.SetActive(uaeRegion);
            }

            // In UAE regions, the forgot-password label and every object in hideForUAE are hidden,
            // and the online overlay follows the connection state.
            if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
            {
                //hack to remove forgot password label and options in the long term we handle this by asking a forgot password callback in the configuration
                forgotPasswordLabel[visibleIdx].gameObject.SetActive(false);
                foreach (GameObject request in hideForUAE)
                {
                    request.SetActive(false);
                }
                SetOnlineOverlayState(SocialManager.Instance.m_bIsConnectedToInternet);
            }
        }

        /// <summary>
        /// The overlay shows when active is true, and the username and password inputs are then
        /// disabled. When the overlay goes from hidden to shown, the typed username is cleared and
        /// the selected UI object is dropped.
        /// </summary>
        public void SetOnlineOverlayState(bool active)
        {
            if (onlineOverlayForUAE.activeSelf == false && active == true)
            {
                //if we are trying to reset the screen and we were offline before then clear the old error -> will be overwritten with new error state
                existingUsernameInputStep1[visibleIdx].value = "";
                usernameInputText = "";
                UICamera.selectedObject = null;
            }

            onlineOverlayForUAE.SetActive(active);
            existingUsernameInputStep1[visibleIdx].enabled = !active;
            passwordStep1Input[visibleIdx].enabled = !active;
        }

        /// <summary>
        /// Resets the login UI: the step panels and errors are closed, step 1 is shown, and one
        /// entry panel is opened. UAE regions get the user-login panel with UAE buttons; a device
        /// flagged IsInUAE by a deep link, while more options has not been pressed, gets the public
        /// UAE panel; every other case gets the login-or-new panel.
        /// </summary>
        public void ConfigureLoginScreen()
        {
            if (makersLogoTweener != null)
            {
                makersLogoTweener.enabled = true;
            }

            if (step1Msg != null)
            {
                //if we are trying to reset the screen and we were offline before then clear the old error.. new error state will be applied after the username check
                existingUsernameInputStep1[visibleIdx].value = string.Empty;
                step1Msg.SetActive(true);
                creatingUser = false;
            }

            if (ChallengeManager.Instance != null && ChallengeManager.Instance.rootObject != null)
            {
                ChallengeManager.Instance.rootObject.SetActive(false);
            }

            ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.loginScreenCamera.enabled = true;
            ReferenceManagerSplash.Instance.loginScreenCamera.GetComponent<UICamera>().enabled = true;

            // The login camera is turned on, then the editor cameras or the home cameras are
            // turned off, whichever scene is loaded.
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                if (!SocialManager.Instance.isImageMaker)
                {
                    if (ShapeManager.Instance.scrollViewShapes3DPanel)
                    {
                        ShapeManager.Instance.scrollViewShapes3DPanel.SetActive(false);
                    }
                }

                EventManager.EnableEditorCameras(false);
            }
            else if (ReferenceManagerStart.Instance != null)
            {
                EventManager.EnableHomeScreenCameras(false, false, false);
            }

            UserSettings.Instance.HideMasterPanel(false, false);

            userButtonLabel.text = "";
            UserSettings.Instance.UpdateProfileButton(false, false, false);

            // Every offline overlay follows the connectivity state; in UAE regions the visible one
            // is set again further down.
            foreach (GameObject g in offlineOverlays)
            {
                g.SetActive(!SocialManager.IsConnectedToInternet);
            }

            // The auto-login checkboxes are ticked again every time the screen is configured.
            foreach (UIToggle entry in autoLoginCheckboxes)
            {
                entry.startsActive = true;
                entry.value = true;
            }

            backButton.SetActive(false);
            createNewUserPanel.SetActive(false);
            passwordStep1Input[visibleIdx].value = "";
            loginStep1_5.SetActive(false);
            loginStep1_5_1.SetActive(false);
            loginStep3a.SetActive(false);
            moreInfoPanel.SetActive(false);
            enterKeyPanel.SetActive(false);
            tellMeMorePanel.SetActive(false);
            userTypePanel.SetActive(false);
            loginUserPanel.SetActive(false);
            teacherPasswordPanel[visibleIdx].SetActive(false);
            HideErrors();
            usernamePanel.SetActive(false);
            welcomeUserPanel.SetActive(false);
            loginStep1.SetActive(true);
            moreOptionsPanel.SetActive(false);

            if (SocialManager.Instance.activeRegion == EnuRegion.UAE || SocialManager.Instance.activeRegion == EnuRegion.UAEStaging)
            {
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                loginOrNewPanel.SetActive(false);
                offlineOverlays[visibleIdx].SetActive(!SocialManager.Instance.m_bIsConnectedToInternet);
                OpenPanel(loginUserPanel);
                ConfigureLoginButtons();
                backButton.SetActive(false);
                loginBackButton.SetActive(false);
            }
            else if (PlayerPrefs.GetInt("IsInUAE", 0) == 1 && !moreOptionsUAEPressed)
            {
                OpenPanel(loginUAEPublic);
                ConfigureLoginButtons();
                ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);
                loginOrNewPanel.SetActive(false);
                loginUserPanel.SetActive(true);
                loginDesktopSection.SetActive(false);
                backButton.SetActive(false);
                loginBackButton.SetActive(false);
            }
            else
            {
                OpenPanel(loginOrNewPanel);
            }

            // The home 3D camera is moved to the anchor for the visible layout, with an
            // orthographic size of 130 on small screens and 200 otherwise.
            Transform[] anchors = ReferenceManagerSplash.Instance.home3DSceneTransformLoginOrNew;
        
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.position = anchors[visibleIdx].position;
            ReferenceManagerSplash.Instance.home3DSceneCamera.transform.rotation = anchors[visibleIdx].rotation;
            ReferenceManagerSplash.Instance.home3DSceneCamera.orthographicSize = PerfManager.Instance.isSmallScreen ? 130 : 200; 

            int sceneLayers = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
            // OR-ing in the Hero layer keeps the mask the same when this method runs again.
            ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = sceneLayers | (1 << LayerMask.NameToLayer("Hero"));

            // The hero is shown only outside the UAE regions, and only when the device is not
            // flagged IsInUAE or more options has been pressed.
            if ( SocialManager.Instance.activeRegion != EnuRegion.UAE && SocialManager.Instance.activeRegion != EnuRegion.UAEStaging )
{
                // showing hero in UAE causes issues since hes not unlocked typically, just hide. Also hide when the device is marked as in UAE
                if (PlayerPrefs.GetInt("IsInUAE", 0) != 1 || moreOptionsUAEPressed)
                {
                    ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
                }                
            }

            HideLoadingIndicator();
        }
    }
}
