using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using CyneRa.Legacy.MiniGameKit;
using DataModel;
using UnityEngine;
using Xunit;
using Event = CyneRa.Legacy.MiniGameKit.Event;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>
    /// J54: a game kit game opened from the gallery plays its items' scripts (its end panel leads back to making it, or plays it
    /// again); a game-kit item's saved script (its atoms) is read back and runs its events' commands in the active game.
    /// </summary>
    public class MiniGameKitTests
    {
        readonly List<string> _exceptions = new List<string>();

        void Collect(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception) _exceptions.Add(condition + "\n" + stackTrace);
        }

        [Fact]
        public void AGameKitGameFromTheGalleryRunsItsScriptWhenPlayed()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                // ada's game (the server's D-4): a start and a button whose script, on load, adds 5 points and wins.
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                Tests.LegacySocial.LegacyScenes.Line(Tests.LegacySocial.LegacyScenes.CloseNews);
                Application.logMessageReceived += Collect;
                // (The games' item buttons show in a game's editor alone.)
                Assert.False(ReferenceManagerStart.Instance.addPersonButton.gameObject.activeInHierarchy);
                Assert.Equal(10, Tests.LegacySocial.LegacyScenes.OpenFromGallery("D-4").challengeType);
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/Gallery/SelectedGalleryItem/Button (Edit)");
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled, 900));
                var kit = Assert.IsType<GameKit>(GameMaker.Instance.ActiveGame);
                Assert.Equal(2, ShapeManager.Instance.GetDesign().gameData.items.Count);

                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/VoxelPanel/PlayButton");
                EngineLoop.RunFor(2f);
                Assert.Equal(GameState.Playing, GameMaker.Instance.gameState);
                Assert.Equal(5, kit.GameScore);
                Assert.True(kit.endGamePanel.activeSelf);
                Assert.Equal("You win!", kit.endGameHeaderLabel.text);
                Assert.Equal("5", kit.endGameScoreLabel.text);

                // The end panel's make button takes ada, whose game it is, back to making it: the panel's header, score and confetti go with it.
                Tests.LegacySocial.LegacyScenes.Line("click SocialManagers/GameMaker/GameKit/endGamePanel/endGameMakeButton");
                Assert.Equal(GameState.Editing, GameMaker.Instance.gameState);
                Assert.False(kit.endGamePanel.activeSelf);
                Assert.False(kit.endGameHeaderLabel.isVisible || kit.endGameScoreLabel.isVisible || kit.confettiParticle.activeInHierarchy);

                // Won again, its play-again button starts the game over: the panel gone, no points yet.
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/VoxelPanel/PlayButton");
                EngineLoop.RunFor(2f);
                Assert.True(kit.endGamePanel.activeSelf);
                Tests.LegacySocial.LegacyScenes.Line("click SocialManagers/GameMaker/GameKit/endGamePanel/playAgainButton");
                Assert.Equal(GameState.Playing, GameMaker.Instance.gameState);
                Assert.False(kit.endGamePanel.activeSelf);
                Assert.Equal(0, kit.GameScore);

                // Back to making it, a click on the button item opens its script's editor with its events (On Load's commands under it).
                const string script = "SocialManagers/GameMaker/GameKit/scriptEditorPanel/", rows = script + "scriptEditorGrid/";
                void Lines(params string[] lines) { foreach (var line in lines) { Tests.LegacySocial.LegacyScenes.Line(line); EngineLoop.Frames(5); } }
                void Play() { Lines("click " + script + "CloseButton", "click StartRoot/VoxelPanel/PlayButton"); EngineLoop.RunFor(2f); }
                Lines("click StartRoot/gameBackToEditButton", "mouse 916 555", "down", "up");
                Assert.Equal(("GameKitButton", true), (kit.selectedItemTitleLabel.text, kit.scriptEditorPanel.activeInHierarchy));
                Assert.Equal(Script.EventTypes.Select(e => e.name), kit.scriptEditorGrid.GetComponentsInChildren<UILabel>().Where(l => l.name == "Label" && l.transform.parent.name.StartsWith("scriptEvent")).Select(l => l.text));
                // A command added to On Load, made Add Points and given 3: played, it runs (5 and 3 points).
                Lines("click " + rows + "scriptEventUIPrefab(Clone)#3/button (Add)", "pick " + rows + "scriptCommandUIPrefab(Clone)#3/CommandList Add Points",
                      "type " + rows + "scriptParameterUIPrefab(Clone)#2/ParameterInput 3");
                Play();
                Assert.Equal(8, kit.GameScore);
                // Its parameter left empty counts as none (the code reads it as 0); On Load cleared, nothing runs: no points, no win.
                Lines("click SocialManagers/GameMaker/GameKit/endGamePanel/endGameMakeButton", "mouse 916 555", "down", "up", "type " + rows + "scriptParameterUIPrefab(Clone)#2/ParameterInput");
                Play();
                Assert.Equal(5, kit.GameScore);
                Lines("click SocialManagers/GameMaker/GameKit/endGamePanel/endGameMakeButton", "mouse 916 555", "down", "up", "click " + rows + "scriptEventUIPrefab(Clone)#3/button (Clear)");
                Assert.DoesNotContain(kit.scriptEditorGrid.GetComponentsInChildren<UIPopupListEx>(), list => list.gameObject.activeInHierarchy);
                Play();
                Assert.Equal((0, false), (kit.GameScore, kit.endGamePanel.activeSelf));
                // Back to making it, a lava block put beside the start: played, the hero walked onto it dies and, a second on, the game starts
                // again with him back at the start.
                var start = kit.mazeAvatar.transform.position;
                var screen = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(start);
                Lines("click StartRoot/gameBackToEditButton", "click SocialManagers/GameMaker/MazeMaker/ItemButtons/addLavaBlockButton", $"mouse {screen.x + 9:0} {screen.y - 5:0}", "down", "up",
                      "click StartRoot/VoxelPanel/PlayButton", "hold D 0.1");
                EngineLoop.RunFor(0.1f);
                Player.Commands.Tick();
                EngineLoop.RunFor(0.4f);
                Assert.False(kit.mazeAvatar.gameObject.activeSelf);
                EngineLoop.RunFor(1f);
                Assert.True(kit.mazeAvatar.gameObject.activeSelf && kit.mazeAvatar.transform.position == start, kit.mazeAvatar.transform.position.ToString());
                // Walked off the start's other side, he falls and, fallen far, is back at the start too.
                Lines("hold A 0.1");
                EngineLoop.RunFor(0.1f);
                Player.Commands.Tick();
                EngineLoop.RunFor(4f);
                Assert.True(kit.mazeAvatar.transform.position == start, kit.mazeAvatar.transform.position.ToString());
                // Back to making it, its items chosen in turn (a timer, a button, a person), each put on the floor: each is the one chosen last.
                Lines("click StartRoot/gameBackToEditButton");
                foreach (var (item, x) in new[] { ("Timer", 1000), ("Button", 1040), ("Person", 1080) })
                    Lines("click SocialManagers/GameMaker/MazeMaker/ItemButtons/add" + item + "Button", $"mouse {x} 500", "down", "up");
                Assert.Equal(new[] { ItemType.Timer, ItemType.Button, ItemType.Person }, ShapeManager.Instance.GetDesign().gameData.items.Skip(2).Select(i => i.itemType));
                Assert.Empty(_exceptions);
            }
            finally
            {
                Application.logMessageReceived -= Collect;
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }

        /// <summary>The play button is the game's, in the blocks panel's game part: an ordinary design shows the tabs without it.</summary>
        [Fact]
        public void AnOrdinaryDesignOffersNoPlayButton()
        {
            EditorScenes.SignInAndStartShaper();
            Assert.True(ReferenceManagerStart.Instance.tabButtonParent.activeInHierarchy);
            Assert.False(ReferenceManagerStart.Instance.voxelPanelManager.transform.Find("PlayButton").gameObject.activeInHierarchy);

            Player.Commands.Run("click StartRoot/VoxelPanel/PlayButton");
            EngineLoop.Frames(5);
            Assert.Equal(GameState.Inactive, GameMaker.Instance.gameState);
            Assert.Empty(EditorScenes.Errors);
        }

        static DataModelGameKitAtom A(DataModelGameKitDataType type, string str = null, int i = 0, float f = 0)
        {
            return new DataModelGameKitAtom { type = type, str = str, i = i, f = f };
        }

        /// <summary>"On Touch": add 5 points; "On Load": add 2 points then say hello; a "Time Passes" condition that wins.</summary>
        static List<DataModelGameKitAtom> SavedScript()
        {
            return new List<DataModelGameKitAtom>
            {
                A(DataModelGameKitDataType.EVENT, "On Touch"),
                A(DataModelGameKitDataType.COMMAND, "Add Points"), A(DataModelGameKitDataType.Int, "5", 5),
                A(DataModelGameKitDataType.EVENT, "On Load"),
                A(DataModelGameKitDataType.COMMAND, "Add Points"), A(DataModelGameKitDataType.Int, "2", 2),
                A(DataModelGameKitDataType.COMMAND, "Say"), A(DataModelGameKitDataType.String, "hello"),
                A(DataModelGameKitDataType.CONDITION, "Time Passes"), A(DataModelGameKitDataType.Float, "3", 0, 3f),
                A(DataModelGameKitDataType.COMMAND, "Win Game"),
            };
        }

        /// <summary>The game kit the scenes hold (the game maker's second game), made the active game.</summary>
        static GameKit ActiveGameKit()
        {
            var kit = Assert.IsType<GameKit>(GameMaker.Instance.games[1]);
            GameMaker.Instance.ActiveGame = kit;
            return kit;
        }

        [Fact]
        public void ASavedScriptRunsItsEventsCommandsInTheActiveGame()
        {
            EditorScenes.Open();
            var kit = ActiveGameKit();
            var item = new GameObject("Lever").AddComponent<Script>();

            item.Deserialise(SavedScript());
            Assert.Equal(new[] { "On Touch", "On Load" }, item.eventTriggers.Select(e => e.e.name));
            Assert.Equal(new[] { "Add Points", "Say" }, item.eventTriggers[1].commands.Select(c => c.commandType.name));
            var condition = Assert.Single(item.conditions);
            Assert.Equal("Time Passes", condition.conditionType.name);
            Assert.Equal(3f, condition.parameters.Single().f);
            Assert.Equal("Win Game", condition.commands.Single().commandType.name);

            item.TriggerEvent(Script.OnTouch);
            Assert.Equal(5, kit.GameScore);
            item.TriggerEvent(Script.OnLoad);
            Assert.Equal(7, kit.GameScore);
            item.TriggerEvent(Script.OnTouch);
            Assert.Equal(12, kit.GameScore);
            Assert.True(item.RespondsToEvent(Script.OnLoad));
            Assert.False(item.RespondsToEvent(Script.OnExit));
        }

        [Fact]
        public void TheScriptIsSavedAsTheSameAtoms()
        {
            EditorScenes.Open();
            var item = new GameObject("Lever").AddComponent<Script>();
            item.Deserialise(SavedScript());

            var saved = item.Serialise();

            Assert.Equal(SavedScript().Select(a => (a.type, a.str, a.i, a.f)), saved.Select(a => (a.type, a.str, a.i, a.f)));
        }

        [Fact]
        public void ACommandWithTheWrongParametersIsRefused()
        {
            EditorScenes.Open();
            var kit = ActiveGameKit();
            var item = new GameObject("Lever").AddComponent<Script>();
            var touch = new Event(item, Script.OnTouch);
            touch.commands.Add(new Command(touch, Script.CommandAddPoints, new List<Atom> { new Atom(DataType.String) { str = "5" } }));
            item.eventTriggers.Add(touch);

            item.TriggerEvent(Script.OnTouch);

            Assert.Equal(0, kit.GameScore);
            Assert.Contains(EditorScenes.Errors, e => e.Contains("Wrong parameter type"));
        }
    }
}
