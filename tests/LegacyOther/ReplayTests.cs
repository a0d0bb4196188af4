using System;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J52: a saved design's steps play onto the replayer's canvas; in learn mode the learner's copy of a step is scored.</summary>
    public class ReplayTests
    {
        /// <summary>A design of two cubes, saved on the device; a new session on it, the design selected in the gallery.</summary>
        static Vector3[] SavedTwoCubes()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            var places = new[] { EditorScenes.AddCube(), EditorScenes.AddCube(new Vector3(20, 0, 0)) }.Select(v => v.transform.localPosition).ToArray();
            ShapeManager.Instance.SaveCanvas(false);
            EngineLoop.Frames(30);

            EditorScenes.Open(Application.persistentDataPath);
            var stored = MakerAssets.Instance.GetCachedDesign(design.globalUID, DateTime.MinValue);
            Assert.NotNull(stored);
            DesignManager.Instance.selectedDesign = stored;
            return places;
        }

        static int Shown(ShapeCanvas canvas) { return canvas.ShapesInCanvas.Count(s => s != null && s.activeInHierarchy && s.GetComponent<Renderer>().enabled); }

        [Fact]
        public void ASavedDesignReplaysOntoTheCanvas()
        {
            var places = SavedTwoCubes();
            var replay = ReplayManager.Instance;

            // The selected design's replay button: the replayer opens playing.
            DesignManager.Instance.ShowSelectedGalleryItem();
            Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/replayButton");
            Assert.True(EngineLoop.RunUntil(() => replay.HasLoadedAndInitialized, 300), EditorScenes.Report());
            // Rewound to the start index (0: the first step stands), the rest to play.
            Assert.Equal(2, replay.TotalReplayerStep);
            Assert.Equal(1, replay.CurrentStep);
            Assert.Equal(1, Shown(replay.ReplayerShapeCanvas));
            Assert.True(replay.IsPlaying);
            Assert.True(EngineLoop.RunUntil(() => replay.CurrentStep == 2, 600), EditorScenes.Report());
            EngineLoop.Frames(60);
            Assert.Equal(2, Shown(replay.ReplayerShapeCanvas));
            Assert.Equal(places.OrderBy(p => p.x), replay.ReplayerShapeCanvas.ShapesInCanvas.Select(s => s.transform.localPosition).OrderBy(p => p.x));
            // Its own controls alone (no start, learn step, finish or admin step button); its seek slider dragged to 0: back at its start;
            // its speed button opens the speed popup, whose slider dragged to the end makes the steps fastest.
            const string controls = "StartRoot/DesignReplayerUI(Clone)/Root/ReplayUI/replayWidget/";
            var widget = ((ReplayUIUnit)replay.ReplayerUIManager.replayerUIDictionary[ReplayerUIPage.ReplayUI]).replayWidget.transform;
            Assert.All(replay.ReplayerUIManager.GetComponentsInChildren<UIButton>(), button => Assert.True(button.transform.IsChildOf(widget), button.name));
            Player.Commands.Run("type " + controls + "replaySlider 0");
            EngineLoop.Frames(5);
            Assert.Equal((1, 1), (replay.CurrentStep, Shown(replay.ReplayerShapeCanvas)));
            Player.Commands.Run("click " + controls + "speedButton");
            Player.Commands.Run("type " + controls + "speedPopup/speedSlider 1");
            Assert.Equal(0.1f, replay.StepTimeMultiplier, 3);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        /// <summary>
        /// A lesson after the design's replay starts clean: the try-again animation the replay's end starts on its page, hidden
        /// at once, is reset with it (as Unity resets an animator whose object goes inactive), so it rewinds nothing in the lesson.
        /// </summary>
        [Fact]
        public void ALessonAfterTheDesignsReplayStartsWithNoRewindLeftFromTheReplay()
        {
            SavedTwoCubes();
            DesignManager.Instance.ShowSelectedGalleryItem();
            Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/replayButton");
            Assert.True(EngineLoop.RunUntil(() => ReplayManager.Instance.HasLoadedAndInitialized, 300), EditorScenes.Report());
            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            EngineLoop.RunFor(2f);

            DesignManager.Instance.ShowSelectedGalleryItem();
            Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/LearnButton");
            EngineLoop.RunFor(3f);
            Assert.True(UnityEngine.Object.FindObjectOfType<ReplayerStartUIUnit>().anchorRoot.gameObject.activeInHierarchy, EditorScenes.Report());
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>The learn page of the replayer's UI.</summary>
        static ReplayLearnUIUnit Learn() { return ReplayManager.Instance.ReplayerUIManager.GetLearnUI(); }

        /// <summary>The gallery's learn button, then the start page's start button: the learner is on the first step.</summary>
        static ReplayManager StartLearning(bool timed = false)
        {
            SavedTwoCubes();
            var replay = ReplayManager.Instance;
            // A user whose lessons are timed; the first step's time set to one second.
            SocialManager.Instance.proTrainingTimerOnForUser = timed;
            if (timed) replay.learnStartTime = 1f;
            DesignManager.Instance.ShowSelectedGalleryItem();
            Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/LearnButton");
            ReplayerStartUIUnit start = null;
            Assert.True(EngineLoop.RunUntil(() => (start = UnityEngine.Object.FindObjectOfType<ReplayerStartUIUnit>()) != null && start.anchorRoot.gameObject.activeInHierarchy, 300), EditorScenes.Report());
            Player.Commands.Run("click StartRoot/DesignReplayerUI(Clone)/Root/StartUI/anchorRoot/startButton");
            EngineLoop.Frames(5);
            Assert.True(replay.LearnModeInProgress(), EditorScenes.Report());
            Assert.Equal(1, replay.CurrentStep);
            // Only the learn page's buttons show (no replay control, no finish).
            Assert.All(replay.ReplayerUIManager.GetComponentsInChildren<UIButton>(), button => Assert.True(button.transform.IsChildOf(Learn().hubUIWidget.transform), button.name));
            // No author's character either: the design has no comments.
            Assert.Empty(Learn().GetComponentsInChildren<MECharacter>());
            return replay;
        }

        [Fact]
        public void InLearnModeTheLearnersRightStepIsScoredAndAWrongOneIsAMistake()
        {
            var replay = StartLearning();
            var scores = replay.ReplayerScoreManager;

            // The right shape: the step scores full marks; the feedback animation's end moves on to the next step.
            ShapeManager.Instance.AddAndSelectShape(new Vector3(5, 0, 0), EditorScenes.ShippedCube);
            EngineLoop.Frames(10);
            Assert.Equal(100f, scores.replayerMatchScoreDict[1].actionScore);
            Assert.True(EngineLoop.RunUntil(() => replay.CurrentStep == 2, 240), EditorScenes.Report());
            EngineLoop.RunFor(1f);

            // A wrong shape for the next step: try again, nothing scored, the step stays.
            EditorScenes.Cube("ball");
            ShapeManager.Instance.AddAndSelectShape(new Vector3(5, 0, 0), "ball");
            EngineLoop.Frames(10);
            Assert.True(Learn().tryAgainInfoPanel.activeSelf, EditorScenes.Report());
            Assert.Single(scores.replayerMatchScoreDict);
            Assert.Equal(2, replay.CurrentStep);

            // The try-again panel's button takes the wrong shape back; the undo button then takes the learner back a step (the
            // replay with it); the right shapes end the lesson with its score and reveal.
            Player.Commands.Run("click StartRoot/DesignReplayerUI(Clone)/Root/LearnUI/hubUIWidget/tryAgainInfoPanel/CloseButton");
            EngineLoop.RunFor(2f);
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.RunFor(1f);
            Assert.Equal(1, replay.CurrentStep);
            Assert.Empty(replay.shapeLinks);
            // Its redo counts as the learner's step again; with no shape selected it matches nothing, and the lesson takes it back.
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/redoButton");
            EngineLoop.RunFor(3f);
            Assert.Equal(0, Shown(ShapeManager.Instance.shapeCanvas));
            Assert.Equal(1, replay.CurrentStep);
            ShapeManager.Instance.AddAndSelectShape(new Vector3(5, 0, 0), EditorScenes.ShippedCube);
            Assert.True(EngineLoop.RunUntil(() => replay.CurrentStep == 2, 240), EditorScenes.Report());
            EngineLoop.RunFor(1f);
            ShapeManager.Instance.AddAndSelectShape(new Vector3(20, 0, 0), EditorScenes.ShippedCube);
            Assert.True(EngineLoop.RunUntil(() => !replay.LearnModeInProgress(), 600), EditorScenes.Report());
            Assert.Equal(2, scores.replayerMatchScoreDict.Count);
            EngineLoop.RunFor(3f);
            Assert.True(replay.ReplayerUIManager.GetFinishUI().completeUI.rootPanel.activeSelf, EditorScenes.Report());
            // Its help button tells how the score is made.
            Player.Commands.Run("click StartRoot/DesignReplayerUI(Clone)/Root/completeUI/rootPanel/helpButton");
            var help = ReferenceManagerSplash.Instance.popupHighRoot.GetComponentsInChildren<SimplePopup>().Single();
            Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("ProTrainingScoreDescription"), help.messageLabel.text);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        /// <summary>The learn page's delete-step button takes the step reached out of the replay (and steps back from the one before it).</summary>
        [Fact]
        public void TheDeleteStepButtonTakesTheStepOutOfTheReplay()
        {
            var replay = StartLearning();
            ShapeManager.Instance.AddAndSelectShape(new Vector3(5, 0, 0), EditorScenes.ShippedCube);
            Assert.True(EngineLoop.RunUntil(() => replay.CurrentStep == 2, 240), EditorScenes.Report());
            var steps = replay.ReplayerShapeCanvas.undoStates.Count;
            Player.Commands.Run("click StartRoot/DesignReplayerUI(Clone)/Root/LearnUI/hubUIWidget/descriptionPanel/DeleteStepButton");
            EngineLoop.Frames(10);
            Assert.Equal((0, steps - 2), (replay.CurrentStep, replay.ReplayerShapeCanvas.undoStates.Count));
            Assert.True(replay.alteredSteps);
        }

        [Fact]
        public void AWrongFirstShapeIsTakenBackAndTheLessonGoesOnToItsScore()
        {
            var replay = StartLearning();
            var learn = Learn();

            // A wrong shape on the first step: the try-again panel's button takes it back, and the step's own prompt is back.
            EditorScenes.Cube("ball");
            ShapeManager.Instance.AddAndSelectShape(new Vector3(5, 0, 0), "ball");
            EngineLoop.Frames(10);
            Assert.True(learn.tryAgainInfoPanel.activeSelf, EditorScenes.Report());
            Player.Commands.Run("click StartRoot/DesignReplayerUI(Clone)/Root/LearnUI/hubUIWidget/tryAgainInfoPanel/CloseButton");
            EngineLoop.RunFor(2f);
            // Arrow keys with nothing selected, each a move of nothing that the lesson takes back; then the undo button.
            foreach (var line in new[] { "key LeftArrow", "key LeftArrow", "click StartRoot/uiBarsEditorScreenCamera/undoButton" })
            {
                Player.Commands.Run(line);
                EngineLoop.RunFor(2f);
            }
            Assert.Equal(1, replay.CurrentStep);
            Assert.Equal(0, Shown(ShapeManager.Instance.shapeCanvas));
            Assert.Empty(ShapeManager.Instance.shapeCanvas.undoStates);
            Assert.Empty(replay.shapeLinks);
            Assert.NotEqual(SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo"), learn.descriptionLabel.text);

            // The right shapes: both taken, the lesson ends on its score.
            ShapeManager.Instance.AddAndSelectShape(new Vector3(5, 0, 0), EditorScenes.ShippedCube);
            Assert.True(EngineLoop.RunUntil(() => replay.CurrentStep == 2, 240), EditorScenes.Report());
            EngineLoop.RunFor(1f);
            ShapeManager.Instance.AddAndSelectShape(new Vector3(20, 0, 0), EditorScenes.ShippedCube);
            Assert.True(EngineLoop.RunUntil(() => !replay.LearnModeInProgress(), 600), EditorScenes.Report());
            Assert.Equal(2, replay.ReplayerScoreManager.replayerMatchScoreDict.Count);
            EngineLoop.RunFor(3f);
            Assert.True(replay.ReplayerUIManager.GetFinishUI().completeUI.rootPanel.activeSelf, EditorScenes.Report());
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        [Fact]
        public void WhenTheLearnersTimeRunsOutTheTimeoutPageSpendsALifeStartsAgainOrLeaves()
        {
            var replay = StartLearning(timed: true);
            Assert.Equal(3, replay.lives);

            EngineLoop.RunFor(1.5f);
            Assert.True(replay.lastLearnResult.timeExpired, EditorScenes.Report());
            Assert.False(replay.LearnModeInProgress());
            var timeout = replay.ReplayerUIManager.GetFinishUI().timeoutUI;
            Assert.True(timeout.rootPanel.activeSelf, EditorScenes.Report());

            // The timeout page's continue button spends a life: the lesson goes on at the same step.
            const string buttons = "click StartRoot/DesignReplayerUI(Clone)/Root/timeoutUI/rootPanel/buttonScaler/";
            Player.Commands.Run(buttons + "continueButton");
            Assert.True(EngineLoop.RunUntil(() => replay.lives == 2, 240), EditorScenes.Report());
            Assert.True(replay.LearnModeInProgress(), EditorScenes.Report());
            Assert.Equal(1, replay.CurrentStep);

            // Out of time again: its retry button goes back to the start page with every life, whose start button begins
            // the lesson at its first step.
            Assert.True(EngineLoop.RunUntil(() => timeout.rootPanel.activeSelf, 600), EditorScenes.Report());
            Player.Commands.Run(buttons + "restartButton");
            EngineLoop.RunFor(1f);
            Assert.Equal(3, replay.lives);
            Player.Commands.Run("click StartRoot/DesignReplayerUI(Clone)/Root/StartUI/anchorRoot/startButton");
            EngineLoop.Frames(5);
            Assert.True(replay.LearnModeInProgress(), EditorScenes.Report());
            Assert.Equal(1, replay.CurrentStep);

            // And once more: its exit button, shown once the page has played in, leaves the lesson and the editor.
            Assert.True(EngineLoop.RunUntil(() => timeout.rootPanel.activeSelf, 600), EditorScenes.Report());
            Assert.True(EngineLoop.RunUntil(() => timeout.quitButton.gameObject.activeSelf, 600), EditorScenes.Report());
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
            Player.Commands.Run(buttons + "quitButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());
            Assert.False(timeout.rootPanel.activeSelf);
            Assert.Equal(DesignManager.DesignLoadReason.normal, DesignManager.Instance.designLoadReason);
        }

        /// <summary>A design ada saves online (two shapes) is replayed from her designs at her next login on a new device: the server
        /// lists it as one with its steps, so its replay button is not shielded, and the replayer plays both.</summary>
        [Fact]
        public void ADesignSavedOnlineReplaysFromTheGalleryOnANewDevice()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                EditorScenes.StartShaper();
                foreach (var cell in new[] { "005", "001" })
                {
                    Player.Commands.Run("click StartRoot/ShapePanel/shape3DInShapePanelGrid/" + cell);
                    EngineLoop.Frames(30);
                }
                var uid = ShapeManager.Instance.GetDesign().globalUID;
                Player.Commands.Run("click Cameras/PopupsCamera/backButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.Design(uid) != null, 600));

                Tests.LegacySocial.LegacyScenes.LoginOnline();
                // The replay button's shield lies over it, on the selected design's screen alone.
                var page = SelectedGalleryItem.Instance;
                Assert.Equal((false, page.replayButton.transform), (page.replayButtonShield.activeInHierarchy, page.replayButtonShield.transform.parent));
                Tests.LegacySocial.LegacyScenes.Line("click " + Tests.LegacySocial.LegacyScenes.TopBar + "MyDesignsTab");
                BrowserItemClick cell2 = null;
                Assert.True(EngineLoop.RunUntil(() => (cell2 = UnityEngine.Object.FindObjectsOfType<BrowserItemClick>().FirstOrDefault(c => c.designInfo?.globalUID == uid && c.transform.parent.name == "GalleryWrapContent")) != null, 600));
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/" + cell2.name);
                Assert.False(SelectedGalleryItem.Instance.replayButtonShield.activeSelf);
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/Gallery/SelectedGalleryItem/replayButton");
                Assert.True(EngineLoop.RunUntil(() => ReplayManager.Instance.HasLoadedAndInitialized && ReplayManager.Instance.TotalReplayerStep == 2, 600));
            }
            finally { Tests.LegacySocial.LegacyScenes.Stop(server); Tests.LegacySocial.LegacyScenes.Cleanup(); }
        }
    }
}
