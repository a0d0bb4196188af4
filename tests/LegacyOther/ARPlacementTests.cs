using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J60: AR placement: without AR the panel says so and its switch turns the webcam on and off (a popup when there is none); on an AR device the set-up wizard waits for the floor, and a tap places the design on it.</summary>
    public class ARPlacementTests
    {
        [Fact]
        public void WithoutAnARDeviceARIsNotOffered()
        {
            ARSession.SetAvailability(ARSessionState.Unsupported);
            EditorScenes.Open();
            EngineLoop.Frames(3);
            Assert.False(ARManager.Instance.isARSupported);
            EditorScenes.NewDesign();

            // The editor's AR tab shows the AR panel, which says AR isn't available here and offers no scan.
            Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/arTabButton");
            EngineLoop.Frames(2);
            var panel = ReferenceManagerStart.Instance.arPanel;
            Assert.True(panel.gameObject.activeInHierarchy, EditorScenes.Report());
            Assert.True(panel.arFeaturesMessage.activeSelf);
            Assert.False(panel.scanButton.gameObject.activeSelf);
            // Its pause and photo (at the screen's bottom right) take no press while no camera runs: their shield covers them; nor does
            // the shapes panel's colour picker under the panel: the NGUI shield the tab shows covers it.
            void Press(int y) { foreach (var line in new[] { "mouse 1800 " + y, "down", "up" }) { Player.Commands.Run(line); EngineLoop.Frames(2); } }
            var colour = ReferenceManagerStart.Instance.colorPicker.hexInput.value;
            Press(200);
            Press(80);
            Assert.False(ARManager.Instance.isPaused);
            Assert.Equal(colour, ReferenceManagerStart.Instance.colorPicker.hexInput.value);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
            // Its camera switch turns the AR camera to the front camera.
            Player.Commands.Run("click StartRoot/arPanel/CameraFacingButton");
            Assert.Equal(CameraFacingDirection.User, ARManager.Instance.arCamera.GetComponent<ARCameraManager>().currentFacingDirection);
            // Its switch asks for the webcam instead, which isn't there either (no picture given): a popup says so.
            WebCamTexture.NextPicture = "";
            Player.Commands.Run("click StartRoot/arPanel/activeToggle");
            EngineLoop.Frames(3);
            Assert.False(ARManager.Instance.isWebcamOn);
            Assert.Equal("No camera", GameObject.Find("PopupInfo").transform.Find("titleLabel").GetComponent<UILabel>().text);
            // With a camera the switch shows its feed behind the design (the QR scanner's camera), and turns it off again.
            var picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ar-feed-" + System.Guid.NewGuid().ToString("N") + ".png");
            System.IO.File.WriteAllBytes(picture, new Texture2D(4, 4).EncodeToPNG());
            Player.Commands.Run("file " + picture);
            Player.Commands.Run("click StartRoot/arPanel/activeToggle");
            EngineLoop.Frames(3);
            Assert.True(ARManager.Instance.isWebcamOn);
            // Its photo button saves the design over the feed where the save dialog says.
            var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ar-photo-" + System.Guid.NewGuid().ToString("N") + ".jpg");
            Player.Commands.Run("file " + photo);
            Press(80);
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(photo), 120), EditorScenes.Report());
            System.IO.File.Delete(photo);
            Player.Commands.Run("click StartRoot/arPanel/activeToggle");
            EngineLoop.Frames(3);
            Assert.False(ARManager.Instance.isWebcamOn);
            System.IO.File.Delete(picture);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        [Fact]
        public void OnAnARDeviceTheSetUpPlacesTheDesignOnTheFloorOrIsCancelled()
        {
            // The Player's --ar-device: the stand-in stands for an AR device, whose session finds the floor.
            ARSession.SetAvailability(ARSessionState.Ready);
            try
            {
                EditorScenes.SignInAndStartShaper();
                Player.Commands.Run("click StartRoot/ShapePanel/shape3DInShapePanelGrid/005");
                Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/arTabButton");
                EngineLoop.Frames(30);
                var ar = ARManager.Instance;
                Assert.True(ar.isARSupported);
                // The scan (at the screen's right, 320 up) takes no press while AR is off: its shield covers it.
                void Press(int y) { foreach (var line in new[] { "mouse 1800 " + y, "down", "up" }) { Player.Commands.Run(line); EngineLoop.Frames(2); } }
                Press(320);
                Assert.Equal(ARManager.ARState.None, ar.arState);

                // The AR switch opens the set-up, the scan then open to a press (the set-up started again); its cancel turns AR off again.
                Player.Commands.Run("click StartRoot/arPanel/activeToggle");
                EngineLoop.Frames(3);
                Assert.Equal(ARManager.ARState.UserPreparing, ar.arState);
                var setup = ar.setupPopup;
                Press(320);
                Assert.True(ar.setupPopup != null && ar.setupPopup != setup);
                Player.Commands.Run("click PopupCanvas/ARSetupPopup/CancelButton");
                EngineLoop.Frames(3);
                Assert.False(ar.isAREnabled);
                Assert.Null(GameObject.Find("ARSetupPopup"));

                // Again, and past the disclaimer: the device finds the floor 1.5 m below and 2 m ahead, and a tap low on the
                // screen (on the floor) places the design there.
                Player.Commands.Run("click StartRoot/arPanel/activeToggle");
                EngineLoop.Frames(3);
                Player.Commands.Run("click PopupCanvas/ARSetupPopup/Disclaimer/OkButton");
                EngineLoop.Frames(3);
                Assert.True(ar.setupPopup.GetComponent<ARSetupWizard>().hasDetectedPlane);
                EditorInputTests.Tap(new Vector3(960, 80));
                var canvas = ShapeManager.Instance.shapeCanvas.canvas.position;
                Assert.True(Mathf.Abs(canvas.y + 1.5f) < 1e-3f && canvas.z > 2f, canvas.ToString());
                Assert.Equal(ARManager.ARState.Active, ar.arState);
                // Its size field: 4 makes the design twice as large as 2; its rotation field: 90 turns it a quarter turn from 0.
                float Scale(string size) { Player.Commands.Run("type StartRoot/arPanel/sizeInputField " + size); return ShapeManager.Instance.shapeCanvas.canvas.localScale.x; }
                Quaternion Turn(string angle) { Player.Commands.Run("type StartRoot/arPanel/rotationInputField " + angle); return ShapeManager.Instance.shapeCanvas.canvas.rotation; }
                Assert.True(Mathf.Abs(Scale("4") - 2f * Scale("2")) < 1e-4f);
                Assert.True(Mathf.Abs(Quaternion.Angle(Turn("0"), Turn("90")) - 90f) < 0.1f);
                // Its knobs: half a turn of the size knob makes it half of size 1, a quarter turn of the rotation knob turns it a quarter from 0.
                float one = Scale("1");
                Player.Commands.Run("type StartRoot/arPanel/sizeKnob 0.5");
                Assert.True(Mathf.Abs(ShapeManager.Instance.shapeCanvas.canvas.localScale.x - one / 2f) < 1e-4f);
                var start = Turn("0");
                Player.Commands.Run("type StartRoot/arPanel/rotateKnob 0.25");
                Assert.True(Mathf.Abs(Quaternion.Angle(start, ShapeManager.Instance.shapeCanvas.canvas.rotation) - 90f) < 0.1f);
                Assert.Equal(("0.5", "90"), (ReferenceManagerStart.Instance.arPanel.sizeInputField.text, ReferenceManagerStart.Instance.arPanel.rotationInputField.text));
                // Its photo (no shield over it on an AR device) saves the AR camera's picture where the save dialog says.
                var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ar-photo-" + System.Guid.NewGuid().ToString("N") + ".jpg");
                Player.Commands.Run("file " + photo);
                Press(80);
                Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(photo), 120), EditorScenes.Report());
                System.IO.File.Delete(photo);
                Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
            }
            finally { ARSession.SetAvailability(ARSessionState.Unsupported); }
        }
    }
}
