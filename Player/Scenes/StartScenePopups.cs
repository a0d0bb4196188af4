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
                UIPopup.RegisterPopup(name, prefab);
            }
        }

        static Component Widget(Transform parent, string field)
        {
            var child = MakeUI(field.TrimStart('_'), parent);
            if (field.EndsWith("Button")) return child.AddComponent<Button>();
            if (field.EndsWith("InputField")) return child.AddComponent<TMP_InputField>();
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
