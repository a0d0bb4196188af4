using System;
using System.Collections.Generic;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The start scene's popups as Doozy's popup database holds them: one prefab each (the popup
    /// component and a child per serialized widget), registered by the name the code opens it by.
    /// The prefabs sit under an inactive holder that lives across scene loads.
    /// </summary>
    public static class StartScenePopups
    {
        static readonly (string name, string type, string[] widgets)[] Popups =
        {
            ("TermsAndConditionsPopup", "CyneRa.Maker3DStartScene.TermsAndConditionsPopup", new[] { "_bodyText", "_closeButton", "_scrollRect" }),
            ("KeysToSuccessPopup", "CyneRa.Maker3DStartScene.KeysToSuccessPopup", new[] { "_titleText", "_bodyText", "_closeButton", "_leftArrowButton", "_rightArrowButton", "_tickButton" }),
            ("CompetitionReminderPopup", "CyneRa.Maker3DStartScene.CompetitionReminderPopup", new[] { "_titleText", "_bodyText", "_daysText", "_hoursText", "_minsText", "_closeButton", "_tickButton" }),
            ("ChangeInputPopup", "CyneRa.UI.ChangeInputPopup", new[] { "_titleText", "_backButton", "_touchButton", "_trackpadButton", "_mouseButton", "_mouseWheelButton", "_mouseNoWheelButton" }),
            ("HomeToPlanetConfirmPopup", "CyneRa.UI.HomeToPlanetConfirmPopupUI", new[] { "_planetCodeInputField", "_yesButton", "_noButton" }),
            ("AppPausePopup", "CyneRa.UI.AppPausePopup", new[] { "text", "hand" }),
            ("AIDesignReviewPopup", "CyneRa.UI.AIDesignReviewPopup", new[] { "_bodyText", "_dateText", "_backButton", "_editButton", "_snapshotImage" }),
            ("CompetitionRequireKeysPopup", "CyneRa.Maker3DStartScene.CompetitionRequireKeysPopup", new[] { "_bodyText", "_closeButton", "_tickButton" }),
            ("CompetitionRequireVideoPopup", "CyneRa.Maker3DStartScene.CompetitionRequireVideoPopup", new[] { "_closeButton", "_tickButton" }),
            ("CompetitionThankYouPopup", "CyneRa.Maker3DStartScene.CompetitionThankYouPopup", new[] { "_titleText", "_bodyText", "_closeButton", "_tickButton" }),
            ("TeacherAndSchoolInformationPopup", "CyneRa.UI.TeacherAndSchoolInformationPopUp", new[] { "_teacherName", "_schoolName", "_schoolEmail", "_sendMessageButton", "_wrongInformationText" }),
            ("ChallengeCourseAuthClassConfirmPopup", "CyneRa.UI.ChallengeCourseAuthClassConfirmPopup", new[] { "_authClassDropDown", "_yesButton", "_noButton" }),
        };

        /// <summary>The generic popups PopupGenerator fills: their labels (title, message) and buttons (confirm, cancel), localised by key;
        /// the module's toast, and the loading icon shown while a module loads or works.</summary>
        static readonly (string name, int labels, int buttons)[] GenericPopups =
        {
            ("MessagePopup", 2, 1),
            ("ToastPopup", 1, 0),
            ("UniversalConfirmPopup", 2, 2),
            ("SketchToastPopup", 1, 0),
            ("LoadingIconPopup", 0, 0),
        };

        /// <summary>The keys-to-success popup's pages: title and body of each.</summary>
        static readonly (string title, string body)[] KeyPages =
        {
            ("Plan", "Sketch your idea before you build it."),
            ("Build", "Use simple shapes first, then add detail."),
            ("Share", "Show your design and ask for feedback."),
        };

        public static void Register()
        {
            var holder = Make("PopupPrefabs", null, false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            foreach (var (name, type, widgets) in Popups)
            {
                var prefab = MakeUI(name, holder.transform);
                var popup = Add(prefab, type);
                if (popup == null) continue;
                foreach (var widget in widgets) Set(popup, widget, Widget(prefab.transform, widget));
                if (name == "KeysToSuccessPopup") AddKeyPages(popup, prefab.transform);
                // The judge popup's text, localised by its key (its link opens the keys to success).
                if (name == "CompetitionRequireKeysPopup") Set(Add(prefab.transform.Find("bodyText").gameObject, "SmartLocalization.Editor.LocalisedTextExtension"), "initialKey", "CompetitionRequireKeysBody");
                // The entry's reminder and thank-you: title and body, localised by their keys (CompetitionReminderTitle …).
                if (name == "CompetitionReminderPopup" || name == "CompetitionThankYouPopup")
                    foreach (var text in new[] { "Title", "Body" })
                        Set(Add(prefab.transform.Find(text.ToLower() + "Text").gameObject, "SmartLocalization.Editor.LocalisedTextExtension"), "initialKey", name.Replace("Popup", text));
                // The review's back and edit buttons close it (the popup's Doozy buttons).
                if (name == "AIDesignReviewPopup")
                {
                    ((UIPopup)popup).HideOnClickAnyButton = true;
                    foreach (var button in new[] { "backButton", "editButton" }) ((UIPopup)popup).Data.Buttons.Add(prefab.transform.Find(button).gameObject.AddComponent<Doozy.Engine.UI.UIButton>());
                }
                // The pause popup's text, localised by its key; as it shows it holds the app back (the input blocker on, the videos paused),
                // as it hides it lets it go on.
                if (name == "AppPausePopup")
                {
                    Set(Add(prefab.transform.Find("text").gameObject, "SmartLocalization.Editor.LocalisedTextExtension"), "initialKey", "AppPausePopupText");
                    ((UIPopup)popup).ShowBehavior.OnStart.Event.AddPersistentListener(popup, "PauseAllAppActions");
                    ((UIPopup)popup).HideBehavior.OnStart.Event.AddPersistentListener(popup, "ResumeAllAppActions");
                }
                // The trial form's send button: its background and its caption (localised by its key), which the sending recolours and rewrites.
                if (name == "TeacherAndSchoolInformationPopup")
                {
                    prefab.transform.Find("sendMessageButton").gameObject.AddComponent<Image>();
                    Set(LocalisedLabel(prefab.transform.Find("sendMessageButton"), "Text").GetComponent("LocalisedTextExtension"), "initialKey", "ButtonSend");
                    // Its close (the popup's one Doozy button) hides it: the code hides it itself only after a send that succeeds.
                    ((UIPopup)popup).HideOnClickAnyButton = true;
                    ((UIPopup)popup).Data.Buttons.Add(MakeUI("closeButton", prefab.transform).AddComponent<Button>().gameObject.AddComponent<Doozy.Engine.UI.UIButton>());
                    // Its message of a wrong field shows with a wrong field alone.
                    prefab.transform.Find("wrongInformationText").gameObject.SetActive(false);
                }
                UIPopup.RegisterPopup(name, prefab);
            }
            foreach (var (name, labels, buttons) in GenericPopups)
            {
                var popup = Generic(holder.transform, name, labels, buttons);
                popup.HideOnClickAnyButton = true;
                // A toast hides itself after a moment.
                popup.AutoHideAfterShow = name.EndsWith("ToastPopup");
                popup.AutoHideAfterShowDelay = 3f;
                UIPopup.RegisterPopup(name, popup.gameObject);
            }

            // The editor's message popup (the magnet's: where to snap, localised by its key): its close button turns the snapping off.
            var message = Generic(holder.transform, "EditorMessagePopup", 1, 1);
            Set(message.transform.Find("Message").GetComponent("LocalisedTextExtension"), "initialKey", "PromptSnapTarget");
            Set(message.transform.Find("CloseButton/Text").GetComponent("LocalisedTextExtension"), "initialKey", "ButtonCancel");
            message.HideOnClickAnyButton = true;
            var closeMessage = Add(message.gameObject, "CyneRa.Legacy.EditorMessagePopup");
            message.transform.Find("CloseButton").GetComponent<Button>().onClick.AddPersistentListener(closeMessage, "CancelButtonPressed");
            UIPopup.RegisterPopup("EditorMessagePopup", message.gameObject);

            // The teacher trial offer: its "yes" opens the teacher and school form; its close button (the popup's one
            // Doozy button) hides it.
            var trial = Generic(holder.transform, "TeacherTrialPopup", 0, 1);
            trial.HideOnClickAnyButton = true;
            var yes = Widget(trial.transform, "_yesButton");
            Set(Add(trial.gameObject, "CyneRa.UI.TeacherTrialPopUp"), "_yesButton", yes);
            Set(LocalisedLabel(yes.transform, "Text").GetComponent("LocalisedTextExtension"), "initialKey", "ButtonYes");
            Set(trial.transform.Find("CloseButton/Text").GetComponent("LocalisedTextExtension"), "initialKey", "ButtonNo");
            // Its question, localised by its key.
            Set(LocalisedLabel(trial.transform, "Message").GetComponent("LocalisedTextExtension"), "initialKey", "TeacherTrialPopupMessage");
            UIPopup.RegisterPopup("TeacherTrialPopup", trial.gameObject);
            // The video player popups: the video, its slider and time, and its buttons; the advance module's tutorial one also
            // its title and text.
            foreach (var (name, type) in new[] { ("UnityVideoPlayPopup", "CyneRa.UI.UnityVideoPlayPopup"), ("SketchUnityVideoPopup", "Sketch.UI.SketchUnityVideoPlayPopup") })
            {
                var video = MakeUI(name, holder.transform);
                var player = Add(video, type);
                if (player == null) continue;
                SceneReferences.Fill(player, 1);
                // Its slider seeks its video; as it shows, it starts the video it was given (its show action: PlayVideoDelay, no delay).
                Set((Component)Get(player, "videoSlider"), "parentPopupControl", player);
                ((UIPopup)player).ShowBehavior.OnFinished.Event.AddPersistentListener(player, "PlayVideoDelay");
                UIPopup.RegisterPopup(name, video);
            }
        }

        /// <summary>A plain Doozy popup: its labels and buttons (each a button with its text) in the popup's content references.</summary>
        static UIPopup Generic(Transform holder, string name, int labels, int buttons)
        {
            var go = MakeUI(name, holder);
            var popup = go.AddComponent<UIPopup>();
            for (int i = 0; i < labels; i++) popup.Data.Labels.Add(LocalisedLabel(go.transform, i == 0 && labels > 1 ? "Title" : "Message"));
            for (int i = 0; i < buttons; i++)
            {
                var button = MakeUI(buttons == 1 ? "CloseButton" : i == 0 ? "ConfirmButton" : "CancelButton", go.transform);
                button.AddComponent<Button>();
                LocalisedLabel(button.transform, "Text");
                popup.Data.Buttons.Add(button.AddComponent<Doozy.Engine.UI.UIButton>());
            }
            return popup;
        }

        static GameObject LocalisedLabel(Transform parent, string name)
        {
            var label = MakeUI(name, parent);
            label.AddComponent<TextMeshProUGUI>();
            Add(label, "SmartLocalization.Editor.LocalisedTextExtension");
            return label;
        }

        static Component Widget(Transform parent, string field)
        {
            var child = MakeUI(field.TrimStart('_'), parent);
            if (field.EndsWith("Button")) return child.AddComponent<Button>();
            if (field.EndsWith("InputField") || field == "_teacherName" || field == "_schoolName" || field == "_schoolEmail") return child.AddComponent<TMP_InputField>();
            if (field.EndsWith("DropDown")) return child.AddComponent<TMP_Dropdown>();
            if (field.EndsWith("scrollRect")) return child.AddComponent<ScrollRect>();
            if (field == "hand") return child.AddComponent<MeshRenderer>();
            if (field.EndsWith("Image")) return child.AddComponent<RawImage>();
            return child.AddComponent<TextMeshProUGUI>();
        }

        static void AddKeyPages(Component popup, Transform parent)
        {
            var pageType = Find("CyneRa.Maker3DStartScene.KeysToSuccessPopup+KeyPage");
            if (pageType == null) return;
            var pages = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(pageType));
            var dots = new List<Image>();
            foreach (var (title, body) in KeyPages)
            {
                var page = Activator.CreateInstance(pageType, true);
                Set(page, "Title", title);
                Set(page, "Body", body);
                Set(page, "Content", MakeUI("Page" + title, parent));
                pages.Add(page);
                dots.Add(MakeUI("Dot" + title, parent).AddComponent<Image>());
            }
            Set(popup, "_pages", pages);
            Set(popup, "_pageDots", dots);
        }
    }
}
