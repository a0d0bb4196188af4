using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The AR rig of the legacy editor scene (ARManager): the AR session, its origin with the device camera, the
    /// plane and ray-cast managers, the parent the placed design sits under; and the AR set-up popup (ARSetupWizard).
    /// </summary>
    public static class EditorAR
    {
        public static void Build(Transform root, Transform held)
        {
            var arType = Find("CyneRa.Legacy.ARManager");
            var ar = arType != null ? (Component)Object.FindObjectOfType(arType) : null;
            if (ar == null) return;

            var session = Make("AR Session", root).AddComponent<UnityEngine.XR.ARFoundation.ARSession>();
            var origin = Make("AR Session Origin", root);
            var rig = origin.AddComponent<UnityEngine.XR.ARFoundation.ARSessionOrigin>();
            var camera = Make("AR Camera", origin.transform).AddComponent<Camera>();
            rig.camera = camera;
            TrySet(ar, "arSession", session);
            TrySet(ar, "arSessionOrigin", rig);
            TrySet(ar, "arCamera", camera);
            TrySet(ar, "arPlaneManager", origin.AddComponent<UnityEngine.XR.ARFoundation.ARPlaneManager>());
            TrySet(ar, "arRaycastManager", origin.AddComponent<UnityEngine.XR.ARFoundation.ARRaycastManager>());
            TrySet(ar, "aRParent", Make("ARParent", root, false));

            // The camera cube (the little cube that turns with the editor camera), hidden while AR is on.
            var cubeType = Find("CyneRa.Legacy.CameraCubeController");
            if (cubeType != null && Object.FindObjectOfType(cubeType) == null)
            {
                SceneReferences.Fill(Make("CameraCubeController", root).AddComponent(cubeType), 0);
            }

            // The home scene's AR panel: its buttons change look with the AR state.
            var start = Find("CyneRa.Legacy.ReferenceManagerStart")?.GetField("Instance")?.GetValue(null) as Component;
            var panel = start != null ? Get(start, "arPanel") as Component : null;
            if (panel != null)
            {
                foreach (var button in new[] { "scanButton", "pauseButton", "editButton" })
                    TrySet(panel, button, EditorNotes.ThemedButton(button, panel.transform, "default", "pause", "play", "disabled"));
                var toggleType = Find("CyneRa.Legacy.METoggle");
                if (toggleType != null)
                {
                    var toggle = MakeUI("ActiveToggle", panel.transform).AddComponent(toggleType);
                    TrySet(toggle, "colourImage", MakeUI("Colour", toggle.transform).AddComponent<UnityEngine.UI.Image>());
                    TrySet(panel, "activeToggle", toggle);
                }
                SceneReferences.Fill(panel, 1);
            }

            // The set-up popup: the disclaimer with its "don't show again" toggle, the banner that says what to do, next.
            var wizardType = Find("CyneRa.Legacy.ARSetupWizard");
            if (wizardType == null) return;
            var popup = MakeUI("ARSetupPopup", held);
            popup.AddComponent<Doozy.Engine.UI.UIPopup>();
            var wizard = popup.AddComponent(wizardType);
            TrySet(wizard, "bannerText", MakeUI("BannerText", popup.transform).AddComponent<TMPro.TextMeshProUGUI>());
            TrySet(wizard, "titleTMP", MakeUI("Title", popup.transform).AddComponent<TMPro.TextMeshProUGUI>());
            TrySet(wizard, "notesTMP", MakeUI("Notes", popup.transform).AddComponent<TMPro.TextMeshProUGUI>());
            TrySet(wizard, "disclaimerToggle", MakeUI("DisclaimerToggle", popup.transform).AddComponent<UnityEngine.UI.Toggle>());
            TrySet(wizard, "nextButton", EditorNotes.ThemedButton("NextButton", popup.transform, "default", "disabled"));
            SceneReferences.Fill(wizard, 1);
            Doozy.Engine.UI.UIPopup.RegisterPopup("ARSetupPopup", popup);
        }
    }
}
