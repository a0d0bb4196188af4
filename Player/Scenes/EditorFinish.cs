using System.Collections.Generic;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The editor's Finish buttons and the finish panels DesignManager.CompleteDesignButtonPressed opens (the competition's
    /// for a competition entry): the design's title and description, the entry's email, age group and agreement, the
    /// enter button, and the rating a mission's finish asks for (a game's end asks for one built the same way).
    /// </summary>
    public static class EditorFinish
    {
        /// <summary>The shapes and blocks panels' Finish buttons, whose sprite and label the home references colour and name
        /// (Finish, or Enter for the user's competition entry), and the two finish panels. Before the references are filled.</summary>
        public static void Build(Component references, Component designs)
        {
            if (references == null || designs == null) return;
            var sprites = new List<UISprite>();
            var labels = new List<UILabel>();
            foreach (var field in new[] { "shapePanelManager", "voxelPanelManager" })
            {
                if (!(Get(references, field) is Component panel)) continue;
                var button = Button("FinishButton", panel.transform, designs, "CompleteDesignButtonPressed");
                button.GetComponent<UIButton>().onClick[0].parameters[0].value = false;
                sprites.Add(button.AddComponent<UISprite>());
                labels.Add(MakeUI("Label", button.transform).AddComponent<UILabel>());
                TrySet(panel, "finishButton", button);
            }
            TrySet(references, "finishSprites", sprites);
            TrySet(references, "finishLabels", labels);
            Panel(designs, "regularFinishPanel", "RegularFinishPanel", "regular");
            Panel(designs, "competitionFinishPanel", "CompetitionFinishPanel", "competition");
        }

        /// <summary>A finish panel of its own kind; its fields are under its root panel, which shows when it opens.</summary>
        static void Panel(Component designs, string member, string name, string kind)
        {
            var panelType = Find("CyneRa.Legacy.FinishPanel");
            if (panelType == null) return;
            var panel = MakeUI(name, designs.transform).AddComponent(panelType);
            TrySet(panel, "panelType", System.Enum.Parse(Find("CyneRa.Legacy.PanelType"), kind));
            var root = MakeUI("rootPanel", panel.transform, false);
            TrySet(panel, "rootPanel", root);
            foreach (var field in new[] { "titleInput", "descriptionInput", "emailInput" })
                TrySet(panel, field, MakeInput(field, root.transform, null, null, null));
            // The age groups to choose from (the scene's list; the prompt to choose one is set when the panel opens).
            var ages = MakeUI("ageRangePopup", root.transform).AddComponent<UIPopupList>();
            foreach (var age in new[] { "5-8", "9-12", "13-16", "17+" }) ages.AddItem(age);
            TrySet(panel, "ageRangePopup", ages);
            var agree = MakeUI("agreementToggle", root.transform);
            agree.AddComponent<BoxCollider>();
            TrySet(panel, "agreementToggle", agree.AddComponent<UIToggle>());
            // The author's picture on the polaroid: its material takes the hero's picture.
            var author = MakeUI("authorRenderer", root.transform).AddComponent<MeshRenderer>();
            author.sharedMaterial = new Material(Shader.Find("Standard"));
            TrySet(panel, "authorRenderer", author);
            // The fields' captions, whose colour flashes when the entry lacks what they ask for, and the speech bubble that says it
            // (FinishPanel.cs:612-696; a competition entry's alone): a caption's text is the line said for its field.
            var lines = new[] { ("missingTitleError", "MissingTitle", "CompMissingTitle"), ("missingDescriptionError", "MissingDescription", "CompMissingDescription"),
                                ("missingEmailError", "InvalidEmail", "PopupMembersEmailYours"), ("ageGroupError", "MissingAgeGroup", "CompChooseAgeGroup"), ("notAgreedError", "NotAgreed", "CompNotAgreed") };
            foreach (var (field, _, key) in lines)
            {
                var caption = MakeUI(field, root.transform);
                caption.AddComponent<UILabel>();
                if (kind == "competition") TrySet(Add(caption, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", key);
                caption.AddComponent<TweenColor>();
                TrySet(panel, field, caption);
            }
            if (kind == "competition") TrySet(panel, "speechBubble", ShapeShop.SpeechBubble(root.transform, "speechBubble", System.Array.ConvertAll(lines, line => (line.Item2, line.Item3))));
            Button("EnterButton", root.transform, panel, "FinishButtonPressed");
            var cancel = Button("cancelButton", root.transform, designs, "CancelCompleteDesign");
            cancel.GetComponent<UIButton>().onClick[0].parameters[0].value = true;
            TrySet(panel, "cancelButton", cancel);
            // The rating a mission's finish asks for (a custom challenge's).
            Rating(panel, "Challenge");
            SceneReferences.Fill(panel, 1);
            // (The polaroid's picture, overlay and author, and the recording's sliders, which the fill makes, are the root panel's too.)
            EditorChallengePath.Move(panel, root.transform, "polaroidUITexture", "polaroidOverlaySprite", "polaroidAuthorLabel", "micSensitivitySlider", "recordingTimeSlider");
            TrySet(designs, member, panel);
        }

        /// <summary>The rating panel of a kind (rateChallengePanel, rateGamePanel: hidden, under the target that shows it): five star buttons, each named
        /// its count, whose press fills the stars up to it, and close, which sends the rating and ends the finish.</summary>
        internal static GameObject Rating(Component target, string kind)
        {
            var rate = MakeUI("rate" + kind + "Panel", target.transform, false);
            var stars = new UISprite[5];
            for (int i = 0; i < stars.Length; i++)
            {
                var star = Button((i + 1).ToString(), rate.transform, target, "RateStarPressed");
                star.GetComponent<UIButton>().onClick[0].parameters[0].value = star;
                stars[i] = MakeUI("Star", star.transform).AddComponent<UISprite>();
            }
            TrySet(target, "rate" + kind + "Panel", rate);
            TrySet(target, "rate" + kind + "Stars", stars);
            Button("CloseButton", rate.transform, target, "Close" + kind + "Rating");
            return rate;
        }
    }
}
