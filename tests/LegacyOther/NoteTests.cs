using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>
    /// J56: a note is pinned in a design from the presentation tab: a note shape with a world-space bubble that follows it,
    /// keeps the typed text and records a voice clip (the microphone stand-in hears a quiet room); the mission maker on the home
    /// world talks with the hero.
    /// </summary>
    public class NoteTests : System.IDisposable
    {
        AppServer.Server _server;

        public void Dispose()
        {
            if (_server != null) Tests.LegacySocial.LegacyScenes.Stop(_server);
            Tests.LegacySocial.LegacyScenes.Cleanup();
        }

        static void Click(string path) { Player.Commands.Run("click " + path); EngineLoop.Frames(2); }

        [Fact]
        public void ANoteAddedFromThePresentationTabKeepsItsTextAndARecording()
        {
            EditorScenes.Open();
            // (A school's user: the note's record button is theirs alone, NoteShape.UpdateEditableState.)
            UserSettings.Instance.SetProductKeyId(1);
            var design = EditorScenes.NewDesign();
            EditorScenes.AddCube(new Vector3(10, 0, 0));

            Click("StartRoot/tabButtonParent/tabButtonGrid/presentationTabButton");
            Click("StartRoot/presentationPanel/addNoteButton");
            EngineLoop.Frames(30);

            var note = AnnotationsManager.Instance.GetCurrentAnnotationViewShapes().Single();
            var bubble = note.noteShape.uIWorldNote;
            Assert.Same(note, bubble.viewShape);
            // Its maker's edit buttons: face the camera, edit, record (a school's user) and delete.
            Assert.Equal(new[] { "FaceCameraButton", "EditTextButton", "RecAudioButton", "DeleteButton" }, bubble.editButtons.Where(b => b.activeInHierarchy).Select(b => b.name));
            Assert.Equal(SocialManager.Instance.m_sUsername, note.dataModelShape.modelBase.username);
            // The first note colour (kept as 8-bit colour in the design).
            Assert.Equal((Color32)AnnotationsManager.Instance.annotationColours[0], (Color32)note.GetColour());
            note.transform.position = new Vector3(5, 7, 9);
            bubble.UpdatePosition();
            Assert.Equal(new Vector3(5, 7, 9), bubble.transform.position);

            const string path = "EditorRoot/ShapeManager/ShapesCanvas/UIWorldNote(Clone)/";
            Click(path + "EditTextButton");
            Player.Commands.Run("type " + path + "NoteInput   Look at the wheels ");
            Assert.Equal("Look at the wheels", note.dataModelShape.modelBase.text);
            Assert.Contains(design.shapeList, s => s.modelBase.text == "Look at the wheels");

            Click(path + "RecAudioButton");
            EngineLoop.RunFor(1f);
            Click(path + "RecAudioButton");
            Assert.NotNull(bubble.audioClip);
            Assert.Same(bubble.audioClip, ReferenceManagerStart.Instance.presentationPanel.GetComponentsInChildren<UINote>().Single().audioClip);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());

            // The magnet: the editor's message popup while notes snap to a shape; its close button ends the snapping.
            Click("StartRoot/presentationPanel/MagnetButton");
            var message = GameObject.Find("EditorMessagePopup");
            Assert.True(ShapeManager.Instance.isSnappingForAnnotation && message.activeInHierarchy && ReferenceManagerStart.Instance.panelShield.activeSelf, EditorScenes.Report());
            Assert.Equal("Choose where to snap", message.transform.Find("Message").GetComponent<TMPro.TextMeshProUGUI>().text);
            Click("PopupCanvas/EditorMessagePopup/CloseButton");
            EngineLoop.RunFor(1f);
            Assert.False(message.activeInHierarchy || ReferenceManagerStart.Instance.panelShield.activeSelf);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        /// <summary>
        /// A note recorded for two seconds and saved with its design (the editor's back button) is written under the device
        /// folder, trimmed to what was recorded; in a new session on the device the reopened design's note has its bubble (its
        /// edit buttons, the record a school's user's) and its recording stays on the device, and the presentation shows it (no
        /// edit button); the design's replay shows the note at its step (no edit button).
        /// </summary>
        [Fact]
        public void ANoteRecordedAndSavedOpensAgainWithItsRecordingAndPresents()
        {
            EditorScenes.SignInAndStartShaper();
            // (A school's user, who records.)
            UserSettings.Instance.SetProductKeyId(1);
            Click("StartRoot/ShapePanel/shape3DInShapePanelGrid/005");
            Click("StartRoot/tabButtonParent/tabButtonGrid/presentationTabButton");
            Click("StartRoot/presentationPanel/addNoteButton");
            EngineLoop.Frames(30);
            const string path = "EditorRoot/ShapeManager/ShapesCanvas/UIWorldNote(Clone)/";
            Click(path + "EditTextButton");
            Player.Commands.Run("type " + path + "NoteInput Look here");
            Click(path + "RecAudioButton");
            EngineLoop.RunFor(2f);
            Click(path + "RecAudioButton");
            var design = ShapeManager.Instance.GetDesign().globalUID;
            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());
            var file = System.IO.Path.Combine(Application.persistentDataPath, "AudioFiles", design.Substring(0, 3), design, "2.wav");
            var saved = new Wav(file);
            Assert.InRange(saved.SampleCount / (float)saved.Frequency, 1.9f, 2.2f);

            // (The user's school licence is kept with the user on the device.)
            EditorScenes.ReopenFirstDesign(2);
            EngineLoop.Frames(10);
            var bubble = AnnotationsManager.Instance.GetCurrentAnnotationViewShapes().Single().noteShape.uIWorldNote;
            Assert.True(System.IO.File.Exists(file));
            // (A bubble's buttons its note shows when the bubble does: hidden with the notes until they are shown.)
            string[] EditButtons(UIWorldNote note) => note.GetComponentsInChildren<UnityEngine.UI.Button>(true).Where(b => b.gameObject.activeSelf).Select(b => b.name).ToArray();
            Assert.Equal(new[] { "FaceCameraButton", "EditTextButton", "RecAudioButton", "DeleteButton" }, EditButtons(bubble));

            Click("StartRoot/tabButtonParent/tabButtonGrid/presentationTabButton");
            Click("StartRoot/presentationPanel/presentButton");
            EngineLoop.RunFor(1f);
            Assert.True(AnnotationsManager.Instance.isPresenting);
            Assert.True(bubble.gameObject.activeInHierarchy);
            Assert.Equal("Look here", bubble.noteLabel.text);
            Assert.Empty(EditButtons(bubble));
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());

            // Replayed from its page: the note (the second step) shown on the replay's canvas, with no edit button.
            Click("StartRoot/presentationPanel/stopButton");
            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());
            // (The editor's canvas keeps no bubble of the note it cleared.)
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.shapeCanvas.canvas.GetComponentsInChildren<UIWorldNote>().Length == 0, 600), EditorScenes.Report());
            DesignManager.Instance.ShowSelectedGalleryItem();
            Click("StartRoot/Gallery/SelectedGalleryItem/replayButton");
            Assert.True(EngineLoop.RunUntil(() => ReplayManager.Instance.HasLoadedAndInitialized && ReplayManager.Instance.CurrentStep == 2, 900), EditorScenes.Report());
            EngineLoop.RunFor(2f);
            var replayed = ReplayManager.Instance.ReplayerShapeCanvas.GetComponentsInChildren<UIWorldNote>().Single();
            Assert.Equal(("Look here", true), (replayed.noteLabel.text, replayed.gameObject.activeInHierarchy));
            Assert.Empty(EditButtons(replayed));
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        [Fact]
        public void TheMissionMakerTalksWithTheHeroLineByLineAndTheRocketHeBuildsLaunches()
        {
            // A user logged in, on the home world (the login opens the challenge tab).
            _server = Tests.LegacySocial.LegacyScenes.Serve();
            // (The mission maker's hair is made of alan's Tower, here with a note: checked below.)
            var tower = _server.Store.designs.Single(d => d.uid == "D-1");
            var towerInfo = new DesignInfo();
            towerInfo.ReadShapesFromByteArray(System.Convert.FromBase64String(tower.data));
            towerInfo.shapeList[0].modelBase.isAnnotation = true;
            tower.data = System.Convert.ToBase64String(towerInfo.ShapesToByteArray());
            Tests.LegacySocial.LegacyScenes.LoginOnline();
            Click("Cameras/PopupsCamera/HomeMenu/TopBar/ChallengeTab");
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.isoWorldRoot.activeInHierarchy, 300));
            EditorScenes.Errors.Clear();

            // The mission hall's door leads the hero to the mission maker, who says his first line (ada has no rocket yet).
            GameObject.Find("Door_userChallenges").GetComponent<DoorEnterTrigger>().MoveHeroToDoorAndEnter();
            var characters = MECharacterManager.Instance;
            Assert.True(EngineLoop.RunUntil(() => characters.dialogueBox.activeSelf, 900), EditorScenes.Report());
            EngineLoop.RunFor(3f);
            Assert.StartsWith("Hi ", characters.dialogueTextLabel.text);
            Assert.Equal("Mission Maker", characters.dialogueUsernameText.text);
            const string box = "StartRoot/IsoWorld/MECharacterManager/dialogueBox";

            // The box's speaker asks the server to speak his line (the user's name read as "Maker"): text to speech is an outside
            // service the stand-in refuses, so no clip plays and the speaker waits.
            Click(box + "/SpeakerButton");
            var speech = Tests.LegacySocial.LegacyScenes.WaitForCall(_server, "GetTextToSpeech");
            Assert.StartsWith("Hi Maker", speech["text"]);
            Assert.Equal(SocialManager.Instance.GetMd5Hash(speech["text"]), speech["shortCode"]);
            EngineLoop.RunFor(1f);
            Assert.True(characters.dialogueAudioReader.loadingIndicator.activeSelf);
            // (Its look for a clip kept on the device first logs the missing file, AudioReader.cs:321.)
            EditorScenes.Errors.Clear();

            // His question: a press on the box waits for an answer; yes goes on to what a mission is, then his buttons.
            Click(box);
            EngineLoop.RunFor(5f);
            Assert.Equal("Shall I tell you what a mission is?", characters.dialogueTextLabel.text);
            Click(box);
            EngineLoop.RunFor(2f);
            Click(box + "/dialogueYesNoButtons/YesButton");
            EngineLoop.RunFor(5f);
            Assert.StartsWith("A mission is", characters.dialogueTextLabel.text);
            Click(box);
            EngineLoop.RunFor(5f);
            Assert.Equal("You have no rocket yet. Shall we build one?", characters.dialogueTextLabel.text);
            Assert.Equal(new[] { "Build a rocket", "Not now" }, characters.customButtonGrid.GetComponentsInChildren<UILabel>().Select(l => l.text));

            // Not now: the box closes, his name with it, and the hero walks to the rocket pad's exit.
            Click(box + "/customButtonGrid/CustomButton#2");
            EngineLoop.RunFor(2f);
            Assert.False(characters.dialogueBox.activeSelf || characters.dialogueUsernameText.isVisible);
            Assert.True(EngineLoop.RunUntil(() => (IsoWorld.Instance.hero.transform.position - IsoWorld.Instance.heroExitRoomTransforms[7].position).magnitude < 5f, 600));

            // Met again, no skips to his buttons; build a rocket opens the rocket challenge in the editor.
            GameObject.Find("Door_userChallenges").GetComponent<DoorEnterTrigger>().MoveHeroToDoorAndEnter();
            Assert.True(EngineLoop.RunUntil(() => characters.dialogueBox.activeSelf, 900));
            EngineLoop.RunFor(3f);
            Click(box);
            EngineLoop.RunFor(5f);
            Click(box + "/dialogueYesNoButtons/NoButton");
            EngineLoop.RunFor(5f);
            Click(box + "/customButtonGrid/CustomButton");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign() != null, 900), EditorScenes.Report());
            Assert.Equal("Rocket ship", ChallengeManager.Instance.activeChallenge.title);

            // Made and finished (the finish panel's enter), back on the hub from the challenge's page: the rocket stands on the pad, its design shown.
            foreach (var line in new[] { "StartRoot/ShapePanel/shape3DInShapePanelGrid/005", "StartRoot/ShapePanel/FinishButton", "StartRoot/Gallery/RegularFinishPanel/rootPanel/EnterButton" }) { Click(line); EngineLoop.RunFor(5f); }
            Click("StartRoot/challenge_manager/galleryRootObject/ContinueButton");
            var pad = IsoWorld.Instance.RocketPad;
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.visible && pad.design.state == DesignDisplay.State.Ready, 900), EditorScenes.Report());
            Assert.True(Rocketship.hasRocketDesign);

            // A click on it launches it and opens the missions.
            var at = IsoWorld.Instance.isoWorldCamera.WorldToScreenPoint(pad.design.GetComponentInChildren<Collider>().bounds.center);
            foreach (var line in new[] { $"mouse {at.x:0} {at.y:0}", "down", "up" }) { Player.Commands.Run(line); EngineLoop.Frames(3); }
            EngineLoop.RunFor(2f);
            Assert.True(ChallengeBrowser.Instance.browserPanel.activeInHierarchy);
            Assert.False(IsoWorld.Instance.visible);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());

            // A newer dialogue for him on the server comes as the hub loads him (the next login, a new device: the rocket, kept with its
            // challenge, is on the pad again) and is kept on the device; he speaks it.
            string language = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            lock (_server.Store) _server.Store.dialogues.Add(new AppServer.CharacterDialogue { name = "MissionMaker_600", language = language, text = "Default\nEnd:The mission board is new!", updated = "2024-06-01 00:00:00.000" });
            Tests.LegacySocial.LegacyScenes.LoginOnline();
            Click("Cameras/PopupsCamera/HomeMenu/TopBar/ChallengeTab");
            Assert.True(EngineLoop.RunUntil(() => IsoWorld.Instance.visible && IsoWorld.Instance.RocketPad.design.state == DesignDisplay.State.Ready, 900));
            // His hair's display, on no editor's canvas, gives its note no bubble (which knew no design of its own).
            Assert.Empty(GameObject.Find("Mission Maker").GetComponentsInChildren<UIWorldNote>(true));
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(MakerAssets.PATH_DIALOGUES + language + "_MissionMaker_600.txt"), 900));
            GameObject.Find("Door_userChallenges").GetComponent<DoorEnterTrigger>().MoveHeroToDoorAndEnter();
            Assert.True(EngineLoop.RunUntil(() => MECharacterManager.Instance.dialogueTextLabel.text == "The mission board is new!", 900), MECharacterManager.Instance.dialogueTextLabel.text);
            System.IO.File.Delete(MakerAssets.PATH_DIALOGUES + language + "_MissionMaker_600.txt");
        }
    }
}
