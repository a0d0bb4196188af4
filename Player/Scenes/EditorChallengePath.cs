using System;
using System.Linq;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The challenge path of the challenge screen (ChallengeManager.path): the path's cards are copies of a
    /// challenge card and a reward card, each with the dotted links it draws to the next card (left, right, down).
    /// </summary>
    public static class EditorChallengePath
    {
        public static void Build(Transform held)
        {
            var managerType = Find("CyneRa.Legacy.ChallengeManager");
            var pathType = Find("CyneRa.Legacy.ChallengePath");
            var manager = managerType != null ? (Component)UnityEngine.Object.FindObjectOfType(managerType) : null;
            if (manager == null || pathType == null) return;

            var path = Get(manager, "path") as Component;
            if (path == null || path.GetType() != pathType)
            {
                path = MakeUI("ChallengePath", manager.transform).AddComponent(pathType);
                TrySet(manager, "path", path);
            }
            TrySet(path, "xGap", 320f);
            TrySet(path, "yGap", -260f);
            TrySet(path, "loadingIcon", MakeUI("LoadingIcon", path.transform, false));
            TrySet(path, "dummyBottom", MakeUI("DummyBottom", path.transform).transform);
            TrySet(path, "challengeCardPrefab", Card(held, "PathChallengeCard", "CyneRa.Legacy.PathChallengeCard"));
            TrySet(path, "rewardCardPrefab", Card(held, "PathRewardCard", "CyneRa.Legacy.PathRewardCard"));

            // The path's progress strip in the header (a dot a challenge, the finish flag, the teacher's feedback
            // button), loaded from Resources.
            var status = MakeUI("PathStatusUI", held);
            MakeUI("Dots", status.transform).AddComponent<UITable>();
            MakeUI("Label", status.transform).AddComponent<UILabel>();
            MakeUI("Flag", status.transform);
            MakeUI("FinishFlag", status.transform).AddComponent<UISprite>();
            MakeUI("SentIcon", status.transform).AddComponent<UISprite>();
            MakeUI("FeedbackButton", status.transform).AddComponent<UIButton>();
            Resources.Register("Prefabs/PathStatusUI", status);
            var dot = MakeUI("PathStatusDot", held);
            dot.AddComponent<UISprite>();
            Resources.Register("Prefabs/PathStatusDot", dot);
        }

        /// <summary>
        /// The choose-your-path page's list (ChallengeManager.challengePathScroller): its wrap content holds the path cards, which
        /// its search fills (as many as it asks the server for); a press on one opens that path.
        /// </summary>
        public static void BuildPathList(Component manager)
        {
            var cardType = Find("CyneRa.Legacy.ChallengePathCard");
            var scroller = manager != null && cardType != null ? Get(manager, "challengePathScroller") as Component : null;
            var wrap = scroller != null ? Get(scroller, "wrapContent") as Component : null;
            if (wrap == null || wrap.transform.childCount > 0) return;
            // It is on that page, which its location shows (ChallengeManager.ConfigureChallengeTab), not on the home world.
            if (Get(manager, "choosePathPanel") is GameObject page) scroller.transform.SetParent(page.transform, false);
            for (int i = 0; i < 4; i++)
            {
                var card = MakeUI("PathCard" + i, wrap.transform);
                card.AddComponent<BoxCollider>();
                card.AddComponent<UIButton>();
                var component = card.AddComponent(cardType);
                // Its play button shows the path as started or finished.
                TrySet(component, "playButton", EditorReplayer.StateButton(component, "playButton", "play", "finish"));
                SceneReferences.Fill(component, 1);
                // Its lock over a path the user may not take: a press tells why (and offers a free trial).
                var locked = (GameObject)Get(component, "LockedPanel");
                locked.AddComponent<BoxCollider>();
                locked.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)component, "OnLockedChallengeClicked"));
                // The title scrolls when it is too long for the card.
                Add(((Component)Get(component, "titleLabel")).gameObject, "CyneRa.Legacy.LabelScroller");
            }
        }

        /// <summary>
        /// The path page's start-here button (it plays the path's first challenge), and the gallery a challenge finished online
        /// opens (ChallengeManager.ShowChallengeGallery): its title, four polaroids of the challenge's designs, which slide to their
        /// places, and its continue and show-me-more buttons (the latter shows all the challenge's designs in the gallery).
        /// </summary>
        public static void BuildPathPage(Component manager)
        {
            if (manager == null || !(Get(manager, "challengeMap") is GameObject map) || !(Get(manager, "galleryRootObject") is GameObject gallery)) return;
            Button("StartHereButton", map.transform, manager, "StartHereButtonPressed");
            // The get-started button over the user's own design for a path challenge (DesignManager.EditorSetupAndColours.cs:291): on to the tools.
            var getStarted = (GameObject)Get(manager, "challengeGetStartedButton");
            getStarted.AddComponent<BoxCollider>();
            getStarted.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)manager, "GetStartedButtonPressed"));
            // The page holds its path of cards, its header and its background, and the scroll view the code shows and centres on a card (none of them in the lab's
            // other rooms; ChallengeManager.cs:1117, 2461-2469).
            foreach (var part in new[] { "path", "headerLabel", "backgroundSprite", "scrollView", "uiCenterOnChild" }) ((Component)Get(manager, part)).transform.SetParent(map.transform, false);
            ((Component)Get(manager, "galleryTitleLabel")).transform.SetParent(gallery.transform, false);
            var polaroids = new System.Collections.Generic.List<Component>();
            var places = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < 4; i++)
            {
                var polaroid = Add(MakeUI("Polaroid" + i, gallery.transform), "CyneRa.Legacy.BrowserItemClick");
                polaroid.gameObject.AddComponent<BoxCollider>();
                TrySet(polaroid, "isPolaroid", true);
                SceneReferences.Fill(polaroid, 1);
                polaroids.Add(polaroid);
                var place = MakeUI("PolaroidPlace" + i, gallery.transform).transform;
                place.localPosition = new Vector3((i - 1.5f) * 220f, 0f, 0f);
                place.localEulerAngles = new Vector3(0f, 0f, i % 2 == 0 ? 5f : -5f);
                places.Add(place);
            }
            TrySet(manager, "challengePolaroids", polaroids);
            TrySet(manager, "polaroidTargetTransforms", places);
            Button("ContinueButton", gallery.transform, manager, "ContinueOnPolaroidsPressed");
            Button("ShowMeMoreButton", gallery.transform, manager, "ShowMeMorePressed");
        }

        /// <summary>
        /// The mission browser (ChallengeBrowser), which the rocket's launch opens (ChallengeManager.OpenChallengeBrowser) on the
        /// challenge screen: on its browser panel the missions' list (four cells, a click selects one), its own search field, scope, sort and status choices and the
        /// create and back buttons; the first visit's two-step intro with its next button; the selected mission's panel (its title,
        /// description, counts, author, status and five top designs, a press opening one) with its start, back and more (share, report) buttons;
        /// and the create panel: its title and description fields, its two module buttons (shaper, blocker), the empty- and custom-scene
        /// buttons, the message asking for a module first, next and back.
        /// </summary>
        public static void BuildMissionBrowser(Component browser, Component challenges)
        {
            if (browser == null || !(Get(browser, "browserPanel") is GameObject list) || !(Get(browser, "selectedChallengePanel") is GameObject selected)
                || !(Get(browser, "createChallengePanel") is GameObject create) || !(Get(browser, "newToUserChallengesPanel") is GameObject intro)) return;
            // Its panels are on the challenge screen, which the browser shows and a mission started hides.
            var share = (GameObject)Get(browser, "shareChallengePanel");
            if (challenges != null && Get(challenges, "rootObject") is GameObject screen)
                foreach (var panel in new[] { list, selected, create, intro, (GameObject)Get(browser, "spaceBackground"), share }) panel.transform.SetParent(screen.transform, false);
            var held = Make("Prefabs", browser.transform, false).transform;
            var scroller = BrowserList(browser, list, held, "Mission", "custom", "CyneRa.Legacy.ChallengeBrowseObject", "ClickedObject");
            TrySet(browser, "missionScroller", scroller);
            // The share panel a mission made opens (ChallengeBrowser.AddedChallenge), and the selected mission's more button.
            Sharing(browser, share, selected, held, "Challenge", "CloseAddedChallengePanel");
            var createButton = Button("CreateMissionButton", list.transform, browser, "CreateChallengeButtonPressed");
            createButton.GetComponent<UIButton>().onClick[0].parameters[0].value = false;
            // Its back button, to the home world.
            Button("BackButton", list.transform, browser, "BackButtonPressed");

            var steps = new[] { MakeUI("Step0", intro.transform), MakeUI("Step1", intro.transform, false) };
            TrySet(browser, "newToUserChallengeSteps", steps);
            Button("NextButton", intro.transform, browser, "NextNewToUserChallengesButtonPressed");

            Move(browser, selected.transform, "selectedTitleLabel", "selectedDescriptionLabel", "selectedStatsRatingLabel", "selectedStatsSharesLabel", "selectedStatsCompletesLabel",
                 "selectedTimespanLabel", "selectedAuthorName", "label_By", "selectedStatusLabel", "selectedStatusIcon", "selectedLoading", "selectedStatusBackground", "selectedAuthorTex",
                 "labelDescrHeader", "labelTop5");
            // Its five top designs (the mission's most liked).
            var top = new System.Collections.Generic.List<Component>();
            for (int i = 0; i < 5; i++)
            {
                var design = Add(MakeUI("TopDesign" + i, selected.transform), "CyneRa.Legacy.BrowserItemClick");
                design.gameObject.AddComponent<BoxCollider>();
                // A press opens that design.
                design.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)design, "GoToFromChallenge"));
                SceneReferences.Fill(design, 1);
                top.Add(design);
            }
            TrySet(browser, "selectedTopDesigns", top);
            Button("StartButton", selected.transform, browser, "StartCustomChallengeButtonPressed");
            // The object a mission's start, its design not yet loaded on the device, is asked for with: by its name the design's reply
            // opens a copy of it (DesignManager.RetryLoadingDesign).
            ((GameObject)Get(browser, "copyMe")).name = "copy_me";
            Button("BackButton", selected.transform, browser, "BackFromSelectedChallengePressed");

            foreach (var field in new[] { "challengeTitleInput", "challengeDescriptionInput" })
            {
                var input = (UIInput)Get(browser, field);
                input.transform.SetParent(create.transform, false);
                input.onChange.Add(new EventDelegate((MonoBehaviour)browser, "InputChanged"));
            }
            var modules = MakeUI("ModuleButtons", create.transform);
            var moduleButtons = new System.Collections.Generic.List<Component>();
            foreach (var name in new[] { "ShaperButton", "BlockerButton" })
            {
                var button = (UIButton)Button(name, modules.transform, browser, "PressedModuleButton", true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>();
                TrySet(button, "keepOneSelected", true);
                TrySet(button, "selectableButtonRoot", modules.transform);
                moduleButtons.Add(button);
            }
            TrySet(browser, "challengeModuleButtons", moduleButtons);
            // The locked switch (ChallengeBrowser.cs:599-600, 645) and the template pictures (:651) are the create panel's.
            Move(browser, create.transform, "createLockedToggle", "designTemplateTextures");
            Button("EmptySceneButton", create.transform, browser, "PressedEmptyScene");
            Button("CustomSceneButton", create.transform, browser, "PressedCustomScene");
            foreach (var field in new[] { "emptySceneTypeObjects", "customSceneTypeObjects" })
                foreach (var look in (GameObject[])Get(browser, field)) look.transform.SetParent(create.transform, false);
            // The message a custom scene pressed before a module shows: on the panel, saying so.
            var moduleError = (GameObject)Get(browser, "chooseModuleError");
            moduleError.transform.SetParent(create.transform, false);
            TrySet(Add(MakeUI("Label", moduleError.transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", "ChallengeChooseModule");
            var next = (GameObject)Get(browser, "clickableNextButton");
            next.transform.SetParent(create.transform, false);
            next.AddComponent<BoxCollider>();
            next.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)browser, "CreateChallenge"));
            ((GameObject)Get(browser, "unclickableNextButton")).transform.SetParent(create.transform, false);
            Button("BackButton", create.transform, browser, "BackFromAddChallenge");
        }

        /// <summary>
        /// A browser's list on its browser panel: the challenges of a kind (four cells, a click selects one: the cell's method its button
        /// runs, none where the cell's own OnClick takes NGUI's click), its search field, and its scope, sort and status choices.
        /// </summary>
        static Component BrowserList(Component browser, GameObject list, Transform held, string cellName, string kind, string cellType, string click)
        {
            var scroller = LoginScene.Scroller(list.transform, cellName + "s", Find("CyneRa.Legacy.InfiniteScrollChallenges"));
            TrySet(scroller, "challengeType", Enum.Parse(Find("CyneRa.Legacy.Challenge").GetNestedType("ChallengeType"), kind));
            // Its search field: the text submitted searches the list again.
            ((UIInput)Get(scroller, "searchInput")).onSubmit.Add(new EventDelegate((MonoBehaviour)scroller, "SearchSubmit"));
            for (int i = 0; i < 4; i++)
            {
                var cell = Add(MakeUI(cellName + i, ((Component)Get(scroller, "wrapContent")).transform), cellType);
                SceneReferences.Fill(cell, 0);
                cell.gameObject.AddComponent<BoxCollider>();
                var button = cell.gameObject.AddComponent<UIButton>();
                if (click != null) button.onClick.Add(new EventDelegate((MonoBehaviour)cell, click));
            }
            // The list's choices, each a popup whose buttons are titled as the code selects them and named by a key of the language
            // files (BrowserScopeWorld …); a button (made from the choice prefab in the popup's grid, beside the popup, which hides
            // while open) searches the list again with its title.
            var popupButtonType = Find("CyneRa.Legacy.PopupButton");
            var choice = LoginScene.PopupChoice(held);
            foreach (var (field, titles, method) in new[] { ("scopeButtonPopup", new[] { "world", "school", "class", "mine", "teacher" }, "OnScopeButtonClicked"),
                                                             ("sortButtonPopup", new[] { "hot", "new" }, "OnSortButtonClicked"), ("statusButtonPopup", new[] { "all", "todo", "complete" }, "OnStatusButtonClicked") })
            {
                var go = MakeUI(field, list.transform, false);
                go.AddComponent<BoxCollider>();
                var popup = Add(go, "CyneRa.Legacy.ButtonPopup");
                var buttons = Array.CreateInstance(popupButtonType, titles.Length);
                for (int i = 0; i < titles.Length; i++)
                {
                    var search = new EventDelegate((MonoBehaviour)scroller, method);
                    search.parameters[0].value = titles[i];
                    var key = "Browser" + char.ToUpper(field[0]) + field.Substring(1, field.IndexOf("Button") - 1) + char.ToUpper(titles[i][0]) + titles[i].Substring(1);
                    buttons.SetValue(Set(Set(Set(Activator.CreateInstance(popupButtonType), "title", titles[i]), "labelKey", key), "onClick", search), i);
                }
                TrySet(popup, "popupButtons", buttons);
                TrySet(popup, "popupButtonPrefab", choice);
                var choices = MakeUI(field.Replace("ButtonPopup", "Choices"), list.transform, false);
                TrySet(popup, "popupPanel", choices);
                TrySet(popup, "buttonGrid", MakeUI("Grid", choices.transform));
                // They open over it, placed through the camera that draws it (the challenge screen's; ButtonPopup.CreatePopupButton; the game
                // browser's, under no camera, is set by the start scene's builder).
                TrySet(popup, "cam", list.GetComponentInParent<Camera>(true));
                SceneReferences.Fill(popup, 0, "cam");
                go.SetActive(true);
                TrySet(browser, field, popup);
            }
            return scroller;
        }

        /// <summary>
        /// The game browser (GameBrowser) the game door opens on the game maker's game: on its browser panel the games' list (four
        /// cells, a click selects one), its choices and its create and back buttons; the selected game's panel (its pictures, title, description, counts,
        /// author, best times and the user's own, the race-my-ghost toggle) with its play and back buttons; and the create panel a
        /// finished game opens: its title (its progress sprite) and description fields, next (shown once both are filled) with its
        /// loading sign, and back.
        /// </summary>
        public static void BuildGameBrowser(Component browser)
        {
            if (browser == null || !(Get(browser, "browserPanel") is GameObject list) || !(Get(browser, "selectedGamePanel") is GameObject selected)
                || !(Get(browser, "createGamePanel") is GameObject create)) return;
            var held = Make("Prefabs", browser.transform, false).transform;
            var scroller = BrowserList(browser, list, held, "Game", "maze", "CyneRa.Legacy.GameBrowseObject", null);
            TrySet(browser, "gameScroller", scroller);
            // Its create button (the templates) and back button (to the home world).
            Button("CreateButton", list.transform, browser, "CreateGameButtonPressed");
            Button("BackButton", list.transform, browser, "BackButtonPressed");
            // Its grid's clipped panel (a cell shows its picture while the panel shows the cell).
            TrySet(browser, "gridPanel", scroller.GetComponent<UIPanel>() != null ? scroller.gameObject : scroller.gameObject.AddComponent<UIPanel>().gameObject);
            TrySet(browser, "topTimeLabels", Enumerable.Range(0, 5).Select(i => MakeUI("TopTime" + i, selected.transform).AddComponent<UILabel>()).ToArray());
            Move(browser, selected.transform, "selectedTextures", "selectedTextureLoading", "selectedLoading", "selectedTitleLabel", "selectedDescriptionLabel", "selectedDifficultySprite",
                 "selectedRaceMyGhostToggle", "selectedStatsRatingLabel", "selectedStatsSharesLabel", "selectedStatsCompletesLabel", "selectedTimespanLabel", "selectedAuthorName", "myTimePanel");
            Move(browser, ((GameObject)Get(browser, "myTimePanel")).transform, "myTimeLabel");
            // Its race-my-ghost toggle: a click switches it, its change passes it to ToggleRaceMyGhost.
            var ghost = (UIToggle)Get(browser, "selectedRaceMyGhostToggle");
            ghost.gameObject.AddComponent<BoxCollider>();
            var race = new EventDelegate((MonoBehaviour)browser, "ToggleRaceMyGhost");
            race.parameters[0].value = ghost;
            ghost.onChange.Add(race);
            Button("PlayButton", selected.transform, browser, "PlaySelectedGame");
            Button("BackButton", selected.transform, browser, "HideSelectedGame");
            Sharing(browser, (GameObject)Get(browser, "shareGamePanel"), selected, held, "Game", "CloseShareGamePanel");

            Move(browser, create.transform, "createGameTitleInput", "createGameDescriptionInput", "titleProgressSprite", "createClickableNext", "createUnclickableNext", "createGameLoading");
            ((UIInput)Get(browser, "createGameTitleInput")).characterLimit = 30;
            foreach (var field in new[] { "createGameTitleInput", "createGameDescriptionInput" })
                ((UIInput)Get(browser, field)).onChange.Add(new EventDelegate((MonoBehaviour)browser, "InputChanged"));
            var next = (GameObject)Get(browser, "createClickableNext");
            next.AddComponent<BoxCollider>();
            next.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)browser, "CreateGame"));
            Button("BackButton", create.transform, browser, "BackFromNewGame");
        }

        /// <summary>
        /// A browser's share panel (what it made opens it, and the selected one's share): its title, the makers the user follows
        /// (their reply fills the grid with a button each, which shares it with that maker), a name field with its send button
        /// (its sent label shows a moment), and close; and its selected panel's more button, which pops out the share and report buttons.
        /// </summary>
        static void Sharing(Component browser, GameObject share, GameObject selected, Transform held, string kind, string close)
        {
            Move(browser, share.transform, "share" + kind + "TitleLabel", "shareGameScrollView", "share" + kind + "UserGrid", "share" + kind + "Loading", "sentTween");
            var maker = Add(MakeUI("ShareUserButton", held), "CyneRa.Legacy.AtUserButton");
            SceneReferences.Fill(maker, 0);
            TrySet(browser, "share" + kind + "UserButtonPrefab", maker.gameObject);
            var named = MakeInput("NameInput", share.transform, null, null, null);
            Button("SendButton", share.transform, browser, "Share" + kind + "ToUsername").GetComponent<UIButton>().onClick[0].parameters[0].value = named;
            Button("CloseButton", share.transform, browser, close);
            var more = Button("MoreButton", selected.transform, null, null);
            var menu = more.AddComponent(Find("CyneRa.Legacy.MEButtonPopout"));
            more.GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)menu, "Toggle"));
            TrySet(menu, "buttons", new[] { Button("ShareButton", more.transform, browser, "ShareSelected" + kind, false), Button("ReportButton", more.transform, browser, "ReportButtonPressed", false) });
            TrySet(browser, "selectedMoreButton", menu);
        }

        /// <summary>Puts the objects a browser's fields name (each of a list's too) on one of its panels.</summary>
        internal static void Move(Component browser, Transform panel, params string[] fields)
        {
            foreach (var field in fields)
                foreach (var part in Get(browser, field) is Array parts ? parts.Cast<object>() : new[] { Get(browser, field) })
                    (part is GameObject go ? go.transform : ((Component)part).transform).SetParent(panel, false);
        }

        /// <summary>
        /// The competition zone's terms label, a link when the terms hold one (its collider takes the press), and its back button (to the
        /// home world). The zone (zonePanel, which the code shows and hides) holds its controls: the entry button with its flag, the
        /// countdown with its days, hours and minutes, the sort buttons (current entries, hall of fame, info) with their names, the banner
        /// and background, its first page (the info button's) with the terms, and the add and replace entry buttons, which the code neither shows
        /// nor wires (hidden). The description panel the editor shows over another's entry holds its parts.
        /// </summary>
        public static void BuildCompetitionZone(Component references)
        {
            if (references != null && Get(references, "competitionTermsLabel") is UILabel terms && terms.GetComponent<BoxCollider>() == null)
                terms.gameObject.AddComponent<BoxCollider>();
            if (references == null || !(Get(references, "zonePanel") is GameObject zone)) return;
            Button("BackButton", zone.transform, references, "CompetitionBackButtonPressed");
            Move(references, ((Component)Get(references, "currentEntryButton")).transform, "currentEntryIcon");
            Move(references, ((GameObject)Get(references, "competitionCountdown")).transform, "countdownLabelDays", "countdownLabelHours", "countdownLabelMins");
            Move(references, ((GameObject)Get(references, "competitionSortButtons")).transform, "zone_currentEntriesButton", "zone_hallOfFameButton", "zone_infoPanelButton");
            // The sort buttons are one group, one always selected: the page the zone shows (UIButtonSelectable.cs:48-79). The current entries and hall of fame
            // buttons are the gallery's radio pair in the competition (DesignManager.UpdateDesignButtons, DesignManager.cs:325-340, DesignManager.SelectedDesignAndGalleries.cs:890).
            foreach (var field in new[] { "zone_currentEntriesButton", "zone_hallOfFameButton", "zone_infoPanelButton" })
            {
                TrySet((Component)Get(references, field), "keepOneSelected", true);
                TrySet((Component)Get(references, field), "selectableButtonRoot", ((GameObject)Get(references, "competitionSortButtons")).transform);
            }
            if (Find("CyneRa.Legacy.DesignManager") is Type designsType && UnityEngine.Object.FindObjectOfType(designsType) is Component designs)
                foreach (var (button, field) in new[] { ("buttonCurrentEntries", "zone_currentEntriesButton"), ("buttonHallOfFame", "zone_hallOfFameButton") }) TrySet(designs, button, Get(references, field));
            Move(references, zone.transform, "currentEntryButton", "competitionCountdown", "competitionSortButtons", "zone_bannerImage", "zone_backgroundTexture",
                 "zone_bannerLoadingIndicator", "zone_addEntryButton", "zone_replaceEntryButton", "bannerPanel");
            // The competition's keys to success, terms and video buttons (its entry asks for the keys and the video first, the terms popup shows its terms,
            // its video sets the video button, Competition.cs:205-212, 516-531; TermsAndConditionsPopup.cs:62) show with the zone.
            foreach (var button in new[] { "KeysToSuccessButton", "TermsAndConditionsButton", "WatchCompetitionVideoButton" }) references.transform.Find("PopupButtons/" + button).SetParent(zone.transform, false);
            // The zone's first page (bannerPanel, which its info button shows and its lists hide, Competition.cs:646-648, 696-697) holds the terms.
            Move(references, ((GameObject)Get(references, "bannerPanel")).transform, "competitionTermsLabel");
            foreach (var (field, key) in new[] { ("zone_currentEntriesButton", "CompetitionCurrentEntries"), ("zone_hallOfFameButton", "CompetitionHallOfFame"), ("zone_infoPanelButton", "LabelInfo") })
                TrySet(Add(MakeUI("Label", ((Component)Get(references, field)).transform).AddComponent<UILabel>().gameObject, "CyneRa.Legacy.SL_NGUILabel"), "localizedKey", key);
            foreach (var field in new[] { "zone_addEntryButton", "zone_replaceEntryButton" }) ((Component)Get(references, field)).gameObject.SetActive(false);
            // The description panel the editor shows over another's entry (Competition.SetCompetitionDescriptionPanelState, DesignManager.EditorSetupAndColours.cs:238-242): its
            // loading sign, its hall of fame tabs and the description, which holds the title, maker, like button and result the reply fills (Competition.cs:771-810).
            Move(references, ((Component)Get(references, "descriptionPanel_likeButton")).transform, "descriptionPanel_heartSprite");
            Move(references, ((GameObject)Get(references, "descriptionPanel_descriptionObject")).transform, "descriptionPanel_descriptionLabel", "descriptionPanel_userLabel",
                 "descriptionPanel_titleLabel", "descriptionPanel_likeButton", "hallOfFamePanelRibbonSprite", "hallOfFameResultLabel", "hallOfFameDecisionLabel");
            Move(references, ((GameObject)Get(references, "competitionDescriptionPanel")).transform, "descriptionPanel_descriptionObject", "descriptionPanel_loadingObject",
                 "hallOfFameTabDescription", "hallOfFameTabDecision");
            // The referee, who greets the user in the zone and speaks as its lists open (Competition.cs:376, 416, 669-689).
            TrySet(references, "refereeSpeechBubble", ShapeShop.SpeechBubble(zone.transform, "refereeSpeechBubble", ("Enter", "RefereeEnter"), ("JustSubmit", "CompetitionThankYouBody"),
                   ("HallOfFame", "RefereeHallOfFame"), ("CurrentEntries", "RefereeCurrentEntries")));
        }

        /// <summary>
        /// The teacher's local assessment of a challenge waiting for it (LocalAssessmentManager): the editor's mark button opens
        /// its PIN panel, whose button checks the PIN and opens the assessment panel (the challenge's title, reward, brief and
        /// curriculum, the result and curriculum lists, the feedback field); its button records the assessment.
        /// </summary>
        public static void BuildLocalAssessment(Component references)
        {
            var managerType = Find("CyneRa.Legacy.LocalAssessmentManager");
            var manager = managerType != null ? (MonoBehaviour)UnityEngine.Object.FindObjectOfType(managerType) : null;
            if (manager == null || !(Get(manager, "PasswordPanel") is GameObject pin) || !(Get(manager, "LocalAssessmentPanel") is GameObject panel)) return;
            ((Component)Get(manager, "PasswordField")).transform.SetParent(pin.transform, false);
            Button("SubmitButton", pin.transform, manager, "SubmitPassword");
            Button("CancelButton", pin.transform, manager, "Cancel");
            foreach (var field in new[] { "ChallengeTitle", "TokensText", "DesignBriefText", "CurriculumText" })
            {
                var text = (GameObject)Get(manager, field);
                text.transform.SetParent(panel.transform, false);
                text.AddComponent<UILabel>();
                text.SetActive(true);
            }
            foreach (var (field, method) in new[] { ("ResultDropdown", "SetCurrentSelection"), ("CurriculumDropdown", "SetCurrentCurriculum") })
            {
                var list = (Component)Get(manager, field);
                list.transform.SetParent(panel.transform, false);
                ((System.Collections.Generic.List<EventDelegate>)Get(list, "onChange")).Add(new EventDelegate(manager, method));
            }
            foreach (var field in new[] { "resultLabel", "feedbackInput", "suggestionWidget", "NormalFeedbackSuggestions", "UAEHopeMarsSuggestions", "UAEMissionBadgeSuggestions" })
                (Get(manager, field) is GameObject go ? go.transform : ((Component)Get(manager, field)).transform).SetParent(panel.transform, false);
            // The suggestions under the result: one a result, the list showing the one for the result chosen; a press puts its
            // label's text in the feedback field (the texts are the scene file's, not in the build: the labels stay blank).
            foreach (Transform suggestion in (Transform[])Get(manager, "suggestionButtons"))
            {
                suggestion.SetParent(((GameObject)Get(manager, "NormalFeedbackSuggestions")).transform, false);
                suggestion.gameObject.AddComponent<BoxCollider>();
                var fill = new EventDelegate(manager, "FillFromSuggestion");
                fill.parameters[0].value = MakeUI("Label", suggestion).AddComponent<UILabel>();
                suggestion.gameObject.AddComponent<UIButton>().onClick.Add(fill);
            }
            // The two UAE challenges' lists: a criterion (blank, as above) with its pass and fail buttons, each adding the
            // criterion and its button's word to the feedback.
            foreach (var field in new[] { "UAEHopeMarsSuggestions", "UAEMissionBadgeSuggestions" })
            {
                var list = ((GameObject)Get(manager, field)).transform;
                var criterion = MakeUI("Suggestion", list).AddComponent<UILabel>();
                foreach (var verdict in new[] { "Pass", "Fail" })
                {
                    var button = Button(verdict + "Button", list, null, null);
                    var word = MakeUI("Label", button.transform).AddComponent<UILabel>();
                    word.text = verdict;
                    var add = new EventDelegate(manager, "AddFromSuggestion");
                    add.parameters[0].value = criterion;
                    add.parameters[1].value = word;
                    button.GetComponent<UIButton>().onClick.Add(add);
                }
            }
            Button("SubmitButton", panel.transform, manager, "SubmitAssessment");
            Button("CancelButton", panel.transform, manager, "Cancel");
            if (references != null && Get(references, "challengeMarkButton") is GameObject mark)
            {
                mark.AddComponent<BoxCollider>();
                mark.AddComponent<UIButton>().onClick.Add(new EventDelegate(manager, "ShowAssessmentPanel"));
            }
        }

        /// <summary>A card with its three links to the next card, each a row of three dots.</summary>
        static GameObject Card(Transform held, string name, string typeName)
        {
            var card = MakeUI(name, held);
            var component = Add(card, typeName);
            if (component == null) return card;
            var pathStruct = Find("CyneRa.Legacy.PathCardBase")?.GetNestedType("Path");
            var directionType = Find("CyneRa.Legacy.ChallengePath")?.GetNestedType("Direction");
            if (pathStruct != null && directionType != null)
            {
                var directions = Enum.GetValues(directionType);
                var links = Array.CreateInstance(pathStruct, directions.Length);
                for (int i = 0; i < directions.Length; i++)
                {
                    var root = MakeUI("Path" + directions.GetValue(i), card.transform, false);
                    var dots = MakeUI("Dots", root.transform).transform;
                    for (int d = 0; d < 3; d++) MakeUI("Dot" + d, dots).AddComponent<UISprite>();
                    var link = Activator.CreateInstance(pathStruct);
                    pathStruct.GetField("root").SetValue(link, root);
                    pathStruct.GetField("direction").SetValue(link, directions.GetValue(i));
                    pathStruct.GetField("dotParent").SetValue(link, dots);
                    links.SetValue(link, i);
                }
                TrySet(component, "paths", links);
            }
            // The lock over a card not yet reached: a tinted sprite.
            var locked = MakeUI("LockedPanel", card.transform);
            MakeUI("LockedSprite", locked.transform).AddComponent<UISprite>();
            TrySet(component, "lockedPanel", locked);
            SceneReferences.Fill(component, 1);
            // A press on the card's picture plays the challenge (as its start button does), on its gallery button shows the challenge's designs;
            // on a reward card's ready-to-collect mark (shown once the challenges before it are done) collects the reward.
            foreach (var (field, method) in new[] { ("iconButton", "TexturePressed"), ("galleryButton", "GalleryButtonPressed"), ("readyToCollectObject", "CollectReward") })
                if (component.GetType().GetMethod(method) != null && Get(component, field) is UnityEngine.Object button)
                {
                    var go = button is Component c ? c.gameObject : (GameObject)button;
                    if (go.GetComponent<BoxCollider>() == null) go.AddComponent<BoxCollider>();
                    (go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>()).onClick.Add(new EventDelegate((MonoBehaviour)component, method));
                }
            // Its watch-video button, among its buttons, plays the challenge's video.
            if (component.GetType().GetMethod("WatchVideoButtonPressed") != null && Get(component, "buttonsPanel") is GameObject buttons)
                Button("WatchVideoButton", buttons.transform, component, "WatchVideoButtonPressed");
            // The status icon spins while the challenge waits for its assessment.
            try { if (Get(component, "statusIcon") is UISprite icon && icon.GetComponent<TweenRotation>() == null) icon.gameObject.AddComponent<TweenRotation>(); }
            catch (MissingMemberException) { }
            return card;
        }
    }
}
