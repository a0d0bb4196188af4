using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The login scene that the persistent scene's queue opens after the splash: the scene references
    /// (ReferenceManagerSplash with its cameras), the account managers (SocialManager, HandleSocialEvents, LoginManager,
    /// UserSettings, PopupManager, NotificationsManager...) and the login panels LoginManager shows. SocialManager's
    /// Awake restores the saved user and starts the connection test; the servers are reached at LocalServer's address.
    /// </summary>
    public static class LoginScene
    {
        public const string Name = "M3DSplashAnim";
        /// <summary>The generator build's product type (the Player's --generator), or null for the app.</summary>
        public static string Generator;


        /// <summary>A collider over the whole of the popups camera's view (two units high, as wide as the screen), on the popups' layer.</summary>
        static GameObject ScreenBlocker(GameObject go)
        {
            go.layer = LayerMask.NameToLayer("Popups");
            go.AddComponent<BoxCollider>().size = new Vector3(2f * Screen.width / Screen.height, 2f, 0.01f);
            return go;
        }

        static Camera MakeCamera(string name, Transform parent, bool withUICamera)
        {
            var go = Make(name, parent);
            var camera = go.AddComponent<Camera>();
            if (withUICamera) Add(go, "UICamera");
            return camera;
        }

        /// <summary>The popups the popup manager, the login and the settings have open: none when the scene starts (nor the password
        /// fields the settings take from the password popup it opens, PopupUserPassword.cs:86-87, and empty only if there are any).</summary>
        static readonly string[] OpenPopups = { "currentTextPopup", "currentReportPopup", "currentPromisePopup", "currentMembersOnlyPopup", "currentUserPopup", "currentSyncUserPopup" };
        static readonly string[] OpenLoginPopups = { "popupCreateStudent", "popupPasswordAsk", "qrCodeController" };
        /// <summary>The info popup's parts its info, yes/no and three-button layouts don't use, not made: the bottom buttons (the five buttons'
        /// prefab), the inputs (the mesh edit's), the design cards (the submission's), the incorrect password's labels (ShowIncorrectPasswordPopup,
        /// which no code calls) and the license and border parts (which no code reads).</summary>
        static readonly string[] InfoPopupOthers = { "buttonBottomLeft", "buttonBottomRight", "buttonBottomCenter", "titleInput", "descriptionInput", "currentSubmission",
                                                     "newSubmission", "clickLabel", "linkLabel", "licenseInput", "licenseTick", "titleImage", "borderTransform" };
        static readonly string[] OpenSettingsPopups = { "popupPassword", "popupDeleteAccount", "currentPasswordInput", "newPasswordInput", "newPasswordConfirmationInput" };

        /// <summary>A popup prefab under the inactive holder: its panel and one component of the type.</summary>
        static Component Prefab(Transform holder, string name, string typeName)
        {
            var go = MakeUI(name, holder);
            go.AddComponent<UIPanel>();
            return Add(go, typeName);
        }

        /// <summary>A game avatar's body the game's triggers touch (a kinematic rigidbody): the listener that hands them to its MazeAvatar.</summary>
        static Component AvatarBody(GameObject avatar)
        {
            avatar.AddComponent<Rigidbody>().isKinematic = true;
            var body = Make("Body", avatar.transform);
            body.AddComponent<BoxCollider>();
            return Add(body, "Custom.Tool.ColliderListener");
        }

        /// <summary>A popup's choice button (ButtonPopup.popupButtonPrefab): its icon, inner colour and label, as the popup finds them.</summary>
        internal static GameObject PopupChoice(Transform held)
        {
            var choice = Button("PopupChoice", held, null, null);
            foreach (var part in new[] { "icon", "inner" }) MakeUI(part, choice.transform).AddComponent<UISprite>();
            MakeUI("label", choice.transform).AddComponent<UILabel>();
            return choice;
        }

        /// <summary>A paged list (InfiniteScroll) with its scroll view and wrap content, its other widgets made for it.</summary>
        internal static Component Scroller(Transform parent, string name, Type type)
        {
            var go = MakeUI(name, parent);
            var scroller = go.AddComponent(type);
            TrySet(scroller, "scrollView", go.AddComponent<UIScrollView>());
            TrySet(scroller, "wrapContent", MakeUI("WrapContent", go.transform).AddComponent<UIWrapContent>());
            SceneReferences.Fill(scroller, 0);
            return scroller;
        }

        /// <summary>A "next" button as the report screens have it: a button that scales when pressed.</summary>
        static GameObject NextButton(Transform parent, Component screen, string method)
        {
            var next = Button("ButtonNext", parent, screen, method);
            next.AddComponent<UIButtonScale>();
            return next;
        }

        /// <summary>
        /// The popups the popup manager and the settings open from prefabs: another maker's profile (with its follow, designs
        /// and missions buttons), the abuse report (its option, text and e-mail pages, each with a "next" button) and the account deletion.
        /// </summary>
        static void AccountPopups(Component popups, Component settings, Transform held)
        {
            var user = Prefab(held, "UserPopup", "CyneRa.Legacy.UserPopup");
            if (user != null)
            {
                var follow = Button("FollowButton", user.transform, null, null, true, Find("CyneRa.Legacy.UIButtonSelectable"));
                ((List<EventDelegate>)Get(follow.GetComponent<UIButton>(), "onClickWhenSelecting")).Add(new EventDelegate((MonoBehaviour)user, "FollowUserButtonPressed"));
                TrySet(user, "followButton", follow.GetComponent<UIButton>());
                // Its close button closes it; its designs and missions buttons list the maker's in the gallery and the mission browser
                // (the latter shown from level 3).
                Button("CloseButton", user.transform, user, "ClosePopup");
                Button("DesignsButton", user.transform, user, "SearchUserInGallery");
                TrySet(user, "challengesButton", Button("ChallengesButton", user.transform, user, "SearchUserInChallenges"));
                SceneReferences.Fill(user, 0, "blockedButton");
                TrySet(popups, "userPopup", user.gameObject);
            }

            var report = Prefab(held, "ReportDesignPopup", "CyneRa.Legacy.ReportPopup");
            if (report != null)
            {
                TrySet(report, "reportScreen", report.gameObject);
                // Its pages start hidden: the popup shows the one its report starts on (ReportPopup.ReportRootScreen).
                var options = Add(MakeUI("ReportOptionsScreen", report.transform, false), "CyneRa.Legacy.ReportOptionsScreen");
                var backgrounds = new List<GameObject>(); var labels = new List<UILabel>();
                for (int i = 1; i <= 3; i++)
                {
                    var option = Button("Option" + i, options.transform, null, null);
                    var background = MakeUI("Background", option.transform, false);
                    var label = MakeUI("Label", option.transform).AddComponent<UILabel>();
                    label.text = "Option " + i;
                    var select = new EventDelegate((MonoBehaviour)options, "OnOptionSelect");
                    select.parameters[0].value = option; select.parameters[1].value = background; select.parameters[2].value = label;
                    option.GetComponent<UIButton>().onClick.Add(select);
                    backgrounds.Add(background); labels.Add(label);
                }
                TrySet(options, "optionsBackground", backgrounds);
                TrySet(options, "optionsLabel", labels);
                TrySet(options, "buttonNext", NextButton(options.transform, options, "OnNextButtonClick"));
                TrySet(report, "reportOptionsScreen", options);
                var text = Add(MakeUI("ReportTextInputScreen", report.transform, false), "CyneRa.Legacy.ReportTextInputScreen");
                TrySet(text, "textInput", MakeInput("TextInput", text.transform, text, "TextInputChange", null));
                // Its Next button starts disabled, as the prefab holds it, until the text is long enough (TextInputChange).
                var textNext = NextButton(text.transform, text, "OnNextButtonClick");
                textNext.GetComponent<UIButton>().enabled = false;
                textNext.GetComponent<UIButtonScale>().enabled = false;
                TrySet(text, "buttonNext", textNext);
                TrySet(report, "reportTextInputScreen", text);
                var email = Add(MakeUI("ReportEmailInputScreen", report.transform, false), "CyneRa.Legacy.ReportEmailInputScreen");
                TrySet(email, "emailInput", MakeInput("EmailInput", email.transform, null, null, null));
                Button("ButtonOk", email.transform, email, "OnOkButtonClick");
                TrySet(report, "reportEmailInputScreen", email);
                foreach (var screen in new[] { "ReportMessageOnlyScreen", "ReportMessageIconScreen" })
                    TrySet(report, char.ToLower(screen[0]) + screen.Substring(1), Add(MakeUI(screen, report.transform, false), "CyneRa.Legacy." + screen));
                // Its close button ends the report without sending it.
                Button("CloseButton", report.transform, report, "CloseReportPopup");
                foreach (var screen in report.GetComponentsInChildren<MonoBehaviour>(true)) SceneReferences.Fill(screen, 0);
                TrySet(popups, "reportDesignPrefab", report.gameObject);
            }

            // The feedback popup the settings' "save log" button opens: the user's note, sent with the log ("send"), or not ("cancel").
            var feedback = Prefab(held, "FeedbackPopup", "CyneRa.Legacy.TextInputPopup");
            if (feedback != null)
            {
                var popupRoot = MakeUI("PopupRoot", feedback.transform);
                TrySet(feedback, "popupRoot", popupRoot);
                TrySet(feedback, "parentElement", popupRoot.transform);
                TrySet(feedback, "textInput", MakeInput("TextInput", popupRoot.transform, null, null, null));
                foreach (var (field, method) in new[] { ("buttonLeft", "OnLeftButtonClicked"), ("buttonRight", "OnRightButtonClicked") })
                    TrySet(feedback, field, Button(field == "buttonLeft" ? "SendButton" : "CancelButton", popupRoot.transform, feedback, method, true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>());
                SceneReferences.Fill(feedback, 0);
                // Its title and message, localised by their keys.
                foreach (var (field, key) in new[] { ("titleLabel", "PopupTitleSendLog"), ("messageLabel", "PopupMessageSendLog") })
                    TrySet(Add(((Component)Get(feedback, field)).gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", key);
                TrySet(popups, "popupFeedbackPrefab", feedback.gameObject);
            }

            // The get-STL popup of a design in the gallery: the STL by e-mail ("email"), or made on this machine ("get").
            var getStl = Prefab(held, "PopupGetStl", "CyneRa.Legacy.TextInputPopup");
            if (getStl != null)
            {
                var popupRoot = MakeUI("PopupRoot", getStl.transform);
                TrySet(getStl, "popupRoot", popupRoot);
                TrySet(getStl, "parentElement", popupRoot.transform);
                TrySet(getStl, "emailInput", MakeInput("EmailInput", popupRoot.transform, null, null, null));
                foreach (var (field, method) in new[] { ("buttonLeft", "OnLeftButtonClicked"), ("buttonRight", "OnRightButtonClicked") })
                    TrySet(getStl, field, Button(field == "buttonLeft" ? "EmailButton" : "GetButton", popupRoot.transform, getStl, method, true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>());
                SceneReferences.Fill(getStl, 0);
                TrySet(popups, "popupGetStlPrefab", getStl.gameObject);
            }

            // The image editor a design's photo is cropped in: the photo on its background, the square crop box's four corner
            // handles, its move, accept and cancel buttons, the crop camera's viewport and the overlay; its handlers hook themselves up.
            var imageEditor = Prefab(held, "ImageEditor", "CyneRa.Legacy.ImageEditor");
            if (imageEditor != null)
            {
                var background = MakeUI("Background", imageEditor.transform);
                background.AddComponent<BoxCollider>();
                TrySet(imageEditor, "background", background);
                TrySet(imageEditor, "texture", MakeUI("Photo", background.transform).AddComponent<UITexture>());
                foreach (var corner in new[] { "controlTopLeft", "controlTopRight", "controlBottomLeft", "controlBottomRight" })
                {
                    var handle = MakeUI(corner, imageEditor.transform);
                    handle.AddComponent<BoxCollider>();
                    MakeUI("Sprite", handle.transform).AddComponent<UISprite>();
                    TrySet(imageEditor, corner, handle);
                }
                var buttons = MakeUI("Buttons", imageEditor.transform);
                foreach (var (field, name) in new[] { ("moveButton", "MoveButton"), ("acceptButton", "AcceptButton"), ("cancelButton", "CancelButton") })
                    TrySet(imageEditor, field, Button(name, buttons.transform, null, null));
                TrySet(imageEditor, "cameraViewport", Make("CropCamera", imageEditor.transform).AddComponent<UIViewport>());
                TrySet(imageEditor, "overlay", MakeUI("Overlay", imageEditor.transform));
                TrySet(imageEditor, "minimalSize", new Vector2(256f, 256f));
                TrySet(popups, "imageEditorPrefab", imageEditor.gameObject);
            }

            // The edit-details popup of the user's own design: its title, description, price (typed, a token more or less, or not for
            // sale) and whether it is shared; its close button keeps the changes.
            var details = Prefab(held, "EditDetailsPopup", "CyneRa.Legacy.EditDetailsUI");
            if (details != null)
            {
                foreach (var field in new[] { "titleInput", "descriptionInput" })
                {
                    var input = MakeInput(field, details.transform, null, null, null);
                    Add(input.gameObject, "CyneRa.Legacy.SL_NGUIInput");
                    TrySet(details, field, input);
                }
                TrySet(details, "costInput", MakeInput("costInput", details.transform, details, null, "CostInputSubmit"));
                TrySet(details, "notForSale", MakeUI("notForSale", details.transform, false));
                foreach (var (name, method) in new[] { ("CostMinusButton", "DesignCostMinusPressed"), ("CostPlusButton", "DesignCostPlusPressed"), ("NotForSaleButton", "SetDesignNotForSale"),
                                                       ("PublicButton", "PublicButtonPressed"), ("PrivateButton", "PrivateButtonPressed"), ("CloseButton", "Close") })
                    Button(name, details.transform, details, method);
                var privacy = MakeUI("privacyToggle", details.transform).AddComponent<UIToggle>();
                privacy.onChange.Add(new EventDelegate((MonoBehaviour)details, "PrivacyToggled"));
                TrySet(details, "privacyToggle", privacy);
                TrySet(popups, "editDetailsPrefab", details.gameObject);
            }

            var delete = Prefab(held, "PopupDeleteAccount", "CyneRa.Legacy.PopupDeleteAccount");
            if (delete != null && settings != null)
            {
                var deletePassword = MakeInput("PasswordInput", delete.transform, delete, "OnPasswordChanged", null);
                deletePassword.inputType = UIInput.InputType.Password;
                TrySet(delete, "passwordInput", deletePassword);
                var ok = Button("OkButton", delete.transform, delete, "DeleteAccount");
                ok.AddComponent<UIButtonScale>();
                TrySet(delete, "okButton", ok);
                Button("NextButton", delete.transform, delete, "GoToPageTwo");
                // Its cancel button closes it (the popup manager destroys the popup).
                var cancel = Button("CancelButton", delete.transform, popups, "ClosePopup");
                cancel.GetComponent<UIButton>().onClick[0].parameters[0].value = delete.gameObject;
                TrySet(delete, "cancelButton", cancel);
                // Its message for a wrong password.
                var incorrect = MakeUI("PasswordIncorrect", delete.transform, false);
                TrySet(Add(incorrect.AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "PopupSyncPasswordWrong");
                TrySet(delete, "passwordIncorrect", incorrect);
                // Its show button shows the password as typed, and hides it again (its line drawn while it shows).
                TrySet(delete, "showLine", MakeUI("ShowLine", ShowPasswordButton(delete).transform, false));
                SceneReferences.Fill(delete, 0);
                TrySet(settings, "popupDeleteAccountPrefab", delete.gameObject);
            }

            // The settings' password popups: the change one (the current password and a new one), the add one for an account still on a
            // default password; each submits the new password or is cancelled.
            foreach (var (name, type) in new[] { ("Change", "CHANGE"), ("Add", "NEW") })
            {
                var password = Prefab(held, "Popup" + name + "Password", "CyneRa.Legacy.PopupUserPassword");
                if (password == null || settings == null) continue;
                TrySet(password, "popupType", Enum.Parse(Find("CyneRa.Legacy.PopupUserPassword+PopupType"), type));
                var content = MakeUI("ContentPanel", password.transform);
                TrySet(password, "contentPanel", content);
                // Both passwords typed hidden. The add one never reads the current password (PopupUserPassword.cs:51, 121) and has it hidden: the
                // code shows it for the others alone (:65, 78), and wants it there for the done panel (:192).
                var current = MakeInput("CurrentPasswordInput", content.transform, null, null, null);
                current.gameObject.SetActive(type != "NEW");
                var newPassword = MakeInput("NewPasswordInput", content.transform, password, "OnPasswordChanged", null);
                current.inputType = newPassword.inputType = UIInput.InputType.Password;
                TrySet(password, "currentPasswordInput", current);
                TrySet(password, "newPasswordInput", newPassword);
                // The current password's label the code shows with its field (PopupUserPassword.cs:79, 197) is the field's own; the border
                // the code turns red on a refused password (:132, 146; the student's popup's one field, LoginManager.ResponsesAndOnboardingButtons.cs:494) is the new one's.
                TrySet(password, "currentPasswordLabel", current.label);
                TrySet(password, "passwordUIInputBorder", MakeUI("Border", newPassword.transform).AddComponent<UISprite>());
                TrySet(password, "passwordSubmitButton", Button("SubmitButton", content.transform, password, "SubmitPassword"));
                var cancel = Button("CancelButton", content.transform, popups, "ClosePopup");
                cancel.GetComponent<UIButton>().onClick[0].parameters[0].value = password.gameObject;
                TrySet(password, "CancelButton", cancel);
                var error = MakeUI("ErrorMessage", content.transform, false);
                MakeUI("Label", error.transform).AddComponent<UILabel>();
                TrySet(password, "errorMsg", error);
                // Its show button shows both passwords as typed, and hides them again (its line drawn while they show).
                TrySet(password, "showLine", MakeUI("ShowLine", ShowPasswordButton(password, content.transform).transform, false));
                SceneReferences.Fill(password, 0);
                TrySet(settings, "popup" + name + "PasswordPrefab", password.gameObject);
            }
        }

        /// <summary>A password popup's show button (ShowHidePasswordButtonPressed, with its label where the popup's takes one), labelled Show.</summary>
        static GameObject ShowPasswordButton(Component popup, Transform parent = null)
        {
            var button = Button("ShowHidePasswordButton", parent ?? popup.transform, popup, "ShowHidePasswordButtonPressed");
            var label = MakeUI("Label", button.transform).AddComponent<UILabel>();
            TrySet(Add(label.gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "ButtonShow");
            var click = button.GetComponent<UIButton>().onClick[0];
            if (click.parameters.Length > 0) click.parameters[0].value = label;
            return button;
        }

        /// <summary>A page button of the profile screen: in the page buttons' group, kept selected, its deselection hides its page.</summary>
        internal static void PageButton(UIButton button, Component settings, string hide)
        {
            TrySet(button, "selectableButtonRoot", button.transform.parent);
            TrySet(button, "keepOneSelected", true);
            ((List<EventDelegate>)Get(button, "onClickWhenDeselecting")).Add(new EventDelegate((MonoBehaviour)settings, hide));
        }

        /// <summary>The me tab's profile screen with its profile and settings pages, as UserSettings shows them.</summary>
        static void ProfileScreen(Component settings, Component homeMenu, Transform parent)
        {
            var master = MakeUI("ProfileMasterPanel", parent, false);
            TrySet(settings, "profileMasterPanel", master);
            var selectable = Find("CyneRa.Legacy.UIButtonSelectable");
            // The page buttons, one selected at a time: each shows its page, and the one it deselects hides its own.
            var pages = MakeUI("ProfileButtons", master.transform);
            foreach (var (field, method, hide, key) in new[] { ("buttonProfile", "OnShowProfileSettingsClicked", "OnHideProfileSettingsClicked", "LabelProfile"),
                ("buttonSettings", "OnShowSettingsClicked", "OnHideSettingsClicked", "LabelSettings"), ("buttonMessages", "OnShowMessagesClicked", "OnMessagesClosed", "LabelMessages") })
            {
                var button = Button(char.ToUpper(field[0]) + field.Substring(1), pages.transform, settings, method, true, selectable);
                TrySet(Add(MakeUI("Label", button.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", key);
                PageButton(button.GetComponent<UIButton>(), settings, hide);
                TrySet(settings, field, button.GetComponent<UIButton>());
            }

            var profile = MakeUI("ProfileSettings", master.transform, false);
            TrySet(settings, "profileSettings", profile);
            var description = MakeInput("DescriptionInput", profile.transform, null, null, null);
            Add(description.gameObject, "CyneRa.Legacy.SL_NGUIInput");
            TrySet(settings, "descriptionInput", description);
            // Its done button saves the description (the page's hide saves it) and shows the page again, as the credits' close does
            // (UserSettings.CreditsClosed): the profile button stays selected, the me tab on its page. It reads Done (ButtonDone).
            var done = Button("DoneButton", profile.transform, settings, "OnHideProfileSettingsClicked");
            done.GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)settings, "OnShowProfileSettingsClicked"));
            TrySet(Add(MakeUI("Label", done.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "ButtonDone");

            // A local user's sync button, shown while a server answers and the user is not yet on it, opens the sync popup.
            TrySet(settings, "profileSyncButton", Button("SyncButton", master.transform, settings, "SyncButtonPressed", false));
            // The screen's back button opens the challenge tab, the home world, as that tab does (its challenge screen hides the
            // profile); logging out hides the profile itself (the login screen's set-up).
            var back = Button("BackButton", master.transform, homeMenu, "OpenTab");
            back.GetComponent<UIButton>().onClick[0].parameters[0].value = Get(homeMenu, "challengeTab");
            var page = MakeUI("SettingsSettings", master.transform, false);
            TrySet(settings, "settingsSettings", page);
            var logout = Button("LogoutButton", page.transform, null, null, true, selectable);
            var logoutClick = Add(logout, "CyneRa.Legacy.EventManager");
            TrySet(logoutClick, "clicktype", Enum.Parse(Find("CyneRa.Legacy.EventManager+enuClickType"), "LogOut"));
            TrySet(settings, "logoutButton", logout);
            TrySet(settings, "buttonLogout", logout.GetComponent<UIButton>());
            TrySet(settings, "deleteAccountButton", Button("DeleteAccountButton", page.transform, settings, "DeleteAccountButtonPopup"));
            // The change-password button stands in a row of its own, which the UAE regions hide; it opens the password popup.
            TrySet(settings, "addChangePasswordButton", Button("AddChangePasswordButton", MakeUI("ChangePasswordRow", page.transform).transform, settings, "ChangePasswordButtonPopup"));
            Button("SaveLogButton", page.transform, settings, "ShowSaveLogPopup");
            ReportPanel(page.transform);
            var languages = MakeUI("LanguageList", page.transform).AddComponent(Find("CyneRa.Legacy.UIPopupListEx"));
            ((List<string>)Get(languages, "items")).AddRange(new[] { "English (UK)", "English (US)", "Chinese (Simplified) (中文)", "Chinese (Traditional) (中文)", "Japanese (日本人)", "Korean (한국인)", "Persian (ف)", "Ukrainian (українська)", "Spanish (Española)" });
            ((List<EventDelegate>)Get(languages, "onChange")).Add(new EventDelegate((MonoBehaviour)settings, "OnLanguageOptionChanged"));
            TrySet(settings, "languageList", languages);
            // The updater's installing indicator and the button that opens the version it installed, both hidden until then.
            TrySet(settings, "appInstallingLoadingIndicator", MakeUI("AppInstallingLoadingIndicator", page.transform, false));
            TrySet(settings, "openNewVersionButton", Button("OpenNewVersionButton", page.transform, settings, "OnOpenNewVersionButtonPressed", false));
            // The version line, which becomes clickable (its collider on) when a newer version is out.
            var version = MakeUI("VersionLabel", page.transform).AddComponent<UILabel>();
            version.gameObject.AddComponent<BoxCollider>();
            TrySet(settings, "versionLabel", version);
        }

        /// <summary>
        /// The teacher's student report (offered in the UAE regions to a teacher with a password): its button (idle and loading
        /// looks), the dialogue (student and content lists, the teacher's password, download and cancel) and the wrong-password panel.
        /// </summary>
        static void ReportPanel(Transform page)
        {
            var go = MakeUI("ReportGenerator", page, false);
            var report = Add(go, "CyneRa.Legacy.ReportGenerator");
            if (report == null) return;
            var listType = Find("CyneRa.Legacy.UIPopupListEx");
            var button = MakeUI("ExportReportButton", go.transform);
            TrySet(report, "NotLoading", Button("NotLoading", button.transform, report, "ShowDialogue"));
            TrySet(report, "Loading", MakeUI("Loading", button.transform, false));
            var dialogue = MakeUI("DownloadDialoguePanel", go.transform, false);
            TrySet(report, "DownloadDialoguePanel", dialogue);
            TrySet(report, "StudentDropdown", MakeUI("StudentDropdown", dialogue.transform).AddComponent(listType));
            var content = MakeUI("ContentDropdown", dialogue.transform).AddComponent(listType);
            ((List<string>)Get(content, "items")).AddRange(new[] { "All designs", "Curriculum challenges" });
            TrySet(report, "ContentDropdown", content);
            TrySet(report, "TeacherPassword", MakeInput("TeacherPassword", dialogue.transform, null, null, null));
            Button("DownloadButton", dialogue.transform, report, "GenerateReport");
            Button("CancelButton", dialogue.transform, report, "ClearDialogue");
            var error = MakeUI("DownloadErrorPanel", go.transform, false);
            Button("OkButton", error.transform, report, "ClearError");
            TrySet(report, "DownloadErrorPanel", error);
            TrySet(report, "UIBlocker", MakeUI("UIBlocker", go.transform, false));
            go.SetActive(true);
        }

        /// <summary>
        /// The new user's panels (large layout, and the small one for small screens): "let's create" starts the new user's
        /// hero ("next"), which the hero editor's finish button ends on the username panel, where the name typed is sent
        /// ("next", refused there when too short); the welcome panel's "next" then goes on into the app. Offline the name leads
        /// on to the local user's password (its submit, refused when shorter than two letters, and back to the name).
        /// </summary>
        static void NewAccountPanels(Component login, Transform loginRoot)
        {
            var letsCreate = MakeUI("LetsCreatePanel", loginRoot, false);
            var username = MakeUI("UsernamePanel", loginRoot, false);
            var welcome = MakeUI("WelcomeUserPanel", loginRoot, false);
            TrySet(login, "letsCreatePanel", letsCreate);
            TrySet(login, "usernamePanel", username);
            TrySet(login, "welcomeUserPanel", welcome);
            var offline = MakeUI("OfflineAddPasswordPanel", loginRoot, false);
            TrySet(login, "offlineAddPasswordPanel", offline);
            var offlinePasswords = new List<UIInput>();
            var start = new List<GameObject>(); var names = new List<UIInput>(); var submit = new List<GameObject>(); var headers = new List<UILabel>(); var subHeaders = new List<UILabel>();
            var questions = new List<GameObject>(); var loading = new List<GameObject>(); var welcomeNames = new List<UILabel>(); var welcomeNext = new List<UIButton>();
            foreach (var small in new[] { false, true })
            {
                var layouts = new[] { letsCreate.transform, username.transform, welcome.transform, offline.transform };
                if (small) for (int i = 0; i < layouts.Length; i++) layouts[i] = MakeUI("Small", layouts[i], false).transform;
                start.Add(Button("NextButton", layouts[0], login, "StartMakeHeroButtonPressed"));
                Button("BackButton", layouts[0], login, "BackToLoginOrNewPanel");
                headers.Add(MakeUI("HeaderLabel", layouts[1]).AddComponent<UILabel>());
                subHeaders.Add(MakeUI("SubHeaderLabel", layouts[1]).AddComponent<UILabel>());
                questions.Add(MakeUI("QuestionSprite", layouts[1], false));
                names.Add(MakeInput("NameInput", layouts[1], login, "NewUsernameInputUpdated", null));
                submit.Add(Button("NextButton", layouts[1], login, "SubmitNewUsername"));
                loading.Add(MakeUI("LoadingIndicator", layouts[1], false));
                Button("BackButton", layouts[1], login, "BackToMakingHeroPressed");
                welcomeNames.Add(MakeUI("UsernameLabel", layouts[2]).AddComponent<UILabel>());
                welcomeNext.Add(Button("NextButton", layouts[2], login, "WelcomeNextButtonPressed").GetComponent<UIButton>());
                offlinePasswords.Add(MakeInput("PasswordInput", layouts[3], null, null, null));
                offlinePasswords[offlinePasswords.Count - 1].inputType = UIInput.InputType.Password;
                Button("SubmitButton", layouts[3], login, "SubmitOfflinePassword");
                Button("BackButton", layouts[3], login, "BackFromOfflineAddPassword");
            }
            TrySet(login, "offlineAddPasswordInput", offlinePasswords);
            TrySet(login, "letsCreateNextButton", start);
            TrySet(login, "newUsernameInput", names);
            TrySet(login, "newUsernameNextButton", submit);
            TrySet(login, "usernameHeaderLabel", headers);
            TrySet(login, "usernameSubHeaderLabel", subHeaders);
            TrySet(login, "usernameQuestionSprite", questions);
            TrySet(login, "newUserLoadingIndicator", loading);
            TrySet(login, "welcomeUsernameLabel", welcomeNames);
            TrySet(login, "welcomeUserNextButton", welcomeNext);
        }

        public static void Build(Scene scene)
        {
            var cameras = Make("Cameras");
            var loginCamera = MakeCamera("LoginScreenCamera", cameras.transform, true);
            var popupsCamera = UIView(MakeCamera("PopupsCamera", cameras.transform, true), "Popups");
            var homeCamera = MakeCamera("Home3DSceneCamera", cameras.transform, false);
            // The editor's camera sits in the NGUI root of the editor (scaled 2/768 for a 768-high UI): the designs keep its
            // position local to that root.
            var shapesRig = Make("EditorUIRoot", cameras.transform);
            shapesRig.transform.localScale = Vector3.one * (2f / 768f);
            var shapesCamera = MakeCamera("ShapesCamera", shapesRig.transform, false);

            // The camera fader's black sprite fades in and out with its tween, which tells the fader when it is done.
            var fader = Add(popupsCamera.gameObject, "CyneRa.Legacy.CameraFader");
            var fade = MakeUI("fadeSprite", popupsCamera.transform, false).AddComponent<UISprite>();
            fade.color = Color.black;
            var fadeTween = fade.gameObject.AddComponent<TweenAlpha>();
            fadeTween.from = 0f;
            fadeTween.to = 1f;
            fadeTween.enabled = false;
            fadeTween.onFinished.Add(new EventDelegate((MonoBehaviour)fader, "FadeComplete"));
            TrySet(fader, "fadeSprite", fade);

            var references = Add(Make("ReferenceManagerSplash"), "CyneRa.Legacy.ReferenceManagerSplash");
            TrySet(references, "loginScreenCamera", loginCamera);
            TrySet(references, "popupsCamera", popupsCamera);
            TrySet(references, "home3DSceneCamera", homeCamera);
            TrySet(references, "editorShapesCamera", shapesCamera);
            TrySet(references, "objectsToTweenOnStart", new GameObject[0]);
            // The invisible blocker the start's popups show while they are open: the whole of the popups camera's view, on its layer,
            // where the home world (IsoWorld.IsMouseOverWalkableTerrain) and NGUI's presses meet it first.
            TrySet(references, "uiBlockerInvisible", ScreenBlocker(MakeUI("uiBlockerInvisible", popupsCamera.transform, false)));
            // The hero shown on the home world and in the hero editor: it walks with a navigation agent that drives its
            // animator (AvatarMovement places it as the animator moves).
            var heroObject = Make("EditorHero", references.transform);
            heroObject.tag = "Hero";
            heroObject.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 60f;
            // Kinematic, as a walking character's body is: it meets the hub's triggers (the planet portal).
            heroObject.AddComponent<Rigidbody>().isKinematic = true;
            heroObject.AddComponent<Animator>();
            var avatarMovement = Add(heroObject, "CyneRa.Legacy.AvatarMovement");
            var editorHero = Add(heroObject, "CyneRa.Legacy.Hero");
            // Its body, the rigged model's skinned mesh ("Base", as Hero.SetPartReferences finds it): the costume material and the skin material.
            var body = Make("Base", heroObject.transform);
            body.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = "HeroBody" };
            body.GetComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Costume" }, new Material(Shader.Find("Standard")) { name = "Skin" } };
            body.AddComponent<BoxCollider>();
            TrySet(editorHero, "baseModelTransform", body.transform);
            TrySet(editorHero, "avatarMovement", avatarMovement);
            TrySet(editorHero, "navMeshAgent", heroObject.GetComponent<UnityEngine.AI.NavMeshAgent>());
            TrySet(references, "editorHero", editorHero);

            var managers = Make("SocialManagers");
            Add(managers, "CyneRa.Legacy.PerfManager");
            // Its sound events (the settings' sound toggle mutes and unmutes through them).
            managers.AddComponent<DarkTonic.MasterAudio.EventSounds>();
            // Master Audio's sound groups: the quiz host's voice (ChallengeManager.QuizHostName), which CharacterVoice plays clip by clip
            // as the host speaks (a variation each, its clip half a second of silence).
            var masterAudio = Make("MasterAudio").AddComponent<DarkTonic.MasterAudio.MasterAudio>();
            foreach (var groupName in new[] { "BokKirkNormal", "BokKirkPositive" })
            {
                var group = Make(groupName, masterAudio.transform).AddComponent<DarkTonic.MasterAudio.MasterAudioGroup>();
                var variation = Make(groupName + "1", group.transform);
                variation.AddComponent<AudioSource>().clip = AudioClip.Create(groupName + "1", 22050, 1, 44100, false);
                group.groupVariations.Add(variation.AddComponent<DarkTonic.MasterAudio.SoundGroupVariation>());
            }
            foreach (var type in new[] { "CyneRa.Legacy.AnalyticsManager", "CyneRa.Legacy.PopupManager", "CyneRa.Legacy.NotificationsManager",
                                         "CyneRa.Legacy.TODOList", "CyneRa.Legacy.NewsManager", "CyneRa.Legacy.UserSettings", "CyneRa.Legacy.MakerAssets",
                                         "CyneRa.Legacy.Competition", "CyneRa.Legacy.MeshManager", "CyneRa.Legacy.Colours", "CyneRa.Legacy.MaskedMakers", "CyneRa.Legacy.PauseManager",
                                         // The desktop input (keys, world clicks: the login screen guards them too) and what it asks each frame.
                                         "CyneRa.Legacy.DesktopInputManager", "CyneRa.Legacy.GameMaker", "CyneRa.Legacy.MeshImporter", "CyneRa.Legacy.ShapeCapture",
                                         // The notes' manager, whose note mesh the shipped meshes are checked against as MakerAssets loads them.
                                         "CyneRa.Legacy.AnnotationsManager",
                                         // The teacher's password (the student report asks for it).
                                         "CyneRa.Legacy.TeacherPasswordAccess" })
                // (The user settings' object is "User Settings", the competition's "competition_manager": the names the design loader knows them by when a design
                // they asked for comes, DesignManager.GoToEditor.cs:353-361.)
                Add(Make(type == "CyneRa.Legacy.UserSettings" ? "User Settings" : type == "CyneRa.Legacy.Competition" ? "competition_manager" : type.Substring(type.LastIndexOf('.') + 1), managers.transform), type);
            // The hero's initial parts, the app's own (a new hero's, and offline every tab's): the hair, aura and pose the Player ships (Resources/DefaultAssets/Meshes).
            TrySet(managers.transform.Find("MeshManager").GetComponent(Find("CyneRa.Legacy.MeshManager")), "initialHeroMeshUids",
                   new List<string> { "06a77818-0d97-4918-973d-c7167a227926", "3927db9d-43c1-408f-990c-c06071a75683", "eb18d047-dcb1-4f39-b7fe-604a21492cea" });
            // The palette's colours.
            Palette(managers);
            var social = Add(Make("SocialManager", managers.transform), "CyneRa.Legacy.SocialManager");
            TrySet(social, "connectionTestURLs", new List<string>());
            // A generator build's scene: the image maker, of that product type, taking designs from the gateway's queue.
            if (Generator != null)
            {
                TrySet(social, "isImageMaker", true);
                TrySet(social, "productCreatorType", Enum.Parse(Find("CyneRa.Legacy.EnuProductType"), Generator, true));
                TrySet(social, "usePhpQueue", true);
            }
            var handler = Add(Make("HandleSocialEvents", managers.transform), "CyneRa.Legacy.HandleSocialEvents");

            // Push messages (Firebase) and the router that queues the design an opened notification names for after the login.
            var firebase = Add(Make("FirebaseManager", managers.transform), "CyneRa.Legacy.FirebaseManager");
            var router = Add(firebase.gameObject, "CyneRa.Notifications.AndroidPushNotificationRouter");

            // The home menu (tabs, top bar) is shown over both scenes; the connection test updates it before the home scene opens.
            var homeMenu = Add(MakeUI("HomeMenu", popupsCamera.transform), "CyneRa.Legacy.HomeMenu");
            // Its top bar (shown once logged in): the five tabs, each opening its screen.
            if (homeMenu != null)
            {
                var topBar = MakeUI("TopBar", homeMenu.transform, false);
                TrySet(homeMenu, "topBar", topBar);
                foreach (var tab in new[] { "challengeTab", "galleryTab", "designTab", "myDesignsTab", "meTab" })
                {
                    var button = Button(char.ToUpper(tab[0]) + tab.Substring(1), topBar.transform, null, null, true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>();
                    var open = new EventDelegate((MonoBehaviour)homeMenu, "OpenTab");
                    open.parameters[0].value = button;
                    button.onClick.Add(open);
                    TrySet(button, "selectableButtonRoot", topBar.transform);
                    TrySet(homeMenu, tab, button);
                }
            }

            // The login screen's first step, which the class login's students screen (beside it) hides.
            var loginRoot = MakeUI("LoginUI", loginCamera.transform);
            // LoginManager itself stays active when the login screen hides: replies come to it after the login too (a sync's login).
            var login = Add(Make("LoginManager", managers.transform), "CyneRa.Legacy.LoginManager");
            TrySet(router, "_firebaseManager", firebase);
            TrySet(router, "_loginManager", login);
            var panels = new[] { MakeUI("LoginOptionsPanel", loginRoot.transform), MakeUI("LoginOptionsPanelSmall", loginRoot.transform, false) };
            TrySet(login, "loginOptionFirstPanels", panels);
            TrySet(login, "loginOrNewPanel", panels[0]);
            NewAccountPanels(login, loginRoot.transform);
            TrySet(login, "loginUserPanel", MakeUI("LoginUserPanel", loginRoot.transform, false));
            TrySet(login, "loginStep1", loginRoot);
            TrySet(login, "createNewButton", new[] { Button("CreateNewButton", panels[0].transform, login, "CreateNewButtonPressed"), Button("CreateNewButtonSmall", panels[1].transform, login, "CreateNewButtonPressed") });
            // The login screen's buttons and inputs, as the scene wires them: "log in" opens the user panel, where the
            // name and password are typed and sent, or a single sign-on service is chosen (the large layout, and the
            // small one for small screens).
            foreach (var panel in panels) Button("LoginButton", panel.transform, login, "LoginButtonPressed");
            // Both layouts are in the panel's own (desktop) section, which a device placed in the UAE hides behind its public login.
            var desktop = MakeUI("DesktopSection", ((GameObject)Get(login, "loginUserPanel")).transform);
            TrySet(login, "loginDesktopSection", desktop);
            // Its message for a password that is not the user's.
            var passwordError = MakeUI("PasswordError", desktop.transform, false);
            TrySet(Add(passwordError.AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "PopupSyncPasswordWrong");
            TrySet(login, "loginPasswordError", passwordError);
            var layouts = new[] { desktop.transform, MakeUI("Small", desktop.transform, false).transform };
            var names = new List<UIInput>(); var passwords = new List<UIInput>(); var send = new List<GameObject>(); var dummies = new List<GameObject>(); var sso = new List<GameObject>();
            foreach (var layout in layouts)
            {
                names.Add(MakeInput("UsernameInput", layout, login, "UsernameTextChanged", "OnInputLoginStep1Submit"));
                var password = MakeInput("PasswordInput", layout, login, null, "OnLoginButtonPressed");
                password.inputType = UIInput.InputType.Password;
                passwords.Add(password);
                send.Add(Button("LoginButton", layout, login, "OnLoginButtonPressed", false));
                dummies.Add(MakeUI("LoginDummyButton", layout));
                Button("BackButton", layout, login, "BackToLoginOrNewPanel");
                foreach (var service in new[] { "Google", "Microsoft", "Apple", "Clever" })
                    sso.Add(Button(service + "Button", layout, login, "LoginWith" + service));
                // A login card's QR code, shown to the camera.
                Button("QRButton", layout, login, "LoginWithQR");
            }
            TrySet(login, "existingUsernameInputStep1", names);
            TrySet(login, "passwordStep1Input", passwords);
            TrySet(login, "loginButtonsC", send);
            TrySet(login, "loginDummyButtonsC", dummies);
            TrySet(login, "loginButtons", sso);
            // The UAE regions' sign-in button rows, in each layout (the regions' own services are laid out from each row's first button).
            var uaeRows = new List<GameObject>();
            foreach (var layout in layouts)
            {
                var row = MakeUI("LoginButtonsUAE", layout, false);
                MakeUI("FirstButton", row.transform);
                uaeRows.Add(row);
            }
            TrySet(login, "loginButtonsUAE", uaeRows);
            // The login panel's own create button (the one the UAE install's login, which hides the options panel, shows).
            TrySet(login, "createNewButtonOnLogin", Button("CreateNewButtonOnLogin", desktop.transform, login, "CreateNewButtonPressed"));
            // The panel shown while the QR login's scanner scans, with its cancel button.
            var qrPanel = MakeUI("QRPanel", loginRoot.transform, false);
            Button("CancelButton", qrPanel.transform, login, "CancelQR");
            TrySet(login, "qrUIPanel", qrPanel);
            TrySet(login, "offlineOverlays", new[] { MakeUI("OfflineOverlay", loginRoot.transform, false) });
            // The login screen's language selector: its button (the current language's flag and name) opens a button per
            // other language in its grid (one grid and flag for each layout, large and small: the small ones in the small
            // layout's options panel, which shows on a small screen alone). It offers the languages the app ships (the
            // language manager's list), each by its own name.
            var selectorType = Find("CyneRa.Legacy.LanguageSelector");
            var selector = selectorType != null ? MakeUI("LanguageSelector", panels[0].transform).AddComponent(selectorType) : null;
            if (selector != null)
            {
                var languageType = Find("CyneRa.Legacy.Language");
                var cultures = SmartLocalization.LanguageManager.Instance.GetAvailableLanguages.cultureInfos;
                var languages = Array.CreateInstance(languageType, cultures.Count);
                int n = 0;
                foreach (var culture in cultures)
                {
                    var language = Activator.CreateInstance(languageType);
                    Set(language, "languageCode", culture.languageCode); Set(language, "labelText", culture.nativeName);
                    Set(language, "spriteColor", Color.white); Set(language, "labelColor", Color.white); Set(language, "fontSize", 20);
                    languages.SetValue(language, n++);
                }
                TrySet(selector, "languages", languages);
                var flags = new List<UISprite>(); var languageNames = new List<UILabel>(); var grids = new List<UIGrid>(); var buttons = new List<GameObject>();
                var buttonPrefabs = MakeUI("LanguageButtonPrefabs", selector.transform, false);
                foreach (var layout in new[] { "", "Small" })
                {
                    var parent = layout == "" ? selector.transform : panels[1].transform;
                    var flag = Button("FlagButton" + layout, parent, selector, "PopupLanguages");
                    flags.Add(flag.AddComponent<UISprite>());
                    languageNames.Add(MakeUI("Label", flag.transform).AddComponent<UILabel>());
                    grids.Add(MakeUI("LanguageGrid" + layout, parent).AddComponent<UIGrid>());
                    var languageButton = MakeUI("LanguageButton" + layout, buttonPrefabs.transform);
                    languageButton.AddComponent<BoxCollider>();
                    languageButton.AddComponent<UISprite>();
                    languageButton.AddComponent<UIButton>();
                    MakeUI("Label", languageButton.transform).AddComponent<UILabel>();
                    buttons.Add(languageButton);
                }
                TrySet(selector, "selectedFlagSprite", flags);
                TrySet(selector, "languageLabel", languageNames);
                TrySet(selector, "languageButtonGrid", grids);
                TrySet(selector, "languageButton", buttons);
            }
            TrySet(login, "languageSelectors", selector != null ? new List<Component> { selector } : new List<Component>());
            // The makers logo (a quad with its material) fades out, and the main panel with it, when the login screen
            // hides; both tweens wait, disabled, until then. The logo is beside the first step, which the students screen hides.
            var logo = Make("MakersLogo", loginCamera.transform);
            logo.AddComponent<MeshFilter>();
            logo.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { name = "MakersLogo", color = Color.white };
            var logoTween = logo.AddComponent<TweenColor>();
            logoTween.from = Color.white;
            logoTween.to = new Color(1f, 1f, 1f, 0f);
            logoTween.duration = 0.5f;
            logoTween.enabled = false;
            TrySet(login, "makersLogoTweener", logoTween);
            panels[0].AddComponent<UIPanel>();
            var panelTween = panels[0].AddComponent<TweenAlpha>();
            panelTween.from = 1f;
            panelTween.to = 0f;
            panelTween.duration = 0.5f;
            panelTween.enabled = false;
            TrySet(login, "mainPanelTweener", panelTween);

            var listType = Find("CyneRa.Legacy.UIPopupListEx");
            if (listType != null)
            {
                var lists = new[] { MakeUI("UsernameList", panels[0].transform).AddComponent(listType), MakeUI("UsernameListSmall", panels[1].transform).AddComponent(listType) };
                // The saved users follow the list's first item, which starts a new name.
                foreach (var list in lists) ((List<string>)Get(list, "items")).Add("New user");
                TrySet(login, "usernameListStep1", lists);
            }

            // Prefabs the code loads from Resources, under an inactive holder.
            var prefabs = Make("Prefabs", null, false);
            // The QR scanner the QR login copies (the webcam's scanner).
            var qrScanner = Make("QRScanner", prefabs.transform);
            var decoder = Make("Decoder", qrScanner.transform).AddComponent<QRCodeDecodeController>();
            // Its device camera with the plane that shows the feed (AR's webcam view uses the copy's camera alone), which the decoder reads.
            var deviceCamera = Make("DeviceCamera", qrScanner.transform).AddComponent<DeviceCameraController>();
            deviceCamera.e_CameraPlaneObj = Make("CameraPlane", deviceCamera.transform);
            decoder.e_DeviceController = deviceCamera;
            TrySet(login, "qrPefab", qrScanner);
            var staging = Make("StagingIndicator", prefabs.transform);
            Add(staging, "CyneRa.Legacy.StagingServerIndicatorUI");
            Resources.Register("Prefabs/StagingIndicator", staging);
            // The two masked makers who come down to speak on the login screen, each a model with its animator.
            foreach (var maker in new[] { "masked_maker_male", "masked_maker_female" })
            {
                var model = Make(maker, prefabs.transform);
                Make("Model", model.transform).AddComponent<Animator>();
                Resources.Register("masked_makers/" + maker, model);
            }

            // The members-only popup (what a user who is not a member sees where members-only features are): its opening
            // panel, and its close button.
            var membersOnlyType = Find("CyneRa.Legacy.PopupMembersOnly");
            if (membersOnlyType != null)
            {
                var membersOnly = MakeUI("PopupMembersOnly", prefabs.transform);
                var popup = membersOnly.AddComponent(membersOnlyType);
                var panelType = membersOnlyType.GetNestedType("Panel");
                var open = Activator.CreateInstance(panelType);
                var panelObject = MakeUI("OpenPanel", membersOnly.transform, false);
                Set(open, "panelType", Enum.Parse(membersOnlyType.GetNestedType("PanelType"), "Open"));
                Set(open, "obj", panelObject);
                Set(open, "titleLabel", MakeUI("Title", panelObject.transform).AddComponent<UILabel>());
                Set(open, "messageLabel", MakeUI("Message", panelObject.transform).AddComponent<UILabel>());
                var memberPanels = Array.CreateInstance(panelType, 1);
                memberPanels.SetValue(open, 0);
                TrySet(popup, "panels", memberPanels);
                Button("CloseButton", membersOnly.transform, popup, "Close");
                SceneReferences.Fill(popup, 0);
                Resources.Register("Prefabs/PopupMembersOnly", membersOnly);
            }

            // The level-up stinger's 3D title, one per language (blank placeholders: the 3D text is art).
            foreach (var language in new[] { "english", "chinese", "spanish" })
                Resources.Register("3d_text/" + language, Make(language, prefabs.transform));

            // The class login screen: the class's students in a scrolled grid, one card each (the card's button picks the
            // student named on its label), and its log-out, back to the login options.
            var studentType = Find("CyneRa.Legacy.StudentDetails");
            if (studentType != null)
            {
                var mass = MakeUI("MassLoginScreen", loginCamera.transform, false);
                TrySet(login, "massLogoutButton", Button("LogoutButton", mass.transform, login, "LogOut"));
                var students = MakeUI("StudentsScrollView", mass.transform);
                students.AddComponent<UIPanel>();
                students.AddComponent<UIScrollView>();
                TrySet(login, "massLoginScreen", mass);
                TrySet(login, "studentsGrid", MakeUI("StudentsGrid", students.transform).AddComponent<UIGrid>());
                // Over it the class's student count, and its name (or, for more than one class, the list of them).
                TrySet(login, "numStudentsLabel", MakeUI("NumStudentsLabel", mass.transform).AddComponent<UILabel>());
                TrySet(login, "classNameLabel", MakeUI("ClassNameLabel", mass.transform).AddComponent<UILabel>());
                TrySet(login, "classesPopup", MakeUI("ClassesPopup", mass.transform).AddComponent(Find("CyneRa.Legacy.UIPopupListEx")));
                var card = MakeUI("StudentDetails", prefabs.transform);
                var student = card.AddComponent(studentType);
                Button("Button", card.transform, null, null);
                TrySet(student, "labelName", MakeUI("LabelName", card.transform).AddComponent<UILabel>());
                SceneReferences.Fill(student, 0);
                TrySet(login, "studentDetailsPrefab", card);
            }

            // The profile screen (the me tab opens it): its profile and settings pages. The profile page's description is
            // saved when the page closes; the settings page logs out, deletes the account, sends the log and picks the language.
            var userSettingsType = Find("CyneRa.Legacy.UserSettings");
            var userSettings = userSettingsType != null ? managers.GetComponentInChildren(userSettingsType) : null;
            if (userSettings != null) ProfileScreen(userSettings, homeMenu, popupsCamera.transform);
            // The blocker the level-up stinger shows over the home world while it is up (LevelUpStinger.cs:486, 448): the popups' kind.
            TrySet(userSettings, "uiBlocker", ScreenBlocker(MakeUI("uiBlocker", popupsCamera.transform, false)));

            // The profile's points bars: sliders with their fill sprite.
            var settingsType = Find("CyneRa.Legacy.UserSettings");
            var settings = settingsType != null ? managers.GetComponentInChildren(settingsType) : null;
            foreach (var bar in new[] { "pointsFill", "incomingPointsFill" })
            {
                var slider = MakeUI(bar, managers.transform).AddComponent<UISlider>();
                slider.foregroundWidget = MakeUI("Foreground", slider.transform).AddComponent<UISprite>();
                TrySet(settings, bar, slider);
            }
            // The star a reward's points fly as (a particle system with its trail), along a star path to the points bar, where
            // it bursts; the larger award's extra sparkle.
            if (settings != null)
            {
                GameObject Star(string name, Transform parent)
                {
                    var star = Make(name, parent);
                    star.AddComponent<ParticleSystem>();
                    Make("Trail", star.transform).AddComponent<ParticleSystem>();
                    return star;
                }
                TrySet(settings, "pointsStarPrefab", Star("PointsStar", prefabs.transform));
                TrySet(settings, "expandedPointsStarPrefab", Star("ExpandedPointsStar", prefabs.transform));
                TrySet(settings, "starPointsExplosionParticle", Star("StarPointsExplosion", managers.transform).GetComponent<ParticleSystem>());
                var starPath = Make("StarPath", managers.transform).AddComponent<iTweenPath>();
                starPath.pathName = "StarPath";
                starPath.nodes.AddRange(new[] { new Vector3(0f, -0.5f, 0f), new Vector3(-0.6f, 0.2f, 0f), new Vector3(-1.2f, 0.9f, 0f) });
                TrySet(settings, "starPaths", new[] { starPath });
            }

            // The settings' drop-down lists, each with its own items: the single sign-on service to link (with the
            // arrow it hides once linked) and who may comment (on the settings page).
            if (settings != null)
            {
                var listExType = Find("CyneRa.Legacy.UIPopupListEx");
                var link = MakeUI("LinkOAuthServicePopupList", managers.transform);
                link.AddComponent<BoxCollider>();
                MakeUI("Arrow", link.transform);
                var linkList = link.AddComponent(listExType);
                ((System.Collections.Generic.List<string>)Get(linkList, "items")).AddRange(new[] { "None", "Google", "Microsoft", "Apple", "Clever" });
                TrySet(settings, "linkOAuthServicePopupList", link);
                var commentList = MakeUI("WhoCanCommentPopupList", ((GameObject)Get(settings, "settingsSettings")).transform);
                commentList.AddComponent<BoxCollider>();
                var comment = commentList.AddComponent(listExType);
                ((System.Collections.Generic.List<string>)Get(comment, "items")).AddRange(new[] { "Everyone", "People I follow", "Nobody" });
                TrySet(settings, "whoCanCommentPopupList", comment);
            }

            // The to-do list's panel: the task grid, the task row and padding prefabs, the completed / new task popups,
            // the progress colours and an icon for each kind of task. It is on the profile page, where a task's reward is collected
            // once the user is back online (PopupTODOComplete.cs:97), and lays out its tasks when shown (TODOListUI.OnEnable).
            var todoType = Find("CyneRa.Legacy.TODOList");
            var todo = todoType != null ? managers.GetComponentInChildren(todoType) : null;
            var todoUIType = Find("CyneRa.Legacy.TODOListUI");
            if (todo != null && todoUIType != null)
            {
                var ui = MakeUI("TODOListUI", settings != null ? ((GameObject)Get(settings, "profileSettings")).transform : popupsCamera.transform).AddComponent(todoUIType);
                TrySet(ui, "taskGrid", MakeUI("TaskGrid", ui.transform).transform);
                TrySet(ui, "taskPadding", 10f);
                foreach (var (field, typeName) in new[] { ("taskDisplayPrefab", "CyneRa.Legacy.TODOTaskDisplay"), ("taskCompletePopupPrefab", "CyneRa.Legacy.PopupTODOComplete"), ("popupNewTaskPrefab", "CyneRa.Legacy.PopupTODONew") })
                {
                    var prefab = Add(MakeUI(typeName.Substring(typeName.LastIndexOf('.') + 1), prefabs.transform), typeName);
                    SceneReferences.Fill(prefab, 0);
                    TrySet(ui, field, prefab != null ? prefab.gameObject : null);
                }
                TrySet(ui, "dummyPaddingPrefab", MakeUI("DummyPadding", prefabs.transform));
                TrySet(ui, "progressColours", new[] { Color.green, Color.yellow, Color.cyan });
                var iconInfo = todoUIType.GetNestedType("IconInfo");
                var iconType = todoUIType.GetNestedType("IconType");
                var icons = Array.CreateInstance(iconInfo, Enum.GetValues(iconType).Length);
                int n = 0;
                foreach (var kind in Enum.GetValues(iconType))
                {
                    var info = Activator.CreateInstance(iconInfo);
                    iconInfo.GetField("iconType").SetValue(info, kind);
                    iconInfo.GetField("spriteName").SetValue(info, "TODO" + kind);
                    iconInfo.GetField("iconSize").SetValue(info, new Vector2(48f, 48f));
                    icons.SetValue(info, n++);
                }
                TrySet(ui, "iconInfos", icons);
                SceneReferences.Fill(ui, 0, "currentTaskCompletePopup", "currentNewTaskPopup");
                // The new tasks' popup lists each as a task row, growing up to its largest height; its button closes it.
                var newTasks = ((GameObject)Get(ui, "popupNewTaskPrefab"))?.GetComponent(Find("CyneRa.Legacy.PopupTODONew"));
                if (newTasks != null)
                {
                    TrySet(newTasks, "taskPrefab", Get(ui, "taskDisplayPrefab"));
                    TrySet(newTasks, "maxBackgroundHeight", 500f);
                    Button("CloseButton", newTasks.transform, newTasks, "Close");
                }
                // The completed task's popup: its button collects the reward.
                var complete = ((GameObject)Get(ui, "taskCompletePopupPrefab"))?.GetComponent(Find("CyneRa.Legacy.PopupTODOComplete"));
                if (complete != null) ((UIButton)Get(complete, "getRewardButton")).onClick.Add(new EventDelegate((MonoBehaviour)complete, "CollectReward"));
                TrySet(todo, "ui", ui);
            }

            // The popup manager's info popup (title, message, one button that closes it), copied under the popups root.
            var popupsType = Find("CyneRa.Legacy.PopupManager");
            var popups = popupsType != null ? managers.GetComponentInChildren(popupsType) : null;
            var simplePopupType = Find("CyneRa.Legacy.SimplePopup");
            Component infoPopup = null;
            if (popups != null && simplePopupType != null)
            {
                var info = MakeUI("PopupInfo", prefabs.transform);
                info.AddComponent<UIPanel>();
                var popup = infoPopup = info.AddComponent(simplePopupType);
                foreach (var (field, method) in new[] { ("buttonCenter", "OnCenterButtonClicked"), ("buttonLeft", "OnLeftButtonClicked"), ("buttonRight", "OnRightButtonClicked") })
                {
                    var button = Button(field, info.transform, popup, method, true, Find("CyneRa.Legacy.UIButtonSelectable"));
                    TrySet(popup, field, button.GetComponent<UIButton>());
                }
                SceneReferences.Fill(popup, 0, InfoPopupOthers);
                // Its check box (a shown, unticked one holds the yes button) is hidden until a popup asks for it.
                ((Component)Get(popup, "toggle")).gameObject.SetActive(false);
                TrySet(popups, "popupInfoPrefab", info);
            }

            // The loading indicator the login screen and the popups copy over the screen: a dimmed background and a spinner.
            var indicatorType = Find("CyneRa.Legacy.LoadingIndicator");
            if (popups != null && indicatorType != null)
            {
                var indicator = MakeUI("LoadingIndicator", prefabs.transform);
                indicator.AddComponent<UIPanel>();
                var loading = indicator.AddComponent(indicatorType);
                TrySet(loading, "background", MakeUI("Background (Overlay)", indicator.transform).AddComponent<UISprite>());
                TrySet(loading, "spinner", MakeUI("Sprite(LoadingIndicator)", indicator.transform).AddComponent<UISprite>());
                TrySet(popups, "loadingIndicatorPrefab", indicator);
            }

            if (popups != null) AccountPopups(popups, settings, prefabs.transform);
            // The popup that syncs a local (offline) user to an account on the server. Its pages: "have you an account?" (yes:
            // its name and password are sent; no: the local user's name becomes an account), another name when that one is
            // taken, which hero to keep when both users have one, and the done page; its cancel and OK buttons close it.
            var sync = popups != null ? Prefab(prefabs.transform, "PopupSyncUser", "CyneRa.Legacy.PopupSyncUser") : null;
            if (sync != null)
            {
                var have = MakeUI("DoYouHaveAccountPanel", sync.transform, false);
                Button("YesButton", have.transform, sync, "HaveAccountButtonPressed");
                Button("NoButton", have.transform, sync, "DontHaveAccountButtonPressed");
                var account = MakeUI("LoginToUserPanel", sync.transform, false);
                TrySet(sync, "usernameInput", MakeInput("UsernameInput", account.transform, null, null, null));
                var syncPassword = MakeInput("PasswordInput", account.transform, null, null, null);
                syncPassword.inputType = UIInput.InputType.Password;
                TrySet(sync, "passwordInput", syncPassword);
                Button("SubmitButton", account.transform, sync, "SubmitSyncCredentials");
                Button("BackButton", account.transform, sync, "BackFromLoginToUserPressed");
                var taken = MakeUI("NameTakenPanel", sync.transform, false);
                TrySet(sync, "nameTakenInput", MakeInput("NameInput", taken.transform, null, null, null));
                Button("SubmitButton", taken.transform, sync, "SubmitNewUsername");
                var heroes = MakeUI("MultiHeroPanel", sync.transform, false);
                foreach (var (name, method) in new[] { ("LeftHeroButton", "ChoseLeftHero"), ("RightHeroButton", "ChoseRightHero"), ("DoneButton", "HeroChoiceComplete") })
                    Button(name, heroes.transform, sync, method);
                var done = MakeUI("SuccessPanel", sync.transform, false);
                // The error page, which hides the others and the cancel: its text, and its OK closes the popup.
                var error = MakeUI("ErrorPanel", sync.transform, false);
                TrySet(Add(MakeUI("Label", error.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "PopupContent1");
                foreach (var (panel, field) in new[] { (have, "doYouHaveAccountPanel"), (account, "loginToUserPanel"), (taken, "nameTakenPanel"), (heroes, "multiHeroPanel"), (done, "successPanel"), (error, "errorPanel") })
                    TrySet(sync, field, panel);
                foreach (var (parent, name) in new[] { (sync.transform, "CancelButton"), (done.transform, "OkButton"), (error.transform, "OkButton") })
                {
                    var close = Button(name, parent, popups, "ClosePopup");
                    close.GetComponent<UIButton>().onClick[0].parameters[0].value = sync.gameObject;
                    if (name == "CancelButton") TrySet(sync, "cancelButton", close);
                }
                SceneReferences.Fill(sync, 0);
                // Each page holds its own labels, input and signs (the login page its error with its label, the enter-password page the
                // teacher's e-mail and password, the hero choice its heroes' places and borders).
                foreach (var (panel, parts) in new[] { ("loadingPanel", "syncLabel"), ("successPanel", "successLabel"), ("loginErrorObject", "loginErrorLabel"), ("loginToUserPanel", "loginErrorObject"),
                    ("nameTakenPanel", "nameTakenHeaderLabel nameTakenLabel nameTakenLoading nameTakenError"), ("enterPasswordPanel", "enterPasswordEmailLabel enterPasswordInput enterPasswordLoadingIndicator enterPasswordError") })
                    foreach (var part in parts.Split(' '))
                        (Get(sync, part) is GameObject go ? go.transform : ((Component)Get(sync, part)).transform).SetParent(((GameObject)Get(sync, panel)).transform, false);
                foreach (var list in new[] { "heroParents", "heroSelectBorders" })
                    foreach (var part in (Array)Get(sync, list)) ((Component)part).transform.SetParent(heroes.transform, false);
                // The teacher's password, which the server asks for on the enter-password page, is typed hidden as the account's is; its error says it is wrong.
                ((UIInput)Get(sync, "enterPasswordInput")).inputType = UIInput.InputType.Password;
                TrySet(Add(((GameObject)Get(sync, "enterPasswordError")).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "PopupSyncPasswordWrong");
                TrySet(popups, "syncUserPopup", sync.gameObject);
            }
            // Choosing who may comment tells the server.
            if (settings != null)
            {
                var whoCanComment = (Component)Get(settings, "whoCanCommentPopupList");
                ((List<EventDelegate>)Get(whoCanComment, "onChange")).Add(new EventDelegate((MonoBehaviour)settings, "OnCommentsOptionChanged"));
            }
            // The kinds of notification this build shows (others the server sends are ignored).
            var notificationsType = Find("CyneRa.Legacy.NotificationsManager");
            var notifications = notificationsType != null ? managers.GetComponentInChildren(notificationsType) : null;
            var kindType = Find("CyneRa.Legacy.NotificationType");
            if (notifications != null && kindType != null)
            {
                var shown = new[] { ("design_like", "IconHeart"), ("design_comment", "IconComment"), ("new_follower", "IconFollow"), ("level_up", "IconLevel"), ("direct_message", "IconMessage"),
                                    ("challenge_share", "IconShare"), ("game_share", "IconShare") };
                var kinds = Array.CreateInstance(kindType, shown.Length);
                int k = 0;
                foreach (var (kind, icon) in shown)
                {
                    var entry = Activator.CreateInstance(kindType);
                    Set(entry, "typeName", kind); Set(entry, "iconName", icon);
                    kinds.SetValue(entry, k++);
                }
                TrySet(notifications, "notificationTypes", kinds);
                // The in-app notification banner, which opens and closes with its scale tween; a click on it opens what it tells of.
                var banner = Button("inAppNotificationObject", notifications.transform, notifications, "OnInAppNotificationClicked", false);
                banner.AddComponent<TweenScale>();
                TrySet(notifications, "inAppNotificationObject", banner);
            }

            // The notifications screen: the list of notification groups and the list of the chosen group's messages.
            var messagesType = Find("CyneRa.Legacy.InfiniteScrollMessages");
            var selectedMessagesType = Find("CyneRa.Legacy.InfiniteScrollSelectedMessages");
            if (notifications != null && messagesType != null && selectedMessagesType != null)
            {
                var screen = MakeUI("MessagesScreen", settings != null ? ((GameObject)Get(settings, "profileMasterPanel")).transform : popupsCamera.transform, false);
                var groups = Scroller(screen.transform, "MessageScroller", messagesType);
                var chosen = Scroller(screen.transform, "SelectedMessageScroller", selectedMessagesType);
                TrySet(groups, "selectedMessageScroll", chosen);
                TrySet(notifications, "messageScroller", groups);
                // Their rows: a group's row selects it (its messages fill the other list).
                for (int i = 0; i < 6; i++)
                {
                    var row = Button("Row" + i, ((Component)Get(groups, "wrapContent")).transform, null, null);
                    var display = Add(row, "CyneRa.Legacy.NotificationDisplay");
                    row.GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)display, "Select"));
                    // Its reward to collect (a sale's tokens, points), shown by the row: a press collects it.
                    TrySet(display, "rewardObject", Button("rewardObject", row.transform, display, "RewardObjectPressed", false));
                    SceneReferences.Fill(display, 0);
                    // A message's row: its like and dislike hearts show their state in their sprite's name (outline or solid).
                    var message = Add(MakeUI("Row" + i, ((Component)Get(chosen, "wrapContent")).transform), "CyneRa.Legacy.SelectedNotificationDisplay");
                    SceneReferences.Fill(message, 0);
                    foreach (var heart in new[] { "likeSprite", "dislikeSprite" }) ((UISprite)Get(message, heart)).spriteName = heart + "Outline";
                }
                // The message groups as the server numbers them (the code's names for them, GetGroupFromName, and a replies group,
                // which the filter leaves out), with the code's icons in its order (GetIconNameForGroup) on placeholder colours; each
                // the filter lists is named by its label key (LabelMessages and the group's name).
                var metaType = Find("CyneRa.Legacy.NotificationGroupMetaInfo");
                var groupNames = new[] { "CyneRa", "Teacher", "News", "Likes", "Comments", "Mentions", "Invites", "Sales", "Followers", "Replies" };
                var groupIcons = new[] { "edit", "school", "heart", "chat", "heart", "mention", "invite", "dollar" };
                var metas = Array.CreateInstance(metaType, groupNames.Length);
                for (int i = 0; i < groupNames.Length; i++)
                {
                    var meta = Activator.CreateInstance(metaType);
                    Set(meta, "name", groupNames[i]); Set(meta, "iconName", "notification_" + (i < groupIcons.Length ? groupIcons[i] : "heart"));
                    Set(meta, "iconSize", new Vector2(64, 64)); Set(meta, "backgroundColour", Color.white);
                    if (groupNames[i] != "Replies") Set(meta, "labelKey", "LabelMessages" + groupNames[i]);
                    metas.SetValue(meta, i);
                }
                TrySet(notifications, "notificationGroupMetaInfos", metas);
                // The screen is the profile's messages page (its close button goes back to the profile page, as the credits' close does: the
                // profile button's press, whose group hides the messages), in the profile screen, which hides with it. The
                // page's button is its filter: pressed with the page open it opens the groups to choose from in the page (OnShowMessagesClicked;
                // the popup's buttons are made from the groups, a press of its own opens nothing), and it shows the chosen group's icon, colour and
                // label (a label of its own, which the code writes: the button's name is the language files', written again as it shows). Its
                // choices open over it, placed through the popups camera, which draws it (ButtonPopup.CreatePopupButton).
                if (settings != null)
                {
                    TrySet(settings, "messagesPanel", screen);
                    Button("CloseButton", screen.transform, (Component)Get(settings, "buttonProfile"), "OnClick");
                    var filter = ((Component)Get(settings, "buttonMessages")).gameObject;
                    var popup = Add(filter, "CyneRa.Legacy.ButtonPopup");
                    TrySet(popup, "isMessagesPopup", true);
                    TrySet(popup, "manualTrigger", true);
                    TrySet(popup, "popupPanel", MakeUI("FilterPanel", screen.transform, false));
                    TrySet(popup, "buttonGrid", MakeUI("FilterGrid", screen.transform));
                    TrySet(popup, "popupButtonPrefab", PopupChoice(prefabs.transform));
                    TrySet(popup, "selectedSprite", MakeUI("SelectedIcon", filter.transform).AddComponent<UISprite>());
                    TrySet(popup, "selectedBackground", MakeUI("SelectedBackground", filter.transform).AddComponent<UISprite>());
                    TrySet(popup, "selectedLabel", MakeUI("SelectedLabel", filter.transform).AddComponent<UILabel>());
                    TrySet(popup, "cam", popupsCamera);
                    TrySet(settings, "buttonMessagesPopup", popup);
                }
            }

            // The games the game maker offers: the maze, then the game kit.
            var gameMakerType = Find("CyneRa.Legacy.GameMaker");
            var gameMaker = gameMakerType != null ? managers.GetComponentInChildren(gameMakerType) : null;
            var maze = gameMaker != null ? Add(Make("MazeMaker", gameMaker.transform), "CyneRa.Legacy.MazeMaker") : null;
            if (maze != null)
            {
                // The ghost that races the player: a character with its animator, shown only while a saved run is raced.
                var ghost = Make("Ghost", maze.transform, false);
                ghost.AddComponent<Animator>();
                TrySet(maze, "ghost", Add(ghost, "CyneRa.Legacy.MECharacter"));
                HomeHub.HeroBody(ghost.transform);
                // The maze's avatar: a hero (the user's hero is put on it) with its animator and its MazeAvatar (MakerGame.Awake
                // takes it from there); it is shown only while a maze is played.
                var avatar = Make("avatar", maze.transform, false);
                avatar.AddComponent<Animator>();
                HomeHub.HeroBody(avatar.transform);
                Add(avatar, "CyneRa.Legacy.Hero");
                TrySet(maze, "avatar", avatar);
                // The games' item buttons (the maze's start, finish, blocks, jumps and portal; the game kit's button, billboard, person,
                // checkpoint, design display, camera places, quiz and timer), each with its icon and item type; the home references hold
                // them too (one each). One strip, the maze's and the game kit's: each game shows the items it places (ShowCorrectButtons, by
                // its validItemTypes), and the blocks panel's game part shows the strip (hidden until a game is made: StartScene).
                var itemButtons = Make("ItemButtons", maze.transform, false);
                var buttonTypes = Find("CyneRa.Legacy.SelectableButtonType");
                foreach (var (item, type) in new[] { ("StartPoint", "StartPoint"), ("EndPoint", "EndPoint"), ("IceBlock", "IceBlock"), ("LavaBlock", "LavaBlock"), ("GrassBlock", "GrassBlock"),
                                                     ("BrickBlock", "BrickBlock"), ("StoneBlock", "StoneBlock"), ("WoodBlock", "WoodBlock"), ("SingleJump", "SingleJump"), ("InfiniteJump", "InfiniteJump"),
                                                     ("ZombieBlock", "Zombie"), ("PortalBlock", "Portal"), ("Button", "Button"), ("Billboard", "Billboard"), ("Person", "Person"), ("Checkpoint", "Checkpoint"),
                                                     ("DesignDisplay", "DesignDisplay"), ("CameraPosition", "CameraPosition"), ("CameraTarget", "CameraTarget"), ("Quiz", "Quiz"), ("Timer", "Timer") })
                {
                    var button = MakeUI("add" + item + "Button", itemButtons.transform);
                    MakeUI("Icon", button.transform).AddComponent<UISprite>();
                    button.AddComponent<BoxCollider>();
                    var selectable = Add(button, "CyneRa.Legacy.UIButtonSelectable");
                    TrySet(selectable, "selectableButtonRoot", itemButtons.transform);
                    TrySet(selectable, "buttonType", Enum.Parse(buttonTypes, type));
                }
                // (Its scroll view and drag collider the game kit's longer list turns on.)
                itemButtons.AddComponent<UIScrollView>();
                var itemDisplay = Add(itemButtons, "CyneRa.Legacy.EditorButtonDisplayHandler");
                TrySet(itemDisplay, "buttons", itemButtons.GetComponentsInChildren<UIButton>(true));
                TrySet(itemDisplay, "dragCollider", Make("DragCollider", itemButtons.transform, false));
                TrySet(maze, "itemButtonParent", itemButtons.transform);
                var itemTypes = Find("DataModel.ItemType");
                Array ItemTypes(string names) { var types = names.Split(' '); var array = Array.CreateInstance(itemTypes, types.Length); for (int i = 0; i < types.Length; i++) array.SetValue(Enum.Parse(itemTypes, types[i]), i); return array; }
                const string mazeItems = "StartPoint EndPoint IceBlock LavaBlock Zombie SingleJump InfiniteJump GrassBlock BrickBlock StoneBlock WoodBlock";
                TrySet(maze, "validItemTypes", ItemTypes(mazeItems + " Portal"));
                // Its kind (the browser's maze challenges, the user's unfinished maze) and its name.
                TrySet(maze, "challengeType", Enum.Parse(Find("CyneRa.Legacy.Challenge+ChallengeType"), "maze"));
                TrySet(maze, "name", "MazeMaker");
                // The items a maze shows (each with its model, which turns): start, finish, zombie, jumps (at their item numbers), portal.
                var itemPrefabs = new GameObject[8];
                var itemPrefabHolder = Make("ItemPrefabs", maze.transform, false);
                foreach (var (index, item) in new[] { (0, "StartMarker"), (1, "EndMarker"), (2, "Ice"), (3, "Lava"), (4, "Zombie"), (5, "SingleJump"), (6, "InfiniteJump"), (7, "Portal") })
                {
                    itemPrefabs[index] = Make(item, itemPrefabHolder.transform);
                    Make("Model", itemPrefabs[index].transform);
                }
                Add(itemPrefabs[7], "CyneRa.Legacy.Portal");
                // The finish and the jumps are triggers the avatar runs into; a jump is picked up (one more jump, or endless jumps).
                foreach (var index in new[] { 1, 5, 6 }) itemPrefabs[index].AddComponent<BoxCollider>().isTrigger = true;
                foreach (var (index, pickup) in new[] { (5, "JumpRefill"), (6, "InfiniteJump") })
                    TrySet(Add(itemPrefabs[index], "CyneRa.Legacy.ItemPickup"), "itemType", Enum.Parse(Find("DataModel.ItemType"), pickup));
                TrySet(maze, "itemPrefabs", itemPrefabs);
                // The on-screen joystick the avatar also reads: its knob and background.
                var joystick = Add(MakeUI("MazeJoystick", maze.transform), "CyneRa.Maker3DStartScene.Refactor_MazeJoystick");
                foreach (var part in new[] { "_knobCanvasGroup", "_backgroundCanvasGroup" })
                    TrySet(joystick, part, MakeUI(part, joystick.transform).AddComponent<CanvasGroup>());
                TrySet(joystick, "_rectTransform", joystick.GetComponent<RectTransform>());
                // The maze tutorial (its level the design 8b6bb242-… the Player ships, DefaultAssets/Designs/MazeTutorial: two islands across a gap of
                // seven blocks, y 17 to 23, the start on the first, the finish on the second). The trigger at the first island's
                // edge stops the hero there; its hint's button goes to the editor, which turns to the bridge's view; picking add,
                // a block by the gap and the bridge built step the hints on (five); at the finish the tutorial's end panel closes it.
                var gap = Make("GapTrigger", maze.transform, false);
                gap.transform.position = new Vector3(-9.5f, -3.5f, -1f);
                var gapBox = gap.AddComponent<BoxCollider>();
                gapBox.isTrigger = true;
                gapBox.size = new Vector3(5f, 1f, 2f);
                var trigger = Add(gap, "CyneRa.Legacy.GameTrigger");
                TrySet(trigger, "triggerType", Enum.Parse(Find("CyneRa.Legacy.TriggerType"), "FinishLine"));
                var triggers = Array.CreateInstance(trigger.GetType(), 1);
                triggers.SetValue(trigger, 0);
                TrySet(maze, "gameTriggers", triggers);
                var bridgeView = Make("bridgeViewTransform", maze.transform).transform;
                bridgeView.SetPositionAndRotation(new Vector3(-9.5f, 0.5f, -20f), Quaternion.LookRotation(Vector3.forward, Vector3.up));
                TrySet(maze, "bridgeViewTransform", bridgeView);
                var hints = new GameObject[5];
                for (int i = 0; i < hints.Length; i++) hints[i] = Make("tutorialPanel" + i, maze.transform, false);
                Button("KeepMakingButton", hints[0].transform, gameMaker, "KeepMakingPressed");
                TrySet(maze, "tutorialPanels", hints);
                var tutorialEnd = Make("endGameTutorialUiPanel", maze.transform, false);
                Button("finishButton", tutorialEnd.transform, gameMaker, "EditorFinishButtonPressed");
                TrySet(maze, "endGameTutorialUiPanel", tutorialEnd);
                SceneReferences.Fill(maze, 0);
                // The finish panel holds its header, time, best time and confetti, and its button back to making the maze.
                var endUi = ((GameObject)Get(maze, "endGameUiPanel")).transform;
                foreach (var part in new[] { "endGameHeaderLabel", "endGameTimerLabel", "endGamePreviousLabel", "confettiParticle", "keepMakingButton" })
                    maze.transform.Find(part).SetParent(endUi, false);
                // The jump button holds its icon, count and space prompt; the title card its name and author.
                foreach (var (panel, parts) in new[] { ("jumpButton", new[] { "jumpIconTexture", "jumpCountCircle", "jumpCountLabel", "jumpCountInfinite", "jumpSpacePrompt" }),
                                                       ("titlePanel", new[] { "titleNameLabel", "titleAuthorLabel" }) })
                    foreach (var part in parts) maze.transform.Find(part).SetParent(((GameObject)Get(maze, panel)).transform, false);
                ((GameObject)Get(maze, "jumpCountCircle")).SetActive(true);
                var keepMaking = (GameObject)Get(maze, "keepMakingButton");
                keepMaking.AddComponent<BoxCollider>();
                keepMaking.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)gameMaker, "KeepMakingPressed"));
                // During a play its restart button starts the maze again (RestartMaze: the hero at the start, the clock from zero).
                var reset = (GameObject)Get(maze, "resetButton");
                reset.AddComponent<BoxCollider>();
                reset.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)maze, "RestartMaze"));
                // Beside it, the finish: the maze tried is published (the game browser's create panel follows).
                Button("finishButton", endUi, gameMaker, "EditorFinishButtonPressed");
                var mazeAvatar = Add(avatar, "CyneRa.Legacy.MazeAvatar");
                TrySet(mazeAvatar, "_planetTouchJoyStick", joystick);
                TrySet(mazeAvatar, "m_colliderListener", AvatarBody(avatar));
                TrySet(maze, "mazeAvatar", mazeAvatar);

                // The game kit (the game maker's second and third games: the planet's and the editor's), whose items run their
                // scripts: its avatar (as the maze's), its item models at their item numbers, each with its model, and the
                // commands the scripts name.
                var kit = Add(Make("GameKit", gameMaker.transform), "CyneRa.Legacy.GameKit");
                var kitAvatar = Make("avatar", kit.transform, false);
                kitAvatar.AddComponent<Animator>();
                HomeHub.HeroBody(kitAvatar.transform);
                Add(kitAvatar, "CyneRa.Legacy.Hero");
                TrySet(kit, "avatar", kitAvatar);
                // Its items: those its placing counts (GameKit.GetPlacingItemType), on the games' one strip.
                TrySet(kit, "itemButtonParent", itemButtons.transform);
                TrySet(kit, "validItemTypes", ItemTypes(mazeItems + " Button Billboard Person Checkpoint DesignDisplay CameraPosition CameraTarget Quiz Timer"));
                var kitPrefabHolder = Make("ItemPrefabs", kit.transform, false);
                var itemType = Find("DataModel.ItemType");
                var kitPrefabs = new GameObject[24];
                for (int i = 0; i < kitPrefabs.Length; i++)
                {
                    kitPrefabs[i] = Make(Enum.GetName(itemType, i), kitPrefabHolder.transform);
                    Make("model", kitPrefabs[i].transform);
                }
                TrySet(kit, "itemPrefabs", kitPrefabs);
                var commands = (System.Collections.IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.CommandDictionary"));
                foreach (var (command, type) in new[] { ("Add Points", "AddScore"), ("Say", "CommandSay"), ("Say On Press", "CommandSayOnPress"), ("Win Game", "WinGame"),
                                                        ("Lose Game", "LoseGame"), ("Hide", "CommandHide"), ("Reveal", "CommandReveal"), ("Move", "CommandMove"),
                                                        ("Move Camera", "CommandMoveCamera"), ("Play Animation", "CommandPlayAnimation"), ("Load Design", "LoadDesign"),
                                                        ("Display Image", "DisplayImage"), ("Display Design", "CommandDisplayDesign"), ("Destroy Colour", "DestroyColour"),
                                                        ("Show Quiz Question", "CommandShowQuizQuestion") })
                    commands[command] = ScriptableObject.CreateInstance(Find("CyneRa.Legacy.MiniGameKit." + type));
                TrySet(kit, "commandDictionary", commands);
                // A quiz's host (the game's avatar item) is animated; the quiz its command shows is a prefab of its own.
                kitPrefabs[(int)Enum.Parse(itemType, "GameKitAvatar")].AddComponent<Animator>();
                GameKitQuiz.Register(kit.transform);
                TrySet(kit, "challengeType", Enum.Parse(Find("CyneRa.Legacy.Challenge+ChallengeType"), "gameKit"));
                TrySet(kit, "name", "GameKit");
                // A game item's script editor (an item clicked while the game is made): its title, its grid (Script.UpdateUI fills it with
                // copies of the rows held below, wiring their buttons and inputs) and its close. The rows: an event (its name, add and
                // clear), a command (its list of commands; under On Item Complete its link button and filter too), a parameter's input, a
                // checkpoint's level button (its label) and link input, and a character's camera move and camera point with their buttons.
                var scriptPanel = MakeUI("scriptEditorPanel", kit.transform, false);
                TrySet(kit, "scriptEditorPanel", scriptPanel);
                TrySet(kit, "selectedItemTitleLabel", MakeUI("selectedItemTitleLabel", scriptPanel.transform).AddComponent<UILabel>());
                TrySet(kit, "scriptEditorGrid", MakeUI("scriptEditorGrid", scriptPanel.transform).AddComponent<UIGrid>());
                Button("CloseButton", scriptPanel.transform, kit, "DeselectItemObject");
                var scriptRows = Make("ScriptRows", kit.transform, false).transform;
                foreach (var (field, parts) in new[] { ("scriptEventUIPrefab", "Label,button (Add),button (Clear)"), ("scriptCommandUIPrefab", "CommandList"),
                    ("scriptCommandUIPrefabWithLink", "CommandList,button (Link),LinkFilterInput"), ("scriptParameterUIPrefab", "ParameterInput"),
                    ("scriptOpenLevelButtonUIPrefab", "Label"), ("scriptLinkLevelInputUIPrefab", ""), ("scriptCommandUIMoveCameraPrefab", "button (Add),button (Clear),button (Play)"),
                    ("scriptDataTypeUICameraPointPrefab", "button (Clear),button (Show),button (Set)") })
                {
                    var row = field == "scriptOpenLevelButtonUIPrefab" ? Button(field, scriptRows, null, null)
                        : field == "scriptLinkLevelInputUIPrefab" ? MakeInput(field, scriptRows, null, null, null).gameObject : MakeUI(field, scriptRows);
                    foreach (var part in parts.Split(',', StringSplitOptions.RemoveEmptyEntries))
                        if (part == "Label") MakeUI(part, row.transform).AddComponent<UILabel>();
                        else if (part == "CommandList") Add(MakeUI(part, row.transform), "CyneRa.Legacy.UIPopupListEx");
                        else if (part.EndsWith("Input")) MakeInput(part, row.transform, null, null, null);
                        else if (part == "button (Link)") EditorReplayer.StateButton(row.transform, part, "Linked", "Unlinked");
                        else Button(part, row.transform, null, null);
                    TrySet(kit, field, row);
                }
                SceneReferences.Fill(kit, 0);
                // The end panel holds its header, score and confetti, its make button, back to making the game, and its play-again
                // button, which starts the game over.
                var endPanel = ((GameObject)Get(kit, "endGamePanel")).transform;
                foreach (var part in new[] { "endGameHeaderLabel", "endGameScoreLabel", "confettiParticle", "endGameMakeButton" })
                    kit.transform.Find(part).SetParent(endPanel, false);
                // The jump button holds its icon, count and space prompt; the title card its name and author.
                foreach (var (panel, parts) in new[] { ("jumpButton", new[] { "jumpIconTexture", "jumpCountCircle", "jumpCountLabel", "jumpCountInfinite", "jumpSpacePrompt" }),
                                                       ("titlePanel", new[] { "titleNameLabel", "titleAuthorLabel" }) })
                    foreach (var part in parts) kit.transform.Find(part).SetParent(((GameObject)Get(kit, panel)).transform, false);
                ((GameObject)Get(kit, "jumpCountCircle")).SetActive(true);
                var make = (GameObject)Get(kit, "endGameMakeButton");
                make.AddComponent<BoxCollider>();
                make.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)gameMaker, "KeepMakingPressed"));
                Button("playAgainButton", endPanel, kit, "RestartGame");
                var kitMazeAvatar = Add(kitAvatar, "CyneRa.Legacy.MazeAvatar");
                TrySet(kitMazeAvatar, "_planetTouchJoyStick", joystick);
                TrySet(kitMazeAvatar, "m_colliderListener", AvatarBody(kitAvatar));
                TrySet(kit, "mazeAvatar", kitMazeAvatar);
                TrySet(gameMaker, "games", new[] { maze, kit, kit });
            }
            // The rating a game played from the browser asks for at its finish (as a mission's finish does), with its cancel, back to the end panel.
            if (gameMaker != null) Button("CancelButton", EditorFinish.Rating(gameMaker, "Game").transform, gameMaker, "CancelRateGame");

            // The news modal the login reply opens: a scroll view with its grid and scroll bar, and the news row prefab.
            var newsType = Find("CyneRa.Legacy.NewsManager");
            var news = newsType != null ? managers.GetComponentInChildren(newsType) : null;
            if (news != null)
            {
                // (A modal: it holds back presses on what is behind it, as the popups' blocker does.)
                var modal = ScreenBlocker(MakeUI("NewsModal", popupsCamera.transform, false));
                var view = MakeUI("Scroll View", modal.transform);
                view.AddComponent<UIPanel>();
                var scroll = view.AddComponent<UIScrollView>();
                var bar = MakeUI("NewsScrollBar", modal.transform).AddComponent<UIScrollBar>();
                scroll.verticalScrollBar = bar;
                TrySet(news, "newsModal", modal);
                // Its close button (closing tells the server the news was seen).
                Button("CloseButton", modal.transform, news, "CloseNewsModal");
                TrySet(news, "newsItemGrid", MakeUI("Grid", view.transform).AddComponent<UIGrid>().gameObject);
                TrySet(news, "newsScrollBar", bar.gameObject);
                var item = Add(MakeUI("NewsItem", prefabs.transform), "CyneRa.Legacy.NewsItem");
                SceneReferences.Fill(item, 0);
                TrySet(news, "newsItemPrefab", item.gameObject);
            }
            // The panel a teacher's pause shows under its popup to hold back every press (PauseManager.Pause), as the popups' blocker does.
            var pauseType = Find("CyneRa.Legacy.PauseManager");
            if (pauseType != null) TrySet(managers.GetComponentInChildren(pauseType), "NGUIPanel", ScreenBlocker(MakeUI("PausePanel", popupsCamera.transform, false)));

            // The account and social screens' own controls.
            AccountControls.Build(login, settings, popups, notifications, prefabs.transform);

            // Every other reference the scene file sets gets a plain object of its own (the game maker's editor control panel is the start scene's blocks panel;
            // the to-do list's open popups are none until a task shows one; the competition's zone and description panels are the start scene's, which
            // ReferenceManagerStart.Start hands it, ReferenceManagerStart.cs:378-398, and its entry page's, SetDesignOnCompetitionEntryPage, nothing calls).
            foreach (var root in new[] { references.gameObject, cameras, managers, loginRoot, prefabs })
                foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                    SceneReferences.Fill(component, 1, component == infoPopup ? InfoPopupOthers : component == popups ? OpenPopups : component == login ? OpenLoginPopups : component == settings ? OpenSettingsPopups
                                                       : component == gameMaker ? new[] { "editorControlPanel" }
                                                       : component.GetType().FullName == "CyneRa.Legacy.Competition"
                                                       ? Array.ConvertAll(Array.FindAll(component.GetType().GetFields(), f => typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)), f => f.Name)
                                                       : component.GetType() == todoUIType ? new[] { "currentTaskCompletePopup", "currentNewTaskPopup" } : new string[0]);
            // The microphone records only when a note asks it to.
            TrySet((Component)Get(references, "micInput"), "shouldAutoRecord", false);
            // The shape capture's two capture cameras lay their viewports out against the popups camera.
            var capture = Find("CyneRa.Legacy.ShapeCapture") is Type captureType ? managers.GetComponentInChildren(captureType) : null;
            foreach (var field in new[] { "blockerCaptureCamera", "shaperCaptureCamera" })
                if (capture != null && Get(capture, field) is Camera captureCamera && captureCamera.GetComponent<UIViewport>() == null) captureCamera.gameObject.AddComponent<UIViewport>();
            // The wheels' and trucks' colour pickers each edit their colours with a colour picker of their own, shown with its tab.
            foreach (var field in new[] { "wheelsColorPicker", "trucksColorPicker" })
            {
                if (!(Get(references, field) is Component picker) || Get(picker, "colorPicker") != null) continue;
                var colorPicker = Add(MakeUI("ColorPicker", picker.transform, false), "CyneRa.Legacy.ColorPicker");
                TrySet(colorPicker, "materialColorPicker", picker);
                SceneReferences.Fill(colorPicker, 0);
                TrySet(picker, "colorPicker", colorPicker);
            }
            // The objects made for the login manager's references belong to the login screen: they hide with it.
            var madeForLogin = new List<Transform>();
            foreach (Transform child in login.transform) madeForLogin.Add(child);
            foreach (var child in madeForLogin) child.SetParent(loginRoot.transform, false);
            // Its parts go in the panels it shows them with (the parent's follow search, the new user's name, the school and class steps,
            // the password step, the user type, the key and the tell-me-more form, the promoted sign-in's anchor); those no code reads or
            // shows (the C inputs, the user button's label, the student label the students screen swaps for the one picked) are hidden.
            foreach (var (panel, parts) in new[] { ("parentCarerPanel", "parentUsernameSearchInput parentUsernameSearchButton followingUsersGrid"),
                ("createNewUserPanel", "newUsernameStep1 newUserInputLabel newUsernameSubmitButton"), ("loginStep1_5", "inputUsernameStep1_5 messageLabelStep1_5"),
                ("loginStep1_5_1", "step1_5_1SchoolPopup step1_5_1ClassPopup step1_5_1SchoolLabel step1_5_1ClassLabel"),
                ("loginStep3a", "inputPasswordStep3a labelLicenceDescriptionStep3a categoryListStep3a iconLicenceTick autoLoginCheckboxes"),
                ("userTypePanel", "userTypeHeaderLabel"), ("enterKeyPanel", "enterKeyHeaderLabel dontHaveAKeyButtonLabel enterKeyInput"),
                ("tellMeMorePanel", "tellMeMoreNameInput tellMeMoreEmailInput tellMeMoreSchoolInput tellMeMoreYearLevelInput"), ("_promoSSOAnchor", "_promoSSOButton"),
                (null, "usernameInputC passwordInputC userButtonLabel selectedStudentName") })
                foreach (var part in parts.Split(' '))
                    foreach (var item in Get(login, part) is System.Collections.IEnumerable items ? items : new[] { Get(login, part) })
                    {
                        var go = item is Component c ? c.gameObject : (GameObject)item;
                        if (panel == null) go.SetActive(false);
                        else go.transform.SetParent(((GameObject)Get(login, panel)).transform, false);
                    }
            // The scene's cameras: the four above and the design-bounds and manipulation-controls cameras (the advance module turns off the sixth).
            TrySet(references, "sceneCameras", new List<Camera> { loginCamera, popupsCamera, homeCamera, shapesCamera,
                (Camera)Get(references, "designBoundsCamera"), (Camera)Get(references, "manipulationControlsCamera") });
            // The profile's connection label is localised by key.
            if (settings != null) Add(((Component)Get(settings, "profileConnectionSubStatusLabel")).gameObject, "CyneRa.Legacy.SL_NGUILabel");
            // The profile screen holds its online and offline panels (the offline one the connection status) and indicator, its
            // profile page the points, level, medal and token counts and points fills; the settings page the user's email,
            // member status, join date, name, class and password heading.
            if (settings != null)
                foreach (var (panel, parts) in new[] { ("profileOfflinePanel", "profileConnectionStatusLabel profileConnectionSubStatusLabel"),
                    ("profileMasterPanel", "profileOnlinePanel profileOfflinePanel profileConnectionIndicatorSprite"),
                    ("profileSettings", "profileSettingsPointsLabel profileSettingsLevelNameLabel profileSettingsLevelNumLabel profileSettingsMedalCount profileSettingsTokenCountLabel profilePointsFill profilePanelPointsSlider"),
                    ("settingsSettings", "emailLabel emailHeaderLabel memberStatusLabel memberEditButton memberJoinButton joinDateLabel settingUsernameLabel classNameLabel passwordHeadingLabel") })
                    foreach (var part in parts.Split(' '))
                        (Get(settings, part) is GameObject go ? go.transform : ((Component)Get(settings, part)).transform).SetParent(((GameObject)Get(settings, panel)).transform, false);
        }
    }
}
