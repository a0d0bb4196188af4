using System;
using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J54, J55: a maze from the home world's game door: the templates and back, a template chosen (its path in the editor) and played once its start and finish are placed, made in the editor with its start, a jump and its finish, played (the jump picked up on the way to the finish), made again, published (a title needed), shared and played from the game browser's list, rated at its finish, then left before its finish (still complete, its best kept), and a second made and shared from a followed maker's button; the title screen's tutorial, after which the door opens the list (on a new device too), where a click selects a maze once and whose create button starts a new maze.</summary>
    public class MazeTests : IDisposable
    {
        readonly AppServer.Server _server = Tests.LegacySocial.LegacyScenes.Serve();

        readonly System.Collections.Generic.List<string> _errors = new System.Collections.Generic.List<string>();

        void Collect(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error) _errors.Add(condition + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Collect;
            Tests.LegacySocial.LegacyScenes.Stop(_server);
            Tests.LegacySocial.LegacyScenes.Cleanup();
        }

        /// <summary>Runs the lines as the Player reads them on stdin (a wait lets that much game time pass).</summary>
        static void Lines(string lines)
        {
            foreach (var line in lines.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                float end = Time.time + Math.Max(Player.Commands.Run(line), 0f);
                do { Player.Commands.Tick(); EngineLoop.Frame(0.05f); } while (Time.time < end);
            }
        }

        /// <summary>A click where the camera shows the point.</summary>
        static void ClickAt(Camera camera, Vector3 point)
        {
            var screen = camera.WorldToScreenPoint(point);
            Lines($"mouse {screen.x:0} {screen.y:0}\ndown\nwait 0.2\nup\nwait 0.2");
        }

        /// <summary>Ada logs in, goes to the home world and walks in through the game door (the game browser opens on the maze).</summary>
        void LoginToTheGameDoor()
        {
            Tests.LegacySocial.LegacyScenes.LoginOnline();
            Lines(Tests.LegacySocial.LegacyScenes.CloseNews + "\nclick Cameras/PopupsCamera/HomeMenu/TopBar/ChallengeTab");
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
            Application.logMessageReceived += Collect;
            EnterGameDoor();
        }

        /// <summary>The hero walks in through the game door.</summary>
        static void EnterGameDoor()
        {
            ClickAt(IsoWorld.Instance.isoWorldCamera, GameObject.Find("Door_game").transform.position);
            Lines("wait 5");
        }

        [Fact]
        public void AMazeMadeBehindTheGameDoorIsPlayed()
        {
            // (Ada follows alan: the share panels list him.)
            lock (_server.Store) _server.Store.Account("ada").follows.Add(502);
            // The hero walks in through the game door: the game browser opens on the maze, at its title screen.
            LoginToTheGameDoor();
            var maze = Assert.IsType<MazeMaker>(GameMaker.Instance.ActiveGame);
            Assert.True(GameBrowser.Instance.titleScreenPanel.activeSelf, string.Join("\n", _errors));
            // The browser shows its panels alone.
            Assert.Equal(new[] { "gameBrowserPanel" }, GameBrowser.Instance.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
            // Create opens the templates, whose back goes to the list.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/titleScreenPanel/CreateButton\nclick StartRoot/GameBrowser/gameBrowserPanel/templatePanel/BackButton");
            Assert.True(GameBrowser.Instance.browserPanel.activeSelf && !GameBrowser.Instance.templatePanel.activeSelf);
            // The list, never searched before (a new maker comes in at the title screen), is searched: no mazes yet.
            Assert.True(EngineLoop.RunUntil(() => GameBrowser.Instance.gameScroller.noResultsObject.activeSelf, 300));
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/titleScreenPanel/CreateButton\nclick StartRoot/GameBrowser/gameBrowserPanel/templatePanel/MakeYourOwnButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 600), string.Join("\n", _errors));
            Assert.Equal(EnuDesignType.Voxel, ShapeManager.Instance.GetDesign().designType);

            // Without a start it can't be played: the hint says so.
            Lines("click StartRoot/VoxelPanel/PlayButton");
            Assert.Equal(GameState.Editing, GameMaker.Instance.gameState);
            Assert.True(maze.needStartHint.activeSelf);
            // The server's answers to the new maze's saving come first (in real time, as the Player's waits let them).
            var clock = System.Diagnostics.Stopwatch.StartNew();
            EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return clock.ElapsedMilliseconds > 1500; }, 100000);

            // The start, a jump and the finish put side by side on the floor with their buttons (each on a block of its own).
            var volume = World.Instance.modifyTerrain.voxelObject;
            var camera = ReferenceManagerSplash.Instance.editorShapesCamera;
            const string items = "click SocialManagers/GameMaker/MazeMaker/ItemButtons/";
            foreach (var (button, x) in new[] { ("addStartPointButton", 10), ("addSingleJumpButton", 11), ("addEndPointButton", 12) })
            {
                Lines(items + button);
                ClickAt(camera, volume.GetVoxelWorldPosition(x, 20, 39) + Vector3.forward * 0.5f);
            }
            Assert.Equal(new[] { (ItemType.StartPoint, 10f), (ItemType.SingleJump, 11f), (ItemType.EndPoint, 12f) },
                ShapeManager.Instance.GetDesign().gameData.items.Select(i => (i.itemType, i.itemPosition.x)));

            // Played (the blocks panel slid away): the avatar stands on the start; the keys walk it over the jump, which it picks up, to the finish.
            Lines("click StartRoot/VoxelPanel/PlayButton\nwait 1");
            Assert.Equal(GameState.Playing, GameMaker.Instance.gameState);
            Assert.False(ReferenceManagerStart.Instance.voxelPanelManager.gameObject.activeSelf);
            Assert.True(maze.avatar.activeInHierarchy);
            var start = maze.avatar.transform.position;
            Assert.Equal(volume.GetVoxelWorldPosition(10, 20, 39).x, start.x, 3);
            // A step on and a few seconds later its restart button: the hero at the start, the clock from zero (the finish below under 2 s).
            Lines("hold W 0.05\nwait 3\nclick SocialManagers/GameMaker/MazeMaker/resetButton");
            Assert.Equal(start.x, maze.avatar.transform.position.x, 3);
            Lines("hold W 0.3\nwait 1");
            Assert.Equal(1, maze.mazeAvatar.jumps);
            Assert.Equal("1", maze.jumpCountLabel.text);
            // At the finish the end panel shows the time; its button goes back to making the maze (the blocks panel back), and the panel with its labels goes.
            Assert.True(maze.endGameUiPanel.activeSelf, $"{GameMaker.Instance.gameState} {maze.avatar.transform.position} {maze.avatar.activeInHierarchy} {maze.titleNameLabel.isVisible} " + string.Join("\n", _errors));
            Assert.Equal("Your time", maze.endGameHeaderLabel.text);
            Assert.True(string.CompareOrdinal(maze.endGameTimerLabel.text, "00:02") < 0, maze.endGameTimerLabel.text);
            Lines("click SocialManagers/GameMaker/MazeMaker/endGameUiPanel/keepMakingButton");
            Assert.Equal(GameState.Editing, GameMaker.Instance.gameState);
            Assert.True(ReferenceManagerStart.Instance.voxelPanelManager.gameObject.activeSelf);
            Assert.False(maze.endGameHeaderLabel.isVisible || maze.endGameTimerLabel.isVisible || maze.keepMakingButton.activeInHierarchy);
            // The jump button is gone with its count and space prompt, and the title card with its name.
            Assert.False(maze.jumpCountLabel.isVisible || maze.jumpSpacePrompt.activeInHierarchy || maze.titleNameLabel.isVisible);
            Assert.False(maze.avatar.activeSelf);

            // Tried again, its finish button publishes it: the create panel wants a title and a description before its next.
            Lines("click StartRoot/VoxelPanel/PlayButton\nwait 1\nhold W 0.3\nwait 1\nclick SocialManagers/GameMaker/MazeMaker/endGameUiPanel/finishButton\nwait 3");
            var browser = GameBrowser.Instance;
            Assert.True(EngineLoop.RunUntil(() => browser.createGamePanel.activeSelf, 600), string.Join("\n", _errors));
            const string create = "StartRoot/GameBrowser/gameBrowserPanel/createGamePanel/";
            Lines($"type {create}createGameTitleInput\ntype {create}createGameDescriptionInput Jump to the end\nclick {create}createClickableNext");
            Assert.True(browser.createUnclickableNext.activeSelf && !browser.createClickableNext.activeSelf);
            Lines($"type {create}createGameTitleInput Leap\nclick {create}createClickableNext");
            Assert.True(EngineLoop.RunUntil(() => browser.browserPanel.activeSelf && browser.gameScroller.wrapContent.transform.GetChild(0).GetComponent<GameBrowseObject>().titleLabel.text == "Leap", 600), string.Join("\n", _errors));
            string id;
            lock (_server.Store) id = Assert.Single(_server.Store.challenges, c => c.title == "Leap" && c.description == "Jump to the end" && c.type == (int)Challenge.ChallengeType.maze).id.ToString();
            // Its share panel shows: an empty name sends nothing, alan's shares it with him.
            const string share = "StartRoot/GameBrowser/gameBrowserPanel/shareGamePanel/";
            Assert.True(browser.shareGamePanel.activeSelf);
            Lines($"type {share}NameInput\nclick {share}SendButton\ntype {share}NameInput alan\nclick {share}SendButton\nwait 1\nclick {share}CloseButton");
            lock (_server.Store) Assert.Equal(new[] { 502 }, _server.Store.notifications.Where(n => n.type == "game_share" && n.message == id).Select(n => n.user));
            Assert.False(browser.shareGamePanel.activeSelf);
            // Listed, it is selected (its best times: ada's, from her try before publishing, kept) and played.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/Games/WrapContent/Game0");
            int kept;
            lock (_server.Store) kept = Assert.Single(_server.Store.userChallenges, u => u.challenge.ToString() == id && u.user == 501).best;
            Assert.Equal(browser.FormatMilliseconds(kept) + " ada", browser.topTimeLabels[0].text);
            // (A time of 83.995 s shows its hundredths carried into the seconds.)
            Assert.Equal("01:24.00", browser.FormatMilliseconds(83995));
            Assert.False(browser.myTimePanel.activeSelf);
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/selectedGamePanel/PlayButton\nwait 5");
            Assert.Equal("Leap", browser.selectedTitleLabel.text);
            Assert.True(EngineLoop.RunUntil(() => GameMaker.Instance.gameState == GameState.Playing && DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame, 600), string.Join("\n", _errors));
            Assert.False(browser.selectedGamePanel.activeInHierarchy);
            // Played to its finish after its countdown, slower than her try: her best is kept, shown at the end and back on its panel.
            Lines("wait 4\nhold W 0.3\nwait 2");
            Assert.Equal("Your time", maze.endGameHeaderLabel.text);
            Assert.Equal("Your best: " + browser.FormatMilliseconds(kept), maze.endGamePreviousLabel.text);
            lock (_server.Store) Assert.Equal(kept, _server.Store.userChallenges.Single(u => u.challenge.ToString() == id && u.user == 501).best);
            // Its finish asks for a rating: 5 then 3 stars pressed (three lit), cancel goes back to the end panel; finish again, 4 and
            // close keep 4 on the server and on the selected game's panel.
            const string rate = "SocialManagers/GameMaker/rateGamePanel/";
            Lines($"click SocialManagers/GameMaker/MazeMaker/endGameUiPanel/finishButton\nclick {rate}5\nclick {rate}3");
            Assert.Equal(new[] { true, true, true, false, false }, GameMaker.Instance.rateGameStars.Select(s => s.gameObject.activeSelf));
            Lines($"click {rate}CancelButton");
            Assert.True(maze.endGameUiPanel.activeSelf && !GameMaker.Instance.rateGamePanel.activeSelf);
            Lines($"click SocialManagers/GameMaker/MazeMaker/endGameUiPanel/finishButton\nclick {rate}4\nclick {rate}CloseButton\nwait 5");
            lock (_server.Store) Assert.Equal(4, _server.Store.challenges.Single(c => c.id.ToString() == id).ratings[501]);
            Assert.True(browser.selectedGamePanel.activeInHierarchy);
            Assert.Equal("4", browser.selectedStatsRatingLabel.text);
            Assert.Equal(browser.FormatMilliseconds(kept) + " ada", browser.topTimeLabels[0].text);
            // Faster, the keys held through its countdown: her new best's run is kept, and her ghost races the next play; the
            // selected game's toggle off, the play after races none.
            foreach (var (lines, racing) in new[] { ("", false), ("", true), ("click StartRoot/GameBrowser/gameBrowserPanel/selectedGamePanel/selectedRaceMyGhostToggle\n", false) })
            {
                Lines(lines + "click StartRoot/GameBrowser/gameBrowserPanel/selectedGamePanel/PlayButton");
                Assert.True(EngineLoop.RunUntil(() => GameMaker.Instance.gameState == GameState.Playing, 600));
                Lines("hold W 6\nwait 6");
                Assert.Equal(racing, maze.ghost.gameObject.activeSelf);
                Lines("wait 2\nclick Cameras/PopupsCamera/backButton\nwait 5");
            }
            // Played again and left just after its countdown, before its finish: still complete (its status and design kept), its best
            // the finished play's, listed under the status choice complete.
            string design;
            int best;
            lock (_server.Store) (design, best) = _server.Store.userChallenges.Where(u => u.challenge.ToString() == id && u.user == 501).Select(u => (u.design, u.best)).Single();
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/selectedGamePanel/PlayButton");
            Assert.True(EngineLoop.RunUntil(() => maze.isCountdownActive, 600) && EngineLoop.RunUntil(() => !maze.isCountdownActive, 600));
            Lines("wait 0.1\nclick Cameras/PopupsCamera/backButton\nwait 5\nclick StartRoot/GameBrowser/gameBrowserPanel/selectedGamePanel/BackButton");
            Assert.Contains(_server.Calls("UpdateUserChallenge"), c => c.Form["challengeId"] == id && c.Form["status"] == "" && c.Form.ContainsKey("timeMs"));
            lock (_server.Store) Assert.Equal(best, _server.Store.userChallenges.Single(u => u.challenge.ToString() == id && u.user == 501).best);
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/statusButtonPopup");
            // (Its choices open over it, placed through the camera that draws it.)
            Assert.True(Vector3.Distance(browser.statusButtonPopup.transform.position, browser.statusButtonPopup.buttonGrid.transform.position) < 0.01f);
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/statusChoices/Grid/complete\nwait 2");
            lock (_server.Store) Assert.Equal(("complete", design), _server.Store.userChallenges.Where(u => u.challenge.ToString() == id && u.user == 501).Select(u => (u.status, u.design)).Single());
            Assert.True(EngineLoop.RunUntil(() => browser.gameScroller.wrapContent.transform.GetChild(0).GetComponent<GameBrowseObject>().titleLabel.text == "Leap" && !browser.gameScroller.noResultsObject.activeSelf, 600));
            // A second maze made and published: its share panel, built at once from the makers followed (fetched for Leap's), shares
            // it, not Leap, from alan's button.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/CreateButton\nclick StartRoot/GameBrowser/gameBrowserPanel/templatePanel/MakeYourOwnButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 600), string.Join("\n", _errors));
            foreach (var (button, x) in new[] { ("addStartPointButton", 10), ("addEndPointButton", 12) })
            {
                Lines(items + button);
                ClickAt(camera, volume.GetVoxelWorldPosition(x, 20, 39) + Vector3.forward * 0.5f);
            }
            Lines("click StartRoot/VoxelPanel/PlayButton\nwait 1\nhold W 0.3\nwait 1\nclick SocialManagers/GameMaker/MazeMaker/endGameUiPanel/finishButton\nwait 3");
            Assert.True(EngineLoop.RunUntil(() => browser.createGamePanel.activeSelf, 600), string.Join("\n", _errors));
            Lines($"type {create}createGameTitleInput Leap again\ntype {create}createGameDescriptionInput Jump again\nclick {create}createClickableNext");
            Assert.True(EngineLoop.RunUntil(() => browser.shareGamePanel.activeSelf && !browser.shareGameLoading.activeSelf, 600), string.Join("\n", _errors));
            Lines($"click {share}shareGameUserGrid/ShareUserButton/button\nwait 1");
            lock (_server.Store) Assert.Equal(_server.Store.challenges.Single(c => c.title == "Leap again").id.ToString(), _server.Store.notifications.Last(n => n.type == "game_share" && n.user == 502).message);
            Assert.True(_errors.Count == 0, string.Join("\n", _errors));
        }

        [Fact]
        public void AMazeTemplateChosenOpensWithItsMazeAndIsPlayed()
        {
            LoginToTheGameDoor();
            var maze = Assert.IsType<MazeMaker>(GameMaker.Instance.ActiveGame);
            // Create: the game browser's five templates (the app's own) beside make your own.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/titleScreenPanel/CreateButton");
            Assert.Equal(new[] { "Straight run", "Corner", "Zigzag", "Crossroads", "Spiral" }, GameBrowser.Instance.templateItems.Select(t => t.labelTitle.text));
            // Each shows its title, with no author, counts or like button (the templates are the app's own), nor parts no cell reads.
            foreach (var template in GameBrowser.Instance.templateItems)
            {
                Assert.Equal(new[] { template.labelTitle.text }, template.GetComponentsInChildren<UILabel>().Where(l => l.text != "").Select(l => l.text));
                Assert.DoesNotContain(template.GetComponentsInChildren<Transform>(), t => new[] { "likeButton", "labelDescription", "attributionParent", "uiTexture" }.Contains(t.name));
            }
            // The first chosen: the editor on a new maze with its path, three blocks wide from y 8 to 32 on the floor.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/templatePanel/Template0");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 600), string.Join("\n", _errors));
            var volume = World.Instance.modifyTerrain.voxelObject;
            Assert.Equal(75, volume.GetCurrentFrame().Voxels.Count(v => v.Active));
            Assert.True(volume.GetVoxelAtArrayPosition(10, 20, 39).Value.Active);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return clock.ElapsedMilliseconds > 1500; }, 100000);
            // Its start and finish placed along the path, it is played to the finish.
            foreach (var (button, y) in new[] { ("addStartPointButton", 16), ("addEndPointButton", 22) })
            {
                Lines("click SocialManagers/GameMaker/MazeMaker/ItemButtons/" + button);
                ClickAt(ReferenceManagerSplash.Instance.editorShapesCamera, volume.GetVoxelWorldPosition(10, y, 39) + Vector3.forward * 0.5f);
            }
            Lines("click StartRoot/VoxelPanel/PlayButton\nwait 1\nhold W 1\nwait 1");
            Assert.True(maze.endGameUiPanel.activeSelf, string.Join("\n", _errors));
            Assert.True(_errors.Count == 0, string.Join("\n", _errors));
        }

        [Fact]
        public void TheMazeTutorialFromTheTitleScreenOpensTheListOfMazes()
        {
            LoginToTheGameDoor();
            var browser = GameBrowser.Instance;
            Assert.True(browser.titleScreenPanel.activeSelf && !browser.browserPanel.activeSelf);

            // The tutorial's level (the app's own) is played: at the gap's edge the hero stops and the first hint shows.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/titleScreenPanel/TutorialButton\nwait 8");
            var maze = Assert.IsType<MazeMaker>(GameMaker.Instance.ActiveGame);
            Assert.True(maze.tutorial && GameMaker.Instance.gameState == GameState.Playing, string.Join("\n", _errors));
            Assert.False(browser.titleScreenPanel.activeInHierarchy);
            Lines("hold W 0.6\nwait 1");
            Assert.True(maze.tutorialPanels[0].activeSelf && maze.controlsLocked);
            // Its button goes to the editor, turned to the bridge; the add tool, then the bridge built block by block.
            Lines("click SocialManagers/GameMaker/MazeMaker/tutorialPanel0/KeepMakingButton\nwait 3");
            Assert.True(maze.tutorialPanels[1].activeSelf && GameMaker.Instance.gameState == GameState.Editing);
            Lines("click StartRoot/VoxelPanel/selectableAdd");
            Assert.True(maze.tutorialPanels[2].activeSelf);
            var volume = World.Instance.modifyTerrain.voxelObject;
            for (int y = 17; y <= 23; y++) ClickAt(ReferenceManagerSplash.Instance.editorShapesCamera, volume.GetVoxelWorldPosition(10, y, 39) + Vector3.forward * 0.5f);
            Assert.Equal(5, maze.tutorialStep);
            Assert.True(maze.tutorialPanels[4].activeSelf && !maze.tutorialPanels[2].activeSelf);
            // Played over the bridge to the finish: the tutorial's end panel, whose finish opens the list and the new maker's panel.
            Lines("click StartRoot/VoxelPanel/PlayButton\nwait 1\nhold W 2.5\nwait 3");
            Assert.True(maze.endGameTutorialUiPanel.activeSelf, string.Join("\n", _errors));
            Lines("click SocialManagers/GameMaker/MazeMaker/endGameTutorialUiPanel/finishButton\nwait 3");
            Assert.True(browser.browserPanel.activeSelf && !browser.titleScreenPanel.activeSelf && browser.newToMazesSteps[0].activeSelf);
            lock (_server.Store) Assert.True(_server.Store.Account("ada").completions.ContainsKey("has_made_maze"));
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/newToMazesPanel/NextButton");
            Assert.True(browser.newToMazesSteps[1].activeSelf && !browser.newToMazesSteps[0].activeSelf);
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/newToMazesPanel/NextButton");
            Assert.False(browser.newToMazesPanel.activeSelf);
            // Back in the home world, the door opens the list again.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/BackButton\nwait 3");
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
            Assert.True(GameMaker.Instance.ActiveGame == null && !browser.browserPanel.activeInHierarchy);
            EnterGameDoor();
            Assert.True(GameMaker.Instance.ActiveGame == maze && browser.browserPanel.activeSelf && !browser.titleScreenPanel.activeSelf);
            Assert.True(_errors.Count == 0, string.Join("\n", _errors));
        }

        [Fact]
        public void AMadeMazeIsRememberedOnANewDevice()
        {
            lock (_server.Store)
            {
                _server.Store.Account("ada").completions["has_made_maze"] = 1;
                // Another maker's maze, its design's picture on the server.
                _server.Store.challenges.Add(new AppServer.CustomChallenge { id = 9001, type = (int)Challenge.ChallengeType.maze, title = "Tower run", author = 502, design = "D-1" });
                _server.Store.files["pictures/D-1.jpg"] = _server.Store.files["thumbnails/D-1.jpg"];
                _server.Store.Design("D-1").picture = _server.Address + "pictures/D-1.jpg";
            }
            // The login tells a new device of the made maze: the door opens the list of mazes, not the title screen.
            LoginToTheGameDoor();
            var browser = GameBrowser.Instance;
            Assert.True(browser.browserPanel.activeSelf && !browser.titleScreenPanel.activeSelf);
            // A click on the listed maze selects it once: its picture asked for once; its back, the list again.
            Assert.True(EngineLoop.RunUntil(() => browser.gameScroller.wrapContent.transform.GetChild(0).GetComponent<GameBrowseObject>().titleLabel.text == "Tower run", 600));
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/Games/WrapContent/Game0\nwait 2");
            Assert.Equal("Tower run", browser.selectedTitleLabel.text);
            Assert.Single(_server.Requests, r => r.Path == "/pictures/D-1.jpg");
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/selectedGamePanel/BackButton");
            // Its create button: the templates, whose make your own opens a new maze in the editor.
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/browserPanel/CreateButton");
            Assert.True(browser.templatePanel.activeSelf && !browser.browserPanel.activeSelf);
            Lines("click StartRoot/GameBrowser/gameBrowserPanel/templatePanel/MakeYourOwnButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 600), string.Join("\n", _errors));
            Assert.Equal(EnuDesignType.Voxel, ShapeManager.Instance.GetDesign().designType);
        }
    }
}
