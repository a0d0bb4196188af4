using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Tests.LegacySocial;

namespace Tests.LegacyOther
{
    /// <summary>J55: on the home world a click on the ground walks the hero there; a click on a door walks it to the entrance and in (the training lab: its rooms and back, J53).</summary>
    public class HomeHubTests
    {
        /// <summary>A click (press and release) where the iso camera sees the given point of the ground, as the Player's lines make it.</summary>
        static void ClickAt(IsoWorld world, Vector3 ground)
        {
            var screen = world.isoWorldCamera.WorldToScreenPoint(ground);
            foreach (var line in new[] { $"mouse {screen.x:0} {screen.y:0}", "down", "up" })
            {
                Player.Commands.Run(line);
                EngineLoop.Frame();
            }
        }

        [Fact]
        public void TheHeroWalksTheHomeWorldAndInThroughADoor()
        {
            // A user logged in opens the home world from the challenge tab.
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line(LegacyScenes.CloseNews);
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                var world = IsoWorld.Instance;
                Assert.True(EngineLoop.RunUntil(() => world.isoWorldRoot.activeInHierarchy, 300));
                // The gallery's search, its curator, its chosen design's page and the editor's colour palette are not on the home world.
                Assert.False(GallerySearch.Instance.gameObject.activeInHierarchy || DesignManager.Instance.curatorSpeechBubble.gameObject.activeInHierarchy
                             || SelectedGalleryItem.Instance.baseAuthorLabel.gameObject.activeInHierarchy || ReferenceManagerStart.Instance.paletteButtons[0].gameObject.activeInHierarchy);
                // Nor the editor's tabs and workspace, nor a bare part of the gallery's: it shows its page's and finish panels' objects alone.
                Assert.False(ReferenceManagerStart.Instance.toolsTabButton.gameObject.activeInHierarchy || DesignManager.Instance.workspace.gameObject.activeInHierarchy
                             || ReferenceManagerStart.Instance.selectableAdd.gameObject.activeInHierarchy || ReferenceManagerStart.Instance.challengeGalleryLabel.gameObject.activeInHierarchy
                             || ReferenceManagerStart.Instance.viewDesignPresentButton.gameObject.activeInHierarchy || ReferenceManagerStart.Instance.polaroidTitleInput.gameObject.activeInHierarchy
                             || ChallengeBrowser.Instance.labelTop5.gameObject.activeInHierarchy || ChallengeBrowser.Instance.transform.Find("missionScroller") != null
                             || SelectedGalleryItem.Instance.transform.childCount > 0 || ChallengeManager.Instance.advancedTagsMoreOverlay.gameObject.activeInHierarchy
                             || ChallengeManager.Instance.transform.Find("videoScroller") != null || ReferenceManagerStart.Instance.isoGalleryLight.gameObject.activeInHierarchy);
                Assert.Equal(new[] { "SelectedGalleryItemPage", "RegularFinishPanel", "CompetitionFinishPanel" },
                             DesignManager.Instance.transform.Cast<Transform>().Where(part => part.gameObject.activeSelf).Select(part => part.name));
                // Nor the voxel world's block size slider, which no code it runs reads.
                Assert.Null(Player.Commands.FindPath("EditorRoot/WorldParent/World/blockSizeSlider"));
                // Nor the hero colour presets' bare sprites, which no code it runs reads.
                Assert.Null(Player.Commands.FindPath("StartRoot/heroColorPresets0"));
                // Nor bare twins of the shape manager's parts that the start scene's references hand it, nor the planet's create button (the mission browser's).
                Assert.Null(ShapeManager.Instance.transform.Find("groupButton") ?? ChallengeBrowser.Instance.transform.Find("CreatePlanetButton")
                            ?? ShapeManager.Instance.shapeCanvas.transform.Find("Text3d"));
                var hero = world.hero.transform;
                Assert.False(Onboarding.Instance.onboardingActive);
                // The lab's prompt hand and the mission maker's talk button wait hidden, the dialogue's next sign in the dialogue box.
                Assert.False(world.trainingLabPromptHand.gameObject.activeInHierarchy);
                Assert.False(world.missionMakerCharacter.talkButton.gameObject.activeInHierarchy);
                Assert.Same(world.missionMakerCharacter.GetComponent<Animator>(), world.missionMakerCharacter.anim);
                Assert.Null(world.doorToEnter);
                Assert.Equal(MECharacterManager.Instance.dialogueBox.transform, MECharacterManager.Instance.dialogueNextAnim.transform.parent);

                // A click on the ground: the marker shows where, and the hero walks there.
                var target = new Vector3(40f, 0.5f, -30f);
                ClickAt(world, target);
                Assert.True(world.clickMarker.activeSelf);
                Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(hero.position, target) < 1f, 600), hero.position.ToString());

