using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J60: AR placement: without AR the panel says so and its switch turns the webcam on and off (a popup when there is none); with AR at hand the set-up wizard waits for a plane, and a tap places the design on it.</summary>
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
            Player.Commands.Run("click StartRoot/arTabButton");
            EngineLoop.Frames(2);
            var panel = ReferenceManagerStart.Instance.arPanel;
            Assert.True(panel.gameObject.activeInHierarchy, EditorScenes.Report());
            Assert.True(panel.arFeaturesMessage.activeSelf);
            Assert.False(panel.scanButton.gameObject.activeSelf);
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
            Player.Commands.Run("click StartRoot/arPanel/PhotoButton");
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(photo), 120), EditorScenes.Report());
            System.IO.File.Delete(photo);
            Player.Commands.Run("click StartRoot/arPanel/activeToggle");
            EngineLoop.Frames(3);
            Assert.False(ARManager.Instance.isWebcamOn);
            System.IO.File.Delete(picture);
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }

        [Fact]
        public void TheDesignIsPlacedOnTheDetectedPlane()
        {
            ARSession.SetAvailability(ARSessionState.Ready);
            EditorScenes.Open();
            EngineLoop.Frames(3);
            var ar = ARManager.Instance;
            Assert.True(ar.isARSupported);
            EditorScenes.NewDesign();
            EditorScenes.AddCube();

            ar.SetAREnabled(true);
            EngineLoop.Frames(2);
            Assert.Equal(ARManager.ARState.UserPreparing, ar.arState);
            var wizard = ar.setupPopup.GetComponent<ARSetupWizard>();
            wizard.OnNextButtonPressed();
            Assert.Equal(ARManager.ARState.ChoosingPlane, ar.arState);

            // The device finds the floor a metre and a half below and two metres ahead.
            var floor = new GameObject("Floor").AddComponent<ARPlane>();
            floor.transform.position = new Vector3(0f, -1.5f, 2f);
            Assert.True(Object.FindObjectOfType<ARPlaneManager>().AddPlane(floor));
            Assert.True(wizard.hasDetectedPlane);

            ar.PositionOnRay(new Ray(Vector3.zero, new Vector3(0f, -1.5f, 2f).normalized));

            var canvas = ShapeManager.Instance.shapeCanvas.canvas;
            Assert.True(Vector3.Distance(new Vector3(0f, -1.5f, 2f), canvas.position) < 1e-3f, canvas.position.ToString());
            Assert.True(wizard.isDesignPlaced, EditorScenes.Report());
            ARSession.SetAvailability(ARSessionState.Unsupported);
        }

        [Fact]
        public void TheSetUpsCancelButtonTurnsARBackOff()
        {
            ARSession.SetAvailability(ARSessionState.Ready);
            try
            {
                EditorScenes.Open();
                EngineLoop.Frames(3);
                EditorScenes.NewDesign();
                ARManager.Instance.SetAREnabled(true);
                EngineLoop.Frames(2);
                Assert.Equal(ARManager.ARState.UserPreparing, ARManager.Instance.arState);
                ARManager.Instance.setupPopup.transform.Find("CancelButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.False(ARManager.Instance.isAREnabled);
            }
            finally { ARSession.SetAvailability(ARSessionState.Unsupported); }
        }
    }
}
