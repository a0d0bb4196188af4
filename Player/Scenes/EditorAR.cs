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
            camera.gameObject.AddComponent<UnityEngine.XR.ARFoundation.ARCameraManager>();
            rig.camera = camera;
            TrySet(ar, "arSession", session);
            TrySet(ar, "arSessionOrigin", rig);
            TrySet(ar, "arCamera", camera);
            // Its plane manager looks for planes only while the set-up asks it to; each plane it finds is its prefab's copy, the
            // device's plane drawn and hit on the Shapes layer (where a tap in the set-up finds it).
            var planes = origin.AddComponent<UnityEngine.XR.ARFoundation.ARPlaneManager>();
            planes.requestedDetectionMode = UnityEngine.XR.ARSubsystems.PlaneDetectionMode.None;
            planes.planePrefab = Make("AR Feathered Plane", held);
            planes.planePrefab.layer = LayerMask.NameToLayer("Shapes");
            foreach (var type in new[] { typeof(UnityEngine.XR.ARFoundation.ARPlane), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider),
                                         typeof(UnityEngine.XR.ARFoundation.ARPlaneMeshVisualizer), typeof(UnityEngine.XR.ARFoundation.ARFeatheredPlaneMeshVisualizer) })
                planes.planePrefab.AddComponent(type);
            TrySet(ar, "arPlaneManager", planes);
            TrySet(ar, "arRaycastManager", origin.AddComponent<UnityEngine.XR.ARFoundation.ARRaycastManager>());
            TrySet(ar, "aRParent", Make("ARParent", root, false));
            // The size knob's curve: a whole turn of the knob is a unit of scale (ARManager.SetScale sets the knob's turns and its place in a turn).
            TrySet(ar, "sizeKnobCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(10f, 10f, 1f, 1f)));

            // The camera cube (the little cube that turns with the editor camera), hidden while AR is on.
            var cubeType = Find("CyneRa.Legacy.CameraCubeController");
            if (cubeType != null && Object.FindObjectOfType(cubeType) == null)
            {
                var cube = Make("CameraCubeController", root).AddComponent(cubeType);
                SceneReferences.Fill(cube, 0);
                // (The splash references' camera cube is this one: the hero editor sets its offset.)
                if (Find("CyneRa.Legacy.ReferenceManagerSplash")?.GetField("Instance")?.GetValue(null) is Component splash) TrySet(splash, "cameraCubeController", cube.gameObject);
            }

            // The home scene's AR panel: its buttons change look with the AR state.
            var start = Find("CyneRa.Legacy.ReferenceManagerStart")?.GetField("Instance")?.GetValue(null) as Component;
            var panel = start != null ? Get(start, "arPanel") as Component : null;
            if (panel != null)
            {
                // Each button with the looks the panel gives it: pause shows pause or play, edit shows edit or view.
                // A press on each runs the panel's handler (scan, pause, edit).
                foreach (var (button, themes, method) in new[] { ("scanButton", new[] { "default" }, "ScanButtonPressed"), ("pauseButton", new[] { "pause", "play" }, "PauseButtonPressed"),
                                                                 ("editButton", new[] { "edit", "view" }, "EditButtonPressed") })
                {
                    var themed = EditorNotes.ThemedButton(button, panel.transform, themes);
                    TrySet(panel, button, themed);
                    themed?.GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(panel, method);
                }
                // Its photo button (a picture of the design over the camera's view, saved where the file dialog says) and its switch
                // between the back and the front camera.
                foreach (var (button, method) in new[] { ("PhotoButton", "PhotoButtonPressed"), ("CameraFacingButton", "CameraFacingDirectionToggled") })
                    MakeUI(button, panel.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(panel, method);
                // The panel's canvas, whose raycaster finds its buttons under the pointer: pause and photo at the screen's bottom right, and
                // drawn over them their shield, which takes their presses while it is on: until the webcam starts (ARManager.cs:1001, 1014),
                // on an AR device until the AR camera is wired (ARManager.cs:103).
                panel.gameObject.AddComponent<Canvas>();
                panel.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
                TrySet(panel, "pausePhotoShield", MakeUI("PausePhotoShield", panel.transform));
                foreach (var (part, y, height) in new[] { ("pauseButton", 200f, 100f), ("PhotoButton", 80f, 100f), ("PausePhotoShield", 140f, 220f) })
                {
                    var rect = (RectTransform)panel.transform.Find(part);
                    rect.gameObject.AddComponent<UnityEngine.UI.Image>();
                    rect.anchoredPosition = new Vector2(1800f, y);
                    rect.sizeDelta = new Vector2(100f, height);
                }
                var toggleType = Find("CyneRa.Legacy.METoggle");
                if (toggleType != null)
                {
                    var toggle = Get(panel, "activeToggle") as Component ?? MakeUI("ActiveToggle", panel.transform).AddComponent(toggleType);
                    TrySet(toggle, "colourImage", MakeUI("Colour", toggle.transform).AddComponent<UnityEngine.UI.Image>());
                    TrySet(panel, "activeToggle", toggle);
                    // Switching it turns AR on or off (without AR, the webcam).
                    var toggled = panel.GetType().GetMethod("ActiveStateToggled");
                    var onToggled = Get(toggle, "onToggled") as UnityEngine.UI.Toggle.ToggleEvent ?? new UnityEngine.UI.Toggle.ToggleEvent();
                    TrySet(toggle, "onToggled", onToggled);
                    onToggled.AddListener(_ => toggled.Invoke(panel, null));
                }
                SceneReferences.Fill(panel, 1);
                // Its other shields, drawn over what they hold back and shown, as AR starts off (ARManager.cs:293-296): scanShield over the
                // scan, lifted as a scan starts (ARPanel.cs:58); shield over the size and rotation knobs and fields, lifted once the design
                // is placed (ARSetupWizard.cs:117); and inside it designControlsShield, which the code shows and lifts only with shield
                // (ARManager.cs:293-294, 598-599, 625-626; ARPanel.cs:56-57), so the placed design's controls are free once shield is lifted.
                foreach (var (part, y, height) in new[] { ("scanButton", 320f, 100f), ("sizeKnob", 440f, 100f), ("sizeInputField", 540f, 100f), ("rotateKnob", 640f, 100f),
                                                          ("rotationInputField", 740f, 100f), ("scanShield", 320f, 100f), ("shield", 590f, 400f), ("designControlsShield", 590f, 400f) })
                {
                    var go = panel.transform.Find(part).gameObject;
                    var rect = go.transform as RectTransform ?? go.AddComponent<RectTransform>();
                    if (go.GetComponent<UnityEngine.UI.Graphic>() == null) go.AddComponent<UnityEngine.UI.Image>();
                    rect.anchoredPosition = new Vector2(1800f, y);
                    rect.sizeDelta = new Vector2(100f, height);
                    if (!part.EndsWith("hield")) continue;
                    go.SetActive(true);
                    rect.SetAsLastSibling();
                }
                panel.transform.Find("designControlsShield").SetParent(panel.transform.Find("shield"), true);
                // Its size and rotation fields: a value typed sets the placed design's scale or turn.
                foreach (var (field, method) in new[] { ("sizeInputField", "SizeInputChanged"), ("rotationInputField", "RotateInputChanged") })
                {
                    var input = (TMPro.TMP_InputField)Get(panel, field);
                    var handler = panel.GetType().GetMethod(method);
                    input.onEndEdit.AddListener(_ => handler.Invoke(panel, new object[] { input }));
                }
                // Its size and rotation knobs: a turn sets the placed design's scale (by the knob's curve) or its turn.
                foreach (var (field, method) in new[] { ("sizeKnob", "ScaleKnobTurned"), ("rotateKnob", "RotationKnobTurned") })
                {
                    var handler = panel.GetType().GetMethod(method);
                    ((UnityEngine.UI.Extensions.UI_Knob)Get(panel, field)).OnValueChanged.AddListener(value => handler.Invoke(panel, new object[] { value }));
                }
                // Doozy's view of the AR panel: hidden until the game event ShowAR shows it, HideAR hides it.
                panel.gameObject.SetActive(false);
                foreach (var (name, show) in new[] { ("ShowAR", true), ("HideAR", false) })
                {
                    var listener = root.gameObject.AddComponent<Doozy.Engine.GameEventListener>();
                    listener.GameEvent = name;
                    listener.Event.AddListener(() => panel.gameObject.SetActive(show));
                }
            }

            // The editor's tabs (tools, workspace, challenge, presentation, AR) switch its side panel.
            var designs = Find("CyneRa.Legacy.DesignManager") is System.Type designsType ? (Component)Object.FindObjectOfType(designsType) : null;
            var tabType = Find("CyneRa.Legacy.DesignManager+TabType");
            foreach (var (field, tab) in new[] { ("toolsTabButton", "Tools"), ("workspaceTabButton", "Workspace"), ("challengeTabButton", "Challenge"),
                                                 ("presentationTabButton", "Presentation"), ("arTabButton", "AR") })
            {
                if (start == null || designs == null || !(Get(start, field) is UIButton button) || button.onClick.Count > 0) continue;
                var select = new EventDelegate((MonoBehaviour)designs, "SetVisibleTab");
                select.parameters[0].value = System.Enum.Parse(tabType, tab);
                select.parameters[1].value = true;
                button.onClick.Add(select);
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
            // The disclaimer, its toggle ("don't show again") and its OK, which goes on to the plane scan.
            var disclaimer = MakeUI("Disclaimer", popup.transform);
            TrySet(wizard, "disclaimer", disclaimer);
            TrySet(wizard, "disclaimerToggle", MakeUI("DisclaimerToggle", disclaimer.transform).AddComponent<UnityEngine.UI.Toggle>());
            MakeUI("OkButton", disclaimer.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(wizard, "OnNextButtonPressed");
            TrySet(wizard, "nextButton", EditorNotes.ThemedButton("NextButton", popup.transform, "default", "disabled"));
            // Its cancel button ends the set-up (AR off again).
            MakeUI("CancelButton", popup.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(wizard, "OnCancelButtonPressed");
            SceneReferences.Fill(wizard, 1);
            Doozy.Engine.UI.UIPopup.RegisterPopup("ARSetupPopup", popup);
        }
    }
}
