using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J46: the login screen, as the Player opens it (persistent scene, splash, login scene), against the app server stand-in.</summary>
    public class LoginTests : IDisposable
    {
        readonly AppServer.Server _server = LegacyScenes.Serve();

        public void Dispose()
        {
            LegacyScenes.Stop(_server);
            LegacyScenes.Cleanup();
        }

        static void Boot()
        {
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
        }

        /// <summary>A fresh start, on to the login screen once the server answers.</summary>
        static void BootToLoginScreen()
        {
            EngineLoop.Reset();
            Boot();
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet, 3000));
            EngineLoop.Frames(30);
        }

        [Fact]
        public void TheSavedUserIsRestoredAndItsLoginFormSentOnceTheServerAnswers()
        {
            string hash = AppServer.Server.Md5("secret-pw");
            // The reset gives a fresh data folder: the saved user goes into the new one.
            EngineLoop.Reset();
            // A name no earlier run has left as a local (offline) user.
            string name = "maker" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PlayerPrefs.SetString("Username", name);
            PlayerPrefs.SetString("PasswordHash", hash);
            PlayerPrefs.SetInt("AutoLogin", 1);
            Boot();

            Assert.True(EngineLoop.RunUntil(() => _server.Calls("LoginUser").Any(), 3000));
            var form = _server.Calls("LoginUser").First().Form;
            Assert.Equal(name, form["username"]);
            Assert.Equal(SocialManager.Instance.GetMd5Hash(form["token"] + hash), form["password"]);
            Assert.Equal(name, LoginManager.Instance.usernameInputText);
            Assert.EndsWith("/gateway.php", _server.Calls("LoginUser").First().Path);
        }

        [Fact]
        public void ADeviceTheServerPlacesInTheUAEGetsItsPublicLoginWhoseMoreOptionsShowTheLoginsOwn()
        {
            _server.Store.uaeAddresses.Add("127.0.0.1");
            BootToLoginScreen();
            var login = LoginManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => login.loginUAEPublic.activeInHierarchy, 600));
            // The public login alone, with the UAE's sign-in services the server names (their sign-in refused here).
            Assert.False(login.loginDesktopSection.activeSelf || login.existingUsernameInputStep1[0].gameObject.activeInHierarchy);
            string Services(Transform t) => string.Join(",", t.GetComponentsInChildren<CyneRa.Common.Util.OAuthButtonTemplate>().Select(b => b.displayText.text));
            Assert.Equal("Belvolin,Veltano", Services(login.loginUAEPublic.transform));
            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            Player.Commands.Run("click " + root + "LoginUAEPublic/MoreOptionsButton");
            Assert.True(!login.loginUAEPublic.activeSelf && login.existingUsernameInputStep1[0].gameObject.activeInHierarchy);
            // The login panel's own more options list them too.
            Player.Commands.Run("click " + root + "LoginUserPanel/DesktopSection/MoreOptionsButton");
            EngineLoop.Frames(1);
            Assert.Equal("Belvolin,Veltano", Services(login.moreOptionsPanel.transform));
            Player.Commands.Run("click " + root + "LoginUserPanel/DesktopSection/MoreOptionsPanel/CloseButton");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput ada");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput ada-pw");
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && SocialManager.Instance.m_nUserID == 501, 600));
        }

        [Fact]
        public void TheUAEInstallOnlineTakesNoTypedNameButOffersItsSignInServices()
        {
            // The UAE install (its config) on a device the server places in the UAE: online, its name field is off.
            _server.Store.uaeAddresses.Add("127.0.0.1");
            EngineLoop.Reset();
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "config.txt"), "region: UAE\n");
            Boot();
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance?.loginButtonsUAE[0].GetComponentsInChildren<CyneRa.Common.Util.OAuthButtonTemplate>().Length == 2, 3000));
            const string panel = LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/";
            LegacyScenes.Line("type " + panel + "UsernameInput ada");
            Assert.Equal("", LoginManager.Instance.existingUsernameInputStep1[0].value);
            LegacyScenes.ForgetUAEEndpoint();
            LegacyScenes.Line("click " + panel + "LoginButtonsUAE/OAuthButton(Clone)");
            Assert.Equal("uaemoe", LegacyScenes.WaitForCall(_server, "GetOAuth2AuthorizationEndpoint").Form["oauth_service"]);
            // Its create button starts a new account.
            LegacyScenes.Line("click " + panel + "CreateNewButtonOnLogin");
            Assert.True(LoginManager.Instance.letsCreatePanel.activeInHierarchy);
        }

        [Fact]
        public void OfflineTheUAEInstallsForgottenPasswordAsksForTheTeachersPin()
        {
            // The UAE install with its teacher's PIN, offline: a forgotten password opens the teacher's password panel.
            EngineLoop.Reset();
            LocalServer.Address = null;
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "config.txt"), "region: UAE\nteacherpin: 4321\n");
            Boot();
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null, 3000));
            EngineLoop.Frames(30);
            var login = LoginManager.Instance;
            const string panel = LegacyScenes.LoginUI + "TeacherPasswordPanel/";
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/ForgotPasswordButton");
            Assert.True(login.teacherPasswordPanel[0].activeInHierarchy);
            Assert.Equal("Ask your teacher to type the teacher password.", login.teacherPasswordLabel[0].text);
            LegacyScenes.Line("click " + panel + "CloseButton");
            Assert.False(login.teacherPasswordPanel[0].activeSelf);
            // A wrong PIN turns the border red and keeps the panel; the right one writes the device's users to the file chosen.
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/ForgotPasswordButton");
            LegacyScenes.Line("type " + panel + "PasswordInput 1234");
            LegacyScenes.Line("click " + panel + "SubmitButton");
            Assert.True(login.teacherPasswordPanel[0].activeSelf);
            Assert.Equal(new Color(0.9372549f, 0.21568628f, 0.25882354f), login.teacherPasswordBorder[0].color);
            string file = System.IO.Path.Combine(Application.persistentDataPath, "users");
            LegacyScenes.Line("type " + panel + "PasswordInput 4321");
            LegacyScenes.Line("file " + file);
            LegacyScenes.Line("click " + panel + "SubmitButton");
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(file + ".txt") && !login.teacherPasswordPanel[0].activeSelf, 300));
        }

        [Fact]
        public void TheServersLoginReplyLogsTheUserInAndFillsTheirProfile()
        {
            LegacyScenes.LoginOnline("ada", "ada-pw");

            var social = SocialManager.Instance;
            Assert.True(SocialManager.IsLoggedIn);
            Assert.Equal(501, social.m_nUserID);
            Assert.Equal(_server.Store.Account("ada").session, social.m_sSessionToken);
            Assert.Equal("ada@school.example.org", social.m_sEmail);
            Assert.Equal(501, PlayerPrefs.GetInt("UserID"));
            Assert.Equal("ada", UserSettings.Instance.profileUsernameLabel.text);
            Assert.Equal("3", UserSettings.Instance.profileSettingsLevelNumLabel.text);
            Assert.Equal("Builder", UserSettings.Instance.profileSettingsLevelNameLabel.text);
            Assert.True(social.worldAvailableForUser);
            Assert.Contains("ada", LoginManager.Instance.usernameListStep1[LoginManager.Instance.visibleIdx].items);
            // The home screen asks for the user's own designs once logged in.
            Assert.NotEmpty(_server.Calls("GetOwnedDesigns"));
        }

        [Fact]
        public void TheLoginScreensButtonsSendTheTypedNameAndPasswordAndTheServerLogsTheStoredUserIn()
        {
            BootToLoginScreen();

            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            Assert.True(LoginManager.Instance.loginUserPanel.activeSelf);
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput alan");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput alan-pw");

            var form = LegacyScenes.WaitForCall(_server, "LoginUser").Form;
            Assert.Equal("alan", form["username"]);
            Assert.Equal(SocialManager.Instance.GetMd5Hash(form["token"] + SocialManager.Instance.GetMd5Hash("alan-pw")), form["password"]);
            Assert.True(EngineLoop.RunUntil(() => HandleSocialEvents.Instance.isLoggedIn, 600));
            Assert.Equal(502, SocialManager.Instance.m_nUserID);
            Assert.Equal("I build towers", UserSettings.Instance.descriptionInput.value);
        }
        /// <summary>The settings page's log-out button (the me tab, then settings).</summary>
        static void LogOut()
        {
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/LogoutButton");
        }

        [Fact]
        public void LoggingOutTellsTheServerForgetsTheSavedPasswordAndShowsTheLoginScreen()
        {
            LegacyScenes.LoginOnline();

            LogOut();

            LegacyScenes.WaitForCall(_server, "LogoutUser");
            // The server ends the session.
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("ada").session == null, 300));
            Assert.False(SocialManager.IsLoggedIn);
            Assert.Equal("", PlayerPrefs.GetString("PasswordHash"));
            Assert.Equal(0, PlayerPrefs.GetInt("AutoLogin"));
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 300));

            // The user logs in again with the login screen's lines and out again, in the same run.
            EngineLoop.Frames(30);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/UsernameInput ada");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/PasswordInput ada-pw");
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && SocialManager.Instance.m_nUserID == 501 && HomeMenu.Instance.meTab.gameObject.activeInHierarchy, 900));
            EngineLoop.Frames(30);
            LogOut();
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("LogoutUser").Count() == 2 && _server.Store.Account("ada").session == null, 300));
            Assert.True(EngineLoop.RunUntil(() => !SocialManager.IsLoggedIn && ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 300));
        }

        [Fact]
        public void WithNoServerATypedNewNameLogsInOfflineAndTheEditorOpens()
        {
            // Nothing answers on this machine: the connection test finds the app offline.
            LegacyScenes.BootOffline();
            EngineLoop.Frames(30);
            Assert.False(SocialManager.IsConnectedToInternet);

            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput offlinemaker");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput secret-pw");

            // The new local user gets the next offline id; the login screen gives way to the editor scene.
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted
                                                 && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 600));
            Assert.True(SocialManager.IsLoggedIn);
            Assert.Equal(-1, SocialManager.Instance.m_nUserID);
            Assert.Equal("offlinemaker", UserSettings.Instance.profileUsernameLabel.text);
            Assert.Equal("offlinemaker", PlayerPrefs.GetString("Username"));
            Assert.Equal(SocialManager.Instance.GetMd5Hash("secret-pw"), PlayerPrefs.GetString("PasswordHash"));
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void AClassLoginListsItsStudentsAndThePickedOneIsLoggedIn()
        {
            // The class account's login lists its students (ada and alan); a student logs in with the class's password.
            BootToLoginScreen();

            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            // The class screen's student count and class name are not on the login screen, nor any part of the login manager's other
            // panels (none but the message the login screen's set-up shows).
            Assert.False(LoginManager.Instance.numStudentsLabel.isVisible || LoginManager.Instance.classNameLabel.isVisible);
            string[] BareParts() => GameObject.Find("Cameras/LoginScreenCamera").GetComponentsInChildren<Transform>().Select(t => t.name.TrimEnd('0', '1', '2'))
                .Where(name => name != "step1Msg" && typeof(LoginManager).GetField(name) != null).ToArray();
            Assert.Empty(BareParts());
            // Escape on each login screen goes back nowhere and throws nothing.
            var thrown = new System.Collections.Generic.List<string>();
            Application.LogCallback collect = (condition, trace, type) => { if (type == LogType.Exception) thrown.Add(condition); };
            Application.logMessageReceived += collect;
            void Escape(GameObject screen) { Player.Commands.Run("key Escape"); EngineLoop.Frames(2); Assert.True(screen.activeInHierarchy); }
            Escape(LoginManager.Instance.loginOrNewPanel);
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            Escape(LoginManager.Instance.loginUserPanel);
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput class7b");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput class-pw");
            var grid = LoginManager.Instance.studentsGrid;
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance.massLoginScreen.activeSelf && grid.transform.childCount == 2, 600));
            Escape(LoginManager.Instance.massLoginScreen);
            Application.logMessageReceived -= collect;
            Assert.Empty(thrown);
            Assert.False(HandleSocialEvents.Instance.isLoggedIn);
            Assert.Equal("2", LoginManager.Instance.numStudentsLabel.text);
            Assert.True(LoginManager.Instance.classNameLabel.isVisible);
            // The students screen alone: the login panel it came from is hidden.
            Assert.False(LoginManager.Instance.loginUserPanel.activeInHierarchy);
            Assert.Empty(BareParts());

            // The class makes a new student from its screen's button: no name is refused, a taken one is told so, a free one
            // joins the class and its grid.
            const string create = "ReferenceManagerSplash/popupHighRoot/PopupCreateStudent/";
            const string mass = "Cameras/LoginScreenCamera/MassLoginScreen/";
            Player.Commands.Run("click " + mass + "CreateStudentButton");
            EngineLoop.Frame();
            Player.Commands.Run("click " + create + "SubmitButton");
            Assert.Empty(_server.Calls("CreateAccountWithUsername"));
            Player.Commands.Run("type " + create + "UsernameInput alan");
            Assert.True(EngineLoop.RunUntil(() => Player.Commands.FindPath(create + "UsernameTaken") != null, 600));
            Player.Commands.Run("type " + create + "UsernameInput ben");
            Assert.True(EngineLoop.RunUntil(() => grid.transform.childCount == 3 && Player.Commands.FindPath(create.TrimEnd('/')) == null, 600));
            Assert.Contains(_server.Store.Account("ben").id, ((AppServer.Class)_server.Store.Account("class7b")).students);
            Assert.False(HandleSocialEvents.Instance.isLoggedIn);

            // Its log-out goes back to the login options; the class logs in again.
            Player.Commands.Run("click " + mass + "LogoutButton");
            Assert.True(LoginManager.Instance.loginOrNewPanel.activeInHierarchy && !LoginManager.Instance.massLoginScreen.activeSelf);
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput class7b");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput class-pw");
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance.massLoginScreen.activeSelf && grid.transform.childCount == 3, 600));

            Player.Commands.Run("click " + mass + "StudentsScrollView/StudentsGrid/ada/Button");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("LoginUser").Count() == 3, 600));
            var form = _server.Calls("LoginUser").Last().Form;
            Assert.Equal("ada", form["username"]);
            Assert.Equal("class7b", form["groupUsername"]);
            Assert.True(EngineLoop.RunUntil(() => HandleSocialEvents.Instance.isLoggedIn && SocialManager.Instance.m_nUserID == 501, 600));
            // She enters the app: the students screen gives way to the top bar.
            Assert.True(EngineLoop.RunUntil(() => HomeMenu.Instance.topBar.activeInHierarchy && !LoginManager.Instance.massLoginScreen.activeSelf, 600));
        }

        [Fact]
        public void AnUnknownNameOrAWrongPasswordKeepsTheUserLoggedOut()
        {
            BootToLoginScreen();

            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            // A name the server doesn't know: the popup says there is no such user.
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput nobody");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput wrong-pw");
            var popups = ReferenceManagerSplash.Instance.popupHighRoot;
            Assert.True(EngineLoop.RunUntil(() => popups.Find("PopupInfo") != null, 600));
            Assert.Equal("There is no user with that name.", popups.Find("PopupInfo").GetComponent<SimplePopup>().messageLabel.text);
            // What it shows to press is its button and its body, no bare parts of the popup's other layouts (bottom buttons, inputs, cards).
            Assert.Equal("buttonCenter Body", string.Join(" ", popups.Find("PopupInfo").GetComponentsInChildren<Collider>().Select(c => c.name)));

            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput ada");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput wrong-pw");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("LoginUser").Count() == 2, 600));
            EngineLoop.Frames(60);

            // The server's "Password incorrect" shows the login panel's wrong-password mark.
            Assert.True(LoginManager.Instance.loginPasswordError.activeSelf);
            Assert.Equal("That password is wrong.", LoginManager.Instance.loginPasswordError.GetComponent<UILabel>().text);
            Assert.False(SocialManager.IsLoggedIn);
            Assert.False(HandleSocialEvents.Instance.isLoggedIn);
            Assert.Equal(0, SocialManager.Instance.m_nUserID);
            Assert.Empty(_server.Calls("GetOwnedDesigns"));
        }

        [Fact]
        public void AForgottenPasswordsResetLinkIsMailedToTheAccountsEmail()
        {
            BootToLoginScreen();
            const string panel = LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/";
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
            Assert.Equal("Forgot your password?", LoginManager.Instance.forgotPasswordLabel[0].text);
            var popups = ReferenceManagerSplash.Instance.popupHighRoot;
            // With no name typed the user is asked for it; a name no account has is told so; ada's link goes to her e-mail.
            foreach (var (name, message) in new[] { ("", "Type your user name first, and we can send you a link to reset your password."),
                                                    ("nobody", "There is no user with that name."), ("ada", "We have e-mailed you a link to reset your password.") })
            {
                LegacyScenes.Line("type " + panel + "UsernameInput " + name);
                LegacyScenes.Line("click " + panel + "ForgotPasswordButton");
                Assert.True(EngineLoop.RunUntil(() => popups.Find("PopupInfo")?.GetComponent<SimplePopup>().messageLabel.text == message, 600));
                LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupInfo/buttonCenter");
                Assert.True(EngineLoop.RunUntil(() => popups.Find("PopupInfo") == null, 60));
            }
            Assert.Equal(2, _server.Calls("SendForgetPasswordLink").Count());
            var mail = Assert.Single(_server.Store.mails);
            Assert.Equal(("ada@school.example.org", "ada"), (mail["to"], mail["username"]));
            Assert.False(LoginManager.Instance.forgotPasswordLoadingIndicator[0].activeSelf);
        }

        /// <summary>Chooses a language with the login screen's language selector: its flag button, then that language's button.</summary>
        static void ChooseLanguage(string code)
        {
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LanguageSelector/FlagButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LanguageSelector/LanguageGrid/" + code);
        }

        /// <summary>The tooltip's text for a key (a localised text of the app's own, formatted for the language).</summary>
        static string Tooltip(string key)
        {
            Custom.Tool.TooltipManager.ShowToolTipStatic(key);
            return ((TMPro.TextMeshProUGUI)Player.SceneBuilder.Get(Custom.Tool.TooltipManager.Instance, "_tooltipText")).text;
        }

        // The teacher's PIN the school set for this device on its dashboard (its hash) comes once the app's connection comes back, and is kept on the device.
        [Fact]
        public void TheTeachersPinSetForTheDeviceComesWhenTheConnectionComesBack()
        {
            string pin = AppServer.Server.Md5("4321").ToUpper();
            lock (_server.Store) _server.Store.teacherPins[UnityEngine.Networking.UnityWebRequest.EscapeURL(SystemInfo.deviceUniqueIdentifier)] = new[] { pin, "2024-03-01 10:00:00" };
            try
            {
                LegacyScenes.LoginOnline();
                // The connection lost: the next connection test finds it again.
                SocialManager.Instance.m_bIsConnectedToInternet = false;
                Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.teacherPIN == pin, 3000));
                Assert.Equal(pin, PlayerPrefs.GetString("TeacherPin"));
            }
            finally { PlayerPrefs.DeleteKey("TeacherPin"); PlayerPrefs.DeleteKey("TeacherPinSetAt"); }
        }

        // J37: the settings page's language list switches the language; the version line still names no newer version, as the server gave none.
        [Fact]
        public void TheSettingsLanguageListSwitchesTheLanguageAndLeavesTheVersionLinePlain()
        {
            LegacyScenes.LoginOnline("ada", "ada-pw");
            const string master = "Cameras/PopupsCamera/ProfileMasterPanel/";
            LegacyScenes.Line("click Cameras/PopupsCamera/HomeMenu/TopBar/MeTab");
            LegacyScenes.Line("click " + master + "ProfileButtons/ButtonSettings");
            EngineLoop.RunFor(1f);
            Assert.Equal("v1.0.0.0000", UserSettings.Instance.versionLabel.text);

            LegacyScenes.Line("pick " + master + "SettingsSettings/LanguageList Spanish (Española)");
            Assert.Equal("es", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            Assert.Equal("Miembro verificado", UserSettings.Instance.memberStatusLabel.text);
            Assert.Equal("v1.0.0.0000", UserSettings.Instance.versionLabel.text);
            // Her level's title in Spanish, from the server.
            Assert.Equal("es", LegacyScenes.WaitForCall(_server, "GetUserLevelTitle").Form["languageCode"]);
            Assert.True(EngineLoop.RunUntil(() => UserSettings.Instance.profileSettingsLevelNameLabel.text == "Constructor", 300));
            // The profile's back: the home world.
            LegacyScenes.Line("click " + master + "BackButton");
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy && !UserSettings.Instance.profileMasterPanel.activeSelf, 300));
            // Her language is kept, and her next login gives her title in it.
            LegacyScenes.LoginOnline("ada", "ada-pw");
            Assert.Equal("es", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            Assert.Equal("Constructor", UserSettings.Instance.profileSettingsLevelNameLabel.text);
        }

        // J37: the login screen's language selector switches the app's language; the login keeps it.
        [Fact]
        public void ArabicChosenOnTheLoginScreenStaysThroughTheLoginAndEnglishComesBackWhenChosen()
        {
            BootToLoginScreen();
            // One flag button shows, naming the language (the small layout's is in that layout's hidden panel).
            var flag = Assert.Single(UnityEngine.Object.FindObjectsOfType<UIButton>(), b => b.name.StartsWith("FlagButton"));
            Assert.NotEqual("", flag.GetComponentInChildren<UILabel>().text);

            ChooseLanguage("ar-AE");
            // The selector's button names the language in its own letters, right to left.
            Assert.Equal(new string("العربية".Reverse().ToArray()), LoginManager.Instance.languageSelectors[0].languageLabel[0].text);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/UsernameInput ada");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/PasswordInput ada-pw");
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && HomeMenu.Instance.meTab.gameObject.activeInHierarchy, 900));
            // Her profile's language ("en") is none the app offers: the chosen one stays, and the labels are Arabic.
            Assert.Equal("ar-AE", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            Assert.Equal("ربط", UserSettings.Instance.linkOAuthServiceButtonLabel.text);
            Assert.Equal(new string("حدد شكلًا".Reverse().ToArray()), Tooltip("PromptSelectShape"));

            LogOut();
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 300));
            EngineLoop.Frames(30);
            ChooseLanguage("en-GB");
            Assert.Equal("English (UK)", LoginManager.Instance.languageSelectors[0].languageLabel[0].text);
            Assert.Equal("No e-mail", UserSettings.Instance.emailLabel.text);
            Assert.Equal("Select a shape", Tooltip("PromptSelectShape"));
        }
    }
}