                // A click on the training lab's door: the hero walks to its entrance and in.
                var door = GameObject.Find("Door_academy").GetComponent<DoorEnterTrigger>();
                ClickAt(world, door.transform.position + Vector3.up * 5f);
                Assert.Same(door.entranceTransform, world.doorToEnter);
                Assert.Equal(door.entranceTransform.position, world.hero.GetComponent<UnityEngine.AI.NavMeshAgent>().destination);
                EngineLoop.RunFor(2.5f);
                Assert.Equal(DoorType.academy, world.approachingLocation);
                Assert.Null(world.doorToEnter);
                // The screen fades to black, the training lab's challenges open behind it, and the screen fades back in.
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.currentLocation != ChallengeManager.ChallengeLocation.navigationMap, 120));
                Assert.Equal(DoorType.academy, world.heroLocation);
                Assert.True(EngineLoop.RunUntil(() => !CameraFader.Instance.fadeSprite.gameObject.activeSelf, 120));
                Assert.False(CameraFader.Instance.FadedOut);

                // ada (level 3) is in the lab's choice room: each door opens its room, whose world button leads back to the lab,
                // and the lab's own leads back to the hub, where the mission maker still stands. The rooms hold the server's
                // challenges: the basic cards with ada's progress (the first done, the second hers to do, the third locked), the
                // videos (the first plays in the video popup) and the lessons (a tag shows its own alone).
                var lab = ChallengeManager.Instance;
                Assert.Equal(ChallengeManager.ChallengeLocation.choice, lab.currentLocation);
                const string rooms = "StartRoot/ChallengeScreen/";
                Func<Component, string[]> titles = list => list.GetComponentsInChildren<UILabel>().Where(l => l.name == "titleLabel").Select(l => l.text).ToArray();
                foreach (var (doorName, room, panel, inside) in new (string, ChallengeManager.ChallengeLocation, string, Action)[] {
                    ("BasicChallengesDoor", ChallengeManager.ChallengeLocation.firstChallenges, "challengeMap", () =>
                    {
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.path).SequenceEqual(new[] { "First shape", "Stack it", "Colour it" }), 300));
                        var cards = lab.path.GetComponentsInChildren<PathChallengeCard>();
                        Assert.Equal("MAK_Finish Buttons_Finish Flag", cards[0].statusIcon.spriteName);
                        Assert.Equal(new[] { false, false, true }, cards.Select(c => c.lockedPanel.activeSelf));
                    }),
                    ("VideoRoomDoor", ChallengeManager.ChallengeLocation.videoRoom, "videoPanel", () =>
                    {
                        // (The basic room's path cards and header stay in that room.)
                        Assert.False(lab.path.gameObject.activeInHierarchy || lab.headerLabel.isVisible);
                        Assert.Equal("Watch the tutorial videos to learn the advanced tools.", lab.videoRoomSpeechBubble.GetComponentInChildren<UILabel>().text);
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.videoScroller).SequenceEqual(new[] { "Extrude a shape", "Draw a shape" }), 300));
                        LegacyScenes.Line("click " + rooms + "videoPanel/Challenges/WrapContent/Challenge0");
                        var video = Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "UnityVideoPlayPopup").GetComponent<CyneRa.UI.UnityVideoPlayPopup>();
                        Assert.Equal(server.Address + "assets/videos/advanced/530_ExtrudeToolTutorial.mp4", video.StreamVideoURL);
                        Assert.True(EngineLoop.RunUntil(() => video.IsPlaying, 300));
                        LegacyScenes.Line("click PopupCanvas/UnityVideoPlayPopup/backButton");
                    }),
                    ("AdvancedChallengesDoor", ChallengeManager.ChallengeLocation.advancedChallenges, "advancedPanel", () =>
                    {
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.advancedScroller).SequenceEqual(new[] { "Tower", "Red rocket" }), 300));
                        // The tags' first row and the more button, which shows the rest (and reads Close).
                        Assert.True(EngineLoop.RunUntil(() => lab.advancedTagsFlow.tagList.Count == 2, 300));
                        Assert.Equal("More", lab.advancedTagsFlow.moreButton.label.text);
                        LegacyScenes.Line("click " + rooms + "advancedTagsFlow/FlowRow/MoreButton");
                        Assert.Equal(3, lab.advancedTagsFlow.tagList.Count);
                        Assert.Equal("Close", lab.advancedTagsFlow.moreButton.label.text);
                        LegacyScenes.Line("click " + rooms + "advancedTagsFlow/FlowRow#2/TagButton(Clone)");
                        Assert.True(EngineLoop.RunUntil(() => titles(lab.advancedScroller).SequenceEqual(new[] { "Red rocket" }), 300));
                        Assert.Equal("More", lab.advancedTagsFlow.moreButton.label.text);
                    }) })
                {
                    LegacyScenes.Line("click " + rooms + "choicePanel/" + doorName);
                    Assert.True(EngineLoop.RunUntil(() => lab.currentLocation == room, 120), doorName);
                    inside();
                    LegacyScenes.Line("click " + rooms + panel + "/WorldButton");
                    Assert.Equal(ChallengeManager.ChallengeLocation.choice, lab.currentLocation);
                }
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choicePanel/WorldButton");
                Assert.Equal(ChallengeManager.ChallengeLocation.navigationMap, lab.currentLocation);
                Assert.True(world.isoWorldRoot.activeInHierarchy);
                Assert.True(world.missionMakerCharacter.transform.IsChildOf(world.isoWorldRoot.transform));
                // (The lab's camera and the path's scroll view went with their rooms.)
                Assert.False(lab.choiceCamera.gameObject.activeInHierarchy || lab.scrollView.gameObject.activeInHierarchy);
                // (Nor is the gallery's grid, which the home page camera holds and is off.)
                Assert.False(DesignManager.Instance.wrapContent.gameObject.activeInHierarchy);
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }

        /// <summary>The lab's lessons, Tower and Red rocket, replay their designs' steps (the seed's designs hold them).</summary>
        [Fact]
        public void TheLabsFirstLessonReplaysItsDesignsSteps()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line(LegacyScenes.CloseNews);
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
                ClickAt(IsoWorld.Instance, GameObject.Find("Door_academy").transform.position + Vector3.up * 5f);
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.choice, 600));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choicePanel/AdvancedChallengesDoor");
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.advancedScroller.GetComponentsInChildren<UILabel>().Any(l => l.text == "Tower"), 300));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/advancedPanel/Challenges/WrapContent/Challenge0");
                Assert.True(EngineLoop.RunUntil(() => ReplayManager.Instance.TotalReplayerStep > 0, 600));
                Assert.Equal(4, ReplayManager.Instance.TotalReplayerStep);
                // Back to the lessons: the second, Red rocket, replays its own steps (its 2-Cube).
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Cameras/PopupsCamera/backButton") != null, 600));
                LegacyScenes.Line("click Cameras/PopupsCamera/backButton");
                const string second = "StartRoot/ChallengeScreen/advancedPanel/Challenges/WrapContent/Challenge1";
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find(second) != null, 600));
                LegacyScenes.Line("click " + second);
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Design Replayer/2-Cube") != null && ReplayManager.Instance.TotalReplayerStep > 0, 600));
                Assert.Equal(4, ReplayManager.Instance.TotalReplayerStep);
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }

        /// <summary>J55/J82/J79: alan (level 2) clicks the stadium's door: the hero stays, the notice tells the level that opens it, its button
        /// closes it; not while the login's news or a start popup (the input popup) is over the world.</summary>
        [Fact]
        public void ALockedBuildingsDoorTellsTheLevelThatOpensIt()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline("alan", "alan-pw");
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                var world = IsoWorld.Instance;
                Assert.True(EngineLoop.RunUntil(() => world.isoWorldRoot.activeInHierarchy, 300));
                EngineLoop.RunFor(1f);
                var door = GameObject.Find("Door_stadium").transform.position + Vector3.up * 5f;
                var notice = ChallengeManager.Instance.popupTutorialUnlockedAt;
                ClickAt(world, door);
                Assert.False(notice.activeInHierarchy);
                LegacyScenes.Line(LegacyScenes.CloseNews);
                LegacyScenes.Line("click StartRoot/PopupButtons/ChangeInputButton");
                EngineLoop.RunFor(0.5f);
                ClickAt(world, door);
                Assert.False(notice.activeInHierarchy);
                foreach (var button in new[] { "mouseButton", "mouseWheelButton" }) LegacyScenes.Line("click PopupCanvas/ChangeInputPopup/" + button);
                EngineLoop.RunFor(0.5f);
                ClickAt(world, door);
                Assert.True(notice.activeInHierarchy);
                Assert.Equal("This place opens at level 3.", notice.GetComponentInChildren<UILabel>().text);
                LegacyScenes.Line("click StartRoot/challenge_manager/popupTutorialUnlockedAt/CloseButton");
                Assert.False(notice.activeSelf);
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }

        /// <summary>
        /// J82: an account made at the login screen is guided in on the hub: the hero and BrickBot walk in, the camera moves to
        /// them, he speaks, and pressing through ends the intro (the top bar back, the first task shown, the server keeps step 1),
        /// the buildings locked; another start resumes at that step with no intro, and once the server holds the account at
        /// ReadyForCurriculumIntro (level 3) the curriculum intro plays and the curriculum page shows the practice challenge first.
        /// </summary>
        [Fact]
        public void ANewAccountIsGuidedOnTheHubAndResumesAtItsStep()
        {
            var server = LegacyScenes.Serve();
            try
            {
                EngineLoop.Reset();
                Player.Scenes.Register();
                SceneManager.LoadScene(Player.Scenes.Persistent);
                Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && SocialManager.IsConnectedToInternet && ReferenceManagerStart.Instance != null, 3000));
                var login = LoginManager.Instance;
                const string ui = LegacyScenes.LoginUI, checkpoint = "StartRoot/challenge_manager/Checkpoint/", dialogue = "click StartRoot/IsoWorld/MECharacterManager/dialogueBox";
                LegacyScenes.Line("click " + ui + "LoginOptionsPanel/CreateNewButton");
                LegacyScenes.Line("click " + ui + "LetsCreatePanel/NextButton");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && login.EditingTempHero, 600));
                // The new hero is empty: the clear button's shield shows on it, and no bare shield or lock beside the editor's panel.
                Assert.True(EngineLoop.RunUntil(() => GameObject.Find("StartRoot/HeroEditor/HeroPanel/ClearButton/Shield") != null, 300));
                Assert.DoesNotContain(HeroEditor.Instance.transform.Cast<Transform>(), t => t.gameObject.activeSelf && (t.name.StartsWith("clearButtonShields") || t.name.StartsWith("buyButtonLocks")));
                // With the shipped hair on, the name's back returns to the hero: its popup tutorial (the finish ended it) on its last step.
                foreach (var tab in new[] { "SlotTabs/HairTab", "PartPanel/PartScrollView/Grid/PartButton1", "HeroFinishPanel/FinishButton" })
                    LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/" + tab);
                Assert.True(EngineLoop.RunUntil(() => login.usernamePanel.activeInHierarchy, 600));
                LegacyScenes.Line("click " + ui + "UsernamePanel/BackButton");
                Assert.True(EngineLoop.RunUntil(() => PopupTutorials.Instance.ActiveTutorialName == "hero" && login.TempHeroHasData, 600));
                LegacyScenes.Line("click StartRoot/HeroEditor/HeroPanel/HeroFinishPanel/FinishButton");
                Assert.True(EngineLoop.RunUntil(() => login.usernamePanel.activeInHierarchy, 600));
                LegacyScenes.Line("type " + ui + "UsernamePanel/NameInput grace");
                LegacyScenes.Line("click " + ui + "UsernamePanel/NextButton");
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.checkpointDoYouUse.activeInHierarchy, 600));
                foreach (var line in new[] { "click " + checkpoint + "DoYouUsePanel/ChoosePasswordButton", "type " + checkpoint + "PasswordPanel/PasswordInput grace-pw",
                                             "type " + checkpoint + "PasswordPanel/PasswordInput2 grace-pw", "click " + checkpoint + "PasswordPanel/SubmitButton" })
                    LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => login.welcomeUserNextButton[login.visibleIdx].gameObject.activeInHierarchy, 600));
                LegacyScenes.Line("click " + ui + "WelcomeUserPanel/NextButton");

                // The new user's intro: the hero out of sight, then walking in, BrickBot too, the camera on them, and he speaks.
                var onboarding = Onboarding.Instance;
                var hero = ReferenceManagerSplash.Instance.editorHero;
                var guide = MECharacterManager.Instance.trainingLabCharacter;
                var intro = onboarding.locationIntroductions.Single(i => i.phase == Onboarding.Phase.NewUserIntro);
                Assert.True(EngineLoop.RunUntil(() => onboarding.onboardingActive && IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 600));
                Assert.False(hero.gameObject.activeSelf);
                Assert.Equal(464f, HomeMenu.Instance.topBar.transform.localPosition.y);
                Assert.True(EngineLoop.RunUntil(() => MECharacterManager.Instance.dialogueTextLabel.text.StartsWith("Hello grace! I'm BrickBot"), 900));
                Assert.True(Vector3.Distance(hero.transform.position, intro.playerEndTransform.position) < 1f, hero.transform.position.ToString());
                Assert.True(Vector3.Distance(guide.transform.position, intro.characterEndTrans.position) < 1f, guide.transform.position.ToString());
                Assert.Equal(intro.cameraZoomTrans.position, IsoWorld.Instance.cameraTarget.transform.position);

                // Pressed through: the top bar back, the first training task shown, step 1 kept; the five buildings locked.
                for (int i = 0; i < 20 && guide.IsEngaged; i++) { LegacyScenes.Line(dialogue); EngineLoop.RunFor(0.3f); }
                Assert.Equal(Onboarding.Phase.WaitingForLevel3, onboarding.phase);
                Assert.Equal("1", LegacyScenes.WaitForCall(server, "SetOnboardingStep").Form["step"]);
                Assert.Equal(1, server.Store.Account("grace").onboardingStep);
                Assert.True(EngineLoop.RunUntil(() => HomeMenu.Instance.topBar.transform.localPosition.y != 464f, 300));
                Assert.Equal("Follow a maker", TODOList.Instance.ui.currentNewTaskPopup.GetComponentInChildren<TODOTaskDisplay>().label.text);
                Assert.All(new[] { DoorType.daily, DoorType.curriculum, DoorType.stadium, DoorType.userChallenges, DoorType.game }, door => Assert.False(onboarding.IsBuildingEnabled(door)));

                // Another start at step 1: the hero on the hub, no intro.
                LegacyScenes.LoginOnline("grace", "grace-pw");
                Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 600));
                EngineLoop.RunFor(3f);
                Assert.Equal(Onboarding.Phase.WaitingForLevel3, Onboarding.Instance.phase);
                Assert.True(ReferenceManagerSplash.Instance.editorHero.gameObject.activeSelf);
                Assert.False(MECharacterManager.Instance.dialogueBox.activeSelf);

                // Held at ReadyForCurriculumIntro at level 3: the curriculum intro, then the curriculum's path with the practice challenge first.
                var grace = server.Store.Account("grace");
                (grace.onboardingStep, grace.level, grace.points) = (2, 3, 400);
                LegacyScenes.LoginOnline("grace", "grace-pw");
                Assert.True(EngineLoop.RunUntil(() => MECharacterManager.Instance.dialogueTextLabel.text.StartsWith("Level 3, grace!"), 900));
                guide = MECharacterManager.Instance.trainingLabCharacter;
                for (int i = 0; i < 20 && guide.IsEngaged; i++) { LegacyScenes.Line(dialogue); EngineLoop.RunFor(0.3f); }
                Assert.Equal(Onboarding.Phase.WaitingForCurriculum, Onboarding.Instance.phase);
                Assert.Equal(4, grace.onboardingStep);
                EngineLoop.RunFor(1f);
                foreach (var line in new[] { LegacyScenes.CloseNews, "mouse 489 540", "down", "up" }) LegacyScenes.Line(line);
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.chooseYourPath, 900));
                Assert.True(EngineLoop.RunUntil(() => ChallengeManager.Instance.challengePathScroller.wrapContent.transform.GetChild(0).GetComponent<ChallengePathCard>().titleLabel.text == "Space makers", 900));
                LegacyScenes.Line("click StartRoot/ChallengeScreen/choosePathPanel/challengePathScroller/wrapContent/PathCard0");
                var cards = ChallengeManager.Instance.path.pathCards;
                Assert.True(EngineLoop.RunUntil(() => cards.Count > 0 && cards[0].challenge.title == "Practice", 600));
                Assert.Equal(new[] { "Practice", "Cup", "Chair", "Rocket", "Moon base" }, cards.Select(c => c.challenge.title));
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }

        /// <summary>
        /// The shop's door opens the shape shop (J38, J55) on the shaper packs the login sent: a pack's cards; a shape ada has too few
        /// tokens for stays locked (the shopkeeper tells her how to earn more, the server is not asked), one she can pay for is
        /// unlocked (its price off her tokens on the server too). In the editor the shape panel's shop button opens it again, where
        /// the drawn pack lists the shape she drew (her rename of it kept on the server) and the unlocked shape's add-to-design button
        /// puts it in the design.
        /// </summary>
        [Fact]
        public void TheShopDoorOpensTheShapeShopWhereAShapeIsUnlockedAndAddedToADesign()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line(LegacyScenes.CloseNews);
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
                var shop = ShapeExplorer.Instance;
                // Nothing of the shop shows on the hub: its parts are in its screen.
                Assert.Empty(shop.transform.Cast<Transform>().Where(part => part.gameObject.activeSelf).Select(part => part.name));
                GameObject.Find("Door_shop").GetComponent<DoorEnterTrigger>().MoveHeroToDoorAndEnter();
                Assert.True(EngineLoop.RunUntil(() => shop.rootObject.activeInHierarchy && shop.transform.Find("rootObject/PacksPanel/PacksScrollView/Packs/pack101") != null, 900));
                const string S = "StartRoot/ShapeExplorer/rootObject/";
                Func<string[]> titles = () => shop.cardsGrid.GetComponentsInChildren<Card>().Select(c => c.titleLabel.text).ToArray();
                LegacyScenes.Line("click " + S + "PacksPanel/PacksScrollView/Packs/pack101");
                Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(new[] { "Crate", "Ramp", "Nose cone" }), 300), string.Join(",", titles()));
                var ada = server.Store.Account("ada");
                LegacyScenes.Line("click " + S + "CardsPanel/Cards/Card#3");
                LegacyScenes.Line("click " + S + "displayCardPanel/buyCardButton");
                Assert.False(shop.displayCard.dataModelMesh.unlocked);
                Assert.Equal("Earn more tokens by making and sharing designs.", shop.shopkeepSpeechBubble.GetComponentInChildren<UILabel>().text);
                LegacyScenes.Line("click " + S + "CardsPanel/Cards/Card");
                LegacyScenes.Line("click " + S + "displayCardPanel/buyCardButton");
                Assert.True(shop.displayCard.dataModelMesh.unlocked);
                Assert.False(shop.addToDesignButton.activeSelf);
                Assert.True(EngineLoop.RunUntil(() => ada.tokens == 9, 300));
                Assert.Equal(new[] { ada.id }, server.Store.Mesh(shop.displayCard.dataModelMesh.uniqueID).unlockedBy);
                // The shop's search lists the shapes the server finds.
                LegacyScenes.Line("type " + S + "searchInput crate");
                Assert.Equal("crate", LegacyScenes.WaitForCall(server, "GetMatchingMeshes").Form["Keywords"]);
                Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(new[] { "Crate" }), 300), string.Join(",", titles()));
                LegacyScenes.Line("click " + S + "BackButton");
                LegacyScenes.Line("click " + S + "BackButton");
                Assert.False(shop.rootObject.activeSelf);

                // In the editor a shape she draws is uploaded; the shop's drawn pack lists it, and its title renamed is kept on the server.
                Tests.LegacyEditor.CustomShapeTests.DrawCircle(false, true);
                EngineLoop.Frames(10);
                LegacyScenes.Line("type SocialManagers/ShapeCapture/titleInput Moon");
                LegacyScenes.Line("click SocialManagers/ShapeCapture/rootPanel/NextButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.meshes.Any(m => m.owner == ada.id), 600));
                LegacyScenes.Line("click StartRoot/ShapePanel/exploreShapesButton");
                LegacyScenes.Line("click " + S + "PacksPanel/PacksScrollView/Packs/internal_pack000");
                Assert.True(EngineLoop.RunUntil(() => titles().SequenceEqual(new[] { "Moon" }), 300), string.Join(",", titles()));
                LegacyScenes.Line("click " + S + "CardsPanel/Cards/Card");
                LegacyScenes.Line("click " + S + "displayCardPanel/editTitleBackgroundObject");
                LegacyScenes.Line("type " + LegacyScenes.Popups + "PopupEditMesh/titleInput Full moon");
                LegacyScenes.Line("click " + LegacyScenes.Popups + "PopupEditMesh/buttonLeft");
                Assert.True(EngineLoop.RunUntil(() => server.Store.meshes.Single(m => m.owner == ada.id).name == "Full moon", 300));
                LegacyScenes.Line("click " + S + "BackButton");
                LegacyScenes.Line("click " + S + "PacksPanel/PacksScrollView/Packs/pack101");
                LegacyScenes.Line("click " + S + "CardsPanel/Cards/Card");
                LegacyScenes.Line("click " + S + "displayCardPanel/addToDesignButton");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Any(v => v != null && v.GetComponent<ViewShape>().dataModelMesh.meshName == "Crate"), 600));
                Assert.False(shop.rootObject.activeSelf);
                Assert.True(ShapeManager.Instance.isEditorEnabled);
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }

        /// <summary>The daily challenge's door: the hero walks in, the notice board names the day's challenge and counts down to midnight, and its button starts the challenge.</summary>
        [Fact]
        public void TheDailyDoorShowsTheNoticeBoardWhoseButtonStartsTheChallenge()
        {
            var server = LegacyScenes.Serve();
            try
            {
                LegacyScenes.LoginOnline();
                LegacyScenes.Line(LegacyScenes.CloseNews);
                LegacyScenes.Line("click " + LegacyScenes.TopBar + "ChallengeTab");
                var world = IsoWorld.Instance;
                Assert.True(EngineLoop.RunUntil(() => world.isoWorldRoot.activeInHierarchy, 300));
                GameObject.Find("Door_daily").GetComponent<DoorEnterTrigger>().MoveHeroToDoorAndEnter();
                Assert.True(EngineLoop.RunUntil(() => world.dailyScreenTitle.text == MakerAssets.Instance.GetDailyChallenge().title, 900), world.dailyScreenTitle.text);
                Assert.True(EngineLoop.RunUntil(() => world.noticeBoardUi.activeInHierarchy && world.dailyCounterHours.text != "", 300));
                // (ada, an admin, walked past the planet's portal, which asked nothing.)
                Assert.DoesNotContain(Doozy.Engine.UI.UIPopup.VisiblePopups, p => p.PopupName == "HomeToPlanetConfirmPopup");
                LegacyScenes.Line("click StartRoot/IsoWorld/NoticeBoardUi/dailyIconButton");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 600));
                Assert.False(world.isoWorldRoot.activeInHierarchy);
                Assert.False(world.dailyIconButton.activeInHierarchy);

                // Its finish shows its reward (5 tokens), which a tap at the screen's centre gives once; then the panel goes on.
                int tokens = SocialManager.Instance.tokens;
                foreach (var line in new[] { "click StartRoot/ShapePanel/shape3DInShapePanelGrid/005", "click StartRoot/ShapePanel/FinishButton" }) { LegacyScenes.Line(line); EngineLoop.RunFor(2f); }
                var steps = CompleteStepsHandler.Instance;
                foreach (var line in new[] { "mouse 960 540", "down", "up", "down", "up" }) { LegacyScenes.Line(line); EngineLoop.Frames(3); }
                EngineLoop.RunFor(3f);
                Assert.Equal(tokens + 5, SocialManager.Instance.tokens);
                Assert.True(steps.standardBottomPanel.activeInHierarchy);
                Assert.False(steps.standardRewardPanel.activeInHierarchy);
                Assert.Equal(5, server.Calls("AwardTokens").Sum(c => int.Parse(c.Form["tokens"])));
            }
            finally
            {
                LegacyScenes.Stop(server);
                LegacyScenes.Cleanup();
            }
        }
    }
}
