using System.Collections.Generic;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The account and social screens' own controls, in the panels where the code shows them, each wired to the method the
    /// code names: the settings page's toggles, lists and buttons (and the profile page's hero button), another maker's
    /// profile popup's more menu (report, block), the in-app notification's close button and the messages' follow, go,
    /// like, dislike, report and reply buttons (with the reply popup).
    /// </summary>
    public static class AccountControls
    {
        static UIToggle Toggle(string name, Transform parent, Component target, string method)
        {
            var toggle = MakeUI(name, parent).AddComponent<UIToggle>();
            toggle.gameObject.AddComponent<BoxCollider>();
            toggle.onChange.Add(new EventDelegate((MonoBehaviour)target, method));
            return toggle;
        }

        public static void Build(Component login, Component settings, Component popups, Component notifications, Transform prefabs)
        {
            if (login != null) LoginScreen(login, popups, prefabs);
            if (popups != null) PopupButtons(popups, prefabs);
            if (settings != null) SettingsPage(settings);
            if (popups != null) UserPopupMenu(popups);
            if (popups != null) CreditsPopup(popups, prefabs);
            MembersOnlyPanels(prefabs.Find("PopupMembersOnly"));
            if (notifications != null) Messages(notifications, settings, popups, prefabs);
        }

        /// <summary>
        /// The settings page: the metric, tooltips, sound, quality, blocker lines and tips toggles; the release stream list; the
        /// member, class code and school subscription buttons; the sign-in service to link (its list shows its choice on the
        /// label the link button reads); the Polar panels (connect, unlink); the credits button beside the page buttons; the
        /// question box (its table of bubbles); and the profile page's hero button.
        /// </summary>
        static void SettingsPage(Component settings)
        {
            var master = ((GameObject)Get(settings, "profileMasterPanel")).transform;
            var page = ((GameObject)Get(settings, "settingsSettings")).transform;
            foreach (var (field, method) in new[] { ("measurementSystemToggle", "OnMeasurementsToggled"), ("tooltipsToggle", "OnTooltipsToggled"), ("soundToggle", "OnSoundToggled"),
                                                    ("qualityToggle", "OnQualityToggleToggled"), ("blockerGridToggle", "OnBlockerLinesToggled"), ("showTipButtonsCheckbox", "OnShowTipsCheckboxChanged") })
                TrySet(settings, field, Toggle(char.ToUpper(field[0]) + field.Substring(1), page, settings, method));
            // The metric toggle starts on: the code turns it off only for imperial measurements (DimensionsManager).
            ((UIToggle)Get(settings, "measurementSystemToggle")).startsActive = true;
            var streams = (Component)MakeUI("StreamSelectionPopup", page).AddComponent(Find("CyneRa.Legacy.UIPopupListEx"));
            ((List<EventDelegate>)Get(streams, "onChange")).Add(new EventDelegate((MonoBehaviour)settings, "OnReleaseStreamOptionChanged"));
            TrySet(settings, "StreamSelectionPopup", streams);
            Button("MemberJoinButton", page, settings, "MemberJoinButtonPressed");
            TrySet(settings, "addClassCodeButton", Button("AddClassCodeButton", page, settings, "AddClassCodeButtonPressed").GetComponent<UIButton>());
            Button("SchoolSubscriptionButton", page, settings, "SchoolSubscriptionButtonPressed");

            var link = MakeUI("LinkOAuthServicePanel", page);
            TrySet(settings, "linkOAuthServicePanel", link);
            var list = (GameObject)Get(settings, "linkOAuthServicePopupList");
            list.transform.SetParent(link.transform, false);
            var shown = MakeUI("Label", list.transform).AddComponent<UILabel>();
            TrySet(list.GetComponent(Find("CyneRa.Legacy.UIPopupListEx")), "textLabel", shown);
            ((List<EventDelegate>)Get(list.GetComponent(Find("CyneRa.Legacy.UIPopupListEx")), "onChange")).Add(new EventDelegate((MonoBehaviour)settings, "OnLinkWithOAuth2ServicesChange"));
            TrySet(settings, "linkOAuthService", shown);
            var linkButton = Button("LinkOAuthServiceButton", link.transform, settings, "OnLinkOAuthServiceButtonPressed", true, Find("CyneRa.Legacy.UIButtonSelectable"));
            TrySet(linkButton.GetComponent<UIButton>(), "isSelectable", false);
            TrySet(linkButton.GetComponent<UIButton>(), "selectableButtonRoot", link.transform);
            TrySet(settings, "linkOAuthServiceButton", linkButton.GetComponent<UIButton>());
            TrySet(settings, "linkOAuthServiceButtonLabel", MakeUI("Label", linkButton.transform).AddComponent<UILabel>());
            TrySet(settings, "linkOAuthServiceButtonBorder", MakeUI("Border", linkButton.transform).AddComponent<UISprite>());
            TrySet(settings, "linkOAuthServiceButtonBackground", MakeUI("Background", linkButton.transform).AddComponent<UISprite>());

            foreach (var (field, button, method) in new[] { ("polarUnlinkedPanel", "ConnectToPolarButton", "ConnectToPolarButtonPressed"), ("polarLinkedPanel", "UnlinkPolarButton", "UnlinkPolarButtonPressed") })
            {
                var panel = MakeUI(char.ToUpper(field[0]) + field.Substring(1), page, false);
                Button(button, panel.transform, settings, method);
                TrySet(settings, field, panel);
            }
            var credits = Button("ButtonCredits", master.Find("ProfileButtons"), settings, "OnShowCreditsClicked", true, Find("CyneRa.Legacy.UIButtonSelectable"));
            TrySet(Add(MakeUI("Label", credits.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "CreditsLabel");
            TrySet(settings, "buttonCredits", credits.GetComponent<UIButton>());
            TrySet(credits.GetComponent<UIButton>(), "selectableButtonRoot", master.Find("ProfileButtons"));

            // The question box: what is asked is sent to the makers' support and shows as a bubble (a chat bubble prefab
            // with its label) in the table, where the answers come too.
            var questions = MakeUI("QuestionSettings", page);
            TrySet(settings, "questionSettings", questions);
            TrySet(settings, "questionInput", MakeInput("QuestionInput", questions.transform, null, null, null));
            Button("AskButton", questions.transform, settings, "OnAskButtonPressed");
            var table = MakeUI("QuestionTable", questions.transform).AddComponent<UITable>();
            TrySet(settings, "askAQuestionGridTransform", table.transform);
            var held = MakeUI("QuestionBubblePrefabs", questions.transform, false);
            foreach (var field in new[] { "questionBubblePrefab", "answerBubblePrefab" })
            {
                var bubble = Add(MakeUI(char.ToUpper(field[0]) + field.Substring(1, field.Length - 7), held.transform), "CyneRa.Legacy.ChatBubble");
                TrySet(bubble, "msgLabel", MakeUI("Label", bubble.transform).AddComponent<UILabel>());
                TrySet(settings, field, bubble.gameObject);
            }

            ParentPage(settings, master);

            // The profile page's hero: a click shows the user's hero.
            Button("DisplayHeroButton", ((GameObject)Get(settings, "profileSettings")).transform, settings, "DisplayHeroClicked");
        }

        /// <summary>
        /// The login screen: choosing a saved user from the user list puts the name in the login's name field; beside the
        /// Google sign-in button (in each layout) the button that opens Google's log-out page (another Google account); the
        /// forgot-password button and the new name's randomise button; the teacher's password panel (in each layout) a forgotten
        /// password opens offline on a device with a teacher's PIN, or the UAE server's "ask your teacher": its message, the PIN
        /// (its border turns red when wrong), submit and close; the panels a new account made from a school's network goes
        /// through; and the class login screen's new student button and popup.
        /// </summary>
        static void LoginScreen(Component login, Component popups, Transform prefabs)
        {
            foreach (var list in (System.Collections.IEnumerable)Get(login, "usernameListStep1"))
                ((List<EventDelegate>)Get(list, "onChange")).Add(new EventDelegate((MonoBehaviour)login, "OnUsernameDropdownOptionChanged"));
            foreach (var google in (System.Collections.IEnumerable)Get(login, "loginButtons"))
                if (((GameObject)google).name == "GoogleButton")
                    Button("GoogleLogoutButton", ((GameObject)google).transform.parent, login, "GoogleAccountsLogoutButtonPressed");

            // The UAE public login a device the server places in the UAE gets (its sign-in services laid out from the anchor's
            // first place), beside the login panel's own (desktop) section, and its more-options button, which shows that section.
            var loginPanel = (GameObject)Get(login, "loginUserPanel");
            var uaePublic = MakeUI("LoginUAEPublic", loginPanel.transform.parent, false);
            TrySet(login, "loginUAEPublic", uaePublic);
            var anchor = MakeUI("SSOButtonAnchor", uaePublic.transform);
            MakeUI("FirstButton", anchor.transform);
            TrySet(login, "uaePublicSSOButtonAnchor", anchor);
            Button("MoreOptionsButton", uaePublic.transform, login, "MoreOptionsUAEButtonPressed");
            // The desktop section's more-options button (shown when the server names more sign-in services) opens their list
            // (closed again by its close button), a copy of the service button for each: its label, icon and spinner.
            var desktop = ((GameObject)Get(login, "loginDesktopSection")).transform;
            TrySet(login, "moreOptionsButton", Button("MoreOptionsButton", desktop, login, "MoreOptionsButtonPressed", false));
            var moreOptions = MakeUI("MoreOptionsPanel", desktop, false);
            TrySet(login, "moreOptionsPanel", moreOptions);
            Button("CloseButton", moreOptions.transform, login, "CloseMoreOptionsButtonPressed");
            var service = Add(Button("OAuthButton", prefabs, null, null), "CyneRa.Common.Util.OAuthButtonTemplate");
            TrySet(service, "button", service.GetComponent<UIButton>());
            TrySet(service, "displayText", MakeUI("Label", service.transform).AddComponent<UILabel>());
            TrySet(service, "texture", MakeUI("Icon", service.transform).AddComponent<UITexture>());
            TrySet(service, "labelScrollerPanel", MakeUI("LabelScroller", service.transform).AddComponent<UIPanel>());
            TrySet(service, "loadingController", Add(MakeUI("LoadingIndicator", service.transform), "CyneRa.UI.LoadingRotateUI"));
            TrySet(login, "oAuthButtonTemplate", service);
            // In each layout: the login panel's forgot-password button (its label, the forgot-password popup's title, and its spinner
            // while the link is asked for) and the new name's button that asks the server for a random free one.
            var forgotLabels = new List<UILabel>(); var forgotLoading = new List<GameObject>();
            foreach (var layout in new[] { desktop, desktop.Find("Small") })
            {
                var forgot = Button("ForgotPasswordButton", layout, null, null);
                TrySet(Add(forgot, "CyneRa.Legacy.EventManager"), "clicktype", System.Enum.Parse(Find("CyneRa.Legacy.EventManager+enuClickType"), "ResetPassword"));
                var forgotLabel = MakeUI("Label", forgot.transform).AddComponent<UILabel>();
                TrySet(Add(forgotLabel.gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "PopupTitle5");
                forgotLabels.Add(forgotLabel);
                forgotLoading.Add(MakeUI("LoadingIndicator", forgot.transform, false));
            }
            TrySet(login, "forgotPasswordLabel", forgotLabels.ToArray());
            TrySet(login, "forgotPasswordLoadingIndicator", forgotLoading.ToArray());
            var usernamePanel = ((GameObject)Get(login, "usernamePanel")).transform;
            foreach (var layout in new[] { usernamePanel, usernamePanel.Find("Small") }) Button("RandomiseButton", layout, login, "RandomiseName");
            var teacherPanels = new List<GameObject>(); var teacherLabels = new List<UILabel>(); var teacherInputs = new List<UIInput>(); var teacherBorders = new List<UISprite>();
            foreach (var panelName in new[] { "TeacherPasswordPanel", "TeacherPasswordPanelSmall" })
            {
                var panel = MakeUI(panelName, loginPanel.transform.parent, false);
                teacherPanels.Add(panel);
                teacherLabels.Add(MakeUI("Label", panel.transform).AddComponent<UILabel>());
                var pin = MakeInput("PasswordInput", panel.transform, null, null, null);
                pin.inputType = UIInput.InputType.Password;
                teacherInputs.Add(pin);
                teacherBorders.Add(MakeUI("Border", pin.transform).AddComponent<UISprite>());
                Button("SubmitButton", panel.transform, login, "SubmitTeacherPassword");
                Button("CloseButton", panel.transform, login, "CloseTeacherPasswordPanel");
            }
            TrySet(login, "teacherPasswordPanel", teacherPanels);
            TrySet(login, "teacherPasswordLabel", teacherLabels);
            TrySet(login, "teacherPasswordInput", teacherInputs);
            TrySet(login, "teacherPasswordBorder", teacherBorders);

            // A new account made from a school's network: the detected class's panel (yes, it is mine; no, not at school), the
            // choice of its classes (next, back) and the student's real name and grade (submit, back).
            var loginRoot = ((GameObject)Get(login, "loginUserPanel")).transform.parent;
            var detected = MakeUI("IpDetectedPanel", loginRoot, false);
            var choice = MakeUI("ClassChoicePanel", loginRoot, false);
            var realName = MakeUI("RealNamePanel", loginRoot, false);
            TrySet(login, "ipDetectedPanel", detected);
            TrySet(login, "classChoicePanel", choice);
            TrySet(login, "realNamePanel", realName);
            var classNames = new List<UILabel>(); var classLists = new List<Component>(); var classLoading = new List<GameObject>();
            var headers = new List<UILabel>(); var subHeaders = new List<UILabel>(); var names = new List<UIInput>(); var grades = new List<Component>();
            var nameBorders = new List<UISprite>(); var gradeBorders = new List<UISprite>(); var nameLoading = new List<GameObject>();
            foreach (var small in new[] { false, true })
            {
                var layouts = new[] { detected.transform, choice.transform, realName.transform };
                if (small) for (int i = 0; i < layouts.Length; i++) layouts[i] = MakeUI("Small", layouts[i], false).transform;
                classNames.Add(MakeUI("ClassNameLabel", layouts[0]).AddComponent<UILabel>());
                Button("YesButton", layouts[0], login, "YesInSchoolPressed");
                Button("NoButton", layouts[0], login, "NotInSchoolPressed");
                classLists.Add(MakeUI("ClassList", layouts[1]).AddComponent(Find("CyneRa.Legacy.UIPopupListEx")));
                classLoading.Add(MakeUI("LoadingIndicator", layouts[1], false));
                Button("NextButton", layouts[1], login, "ClassCodeNextButtonPressed");
                Button("BackButton", layouts[1], login, "BackToIpDetectedPanel");
                headers.Add(MakeUI("HeaderLabel", layouts[2]).AddComponent<UILabel>());
                subHeaders.Add(MakeUI("SubHeaderLabel", layouts[2]).AddComponent<UILabel>());
                var realNameInput = MakeInput("RealNameInput", layouts[2], null, null, null);
                Add(realNameInput.gameObject, "CyneRa.Legacy.SL_NGUIInput");
                names.Add(realNameInput);
                nameBorders.Add(MakeUI("Border", realNameInput.transform).AddComponent<UISprite>());
                var grade = MakeUI("GradeList", layouts[2]).AddComponent(Find("CyneRa.Legacy.UIPopupListEx"));
                ((List<string>)Get(grade, "items")).AddRange(new[] { "Grade", "Year 5", "Year 6", "Year 7", "Year 8", "Year 9" });
                TrySet(grade, "defaultItem", "Grade");
                grades.Add(grade);
                gradeBorders.Add(MakeUI("Border", grade.transform).AddComponent<UISprite>());
                nameLoading.Add(MakeUI("LoadingIndicator", layouts[2], false));
                Button("SubmitButton", layouts[2], login, "SubmitRealName");
                Button("BackButton", layouts[2], login, "BackFromRealName");
            }
            TrySet(login, "ipDetectedClassName", classNames);
            TrySet(login, "classChoicePopup", classLists);
            TrySet(login, "classChoiceLoading", classLoading);
            TrySet(login, "realNameHeader", headers);
            TrySet(login, "realNameSubHeader", subHeaders);
            TrySet(login, "realNameInput", names);
            TrySet(login, "realNameGradePopup", grades);
            TrySet(login, "realNameInputBorder", nameBorders);
            TrySet(login, "realNameGradeBorder", gradeBorders);
            TrySet(login, "realNameLoadingIndicator", nameLoading);

            // The class login screen's button that makes a new student of the class, in the popup it opens: the student's
            // name (its border turns back from red as it is edited), submit, its spinner and the taken-name message, and cancel.
            var mass = (GameObject)Get(login, "massLoginScreen");
            if (mass == null) return;
            Button("CreateStudentButton", mass.transform, login, "OnCreateStudentUserButtonPressed");
            var go = MakeUI("PopupCreateStudent", prefabs);
            go.AddComponent<UIPanel>();
            var popup = Add(go, "CyneRa.Legacy.PopupCreateAccount");
            var name = MakeInput("UsernameInput", go.transform, popup, null, "OnSubmitCreateStudent");
            var border = MakeUI("Border", name.transform).AddComponent<UISprite>();
            border.color = Color.white;
            var edited = new EventDelegate((MonoBehaviour)popup, "OnTextChanged");
            edited.parameters[0].value = border;
            name.onChange.Add(edited);
            TrySet(popup, "usernameUIInput", name);
            TrySet(popup, "loadingIndicator", MakeUI("LoadingIndicator", go.transform, false));
            TrySet(popup, "usernameTakenObj", MakeUI("UsernameTaken", go.transform, false));
            TrySet(popup, "submitButton", Button("SubmitButton", go.transform, popup, "OnSubmitCreateStudent"));
            var cancel = Button("CancelButton", go.transform, popups, "ClosePopup");
            cancel.GetComponent<UIButton>().onClick[0].parameters[0].value = go;
            TrySet(popup, "cancelButton", cancel);
            TrySet(login, "createStudentPopupPrefab", go);
        }

        /// <summary>
        /// The sync popup's teacher page (its password submitted, or another account), UAE page (the UAE sign-in) and other-name
        /// page's randomise button; the info popup's body, which opens the link a popup carries; the abuse report's options'
        /// icons and colours and its e-mail page's more-info button (the privacy policy).
        /// </summary>
        static void PopupButtons(Component popups, Transform prefabs)
        {
            var sync = ((GameObject)Get(popups, "syncUserPopup"))?.GetComponent(Find("CyneRa.Legacy.PopupSyncUser"));
            if (sync != null)
            {
                var page = ((GameObject)Get(sync, "enterPasswordPanel")).transform;
                Button("SubmitButton", page, sync, "EnterPasswordSubmit");
                ((UIInput)Get(sync, "enterPasswordInput")).onSubmit.Add(new EventDelegate((MonoBehaviour)sync, "EnterPasswordSubmit"));
                Button("DifferentAccountButton", page, sync, "EnterPasswordUseDifferentAccountPressed");
                Button("UAEMOEButton", ((GameObject)Get(sync, "loginToUAEPanel")).transform, sync, "LoginWithUAEMOEPressed");
                Button("RandomiseButton", ((GameObject)Get(sync, "nameTakenPanel")).transform, sync, "RandomiseName");
            }
            var info = ((GameObject)Get(popups, "popupInfoPrefab"))?.GetComponent(Find("CyneRa.Legacy.SimplePopup"));
            if (info != null) Button("Body", info.transform, info, "OnPopupClicked");
            // The report's options each show their icon on their colour (a user's report sets both).
            foreach (var options in prefabs.GetComponentsInChildren(Find("CyneRa.Legacy.ReportOptionsScreen"), true))
            {
                var icons = new UISprite[3]; var colours = new UISprite[3];
                for (int i = 0; i < 3; i++)
                {
                    var option = options.transform.Find("Option" + (i + 1));
                    colours[i] = option.gameObject.AddComponent<UISprite>();
                    icons[i] = MakeUI("Icon", option).AddComponent<UISprite>();
                }
                TrySet(options, "optionsIcon", icons);
                TrySet(options, "optionsColor", colours);
            }
            foreach (var email in prefabs.GetComponentsInChildren(Find("CyneRa.Legacy.ReportEmailInputScreen"), true)) Button("MoreInfoButton", email.transform, email, "OnMoreInfoButtonClick");
        }

        /// <summary>
        /// The profile's parent page, from its button beside the page buttons: for a school's user its school panel; with no
        /// parent PIN its start panel (join, or the parent's check, outside the app); else the PIN's four boxes (each moves on
        /// to the next as a digit is typed, the last to the submit button), its submit and forgot buttons, the wrong-PIN sign;
        /// and once the PIN is right, the parent's toggles (designs seen, shared, commented on), each change sent.
        /// </summary>
        static void ParentPage(Component settings, Transform master)
        {
            var tab = Button("ButtonParent", master.Find("ProfileButtons"), settings, "OnShowParentClicked", true, Find("CyneRa.Legacy.UIButtonSelectable"));
            TrySet(Add(MakeUI("Label", tab.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "LabelParent");
            LoginScene.PageButton(tab.GetComponent<UIButton>(), settings, "OnHideParentClicked");
            TrySet(settings, "buttonParent", tab.GetComponent<UIButton>());
            var school = MakeUI("ParentSchoolPanel", master, false);
            var start = MakeUI("ParentStartPanel", master, false);
            Button("StartButton", start.transform, settings, "OnParentStart");
            var pin = MakeUI("ParentPINPanel", master, false);
            var submit = Button("SubmitButton", pin.transform, settings, "OnParentPINEntered");
            Button("ForgotButton", pin.transform, settings, "OnParentForgotPIN");
            GameObject next = submit;
            for (int i = 4; i >= 1; i--)
            {
                var box = MakeInput("PIN" + i, pin.transform, settings, "OnParentPINDigitEntered", null);
                box.onChange[0].parameters[0].field = null;
                box.onChange[0].parameters[0].value = box;
                box.gameObject.AddComponent<UIKeyNavigation>().onRight = next;
                next = box.gameObject;
                TrySet(settings, "inputParentPIN" + i, box);
            }
            var panels = new[] { ("parentSchoolPanel", school), ("parentStartPanel", start), ("parentPINPanel", pin), ("parentPINEnter", MakeUI("ParentPINEnter", pin.transform, false)),
                                 ("parentPINChoose", MakeUI("ParentPINChoose", pin.transform, false)), ("parentPINInvalid", MakeUI("ParentPINInvalid", pin.transform, false)) };
            foreach (var (field, panel) in panels) TrySet(settings, field, panel);
            var allowed = MakeUI("ParentSettingsPanel", master, false);
            TrySet(settings, "parentSettingsPanel", allowed);
            TrySet(settings, "parentSettingsSaved", MakeUI("ParentSettingsSaved", allowed.transform, false));
            foreach (var field in new[] { "parentViewingToggle", "parentSharingToggle", "parentCommentsToggle" })
                TrySet(settings, field, Toggle(char.ToUpper(field[0]) + field.Substring(1), allowed.transform, settings, "OnParentPermissionToggled"));
        }

        /// <summary>
        /// The credits popup the settings' credits button opens: an info popup (its OK button closes it) whose credits page
        /// shows the picture the settings cached from the app's asset root, or its default page when there is none.
        /// </summary>
        static void CreditsPopup(Component popups, Transform prefabs)
        {
            var go = MakeUI("PopupCredits", prefabs);
            go.AddComponent<UIPanel>();
            var popup = Add(go, "CyneRa.Legacy.SimplePopup");
            foreach (var (field, method) in new[] { ("buttonCenter", "OnCenterButtonClicked"), ("buttonLeft", "OnLeftButtonClicked"), ("buttonRight", "OnRightButtonClicked") })
                TrySet(popup, field, Button(field, go.transform, popup, method, true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>());
            SceneReferences.Fill(popup, 0);
            ((Component)Get(popup, "toggle")).gameObject.SetActive(false);
            var page = Add(go, "CyneRa.Legacy.LegacyCreditsPageHandler");
            TrySet(page, "_rootDefaultPopup", MakeUI("DefaultCredits", go.transform, false));
            var runtime = MakeUI("CreditPage", go.transform, false);
            TrySet(page, "_rootRuntimeCreditPage", runtime);
            TrySet(page, "_runtimeCreditsUITexture", MakeUI("CreditPageTexture", runtime.transform).AddComponent<UITexture>());
            TrySet(popups, "popupCreditsPrefab", go);
        }

        /// <summary>
        /// The members-only popup's other panels, beside its opening one, each with its title and message and a next button:
        /// the member's e-mail (edit: next to a new e-mail, or clear it: the warning, whose next takes it back and whose back
        /// returns), the e-mail to send (its input and spinner, why an e-mail, back), sent (the help for an e-mail that did
        /// not come, send again), the age question (13 or older, under 13) and coming soon.
        /// </summary>
        static void MembersOnlyPanels(Transform membersOnly)
        {
            var popup = membersOnly?.GetComponent(Find("CyneRa.Legacy.PopupMembersOnly"));
            if (popup == null) return;
            var panelType = popup.GetType().GetNestedType("Panel");
            var panels = new List<object>();
            foreach (var panel in (System.Collections.IEnumerable)Get(popup, "panels")) panels.Add(panel);
            var buttons = new Dictionary<string, (string name, string method)[]>
            {
                ["Edit"] = new[] { ("ClearEmailButton", "ClearEmailButtonPressed") },
                ["WarningRevoke"] = new[] { ("BackButton", "BackButtonPressed") },
                ["EnterEmail"] = new[] { ("BackButton", "BackButtonPressed"), ("WhyEmailButton", "WhyEmailPressed") },
                ["Sent"] = new[] { ("DidNotReceiveEmailButton", "DidNotReceiveEmailPressed"), ("ResendButton", "ResendEmail") },
                ["Age"] = new[] { ("OlderButton", "Is13YearsOrOlder"), ("YoungerButton", "IsUnder13YearsOld") },
                ["ComingSoon"] = new (string, string)[0],
            };
            foreach (var pair in buttons)
            {
                var go = MakeUI(pair.Key + "Panel", membersOnly, false);
                var panel = System.Activator.CreateInstance(panelType);
                Set(panel, "panelType", System.Enum.Parse(popup.GetType().GetNestedType("PanelType"), pair.Key));
                Set(panel, "obj", go);
                Set(panel, "titleLabel", MakeUI("Title", go.transform).AddComponent<UILabel>());
                Set(panel, "messageLabel", MakeUI("Message", go.transform).AddComponent<UILabel>());
                if (pair.Key == "EnterEmail") Set(panel, "input", MakeInput("EmailInput", go.transform, null, null, null));
                Set(panel, "loading", MakeUI("Loading", go.transform, false));
                if (pair.Key != "Age" && pair.Key != "ComingSoon") Button("NextButton", go.transform, popup, "NextButtonPressed");
                foreach (var (name, method) in pair.Value) Button(name, go.transform, popup, method);
                panels.Add(panel);
            }
            var array = System.Array.CreateInstance(panelType, panels.Count);
            for (int i = 0; i < panels.Count; i++) array.SetValue(panels[i], i);
            TrySet(popup, "panels", array);
        }

        /// <summary>
        /// Another maker's profile popup: its follow button unfollows when clicked again (followed), and its more button opens
        /// a menu with the report button and the block button (blocked once selected, unblocked when clicked again).
        /// </summary>
        static void UserPopupMenu(Component popups)
        {
            var user = ((GameObject)Get(popups, "userPopup"))?.GetComponent(Find("CyneRa.Legacy.UserPopup"));
            if (user == null) return;
            var follow = (UIButton)Get(user, "followButton");
            ((List<EventDelegate>)Get(follow, "onClickWhenDeselecting")).Add(new EventDelegate((MonoBehaviour)user, "UnfollowUserButtonPressed"));
            var more = Button("MoreButton", user.transform, null, null);
            var menu = more.AddComponent(Find("CyneRa.Legacy.MEButtonPopout"));
            more.GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)menu, "Toggle"));
            var report = Button("ReportUserButton", more.transform, user, "ReportUserButtonPressed", false);
            var block = Button("BlockUserButton", more.transform, null, null, false, Find("CyneRa.Legacy.UIButtonSelectable"));
            ((List<EventDelegate>)Get(block.GetComponent<UIButton>(), "onClickWhenSelecting")).Add(new EventDelegate((MonoBehaviour)user, "BlockUserPressed"));
            ((List<EventDelegate>)Get(block.GetComponent<UIButton>(), "onClickWhenDeselecting")).Add(new EventDelegate((MonoBehaviour)user, "UnblockUserPressed"));
            TrySet(menu, "buttons", new[] { report, block });
            TrySet(user, "moreButton", menu);
            TrySet(user, "blockedButton", block.GetComponent<UIButton>());
        }

        /// <summary>
        /// The in-app notification's close button (and its icon and text in it); each message row's follow button, its press and its go button (what the
        /// message tells of) and its comment buttons: like, dislike, report and reply, which opens the reply popup (its text and its send and
        /// cancel buttons).
        /// </summary>
        static void Messages(Component notifications, Component settings, Component popups, Transform prefabs)
        {
            var banner = (GameObject)Get(notifications, "inAppNotificationObject");
            if (banner != null)
            {
                Button("CloseButton", banner.transform, notifications, "CloseNotificationButtonPressed");
                // Its icon and text, which close with it.
                TrySet(notifications, "inAppNotificationIconBackground", MakeUI("inAppNotificationIconBackground", banner.transform).AddComponent<UISprite>());
                TrySet(notifications, "inAppNotificationIcon", MakeUI("inAppNotificationIcon", banner.transform).AddComponent<UISprite>());
                TrySet(notifications, "inAppNotificationLabel", MakeUI("inAppNotificationLabel", banner.transform).AddComponent<UILabel>());
            }
            var rowType = Find("CyneRa.Legacy.SelectedNotificationDisplay");
            var scroller = (Component)Get(notifications, "messageScroller");
            if (scroller == null) return;
            foreach (var row in scroller.transform.parent.GetComponentsInChildren(rowType, true))
            {
                // A press on the message itself, or on its go button, opens what it tells of and closes the page to it (its lists kept
                // for the way back, as NotificationClicked marks the message chosen).
                foreach (var (field, method) in new[] { ("followButton", "FollowButtonPressed"), ("goButton", "NotificationClicked"), (null, "NotificationClicked") })
                {
                    var go = field == null ? row.gameObject : (GameObject)Get(row, field);
                    go.AddComponent<BoxCollider>();
                    var click = go.AddComponent<UIButton>().onClick;
                    click.Add(new EventDelegate((MonoBehaviour)row, method));
                    if (method == "NotificationClicked" && settings != null) click.Add(new EventDelegate((MonoBehaviour)settings, "OnMessagesClosed"));
                }
                foreach (var (name, method) in new[] { ("ReplyButton", "ReplyButtonPressed"), ("LikeButton", "LikeOrClearLike"), ("DislikeButton", "DislikeOrClearDislike"), ("ReportButton", "ReportButtonPressed") })
                    Button(name, ((GameObject)Get(row, "commentButtons")).transform, row, method);
            }
            if (popups == null) return;
            var reply = Add(MakeUI("CommentReplyPopup", prefabs), "CyneRa.Legacy.TextInputPopup");
            reply.gameObject.AddComponent<UIPanel>();
            var root = MakeUI("PopupRoot", reply.transform);
            TrySet(reply, "popupRoot", root);
            TrySet(reply, "parentElement", root.transform);
            TrySet(reply, "textInput", MakeInput("TextInput", root.transform, null, null, null));
            foreach (var (field, name, method) in new[] { ("buttonLeft", "SendButton", "OnLeftButtonClicked"), ("buttonRight", "CancelButton", "OnRightButtonClicked") })
                TrySet(reply, field, Button(name, root.transform, reply, method, true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>());
            SceneReferences.Fill(reply, 0);
            TrySet(popups, "popupCommentReplyPrefab", reply.gameObject);
        }
    }
}
