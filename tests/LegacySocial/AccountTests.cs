using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>J50: the account screens of a user logged in to the test server (settings and profile, deleting the account,
    /// reporting abuse), and creating an account from the login screen.</summary>
    public class AccountTests : IDisposable
    {
        readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
            LegacyScenes.Cleanup();
        }

        [Fact]
        public void TheProfilesDescriptionAndWhoMayCommentAreSentToTheServer()
        {
            LegacyScenes.LoginOnline(_server);
            var settings = UserSettings.Instance;
            // The login reply filled the profile.
            Assert.Equal("I make rockets", settings.descriptionInput.value);

            settings.descriptionInput.value = "I make robots";
            settings.SaveProfileSettings();
            var profile = LegacyScenes.WaitForCall(_server, "SetUserInfo").Form;
            Assert.Equal("I make robots", profile["Description"]);
            Assert.Equal("3", profile["option"]);
            // Saving again with no change sends nothing.
            settings.SaveProfileSettings();
            EngineLoop.Frames(30);
            Assert.Single(_server.Calls("SetUserInfo"));

            settings.whoCanCommentPopupList.value = "People I follow";
            Assert.Equal("followed", LegacyScenes.WaitForCall(_server, "UpdateWhoCanComment").Form["who_can_comment"]);
        }

        [Fact]
        public void ARefusedProfileChangeShowsTheServersMessageInAnInfoPopup()
        {
            LegacyScenes.LoginOnline(_server, answer: r => r.Method == "SetUserInfo" ? "{\"result\":0,\"msg\":\"Descriptions can't have links\"}" : null);
            UserSettings.Instance.descriptionInput.value = "see www.example.com";
            UserSettings.Instance.SaveProfileSettings();
            LegacyScenes.WaitForCall(_server, "SetUserInfo");

            var root = ReferenceManagerSplash.Instance.popupHighRoot;
            Assert.True(EngineLoop.RunUntil(() => root.Find("PopupInfo") != null, 300));
            var popup = root.Find("PopupInfo").GetComponent<SimplePopup>();
            Assert.Equal("Descriptions can't have links", popup.messageLabel.text);
            // Its button closes it.
            popup.buttonCenter.OnClick();
            EngineLoop.Frames(60);
            Assert.True(popup == null || !popup.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheCreditsPageIsDownloadedFromThisMachineAndCached()
        {
            // The settings fetch the credits picture from the asset server, which is reached on this machine.
            LegacyScenes.LoginOnline(_server, answer: r => r.Path == "/assets/world/credits.png" ? "credits-picture" : null);
            string cached = System.IO.Path.Combine(Application.persistentDataPath, LegacyCreditsPageHandler.CreditPagePathName);
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(cached), 300));
            Assert.Equal("credits-picture", System.IO.File.ReadAllText(cached));
        }

        [Fact]
        public void DeletingTheAccountSendsThePasswordAndLogsOutOnceTheServerAgrees()
        {
            LegacyScenes.LoginOnline(_server, answer: r => r.Method == "DeleteAccount" ? (r.Form["inputPassword"] == "right-pw" ? "{\"result\":1}" : "{\"result\":0}") : null);
            var settings = UserSettings.Instance;

            settings.DeleteAccountButtonPopup();
            var popup = settings.popupDeleteAccount;
            popup.GoToPageTwo();
            popup.passwordInput.value = "wrong-pw";
            popup.DeleteAccount();
            Assert.Equal("wrong-pw", LegacyScenes.WaitForCall(_server, "DeleteAccount").Form["inputPassword"]);
            Assert.True(EngineLoop.RunUntil(() => popup.passwordIncorrect.activeSelf, 300));
            Assert.True(SocialManager.IsLoggedIn);

            popup.passwordInput.value = "right-pw";
            popup.DeleteAccount();
            Assert.True(EngineLoop.RunUntil(() => popup.donePanel.activeSelf, 300));
            // The success screen stays a few seconds, then the local data goes and the user is logged out.
            Assert.True(EngineLoop.RunUntil(() => !SocialManager.IsLoggedIn, 600));
        }

        [Fact]
        public void ADesignIsReportedWithTheChosenReasonTheTextAndTheEmail()
        {
            LegacyScenes.LoginOnline(_server, answer: r => r.Method == "GetMatchingLevels"
                ? "{\"result\":1,\"offset\":0,\"designs\":[" + LegacyScenes.Design("d-1", "Rocket", 42) + "]}" : null);
            var designs = DesignManager.Instance;
            designs.ChangeGallery(designs.buttonGallery);
            Assert.True(EngineLoop.RunUntil(() => designs.searchedDesigns.Any(d => d != null && d.globalUID == "d-1"), 600));

            var report = PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportDesign, "d-1");
            // "Other": the reporter writes what is wrong, then may leave an e-mail.
            report.reportOptionsScreen.transform.Find("Option3").GetComponent<UIButton>().OnClick();
            report.reportOptionsScreen.buttonNext.GetComponent<UIButton>().OnClick();
            Assert.True(report.reportTextInputScreen.gameObject.activeSelf);
            report.reportTextInputScreen.textInput.value = "It copies my design";
            report.reportTextInputScreen.buttonNext.GetComponent<UIButton>().OnClick();
            Assert.True(report.reportEmailInputScreen.gameObject.activeSelf);
            report.reportEmailInputScreen.emailInput.value = "parent@home.org";
            report.reportEmailInputScreen.OnOkButtonClick();

            var form = LegacyScenes.WaitForCall(_server, "ReportAbuse").Form;
            Assert.Equal(((int)EnuReportPopupType.ReportDesign).ToString(), form["type"]);
            Assert.Equal("d-1", form["AssetUID"]);
            Assert.Equal("It copies my design", form["message"]);
            Assert.Equal("parent@home.org", form["email"]);
        }

        [Fact]
        public void AWrongEmailIsRefusedBeforeTheReportIsSent()
        {
            LegacyScenes.LoginOnline(_server);
            var report = PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportDesign, "d-1");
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
        public void ANewAccountsNameIsSentAndATakenNameGetsTheServersSuggestion()
        {
            EngineLoop.Reset();
            _server.Answer = r => r.Method == "CreateAccountWithUsername"
                ? "{\"result\":0,\"msg\":\"Account with selected username already exists in the database\",\"requested_username\":\"" + r.Form["username"] + "\",\"suggested_username\":\"" + r.Form["username"] + "7\"}"
                : LegacyScenes.Gateway(r, "x", 1, _server.Address);
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet && ReferenceManagerStart.Instance != null, 3000));

            var login = LoginManager.Instance;
            login.OpenUsernamePanel();
            var name = login.newUsernameInput[login.visibleIdx];
            name.value = "newmaker";
            login.SubmitNewUsername();

            Assert.Equal("newmaker", LegacyScenes.WaitForCall(_server, "CreateAccountWithUsername").Form["username"]);
            Assert.True(EngineLoop.RunUntil(() => name.value == "newmaker7", 300));
            Assert.False(SocialManager.IsLoggedIn);
        }

        [Fact]
        public void ALocalUserMadeOfflineIsSyncedToTheirAccountOnceTheServerAnswers()
        {
            EngineLoop.Reset();
            // The server is down at first (every request fails): the name typed on the login screen becomes a local user.
            _server.Status = r => 503;
            _server.Answer = r => r.Method == "TestOfflineCredentials" ? "{\"result\":1,\"startSync\":\"0\"}" : LegacyScenes.Gateway(r, "syncmaker", 900, _server.Address);
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null, 3000));
            EngineLoop.Frames(30);
            const string root = "Cameras/LoginScreenCamera/LoginUI/";
            Player.Commands.Run("click " + root + "LoginOptionsPanel/LoginButton");
            Player.Commands.Run("type " + root + "LoginUserPanel/UsernameInput syncmaker");
            Player.Commands.Run("type " + root + "LoginUserPanel/PasswordInput secret-pw");
            Assert.True(EngineLoop.RunUntil(() => SocialManager.IsLoggedIn && SocialManager.Instance.m_nUserID == -1, 600));

            // The server is back: once the connection tests pass, the profile's sync button opens the sync popup, which
            // checks the local user's name and password, logs in with them and moves the local user's data to the account.
            _server.Status = r => 200;
            Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.connectionAvailable, 3000));
            UserSettings.Instance.SyncButtonPressed();

            var check = LegacyScenes.WaitForCall(_server, "TestOfflineCredentials").Form;
            Assert.Equal("syncmaker", check["username"]);
            Assert.Equal(SocialManager.Instance.GetMd5Hash("secret-pw"), check["password"]);
            Assert.Equal("syncmaker", LegacyScenes.WaitForCall(_server, "LoginUser").Form["username"]);
            Assert.True(EngineLoop.RunUntil(() => SocialManager.Instance.m_nUserID == 900 && HandleSocialEvents.Instance.isLoggedIn, 600));
            var users = MakerAssets.Instance.GetLocalUsers();
            Assert.Contains(users, u => u.username == "syncmaker" && u.id == 900);
            Assert.DoesNotContain(users, u => u.id == -1);
        }

        [Fact]
        public void ANameWithSymbolsOrTooShortIsNotSent()
        {
            EngineLoop.Reset();
            _server.Answer = r => LegacyScenes.Gateway(r, "x", 1, _server.Address);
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
