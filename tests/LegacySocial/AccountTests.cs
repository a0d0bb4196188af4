using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J50: the account screens of a user logged in to the app server stand-in (settings and profile, deleting the
    /// account, reporting abuse), and creating an account from the login screen and syncing a local user to an account.</summary>
    public class AccountTests : IDisposable
    {
        AppServer.Server _server = LegacyScenes.Serve();

        public void Dispose()
        {
            LegacyScenes.Stop(_server);
            LegacyScenes.Cleanup();
        }

        [Fact]
        public void TheProfilesDescriptionAndWhoMayCommentAreSentToTheServer()
        {
            LegacyScenes.LoginOnline();
            var settings = UserSettings.Instance;
            // The login reply filled the profile.
            Assert.Equal("I make rockets", settings.descriptionInput.value);
            // Her points within her level (level 3: 400 to 600 points), on the profile page, which is not open yet.
            Assert.Equal("50/200", settings.profileSettingsPointsLabel.text);
            Assert.False(settings.profileSettingsPointsLabel.isVisible);

            // The me tab's profile page: the description typed there is saved by its done button, the page still shown.
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonProfile");
            LegacyScenes.Line("type " + LegacyScenes.Profile + "ProfileSettings/DescriptionInput I make robots");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileSettings/DoneButton");
            var profile = LegacyScenes.WaitForCall(_server, "SetUserInfo").Form;
            Assert.True(settings.profileSettings.activeInHierarchy && settings.buttonProfile.isSelected);
            Assert.Equal("Done", Player.Commands.FindPath(LegacyScenes.Profile + "ProfileSettings/DoneButton/Label").GetComponent<UILabel>().text);
            Assert.Equal("I make robots", profile["Description"]);
            Assert.Equal("3", profile["option"]);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("ada").description == "I make robots", 300));
            // Saving again with no change sends nothing.
            settings.SaveProfileSettings();
            EngineLoop.Frames(30);
            Assert.Single(_server.Calls("SetUserInfo"));
            // Emptied, the field reads no description (not the one the login filled in).
            LegacyScenes.Line("type " + LegacyScenes.Profile + "ProfileSettings/DescriptionInput");
            Assert.Equal("", settings.descriptionInput.label.text);

            // Who may comment, chosen on the settings page: a new device's login shows it, and her design takes no comment of alan's.
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("pick " + LegacyScenes.Profile + "SettingsSettings/WhoCanCommentPopupList Nobody");
            Assert.Equal("Nobody", LegacyScenes.WaitForCall(_server, "UpdateWhoCanComment").Form["who_can_comment"]);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("ada").whoCanComment == "nobody", 300));
            LegacyScenes.LoginOnline();
            Assert.Equal("Nobody", UserSettings.Instance.whoCanCommentPopupList.value);
            // (alan a member, as comments are members' own.)
            _server.Store.Account("alan").memberLevel = 1;
            LegacyScenes.LoginOnline("alan", "alan-pw");
            LegacyScenes.OpenFromGallery("D-2");
            LegacyScenes.Line("type " + LegacyScenes.Selected + "CommentInput Lovely rocket");
            LegacyScenes.WaitForCall(_server, "AddComment");
            EngineLoop.Frames(10);
            Assert.DoesNotContain(_server.Store.comments, c => c.text == "Lovely rocket");
        }

        [Fact]
        public void TheSettingsPagesTogglesListsAndQuestionBoxDoTheirWork()
        {
            LegacyScenes.LoginOnline();
            string page = LegacyScenes.Profile + "SettingsSettings/";
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            // Sound off, tooltips on, imperial measurements, blocker lines on, tips off, the low quality level.
            foreach (var toggle in new[] { "SoundToggle", "TooltipsToggle", "MeasurementSystemToggle", "BlockerGridToggle", "ShowTipButtonsCheckbox", "QualityToggle" })
                LegacyScenes.Line("click " + page + toggle);
            Assert.Equal(0, PlayerPrefs.GetInt("Sound", 1));
            Assert.Equal(1, PlayerPrefs.GetInt("Tooltips", 0));
            Assert.Equal(1, PlayerPrefs.GetInt("imperialMeasurements", 0));
            Assert.Equal(1, PlayerPrefs.GetInt("ShowBlockerLines", 0));
            Assert.Equal(0, PlayerPrefs.GetInt("ShowTips_501", 1));
            Assert.Equal(3, PlayerPrefs.GetInt("QualityLevel", 0));
            // An empty question is not sent; a question is, and shows in the box.
            LegacyScenes.Line("type " + page + "QuestionSettings/QuestionInput");
            LegacyScenes.Line("click " + page + "QuestionSettings/AskButton");
            LegacyScenes.Line("type " + page + "QuestionSettings/QuestionInput How do I print?");
            LegacyScenes.Line("click " + page + "QuestionSettings/AskButton");
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("EmailUserQuestion").Any(c => c["question"] == "How do I print?"), 300));
            Assert.DoesNotContain(_server.Calls("EmailUserQuestion"), c => c["question"] == "");
            Assert.Equal("How do I print?", UserSettings.Instance.askAQuestionGridTransform.GetComponentInChildren<ChatBubble>().msgLabel.text);
            // The sign-in service to link, chosen from its list, is refused (no such service here): the button stays.
            LegacyScenes.Line("pick " + page + "LinkOAuthServicePanel/LinkOAuthServicePopupList Google");
            Assert.Equal("Google", UserSettings.Instance.linkOAuthService.text);
            Assert.True(UserSettings.Instance.linkOAuthServiceButton.isEnabled);
            LegacyScenes.Line("click " + page + "LinkOAuthServicePanel/LinkOAuthServiceButton");
            EngineLoop.Frames(60);
            Assert.Equal("none", SocialManager.Instance.userLinkedOAuthService);
            // Closed, the page takes her e-mail, member status and the delete button with it.
            LegacyScenes.Line("click " + LegacyScenes.Profile + "BackButton");
            Assert.False(UserSettings.Instance.emailLabel.isVisible || UserSettings.Instance.memberStatusLabel.isVisible || UserSettings.Instance.deleteAccountButton.activeInHierarchy);
        }

        [Fact]
        public void TheMembersEmailIsChangedFromTheMembersOnlyPopup()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/MemberJoinButton");
            const string popup = LegacyScenes.Popups + "PopupMembersOnly/";
            // Her e-mail; clearing it asks first, and back returns.
            Assert.Equal("ada@school.example.org", Player.Commands.FindPath(popup + "EditPanel/Message").GetComponent<UILabel>().text);
            LegacyScenes.Line("click " + popup + "EditPanel/ClearEmailButton");
            LegacyScenes.Line("click " + popup + "WarningRevokePanel/BackButton");
            // A new e-mail: one that is no address is refused, then one is sent and kept.
            LegacyScenes.Line("click " + popup + "EditPanel/NextButton");
            LegacyScenes.Line("type " + popup + "EnterEmailPanel/EmailInput nope");
            LegacyScenes.Line("click " + popup + "EnterEmailPanel/NextButton");
            Assert.Empty(_server.Calls("SendMemberEmail"));
            LegacyScenes.Line("type " + popup + "EnterEmailPanel/EmailInput ada@makers.org");
            LegacyScenes.Line("click " + popup + "EnterEmailPanel/NextButton");
            Assert.Equal("ada@makers.org", LegacyScenes.WaitForCall(_server, "SendMemberEmail").Form["Email"]);
            Assert.True(EngineLoop.RunUntil(() => Player.Commands.FindPath(popup + "SentPanel") != null, 300));
            Assert.Equal("ada@makers.org", _server.Store.Account("ada").email);
        }

        [Fact]
        public void AnEmailWhoseTopLevelDomainHasFiveOrMoreLettersIsTakenByTheMembersOnlyPopup()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/MemberJoinButton");
            const string popup = LegacyScenes.Popups + "PopupMembersOnly/";
            LegacyScenes.Line("click " + popup + "EditPanel/NextButton");
            LegacyScenes.Line("type " + popup + "EnterEmailPanel/EmailInput ada@makers.academy");
            LegacyScenes.Line("click " + popup + "EnterEmailPanel/NextButton");
            Assert.Equal("ada@makers.academy", LegacyScenes.WaitForCall(_server, "SendMemberEmail").Form["Email"]);
        }

        [Fact]
        public void AClassCodeAddedFromTheSettingsJoinsTheClass()
        {
            LegacyScenes.LoginOnline("hedy", "hedy-pw");
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/AddClassCodeButton");
            const string checkpoint = "StartRoot/challenge_manager/Checkpoint/";
            var challenges = ChallengeManager.Instance;
            Assert.True(challenges.checkpointClassCode.activeInHierarchy);
            // No code sends nothing; a code no class has is refused.
            LegacyScenes.Line("click " + checkpoint + "ClassCodePanel/SubmitButton");
            Assert.Empty(_server.Calls("VerifyClassCode"));
            LegacyScenes.Line("type " + checkpoint + "ClassCodePanel/ClassCodeInput NOPE");
            Assert.True(EngineLoop.RunUntil(() => challenges.checkpointClassCodeSubHeaderLabel[0].text == LanguageManagerText("CheckpointEnterCodeSubHeaderError"), 300));
            // The class's login card shown to the camera from the QR button: she joins the class and gives her name and grade
            // (none refused first).
            var picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "qr-card-" + Guid.NewGuid().ToString("N") + ".png");
            // A picture with no code: the scan's spinner, whose back returns to the code with the camera off.
            System.IO.File.WriteAllBytes(picture, new Texture2D(200, 200).EncodeToPNG());
            LegacyScenes.Line("file " + picture);
            LegacyScenes.Line("click " + checkpoint + "ClassCodePanel/QRButton");
            Assert.True(EngineLoop.RunUntil(() => challenges.checkpointClassCodeLoadingPanel[0].activeInHierarchy, 300));
            LegacyScenes.Line("click " + checkpoint + "LoadingPanel/BackButton");
            Assert.True(challenges.checkpointClassCode.activeInHierarchy && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf);
            System.IO.File.WriteAllBytes(picture, Tests.LegacyOther.QRCodeTests.QrPicture("class7b-login-card", 200).EncodeToPNG());
            LegacyScenes.Line("file " + picture);
            LegacyScenes.Line("click " + checkpoint + "ClassCodePanel/QRButton");
            Assert.Equal("class7b-login-card", LegacyScenes.WaitForCall(_server, "AddQrCodeAtCheckpoint").Form["qrString"]);
            Assert.True(EngineLoop.RunUntil(() => challenges.checkpointRealNamePanel.activeInHierarchy, 300));
            System.IO.File.Delete(picture);
            Assert.Contains(503, _server.Store.classes.Single().students);
            LegacyScenes.Line("click " + checkpoint + "RealNamePanel/SubmitButton");
            Assert.Empty(_server.Calls("SubmitRealNameAndGrade"));
            LegacyScenes.Line("type " + checkpoint + "RealNamePanel/RealNameInput Hedy L");
            LegacyScenes.Line("pick " + checkpoint + "RealNamePanel/GradeList Year 7");
            LegacyScenes.Line("click " + checkpoint + "RealNamePanel/SubmitButton");
            Assert.True(EngineLoop.RunUntil(() => !challenges.checkpointRoot.activeSelf, 300));
            // The scanner's view (the login camera) closed with the scan.
            Assert.False(ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf);
            Assert.Equal(("Hedy L", "Year 7"), (_server.Store.Account("hedy").realName, _server.Store.Account("hedy").grade));
            Assert.True(UserSettings.Instance.IsSchoolUser);
            Assert.Equal("7B", UserSettings.Instance.classNameLabel.text);
        }

        static string LanguageManagerText(string key) => SmartLocalization.LanguageManager.Instance.GetTextValue(key);

        [Fact]
        public void AParentChangesWhatTheAccountMayDoBehindTheParentPIN()
        {
            LegacyScenes.LoginOnline("hedy", "hedy-pw");
            var settings = UserSettings.Instance;
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonParent");
            Assert.True(settings.parentPINPanel.activeInHierarchy);
            // A wrong PIN is refused; hedy's parent's PIN opens the parent's toggles.
            foreach (var digits in new[] { "1357", "2468" })
            {
                for (int i = 0; i < 4; i++) LegacyScenes.Line("type " + LegacyScenes.Profile + "ParentPINPanel/PIN" + (i + 1) + " " + digits[i]);
                LegacyScenes.Line("click " + LegacyScenes.Profile + "ParentPINPanel/SubmitButton");
                Assert.True(EngineLoop.RunUntil(() => _server.Calls("SendParentPIN").Any(c => c["ParentPIN"] == digits), 300));
                Assert.True(EngineLoop.RunUntil(() => settings.parentPINInvalid.activeSelf == (digits == "1357") && settings.parentSettingsPanel.activeSelf == (digits == "2468"), 300));
            }
            Assert.True(settings.parentCommentsToggle.value);
            // No comments: kept by the server, and the app bans them.
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ParentSettingsPanel/ParentCommentsToggle");
            Assert.Equal("0", LegacyScenes.WaitForCall(_server, "SetParentPermissions").Form["AllowComments"]);
            Assert.True(EngineLoop.RunUntil(() => !_server.Store.Account("hedy").allowComments, 300));
            Assert.True(SocialManager.Instance.banComments);
        }

        [Fact]
        public void ARefusedProfileChangeShowsTheServersMessageInAnInfoPopup()
        {
            LegacyScenes.LoginOnline();
            // The account is gone from the server (deleted elsewhere): the server refuses the change.
            lock (_server.Store) _server.Store.users.RemoveAll(u => u.name == "ada");
            UserSettings.Instance.descriptionInput.value = "I make robots";
            UserSettings.Instance.SaveProfileSettings();
            LegacyScenes.WaitForCall(_server, "SetUserInfo");

            var root = ReferenceManagerSplash.Instance.popupHighRoot;
            Assert.True(EngineLoop.RunUntil(() => root.Find("PopupInfo") != null, 300));
            var popup = root.Find("PopupInfo").GetComponent<SimplePopup>();
            Assert.Equal("User cannot be found", popup.messageLabel.text);
            // Its button closes it.
            popup.buttonCenter.OnClick();
            EngineLoop.Frames(60);
            Assert.True(popup == null || !popup.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheCreditsPageIsDownloadedFromThisMachineAndCached()
        {
            // The settings fetch the credits picture from the asset root, which is reached on this machine.
            LegacyScenes.LoginOnline();
            string cached = System.IO.Path.Combine(Application.persistentDataPath, LegacyCreditsPageHandler.CreditPagePathName);
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(cached), 300));
            Assert.Equal(_server.Store.files["assets/world/credits.png"], System.IO.File.ReadAllBytes(cached));
            // The me tab's credits button, named, shows them.
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            Assert.Equal("Credits", UserSettings.Instance.buttonCredits.GetComponentInChildren<UILabel>().text);
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonCredits");
            Assert.Equal("Credits", GameObject.Find(LegacyScenes.Popups + "PopupInfo/titleLabel").GetComponent<UILabel>().text);
        }

        [Fact]
        public void DeletingTheAccountSendsThePasswordAndLogsOutOnceTheServerAgrees()
        {
            LegacyScenes.LoginOnline();
            var settings = UserSettings.Instance;

            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/DeleteAccountButton");
            var popup = settings.popupDeleteAccount;
            const string delete = LegacyScenes.Popups + "PopupDeleteAccount/";
            LegacyScenes.Line("click " + delete + "NextButton");
            LegacyScenes.Line("type " + delete + "PasswordInput wrong-pw");
            Assert.Equal("********", popup.passwordInput.label.text);
            // Its show button shows it as typed.
            LegacyScenes.Line("click " + delete + "ShowHidePasswordButton");
            Assert.Equal("wrong-pw", popup.passwordInput.label.text);
            LegacyScenes.Line("click " + delete + "OkButton");
            Assert.Equal("wrong-pw", LegacyScenes.WaitForCall(_server, "DeleteAccount").Form["inputPassword"]);
            Assert.True(EngineLoop.RunUntil(() => popup.passwordIncorrect.activeSelf, 300));
            Assert.Equal("That password is wrong.", popup.passwordIncorrect.GetComponent<UILabel>().text);
            Assert.True(SocialManager.IsLoggedIn);

            LegacyScenes.Line("type " + delete + "PasswordInput ada-pw");
            LegacyScenes.Line("click " + delete + "OkButton");
            Assert.True(EngineLoop.RunUntil(() => popup.donePanel.activeSelf, 300));
            Assert.Null(_server.Store.Account("ada"));
            // The success screen stays a few seconds, then the local data goes and the user is logged out.
            Assert.True(EngineLoop.RunUntil(() => !SocialManager.IsLoggedIn, 600));
        }

        /// <summary>The settings' change-password button opens its popup: a new password shorter than four letters is not sent, one
        /// long enough is the account's from then on, and the popup closes.</summary>
        [Fact]
        public void ThePasswordIsChangedFromTheSettingsPopup()
        {
            LegacyScenes.LoginOnline();
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/ChangePasswordRow/AddChangePasswordButton");
            const string popup = LegacyScenes.Popups + "PopupChangePassword/ContentPanel/";
            Assert.False(UserSettings.Instance.popupPassword.errorMsg.activeSelf);
            foreach (var line in new[] { "type " + popup + "CurrentPasswordInput ada-pw", "type " + popup + "NewPasswordInput ab", "click " + popup + "SubmitButton" })
                LegacyScenes.Line(line);
            Assert.Equal("Your password is too short.", UserSettings.Instance.popupPassword.errorMsg.GetComponentInChildren<UILabel>().text);
            // Both passwords are typed hidden.
            Assert.Equal(("******", "**"), (UserSettings.Instance.popupPassword.currentPasswordInput.label.text, UserSettings.Instance.popupPassword.newPasswordInput.label.text));
            // Its show button shows both as typed, and hides them again.
            LegacyScenes.Line("click " + popup + "ShowHidePasswordButton");
            Assert.Equal(("ada-pw", "ab"), (UserSettings.Instance.popupPassword.currentPasswordInput.label.text, UserSettings.Instance.popupPassword.newPasswordInput.label.text));
            LegacyScenes.Line("click " + popup + "ShowHidePasswordButton");
            Assert.Empty(_server.Calls("ChangePassword"));
            foreach (var line in new[] { "type " + popup + "NewPasswordInput ada-new", "click " + popup + "SubmitButton" })
                LegacyScenes.Line(line);
            Assert.True(EngineLoop.RunUntil(() => _server.Store.Account("ada").password == "ada-new", 300));
            Assert.True(EngineLoop.RunUntil(() => UserSettings.Instance.popupPassword == null, 300));
            // On a password the device made (a new account's) the button opens the add popup, which asks for no current password.
            PlayerPrefs.SetString("DefaultHumanPassword", "ada-new");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/ChangePasswordRow/AddChangePasswordButton");
            Assert.Equal(("PopupAddPassword", false), (UserSettings.Instance.popupPassword.name, UserSettings.Instance.popupPassword.currentPasswordInput.gameObject.activeInHierarchy));
            // Its current password's label hidden with its field, its border the new password's.
            Assert.False(UserSettings.Instance.popupPassword.currentPasswordLabel.gameObject.activeInHierarchy);
            Assert.Same(UserSettings.Instance.popupPassword.newPasswordInput.transform, UserSettings.Instance.popupPassword.passwordUIInputBorder.transform.parent);
        }

        /// <summary>The settings' password and delete popups exist only once their buttons are pressed (none from the login on, nor the
        /// password fields the settings take from the password popup), and another maker's profile popup has the block button of its menu alone.</summary>
        [Fact]
        public void TheSettingsPopupsAreMadeOnlyWhenTheirButtonsArePressed()
        {
            LegacyScenes.LoginOnline();
            var settings = UserSettings.Instance;
            Assert.Null(settings.popupPassword);
            Assert.True(settings.currentPasswordInput == null && settings.newPasswordInput == null);
            Assert.Null(settings.popupDeleteAccount);
            Assert.Null(PopupManager.Instance.userPopup.transform.Find("blockedButton"));
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/DeleteAccountButton");
            Assert.Equal("PopupDeleteAccount", settings.popupDeleteAccount.name);
        }

        // J5: with no server, the settings' save-log button tells where the device's log file is, which holds the device's
        // details and the session's log.
        [Fact]
        public void WithNoServerTheSaveLogButtonShowsTheDeviceLogFile()
        {
            LegacyScenes.BootOffline();
            EngineLoop.Frames(30);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/UsernameInput offlinemaker");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/PasswordInput secret-pw");
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted, 600));
            EngineLoop.Frames(30);

            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/SaveLogButton");
            var message = Player.Commands.FindPath(LegacyScenes.Popups + "PopupInfo/messageLabel").GetComponent<UILabel>().text;
            var path = System.Text.RegularExpressions.Regex.Match(message, @"^Save log file success\. \((.+)\)$").Groups[1].Value;
            Assert.StartsWith(Application.persistentDataPath, path);
            EngineLoop.Frames(120);
            using var reader = new System.IO.StreamReader(new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite));
            var log = reader.ReadToEnd();
            Assert.Contains("[Basic Info]: deviceModel", log);
            Assert.Contains("save log file success", log);
        }

        // J5 online: the save-log button's feedback popup sends the user's note with the session's log (the player's Player.log),
        // which the server keeps.
        [Fact]
        public void OnlineTheSaveLogButtonSendsTheNoteWithTheSessionsLog()
        {
            LegacyScenes.LoginOnline();
            Debug.Log("a line of this session");
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/SaveLogButton");
            // Its title and message, in the user's language.
            Assert.Equal(("Send the log file", "Tell us what happened. Your note is sent with the app's log file."),
                         (PopupManager.Instance.currentTextPopup.titleLabel.text, PopupManager.Instance.currentTextPopup.messageLabel.text));
            LegacyScenes.Line("type " + LegacyScenes.Popups + "FeedbackPopup/PopupRoot/TextInput The planet button did nothing");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "FeedbackPopup/PopupRoot/SendButton");

            var sent = LegacyScenes.WaitForCall(_server, "EmailUserQuestion").Form;
            Assert.Equal("The planet button did nothing", sent["question"]);
            Assert.Contains("a line of this session", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(sent["output_log"])));
            Assert.True(EngineLoop.RunUntil(() => _server.Store.questions.Any(q => q["question"] == "The planet button did nothing"), 300));
        }

        [Fact]
        public void ADesignIsReportedWithTheChosenReasonTheTextAndTheEmail()
        {
            LegacyScenes.LoginOnline();
            // Her own design shows no report, nor the customise button.
            LegacyScenes.OpenFromGallery("D-2");
            Assert.False(SelectedGalleryItem.Instance.reportAbuseButton.gameObject.activeInHierarchy || SelectedGalleryItem.Instance.customiseButtonSmall.activeInHierarchy);
            LegacyScenes.OpenFromGallery("D-1");
            // The send button's menu: the STL's button.
            LegacyScenes.Line("click " + LegacyScenes.Selected + "SendButton");
            Assert.True(SelectedGalleryItem.Instance.sendMEButtonPopout.buttons[0].activeInHierarchy);

            // Another maker's design: its more button's menu holds the report button; "Other": the reporter writes what is wrong, then may leave an e-mail.
            LegacyScenes.Line("click " + LegacyScenes.Selected + "MoreButton");
            // (The like and report buttons are in no group of buttons: no group root of their own shown under them.)
            Assert.All(new[] { SelectedGalleryItem.Instance.likeButton, SelectedGalleryItem.Instance.reportAbuseButton }, b => Assert.Null(((UIButtonSelectable)b).selectableButtonRoot));
            LegacyScenes.Line("click " + LegacyScenes.Selected + "MoreButton/Button (ReportDesign)");
            var report = PopupManager.Instance.currentReportPopup;
            const string popup = LegacyScenes.Popups + "ReportDesignPopup/";
            LegacyScenes.Line("click " + popup + "ReportOptionsScreen/Option3");
            LegacyScenes.Line("click " + popup + "ReportOptionsScreen/ButtonNext");
            Assert.True(report.reportTextInputScreen.gameObject.activeSelf);
            LegacyScenes.Line("type " + popup + "ReportTextInputScreen/TextInput It copies my design");
            LegacyScenes.Line("click " + popup + "ReportTextInputScreen/ButtonNext");
            Assert.True(report.reportEmailInputScreen.gameObject.activeSelf);
            LegacyScenes.Line("type " + popup + "ReportEmailInputScreen/EmailInput parent@home.org");
            LegacyScenes.Line("click " + popup + "ReportEmailInputScreen/ButtonOk");

            var form = LegacyScenes.WaitForCall(_server, "ReportAbuse").Form;
            Assert.Equal(((int)EnuReportPopupType.ReportDesign).ToString(), form["type"]);
            Assert.Equal("D-1", form["AssetUID"]);
            Assert.Equal("It copies my design", form["message"]);
            Assert.Equal("parent@home.org", form["email"]);
            // The server keeps the report.
            Assert.True(EngineLoop.RunUntil(() => _server.Store.reports.Any(r => r["AssetUID"] == "D-1" && r["message"] == "It copies my design"), 300));
            // Its customise button opens it in the editor.
            LegacyScenes.Line("click " + LegacyScenes.Selected + "CustomiseButtonSmall");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.parentUID == "D-1", 900));
            // The gallery's grid, hidden while the design's screen showed, stays hidden under the editor.
            Assert.False(DesignManager.Instance.wrapContent.gameObject.activeInHierarchy);
        }

        [Fact]
        public void AWrongEmailIsRefusedBeforeTheReportIsSent()
        {
            LegacyScenes.LoginOnline();
            var report = PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportDesign, "D-1");
            report.reportOptionsScreen.transform.Find("Option1").GetComponent<UIButton>().OnClick();
            report.reportOptionsScreen.buttonNext.GetComponent<UIButton>().OnClick();
            Assert.True(report.reportEmailInputScreen.gameObject.activeSelf);
            report.reportEmailInputScreen.emailInput.value = "not an email";
            report.reportEmailInputScreen.OnOkButtonClick();

            Assert.True(report.reportEmailInputScreen.emailIncorrectLabel.activeSelf);
            EngineLoop.Frames(30);
            Assert.Empty(_server.Calls("ReportAbuse"));
        }

        [Fact]
        public void ANewAccountMadeOnASchoolsNetworkIsOfferedItsClass()
        {
            // Class 7B's school's devices come from this machine's address.
            _server.Store.classes.Single().network = "127.0.0.1";
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet && ReferenceManagerStart.Instance != null, 3000));
            var login = LoginManager.Instance;
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/CreateNewButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LetsCreatePanel/NextButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && login.EditingTempHero, 600));
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/HeroFinishPanel/FinishButton");
            Assert.True(EngineLoop.RunUntil(() => login.usernamePanel.activeInHierarchy, 600));
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "UsernamePanel/NameInput grace");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "UsernamePanel/NextButton");
            Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.checkpointDoYouUse.activeInHierarchy, 600));
            const string checkpoint = "StartRoot/challenge_manager/Checkpoint/";
            LegacyScenes.Line("click " + checkpoint + "DoYouUsePanel/ChoosePasswordButton");
            LegacyScenes.Line("type " + checkpoint + "PasswordPanel/PasswordInput grace-pw");
            LegacyScenes.Line("type " + checkpoint + "PasswordPanel/PasswordInput2 grace-pw");
            // The show button shows the passwords as typed.
            LegacyScenes.Line("click " + checkpoint + "PasswordPanel/ShowPasswordButton");
            Assert.Equal("grace-pw", ChallengeManager.Instance.checkpointPasswordInput2[0].label.text);
            LegacyScenes.Line("click " + checkpoint + "PasswordPanel/SubmitButton");
            // Her school's class is offered: yes; next with no class chosen sends nothing; 7B is verified by its code.
            Assert.True(EngineLoop.RunUntil(() => login.ipDetectedPanel.activeInHierarchy, 600));
            Assert.Equal("Class 7B", login.ipDetectedClassName[0].text);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "IpDetectedPanel/YesButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "ClassChoicePanel/NextButton");
            Assert.Empty(_server.Calls("VerifyClassCode"));
            LegacyScenes.Line("pick " + LegacyScenes.LoginUI + "ClassChoicePanel/ClassList 7B");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "ClassChoicePanel/NextButton");
            Assert.Equal("MAKE7B", LegacyScenes.WaitForCall(_server, "VerifyClassCode").Form["Code"]);
            // Back from her real name and from the class choice: she leaves the class (its codes cleared); she chooses it again.
            Assert.True(EngineLoop.RunUntil(() => login.realNamePanel.activeInHierarchy, 600));
            var group = _server.Store.classes.Single();
            Assert.Contains(_server.Store.Account("grace").id, group.students);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "RealNamePanel/BackButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "ClassChoicePanel/BackButton");
            LegacyScenes.WaitForCall(_server, "ClearCodes");
            Assert.True(EngineLoop.RunUntil(() => !group.students.Contains(_server.Store.Account("grace").id), 300));
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "IpDetectedPanel/YesButton");
            LegacyScenes.Line("pick " + LegacyScenes.LoginUI + "ClassChoicePanel/ClassList 7B");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "ClassChoicePanel/NextButton");
            // Her real name and grade, then the welcome.
            Assert.True(EngineLoop.RunUntil(() => login.realNamePanel.activeInHierarchy, 600));
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "RealNamePanel/RealNameInput Grace H");
            LegacyScenes.Line("pick " + LegacyScenes.LoginUI + "RealNamePanel/GradeList Year 6");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "RealNamePanel/SubmitButton");
            Assert.True(EngineLoop.RunUntil(() => login.welcomeUserPanel.activeInHierarchy, 600));
            var grace = _server.Store.Account("grace");
            Assert.Contains(grace.id, _server.Store.classes.Single().students);
            Assert.Equal(("Grace H", "Year 6"), (grace.realName, grace.grade));
        }

        [Fact]
        public void ANewUserMakesAnAccountWithANameOfTheirOwnLogsOutAndLogsInWithIt()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet && ReferenceManagerStart.Instance != null, 3000));
            var login = LoginManager.Instance;
            const string username = LegacyScenes.LoginUI + "UsernamePanel/";

            // "Create new", then "next": the new user's hero opens in the editor (a skin chosen); its finish button leads on to the name.
            // The server names its initial parts (here without the aura), which replace the app's own list.
            lock (_server.Store) _server.Store.heroMeshes.Single(m => m.uid == Glow).initial = false;
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/CreateNewButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LetsCreatePanel/NextButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && login.EditingTempHero, 600));
            Assert.True(EngineLoop.RunUntil(() => !MeshManager.Instance.initialHeroMeshUids.Contains(Glow), 300));
            // The hair tab lists the app's own hair (the hero's initial parts, shipped): pressed, the hero wears it.
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/SlotTabs/HairTab");
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/PartPanel/PartScrollView/Grid/PartButton1");
            Assert.Equal(ShortHair, HeroEditor.Instance.GetPartInSlot(DataModel.MeshType.HeroHair)?.meshUid);
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/SkinPanel/SkinButtons/SkinButton3");
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/HeroFinishPanel/FinishButton");
            Assert.True(EngineLoop.RunUntil(() => login.usernamePanel.activeInHierarchy, 600));

            // No name is refused there; a name the server holds already comes back with its suggestion.
            LegacyScenes.Line("type " + username + "NameInput");
            LegacyScenes.Line("click " + username + "NextButton");
            Assert.Equal("Use letters and numbers only.", login.usernameSubHeaderLabel[login.visibleIdx].text);
            LegacyScenes.Line("type " + username + "NameInput alan");
            LegacyScenes.Line("click " + username + "NextButton");
            Assert.Equal("alan", LegacyScenes.WaitForCall(_server, "CreateAccountWithUsername").Form["username"]);
            Assert.True(EngineLoop.RunUntil(() => login.newUsernameInput[login.visibleIdx].value == "alan1", 300));
            Assert.False(SocialManager.IsLoggedIn);
            // Randomise asks the server for a name from the one typed that no account has.
            LegacyScenes.Line("click " + username + "RandomiseButton");
            Assert.Equal("alan1", LegacyScenes.WaitForCall(_server, "GetRandomUsername").Form["original"]);
            Assert.True(EngineLoop.RunUntil(() => login.newUsernameInput[login.visibleIdx].value != "alan1", 300));
            Assert.StartsWith("alan1", login.newUsernameInput[login.visibleIdx].value);
            Assert.Null(_server.Store.Account(login.newUsernameInput[login.visibleIdx].value));

            // A free name makes the account; the checkpoint's password is sent to it, and the welcome's next goes on into the app.
            LegacyScenes.Line("type " + username + "NameInput grace");
            LegacyScenes.Line("click " + username + "NextButton");
            Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.checkpointDoYouUse.activeInHierarchy, 600));
            Assert.NotNull(_server.Store.Account("grace"));
            const string checkpoint = "StartRoot/challenge_manager/Checkpoint/";
            // Linking the account to Google is refused (no such service here): the panel stays, its spinner off.
            LegacyScenes.Line("click " + checkpoint + "DoYouUsePanel/LinkToGoogleButton");
            EngineLoop.Frames(60);
            Assert.True(ChallengeManager.Instance.checkpointDoYouUse.activeInHierarchy);
            Assert.False(ChallengeManager.Instance.checkpointDoYouUseLoading[login.visibleIdx].activeSelf);
            // More options shows its panel in place of the link buttons; its close brings them back.
            var challenges = ChallengeManager.Instance;
            LegacyScenes.Line("click " + checkpoint + "DoYouUsePanel/MoreOptionsButton");
            Assert.True(challenges.moreOptionsPanel[login.visibleIdx].activeInHierarchy && !challenges.linkWithButtons[0].activeSelf);
            LegacyScenes.Line("click " + checkpoint + "DoYouUsePanel/MoreOptionsPanel/CloseButton");
            Assert.True(!challenges.moreOptionsPanel[login.visibleIdx].activeSelf && challenges.linkWithButtons[0].activeInHierarchy);
            // Choosing a password, then back: the choices again (no back that closes the checkpoint for a new account).
            LegacyScenes.Line("click " + checkpoint + "DoYouUsePanel/ChoosePasswordButton");
            Assert.False(challenges.checkpointPasswordBackButton[login.visibleIdx].activeSelf);
            LegacyScenes.Line("click " + checkpoint + "PasswordPanel/BackToDoYouUseButton");
            Assert.True(challenges.checkpointDoYouUse.activeInHierarchy && !challenges.checkpointPassword.activeSelf);
            LegacyScenes.Line("click " + checkpoint + "DoYouUsePanel/ChoosePasswordButton");
            // Skipping the password asks first; back returns to it.
            LegacyScenes.Line("click " + checkpoint + "PasswordPanel/SkipPasswordButton");
            Assert.True(ChallengeManager.Instance.checkpointNoPassword.activeInHierarchy);
            LegacyScenes.Line("click " + checkpoint + "NoPasswordPanel/BackButton");
            Assert.True(ChallengeManager.Instance.checkpointPassword.activeInHierarchy);
            // A password shorter than four letters, or the user's own name, is refused with its message.
            var error = ChallengeManager.Instance.checkpointPasswordErrorMsg[login.visibleIdx];
            foreach (var (password, message) in new[] { ("abc", "Your password is too short."), ("Grace", "Your password can't be your user name.") })
            {
                LegacyScenes.Line("type " + checkpoint + "PasswordPanel/PasswordInput " + password);
                LegacyScenes.Line("click " + checkpoint + "PasswordPanel/SubmitButton");
                Assert.True(error.activeInHierarchy);
                Assert.Equal(message, error.GetComponentInChildren<UILabel>().text);
            }
            LegacyScenes.Line("type " + checkpoint + "PasswordPanel/PasswordInput grace-pw");
            LegacyScenes.Line("type " + checkpoint + "PasswordPanel/PasswordInput2 grace-pw");
            LegacyScenes.Line("click " + checkpoint + "PasswordPanel/SubmitButton");
            Assert.True(EngineLoop.RunUntil(() => login.welcomeUserNextButton[login.visibleIdx].gameObject.activeInHierarchy, 600));
            Assert.Equal("grace-pw", _server.Store.Account("grace").password);
            // Her hero, made before the account, is uploaded to it with its data, its hair with it (a login on a new device gets it back).
            string hero = DesignManager.Instance.GetUserHero().globalUID;
            Assert.True(EngineLoop.RunUntil(() => { lock (_server.Store) return _server.Store.designs.Any(d => d.uid == hero && d.owner == _server.Store.Account("grace").id
                                                                                                 && System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(d.data)).Contains(ShortHair)); }, 600));
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "WelcomeUserPanel/NextButton");
            Assert.True(EngineLoop.RunUntil(() => HomeMenu.Instance.topBar.activeInHierarchy && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 600));

            // Logged out from the settings, the new user logs in again with the name and password.
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "ProfileButtons/ButtonSettings");
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SettingsSettings/LogoutButton");
            Assert.True(EngineLoop.RunUntil(() => !SocialManager.IsLoggedIn && login.loginOrNewPanel.activeInHierarchy, 600));
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/LoginButton");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/UsernameInput grace");
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "LoginUserPanel/DesktopSection/PasswordInput grace-pw");
            Assert.True(EngineLoop.RunUntil(() => HandleSocialEvents.Instance.isLoggedIn && SocialManager.Instance.m_nUserID == _server.Store.Account("grace").id
                                                 && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 600));
        }

        [Fact]
        public void OfflineANewAccountsNameLeadsToItsPasswordWhichLogsTheLocalUserIn()
        {
            LegacyScenes.BootOffline();
            var login = LoginManager.Instance;
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LoginOptionsPanel/CreateNewButton");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "LetsCreatePanel/NextButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && login.EditingTempHero, 600));
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/HeroFinishPanel/FinishButton");
            Assert.True(EngineLoop.RunUntil(() => login.usernamePanel.activeInHierarchy, 600));
            LegacyScenes.Line("type " + LegacyScenes.LoginUI + "UsernamePanel/NameInput grace");
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "UsernamePanel/NextButton");
            // The local user's password: one letter is refused, back returns to the name.
            const string panel = LegacyScenes.LoginUI + "OfflineAddPasswordPanel/";
            LegacyScenes.Line("type " + panel + "PasswordInput a");
            LegacyScenes.Line("click " + panel + "SubmitButton");
            Assert.True(login.offlineAddPasswordPanel.activeInHierarchy);
            LegacyScenes.Line("click " + panel + "BackButton");
            Assert.True(login.usernamePanel.activeInHierarchy && !login.offlineAddPasswordPanel.activeSelf);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "UsernamePanel/NextButton");
            LegacyScenes.Line("type " + panel + "PasswordInput grace-pw");
            LegacyScenes.Line("click " + panel + "SubmitButton");
            // The local user is kept with its password; the welcome's next logs it in.
            Assert.True(EngineLoop.RunUntil(() => login.welcomeUserNextButton[login.visibleIdx].gameObject.activeInHierarchy, 600));
            Assert.Contains(MakerAssets.Instance.GetLocalUsers(), u => u.username == "grace" && u.id < 0);
            LegacyScenes.Line("click " + LegacyScenes.LoginUI + "WelcomeUserPanel/NextButton");
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 600));
            Assert.Equal(SocialManager.Instance.GetMd5Hash("grace-pw"), PlayerPrefs.GetString("PasswordHash"));
            // Offline, the hero's hair tab lists the app's own hair.
            LegacyScenes.Line("click SocialManagers/User Settings/buttonHero");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && HeroEditor.Instance.heroPanel.activeInHierarchy, 300));
            LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/SlotTabs/HairTab");
            Assert.Contains(ShortHair, HeroEditor.Instance.partScroller.GetComponentsInChildren<HeroPartButton>().Select(b => b.GetPartId));
        }

        const string ShortHair = "06a77818-0d97-4918-973d-c7167a227926";
        const string Glow = "3927db9d-43c1-408f-990c-c06071a75683";

        /// <summary>With the server down at first (nothing answers on its port), the name typed on the login screen becomes a
        /// local user; once the server is back and the connection tests pass, the profile's sync button opens the sync popup.</summary>
        void LogInOfflineAndSync(string name, string password, EnuRegion? region = null)
        {
            EngineLoop.Reset();
            int port = new Uri(_server.Address).Port;
            _server.Dispose();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null, 3000));
            EngineLoop.Frames(30);
            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/UsernameInput " + name);
            Player.Commands.Run("type " + root + "LoginUserPanel/DesktopSection/PasswordInput " + password);
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && SocialManager.Instance.m_nUserID == -1, 600));

            _server = AppServer.Server.Start(port);
            Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.connectionAvailable, 3000));
            LegacyScenes.Line("click " + LegacyScenes.TopBar + "MeTab");
            Assert.True(EngineLoop.RunUntil(() => UserSettings.Instance.profileSyncButton.activeInHierarchy, 600));
            if (region != null) SocialManager.Instance.activeRegion = region.Value;
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SyncButton");
        }

        [Fact]
        public void ALocalUserMadeOfflineIsSyncedToTheirAccountOnceTheServerAnswers()
        {
            // The sync popup checks the local user's name and password, logs in with them and moves the local user's data
            // to the account.
            LogInOfflineAndSync("alan", "alan-pw");
            var check = LegacyScenes.WaitForCall(_server, "TestOfflineCredentials").Form;
            Assert.Equal("alan", check["username"]);
            Assert.Equal(SocialManager.Instance.GetMd5Hash("alan-pw"), check["password"]);
            Assert.Equal("alan", LegacyScenes.WaitForCall(_server, "LoginUser").Form["username"]);
            Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.m_nUserID == 502 && HandleSocialEvents.Instance.isLoggedIn, 600));
            var users = MakerAssets.Instance.GetLocalUsers();
            Assert.Contains(users, u => u.username == "alan" && u.id == 502);
            Assert.DoesNotContain(users, u => u.id == -1);
            // Both have a hero: the one kept is chosen (the other deleted), and the done page tells the name.
            var popup = UnityEngine.Object.FindObjectOfType<PopupSyncUser>();
            Assert.True(EngineLoop.RunUntil(() => popup.multiHeroPanel.activeInHierarchy, 600));
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/MultiHeroPanel/RightHeroButton");
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/MultiHeroPanel/DoneButton");
            Assert.True(popup.successPanel.activeInHierarchy);
            Assert.Equal("Your user name is now alan.", popup.successLabel.text);
            // Online and synced: the profile no longer reads offline.
            Assert.False(UserSettings.Instance.profileConnectionStatusLabel.isVisible);
        }

        [Fact]
        public void ALocalUserTheServerDoesNotKnowIsSyncedToTheAccountTypedInThePopup()
        {
            LogInOfflineAndSync("maker", "maker-pw");
            var popup = UnityEngine.Object.FindObjectOfType<PopupSyncUser>();
            Assert.True(EngineLoop.RunUntil(() => popup.doYouHaveAccountPanel.activeInHierarchy, 600));
            const string account = LegacyScenes.Popups + "PopupSyncUser/LoginToUserPanel/";
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/DoYouHaveAccountPanel/YesButton");
            // A name no account has is refused: the error page tells so, and its OK closes the popup; the sync button opens it again.
            LegacyScenes.Line("type " + account + "UsernameInput nobody");
            LegacyScenes.Line("click " + account + "SubmitButton");
            Assert.True(EngineLoop.RunUntil(() => popup.errorPanel.activeInHierarchy, 600));
            Assert.Equal("Something went wrong. Please try again.", popup.errorPanel.GetComponentInChildren<UILabel>().text);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/ErrorPanel/OkButton");
            Assert.True(popup == null);
            LegacyScenes.Line("click " + LegacyScenes.Profile + "SyncButton");
            popup = UnityEngine.Object.FindObjectOfType<PopupSyncUser>();
            Assert.True(EngineLoop.RunUntil(() => popup.doYouHaveAccountPanel.activeInHierarchy, 600));
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/DoYouHaveAccountPanel/YesButton");
            LegacyScenes.Line("type " + account + "UsernameInput ada");
            LegacyScenes.Line("type " + account + "PasswordInput ada-pw");
            // The password typed shows as stars; the teacher's enter-password page, with its e-mail and password, is not shown.
            Assert.Equal("******", popup.passwordInput.label.text);
            Assert.False(popup.enterPasswordInput.gameObject.activeInHierarchy || popup.enterPasswordEmailLabel.gameObject.activeInHierarchy);
            LegacyScenes.Line("click " + account + "SubmitButton");
            // (The second login request: nobody's came first.)
            Assert.True(EngineLoop.RunUntil(() => _server.Calls("LoginUser").Count() == 2, 600));
            Assert.Equal("ada", _server.Calls("LoginUser").Last().Form["username"]);
            Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.m_nUserID == 501 && HandleSocialEvents.Instance.isLoggedIn, 600));
        }

        [Fact]
        public void ALocalUserNamedAsAClassIsAskedForTheTeachersPasswordAndGetsTheTeachersAccount()
        {
            // A class's login is its teacher's: a local class7b whose password is not the class's is asked for the teacher's.
            LogInOfflineAndSync("class7b", "mine-pw");
            var popup = UnityEngine.Object.FindObjectOfType<PopupSyncUser>();
            Assert.True(EngineLoop.RunUntil(() => popup.enterPasswordPanel.activeInHierarchy, 600));
            const string page = LegacyScenes.Popups + "PopupSyncUser/enterPasswordPanel/";
            // A wrong one shows the error sign; another account opens the account page, whose back comes back here.
            LegacyScenes.Line("type " + page + "enterPasswordInput nope-pw");
            Assert.True(EngineLoop.RunUntil(() => popup.enterPasswordError.activeInHierarchy, 600));
            Assert.Equal("That password is wrong.", popup.enterPasswordError.GetComponent<UILabel>().text);
            LegacyScenes.Line("click " + page + "DifferentAccountButton");
            Assert.True(popup.loginToUserPanel.activeInHierarchy && !popup.enterPasswordPanel.activeInHierarchy);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/LoginToUserPanel/BackButton");
            // The teacher's password offers a name from the teacher's e-mail; the account made with it is synced.
            LegacyScenes.Line("type " + page + "enterPasswordInput class-pw");
            Assert.True(EngineLoop.RunUntil(() => popup.nameTakenPanel.activeInHierarchy, 600));
            Assert.Equal("Can I call you teacher?", popup.nameTakenLabel.text);
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/NameTakenPanel/SubmitButton");
            Assert.True(EngineLoop.RunUntil(() => popup.successPanel.activeInHierarchy, 600));
            Assert.Equal("Your user name is now teacher.", popup.successLabel.text);
            Assert.NotNull(_server.Store.Account("teacher"));
        }

        [Fact]
        public void InTheUAERegionTheSyncPopupSignsInWithTheUAEService()
        {
            LogInOfflineAndSync("maker", "maker-pw", EnuRegion.UAE);
            var popup = UnityEngine.Object.FindObjectOfType<PopupSyncUser>();
            Assert.True(popup.loginToUAEPanel.activeInHierarchy);
            LegacyScenes.ForgetUAEEndpoint();
            LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupSyncUser/loginToUAEPanel/UAEMOEButton");
            Assert.False(popup.loginToUAEPanel.activeInHierarchy);
            Assert.Equal("uaemoe", LegacyScenes.WaitForCall(_server, "GetOAuth2AuthorizationEndpoint").Form["oauth_service"]);
        }

        [Fact]
        public void ANameWithSymbolsOrTooShortIsNotSent()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet, 3000));

            var login = LoginManager.Instance;
            login.OpenUsernamePanel();
            foreach (var bad in new[] { "no way!", "abc" })
            {
                login.newUsernameInput[login.visibleIdx].value = bad;
                login.SubmitNewUsername();
            }
            EngineLoop.Frames(30);
            Assert.Empty(_server.Calls("CreateAccountWithUsername"));
        }
    }
}
