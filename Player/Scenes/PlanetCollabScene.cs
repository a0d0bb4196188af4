using System;
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The planet collaboration scene ("Maker3D_PlanetCollabScene"), which PlanetCollabModuleLoader opens additively:
    /// the planet's notifiers and blackboard, the game state machine with its state templates (Init ... Exiting), the
    /// environment builder with its states, the camera state machine and input manager, the FishNet client handler
    /// (lobby and room server addresses come from the planet summary, or the FishNet module's default: this machine),
    /// the social query handler, the design manager, the player spawn manager with the player prefab, and the
    /// in-scene UI, fog, post-processing and audio handlers. Prefabs sit under an inactive "Prefabs" object.
    /// The environment storage the builder downloads configs from is the app server's storage root (EnvironmentStorageUrl,
    /// which tests may set, e.g. to a file:// folder); the theme it names is a blank placeholder.
    /// </summary>
    public static class PlanetCollabScene
    {
        public const string Name = "Maker3D_PlanetCollabScene";

        /// <summary>
        /// Where the environment builder downloads "Config/{key}_Config.json" and "Data/{key}_Data.json" (unless set: the
        /// storage root of the app's server, at the one server address).
        /// </summary>
        public static string EnvironmentStorageUrl;
        /// <summary>The environment list the builder checks cached configs against (unless set: the app's server's).</summary>
        public static string EnvironmentListUrl;

        /// <summary>The theme the app server stand-in's planet environment names: its content is art, not here, so blank.</summary>
        public const string PlaceholderTheme = "ClassPlanet";

        /// <summary>Where the home world's portal to the planet stands (its trigger box is 20 wide, on the hub's ground): off the hero's walks to
        /// the doors (inside the ring of their entrances, 96 from the middle), between the home and the shop, in the hub's view.</summary>
        public static readonly Vector3 PortalPosition = new Vector3(130f, 0f, 40f);

        /// <summary>
        /// The home-to-planet portal the planet's module loader shows on the home world (its "_homeToPlanetPortalTemplate",
        /// kept inactive under the given holder): a portal object and, under it, the trigger box that asks to leave for the
        /// planet when the hero (whose rigidbody makes it meet triggers) walks in.
        /// </summary>
        public static GameObject Portal(Transform holder)
        {
            var portal = Make("HomeToPlanetPortal", holder);
            portal.transform.localPosition = PortalPosition;
            var trigger = Make("PortalTrigger", portal.transform);
            var box = trigger.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(20f, 20f, 20f);
            Add(trigger, "CyneRa.Maker3DStartScene.HomeWorldToPlanetPortalTrigger");
            return portal;
        }

        /// <summary>The objects a test or the Player reaches after the scene is built.</summary>
        public sealed class Parts
        {
            public EventNotifier External, UI, FishNetClient;
            public DataBlackboard Board;
            public Component GameFsm, EnvironmentFsm, FishNetHandler, DesignManager, SpawnManager, SocialHandler;
            public Camera Camera;
            public Component CameraFsm, InputManager;
            public ScriptableObject CameraInputReader;
            public Transform Prefabs;
            /// <summary>The down-scaled texture the scene camera renders into (taps are scaled to its size).</summary>
            public RenderTexture DownScale;
            public Doozy.Engine.UI.UIView LoadingView, TutorialView;
            public List<Doozy.Engine.UI.UIView> Views;
        }

        /// <summary>The last built scene's parts.</summary>
        public static Parts Last { get; private set; }

        static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        public static void Build(Scene scene)
        {
            var parts = new Parts
            {
                External = Asset<EventNotifier>("PlanetCollabEventNotifier"),
                UI = Asset<EventNotifier>("PlanetCollabUIEventNotifier"),
                FishNetClient = Asset<EventNotifier>("PlanetCollabFishNetClientEventNotifier"),
                Board = Asset<DataBlackboard>("PlanetCollabDataBlackBoard"),
            };
            Last = parts;

            parts.DownScale = new RenderTexture(1280, 720, 24) { name = "PlanetDownScaleRenderTexture" };
            var prefabs = Make("Prefabs", null, false);
            parts.Prefabs = prefabs.transform;

            // Camera, its state machine and the input manager (as the camera part of the scene holds them).
            // The scene camera renders into the down-scaled texture (which the screen shows).
            parts.Camera = Make("PlanetSceneCamera").AddComponent<Camera>();
            parts.Camera.targetTexture = parts.DownScale;
            parts.Camera.transform.position = new Vector3(0f, 10f, -10f);
            parts.Board.TryAddData("PlanetCollab_SceneCamera", parts.Camera);
            parts.Board.TryAddData("PlanetCollab_UICanvasCamera", parts.Camera);
            BuildCamera(parts);

            BuildGameFsm(parts);
            BuildEnvironment(parts);
            BuildFishNet(parts);
            BuildHandlers(parts);
            BuildUI(parts);
        }

        /// <summary>The planet's views: Doozy view name, view UI, controller (each in CyneRa.PlanetCollabScene.UI).</summary>
        static readonly (string view, string ui, string controller)[] ViewTypes =
        {
            ("LoadingView", "PlanetCollab_LoadingViewUI", "PlanetCollab_LoadingViewController"),
            ("TutorialView", "PlanetCollab_TutorialViewUI", "PlanetCollab_TutorialViewController"),
            ("PlayView", "PlanetCollab_PlayViewUI", "PlanetCollab_PlayViewUIController"),
            ("EmoteView", "PlanetCollab_EmoteViewUI", null),
            ("AddDesignGalleryView", "PlanetCollab_AddDesignGalleryViewUI", "PlanetCollab_AddDesignGalleryViewController"),
            ("DesignInspectionView", "PlanetCollab_DesignInspectionViewUI", "PlanetCollab_DesignInspectionViewUIController"),
            ("AddCommentView", "PlanetCollab_AddCommentViewUI", "PlanetCollab_AddCommentViewController"),
            ("AddReactionView", "PlanetCollab_AddReactionViewUI", "PlanetCollab_AddReactionViewController"),
            ("FeedbackView", "PlanetCollab_FeedbackViewUI", "PlanetCollab_FeedbackViewController"),
            ("ViewDesignView", "PlanetCollab_ViewDesignViewUI", "PlanetCollab_ViewDesignViewUIController"),
            ("TourModeView", "PlanetCollab_TourModeViewUI", "PlanetCollab_TourModeViewUIController"),
            ("ModifyDesignView", "PlanetCollab_ModifyDesignViewUI", "PlanetCollab_ModifyDesignViewController"),
            ("SettingsView", "PlanetCollab_SettingsViewUI", "PlanetCollab_SettingsViewUIController"),
        };

        /// <summary>The texts of the planet's popups: the message each shows (a key of its own) and its buttons' captions.</summary>
        static readonly (string popup, string child, string key)[] PopupTexts =
        {
            ("LeavePlanetPopup", "Message", "PlanetCollab_LeavePlanetPopup_Message"), ("LeavePlanetPopup", "YesButton", "ButtonYes"), ("LeavePlanetPopup", "NoButton", "ButtonNo"),
            ("DeleteDesignPopup", "Message", "PlanetCollab_DeleteDesignPopup_Message"), ("DeleteDesignPopup", "confirmDeleteButton", "PlanetCollab_DesignInspection_Delete"),
            ("DeleteDesignPopup", "CloseButton", "ButtonCancel"), ("FeedbackAddSuccessPopup", "Message", "PlanetCollab_FeedbackAddSuccessPopup_Message"),
            ("FeedbackAddSuccessPopup", "disableButton", "ButtonOk"), ("DisconnectedPopup", "Message", "PlanetCollab_DisconnectedPopup_Message"), ("DisconnectedPopup", "CloseButton", "ButtonOk"),
        };

        /// <summary>The back buttons the views hold beside their own buttons (the gallery and feedback have their own kinds).</summary>
        static readonly (string view, string type)[] BackButtons =
        {
            ("AddDesignGalleryView", "PlanetCollab_AddDesignGalleryViewBackButton"), ("FeedbackView", "PlanetCollab_FeedbackViewBackButton"),
            ("AddCommentView", "PlanetCollab_UIBackButtonBase"), ("ViewDesignView", "PlanetCollab_UIBackButtonBase"),
            ("SettingsView", "PlanetCollab_UIBackButtonBase"), ("TourModeView", "PlanetCollab_UIBackButtonBase"), ("AddReactionView", "PlanetCollab_UIBackButtonBase"),
            ("ModifyDesignView", "PlanetCollab_ModifyDesignBackButton"),
        };

        /// <summary>
        /// The planet's views (Doozy views, hidden until shown), each a view UI and its controller sharing a local
        /// notifier, with the widgets their prefabs hold; and the part of the Doozy graph the game states' events drive:
        /// each "Show{View}" event shows that view and hides the others (a hidden view's object goes inactive). Then the
        /// planet's popups, the context wheel the play state spawns on a tap of the ground, and the cooldowns of its ping.
        /// </summary>
        static void BuildUI(Parts parts)
        {
            var canvas = MakeUI("PlanetCollabCanvas");
            canvas.AddComponent<Canvas>();
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
            var templates = Make("ViewPrefabs", parts.Prefabs).transform;
            var views = new List<Doozy.Engine.UI.UIView>();
            foreach (var (name, ui, controller) in ViewTypes)
            {
                var view = View(parts, canvas.transform, templates, name, ui, controller);
                views.Add(view);
                var template = templates.Find(name + "UI");
                foreach (var (at, type) in BackButtons)
                    if (at == name)
                    {
                        // (The modify view's, which puts the design back first, is in no namespace.)
                        var back = Add(template.gameObject, Find("CyneRa.PlanetCollabScene.UI." + type) != null ? "CyneRa.PlanetCollabScene.UI." + type : type);
                        // The reaction view's way back is its exit button; its overlay of a failed fetch shows only on a failure.
                        if (name == "AddReactionView")
                        {
                            var reaction = template.GetComponent(Find("CyneRa.PlanetCollabScene.UI." + ui));
                            Set(back, "_backButton", Get(reaction, "_exitButton"));
                            ((GameObject)Get(reaction, "_failFetchingOverlay")).SetActive(false);
                        }
                        FillUI(parts, back, null);
                    }
                if (name == "EmoteView") EmoteView(template);
                // The mobile controls (the touch joystick with its auto-run button, jump, crouch, the emote button and their panel), which the
                // code uses on a phone alone and never shows: hidden on this desktop.
                if (name == "PlayView" || name == "EmoteView")
                    foreach (var mobile in new[] { "jumpButtonMobile", "crouchButtonMobile", "emoteButtonMobile", "planetTouchJoyStick", "mobileButtonPanel" })
                        template.Find(mobile)?.gameObject.SetActive(false);
                if (name == "AddDesignGalleryView") GalleryItem(parts, template);
                if (name == "FeedbackView") FeedbackItem(parts, template);
                // The settings' "more" tab writes the version, the planet's name and its code into its texts' localised formats;
                // its sliders (camera sensitivity, volumes) run from 0 to 100, as the settings store them.
                if (name == "SettingsView")
                {
                    foreach (var (text, key) in new[] { ("versionText", "PlanetCollab_Settings_Version"), ("planetNameText", "PlanetCollab_Settings_PlanetName"), ("planetCodeText", "PlanetCollab_Settings_PlanetCode") })
                        Set(Add(template.Find(text).gameObject, "CyneRa.Common.LocalizedTextExtension"), "initialKey", key);
                    foreach (var slider in template.GetComponentsInChildren<UnityEngine.UI.Slider>(true)) slider.maxValue = 100f;
                    // Its language list, in the order the settings count the languages (LanguageSelection).
                    template.Find("languageSelectorDropdown").GetComponent<TMPro.TMP_Dropdown>().AddOptions(new List<string> { "Arabic", "Chinese (Traditional)", "Chinese (Simplified)", "English (UK)", "English (US)", "Spanish", "Ukrainian" });
                    // Its selectors step through language keys (off and on; the graphics levels from the lowest), which their
                    // labels localise as they are chosen.
                    foreach (var (selector, keys) in new[] { ("playerNameSelector", "Label_OFF Label_ON"), ("playerLevelSelector", "Label_OFF Label_ON"),
                        ("graphicsSelector", "GraphicsOption_Potato GraphicsOption_Low GraphicsOption_Medium GraphicsOption_High GraphicsOption_Ultra") })
                    {
                        var chooser = template.Find(selector).GetComponent(Find("CyneRa.PlanetCollabScene.UI.PlanetCollab_SettingSelector"));
                        ((List<string>)Get(chooser, "_displayList")).AddRange(keys.Split(' ').Select(k => "PlanetCollab_SettingView_" + k));
                        Set(Add(((Component)Get(chooser, "_displayText")).gameObject, "CyneRa.Common.LocalizedTextExtension"), "_isRuntimeAssignLocalisedKey", true);
                    }
                    // Each tab's widgets sit in its content, shown only while its tab is chosen (the general tab at first, the
                    // others under their inactive overlays); the view shows the platform's control help itself; the player
                    // list's row is a prefab.
                    foreach (var (content, widgets) in new[] { ("generalTabContent", "playerNameSelector playerLevelSelector cameraSensitivitySlider graphicsSelector languageSelectorDropdown"),
                        ("audioTabContent", "masterVolumeSlider backgroundVolumeSlider sfxVolumeSlider"), ("controlsTabContent", "pcControls mobileControls"),
                        ("playerListTabContent", "playerListParent"), ("moreTabContent", "versionText planetNameText planetCodeText") })
                    {
                        foreach (var widget in widgets.Split(' ')) template.Find(widget).SetParent(template.Find(content), false);
                        template.Find(content).gameObject.SetActive(content == "generalTabContent");
                    }
                    foreach (var hidden in new[] { "generalTabInactiveOverlay", "controlsTabContent/pcControls", "controlsTabContent/mobileControls" })
                        template.Find(hidden).gameObject.SetActive(false);
                    template.Find("playerSlotPrefab").SetParent(parts.Prefabs, false);
                }
                // The inspection's five buttons each hold their caption, a label localising its language key.
                if (name == "DesignInspectionView")
                    foreach (var (button, label, key) in new[] { ("planetFeedbackButton", "planetFeedbackButtonText", "Feedback"), ("planetReactionButton", "planetReactionButtonText", "Reaction"),
                        ("planetViewButton", "planetViewButtonText", "View"), ("planetEditDesignButton", "planetEditButtonText", "Edit"), ("planetDeleteDesignButton", "planetDeleteButtonText", "Delete") })
                    {
                        template.Find(label).SetParent(template.Find(button), false);
                        Set(Add(template.Find(button + "/" + label).gameObject, "CyneRa.Common.LocalizedTextExtension"), "initialKey", "PlanetCollab_DesignInspection_" + key);
                    }
                // The tour's arrows step to the next and the previous design.
                if (name == "TourModeView")
                {
                    var tour = template.GetComponent(Find("CyneRa.PlanetCollabScene.UI." + ui));
                    foreach (var (button, method) in new[] { ("rightNavButton", "RightNavigation"), ("leftNavButton", "LeftNavigation") })
                        ((UnityEngine.UI.Button)Get(tour, button)).onClick.AddPersistentListener(tour, method);
                }
            }
            parts.LoadingView = views[0];
            parts.TutorialView = views[1];
            parts.Views = views;
            // Views that set themselves up once shown (their UI is there by then): the tutorial, and the view-design and tour
            // screens, which fill their panels with the design's title and author.
            foreach (var (view, method) in new[] { ("TutorialView", "LateInit"), ("ViewDesignView", "SetUpView"), ("TourModeView", "SetUpView") })
            {
                var shown = views.First(v => v.ViewName == view);
                var controller = shown.GetComponent(Find("CyneRa.PlanetCollabScene.UI." + ViewTypes.First(t => t.view == view).controller));
                var setUp = controller?.GetType().GetMethod(method);
                if (setUp != null) shown.ShowBehavior.OnFinished.Event.AddListener(() => setUp.Invoke(controller, null));
            }

            var graph = Make("PlanetCollabUIGraph", canvas.transform);
            foreach (var view in views)
            {
                var shown = view;
                var listener = graph.AddComponent<Doozy.Engine.GameEventListener>();
                listener.GameEvent = "Show" + shown.ViewName;
                listener.Event.AddListener(() =>
                {
                    foreach (var other in views) if (other != shown && other.gameObject.activeSelf) other.Hide();
                    shown.Show();
                });
            }

            Popups(parts);
            ContextWheel(parts, canvas);
        }

        /// <summary>
        /// A view: the Doozy view, in the scene from its start, hidden at the start and inactive while hidden, with its
        /// controller (awake from the start, listening to the planet) and the view spawner, which puts the view's own UI
        /// (a prefab: the view UI and its widgets) under it the first time it shows. The two share a local notifier and
        /// blackboard.
        /// </summary>
        static Doozy.Engine.UI.UIView View(Parts parts, Transform canvas, Transform templates, string name, string uiType, string controllerType)
        {
            const string ns = "CyneRa.PlanetCollabScene.UI.";
            var go = MakeUI(name, canvas);
            var view = go.AddComponent<Doozy.Engine.UI.UIView>();
            view.ViewCategory = "PlanetCollab";
            view.ViewName = name;
            view.DisableGameObjectWhenHidden = true;
            var atStart = typeof(Doozy.Engine.UI.UIView).GetField("BehaviorAtStart");
            atStart.SetValue(view, Enum.Parse(atStart.FieldType, "Hide"));
            var local = ScriptableObject.CreateInstance<EventNotifier>();
            var localBoard = ScriptableObject.CreateInstance<DataBlackboard>();
            if (controllerType != null) FillUI(parts, Add(go, ns + controllerType), local, localBoard);
            var template = MakeUI(name + "UI", templates);
            FillUI(parts, Add(template, ns + uiType), local, localBoard);
            var spawner = Add(go, ns + "PlanetCollab_ViewSpawner");
            TrySet(spawner, "_targetView", view);
            TrySet(spawner, "_spawnRoot", go.transform);
            TrySet(spawner, "_viewUITemplate", template);
            return view;
        }

        /// <summary>
        /// What a view's prefab holds: the planet's notifiers and blackboard where a field names them (external, UI or
        /// popup notifier, external blackboard; a local notifier and blackboard shared by the view and its
        /// controller), each UI reference and object the component serializes and has not been given (images,
        /// canvas groups, buttons, texts, its own sub-components) as a child object, and serialized lists started empty.
        /// </summary>
        static void FillUI(Parts parts, Component component, EventNotifier local, DataBlackboard localBoard = null)
        {
            if (component == null) return;
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var field in t.GetFields(flags))
                {
                    // Runtime data the inspector only shows (read-only) is not part of the prefab.
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false) || field.IsDefined(typeof(Custom.Editor.InspectorReadOnly), false)) continue;
                    var type = field.FieldType;
                    var name = field.Name;
                    if (type == typeof(EventNotifier) && field.GetValue(component) as UnityEngine.Object == null)
                        field.SetValue(component, name.StartsWith("_local") ? local ?? ScriptableObject.CreateInstance<EventNotifier>() : name.Contains("UI") || name.Contains("popup") ? parts.UI : parts.External);
                    else if (type == typeof(DataBlackboard) && field.GetValue(component) as UnityEngine.Object == null)
                        field.SetValue(component, name.StartsWith("_local") ? localBoard ?? ScriptableObject.CreateInstance<DataBlackboard>() : parts.Board);
                    else if (type == typeof(Camera)) field.SetValue(component, parts.Camera);
                    else if (type == typeof(RenderTexture)) field.SetValue(component, parts.DownScale);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (field.GetValue(component) == null) field.SetValue(component, Activator.CreateInstance(type));
                    }
                    else if (type == typeof(GameObject) && field.GetValue(component) as GameObject == null) field.SetValue(component, MakeUI(name.TrimStart('_'), component.transform));
                    else if (typeof(Component).IsAssignableFrom(type) && (!type.IsAbstract || type == typeof(TMPro.TMP_Text)) && field.GetValue(component) as UnityEngine.Object == null)
                    {
                        // A reference back to the view it sits in (a window's master view) is that view.
                        Component parent = null;
                        for (var up = component.transform.parent; up != null && parent == null; up = up.parent) parent = up.GetComponent(type);
                        if (parent != null && type != typeof(RectTransform) && type != typeof(Transform)) { field.SetValue(component, parent); continue; }
                        var child = MakeUI(name.TrimStart('_'), component.transform);
                        var value = type == typeof(RectTransform) || type == typeof(Transform) ? child.transform : child.AddComponent(type == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshProUGUI) : type);
                        field.SetValue(component, value);
                        // A counter's label starts at zero and fits its number; a button or toggle shows an image.
                        if (value is TMPro.TMP_Text counter && name.EndsWith("Count")) { counter.text = "0"; child.AddComponent<UnityEngine.UI.ContentSizeFitter>(); }
                        if (value is UnityEngine.UI.Selectable selectable) selectable.targetGraphic = child.AddComponent<UnityEngine.UI.Image>();
                        if (type.Namespace != null && (type.Namespace.StartsWith("CyneRa") || type.Namespace.StartsWith("Custom")) && value != component) FillUI(parts, value, local, localBoard);
                    }
                }
        }

        /// <summary>
        /// The emote view's two tabs (emotes, the default, and animations) with their contents, and the emote buttons: one
        /// per dialog emote, each with its normal and cooldown images.
        /// </summary>
        static void EmoteView(Transform view)
        {
            var ui = view.GetComponent(Find("CyneRa.PlanetCollabScene.UI.PlanetCollab_EmoteViewUI"));
            if (ui == null) return;
            var emotes = (Component)Get(ui, "_emoteContentUI");
            var animations = (Component)Get(ui, "_animationContentUI");
            var tabs = (System.Collections.IDictionary)Get(ui, "_tabToContentDict");
            foreach (var (tab, content) in new[] { ("EmoteTab", emotes), ("AnimationTab", animations) })
            {
                var button = MakeUI(tab, view.transform).AddComponent<UnityEngine.UI.Button>();
                MakeUI("Shield", button.transform);
                tabs[button] = content.gameObject;
                // The emote tab is the default one, in place of the fill's bare button.
                if (tab == "EmoteTab")
                {
                    UnityEngine.Object.Destroy(((Component)Get(ui, "_defaultDisplayTab")).gameObject);
                    Set(ui, "_defaultDisplayTab", button);
                }
            }
            var buttons = (System.Collections.IDictionary)Get(emotes, "_emoteButtonDict");
            for (int i = 0; i < EmoteCount; i++)
            {
                var button = MakeUI("Emote" + i, emotes.transform).AddComponent<UnityEngine.UI.Button>();
                var data = Add(button.gameObject, "CyneRa.PlanetCollabScene.UI.PlanetCollab_EmoteButtonData");
                Set(data, "emoteType", i);
                Set(data, "normalImage", MakeUI("Normal", button.transform).AddComponent<UnityEngine.UI.Image>());
                Set(data, "cooldownImage", MakeUI("Cooldown", button.transform, false).AddComponent<UnityEngine.UI.Image>());
                buttons[button] = data;
            }
        }

        /// <summary>The dialog emotes a player can show over their head (the emote buttons and the dialog bubble's faces).</summary>
        const int EmoteCount = 6;

        /// <summary>
        /// The gallery of the designs the player may place: its grid and the item prefab ("DesignScrollViewObjectFSM"), a
        /// state machine (idle, preload, load, active, error) that shows one design: its name, thumbnail and the button
        /// that places it.
        /// </summary>
        static void GalleryItem(Parts parts, Transform view)
        {
            var grid = MakeUI("DesignGrid", view.transform).AddComponent<SuperScrollView.LoopGridView>();
            MakeUI("Content", grid.transform);
            var holder = Make("GalleryItemPrefabs", parts.Prefabs).transform;
            var item = MakeUI("DesignScrollViewObjectFSM", holder);
            item.AddComponent<SuperScrollView.LoopGridViewItem>();
            var states = new List<Component>();
            foreach (var type in new[] { "Idle", "Preload", "Load", "Active", "Error" })
                states.Add(Template(holder, "CyneRa.PlanetCollabScene.UI.DesignScrollViewObjectState_" + type));
            var fsm = Add(item, "CyneRa.PlanetCollabScene.UI.DesignScrollViewObjectFSM");
            Machine(fsm, null, states, states[0], states[4]);
            // Idle, then preload (its picture asked for), load (the picture in), active.
            TrySet(fsm, "_candidateStateQueue", states.Take(4).ToList());
            var shown = MakeUI("DesignScrollViewObject", holder);
            var design = Add(shown, "CyneRa.PlanetCollabScene.UI.DesignScrollViewObject");
            FillUI(parts, design, null);
            TrySet(design, "_deviceMemorySizeTable", Get(parts.DesignManager, "_deviceMemorySizeTable"));
            TrySet(fsm, "_scrollViewObjectTemplate", shown);
            TrySet(fsm, "_scrollViewObjectRoot", item.transform);
            grid.ItemPrefabDataList.Add(new SuperScrollView.ItemPrefabConfData { mItemPrefab = item });
        }

        /// <summary>The feedback list's row prefab ("PlanetCollab_FeedbackObject"): a comment's author, text and picture.</summary>
        static void FeedbackItem(Parts parts, Transform view)
        {
            // The text shown once a design proves to have no comments, localising its key.
            var empty = view.Find("noCommentShowText").gameObject;
            Set(Add(empty, "CyneRa.Common.LocalizedTextExtension"), "initialKey", "PlanetCollab_Feedback_NoComment");
            empty.SetActive(false);
            var list = view.GetComponentInChildren<SuperScrollView.LoopListView2>(true);
            if (list == null) return;
            var row = MakeUI("PlanetCollab_FeedbackObject", Make("FeedbackRowPrefabs", parts.Prefabs).transform);
            row.AddComponent<SuperScrollView.LoopListViewItem2>();
            var fill = Add(row, "CyneRa.PlanetCollabScene.UI.PlanetCollab_FeedbackObject");
            FillUI(parts, fill, null);
            // The comment's text grows to fit it (the row is sized to the text).
            if (fill != null) ((Component)Get(fill, "feedbackTextField")).gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>();
            list.ItemPrefabDataList.Add(new SuperScrollView.ItemPrefabConfData { mItemPrefab = row });
        }

        /// <summary>
        /// The planet's popups, as Doozy's popup database holds them (each a popup and its widgets), shown by the popup
        /// spawner on the UI notifier's events: leaving the planet (its yes button calls TriggerLeavePlanet, no closes
        /// it), a message, deleting a design, a design's complexity, the lost connection, a comment added, and a newer
        /// app version needed.
        /// </summary>
        static void Popups(Parts parts)
        {
            var spawner = Add(Make("PlanetCollabPopupSpawner"), "CyneRa.Common.EventNotifiedPopups.EventNotifiedPopupSpawner");
            TrySet(spawner, "_uiEventNotifier", parts.UI);
            var holder = Make("PlanetCollabPopups", parts.Prefabs).transform;
            foreach (var type in new[] { "LeavePlanetPopup", "MessagePopup", "DeleteDesignPopup", "DesignComplexityPopup", "DisconnectedPopup", "FeedbackAddSuccessPopup", "RequireNewerAppVersionPopup" })
            {
                var prefab = MakeUI("PlanetCollab_" + type, holder);
                var popup = prefab.AddComponent<Doozy.Engine.UI.UIPopup>();
                var component = Add(prefab, "CyneRa.PlanetCollabScene.UI.PlanetCollab_" + type);
                if (type == "DesignComplexityPopup") Set(component, "_targetPopup", popup);
                FillUI(parts, component, null);
                // The complexity notice: its confirm page holds its yes and no, and each of its pages (notice, confirm, threshold) its
                // own text (the design's title) and its scores, each localising its key.
                if (type == "DesignComplexityPopup")
                {
                    foreach (var button in new[] { "_userConfirmYesBtn", "_userConfirmNoBtn" })
                        ((Component)Get(component, button)).transform.SetParent(((GameObject)Get(component, "_userConfirmPanel")).transform, false);
                    foreach (var (panel, page) in new[] { ("_notifactionPanel", "NotificationOnly"), ("_userConfirmPanel", "RequireUserConfirm"), ("_thresholdOnlyPanel", "ThresholdOnly") })
                        foreach (var (list, key) in new[] { ("_contentTexts", page), ("_scoreTexts", "Score") })
                        {
                            var text = MakeUI(list.TrimStart('_'), ((GameObject)Get(component, panel)).transform).AddComponent<TMPro.TextMeshProUGUI>();
                            Set(Add(text.gameObject, "CyneRa.Common.LocalizedTextExtension"), "initialKey", "PlanetCollab_DesignComplexity_" + key);
                            ((List<TMPro.TextMeshProUGUI>)Get(component, list)).Add(text);
                        }
                }
                // Leaving asks yes or no (yes calls TriggerLeavePlanet); the others close with their own buttons or a close button.
                if (type == "LeavePlanetPopup") MakeUI("YesButton", prefab.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(component, "TriggerLeavePlanet");
                // (The feedback's success popup closes with its own button alone, which takes the player back from the view.)
                if (type != "FeedbackAddSuccessPopup") MakeUI(type == "LeavePlanetPopup" ? "NoButton" : "CloseButton", prefab.transform).AddComponent<UnityEngine.UI.Button>();
                // The complexity popup's close is its threshold page's: the confirm page answers with its yes or no, the notice closes itself.
                if (type == "DesignComplexityPopup") prefab.transform.Find("CloseButton").SetParent(((GameObject)Get(component, "_thresholdOnlyPanel")).transform, false);
                // Its message and its buttons' captions, each localising its key.
                foreach (var (at, child, key) in PopupTexts)
                    if (at == type)
                    {
                        var text = MakeUI(child == "Message" ? child : "Text", child == "Message" ? prefab.transform : prefab.transform.Find(child)).AddComponent<TMPro.TextMeshProUGUI>();
                        Set(Add(text.gameObject, "CyneRa.Common.LocalizedTextExtension"), "initialKey", key);
                    }
                // Any of its buttons closes it.
                popup.HideOnClickAnyButton = true;
                foreach (var button in prefab.GetComponentsInChildren<UnityEngine.UI.Button>(true))
                    popup.Data.Buttons.Add(button.gameObject.AddComponent<Doozy.Engine.UI.UIButton>());
                Doozy.Engine.UI.UIPopup.RegisterPopup(prefab.name, prefab);
            }
        }

        /// <summary>
        /// The context wheel the play state spawns where a tap meets the ground (on the notifier play and the spawner
        /// share): the wheel prefab, its button prefab, and its data (build a design here, ping); the ping's cooldowns
        /// tick in the cooldown handler's table.
        /// </summary>
        static void ContextWheel(Parts parts, GameObject canvas)
        {
            var notifier = ScriptableObject.CreateInstance<EventNotifier>();
            var play = ((System.Collections.IList)Get(parts.GameFsm, "_stateTemplateDictionary")).Cast<Component>().FirstOrDefault(s => s.GetType().Name == "PlanetGameState_Play");
            TrySet(play, "_contextWheelEventNotifier", notifier);
            var spawner = Add(MakeUI("ContextWheelSpawner", canvas.transform), "CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelSpawner");
            if (spawner == null) return;
            Set(spawner, "_localEventNotifier", notifier);
            Set(spawner, "_localBlackBoard", ScriptableObject.CreateInstance<DataBlackboard>());
            Set(spawner, "trackingCanvas", canvas.GetComponent<Canvas>());
            Set(spawner, "m_RectTransform", spawner.transform);
            Set(spawner, "_trackingUICamera", parts.Camera);
            Set(spawner, "_externalEventNotifier", parts.External);
            Set(spawner, "_externalDataBlackboard", parts.Board);

            var holder = Make("ContextWheelPrefabs", parts.Prefabs).transform;
            var wheel = MakeUI("PlanetContextWheel", holder);
            var core = Add(wheel, "CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelCore");
            var root = MakeUI("Root", wheel.transform);
            Set(core, "m_RectTransform", wheel.transform);
            // The wheel fades in from nothing on showing and out again on hiding (then it is gone).
            var group = root.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            Set(core, "rootCanvasGroup", group);
            var fade = Add(root, "Custom.Tool.FadeMoveTweener");
            Set(fade, "tweenTarget", root);
            Set(fade, "tweenerType", Enum.Parse(Find("Custom.Tool.TweenerType"), "Fade"));
            Set(fade, "endFadeValue", 1f);
            Set(core, "rootFadeTweener", fade);
            Set(core, "_downScaleRenderTexture", parts.DownScale);
            var button = MakeUI("WheelButton", holder);
            var buttonBase = Add(button, "CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelButtonBase");
            Set(buttonBase, "m_button", button.AddComponent<UnityEngine.UI.Button>());
            FillUI(parts, buttonBase, null);
            // Its label is localised by the key of the action it shows (given when the wheel opens).
            Set(Add(((Component)Get(buttonBase, "textMesh")).gameObject, "CyneRa.Common.LocalizedTextExtension"), "_isRuntimeAssignLocalisedKey", true);
            Set(core, "contextWheelButtonPrefab", button);
            ((System.Collections.IDictionary)Get(spawner, "_contextWheelPrefabDictionary"))["Planet"] = wheel;

            var cooldowns = SceneBuilder.Asset("Custom.CoolDownSystem.CustomCoolDownTableScriptable", "PlanetCoolDownTable");
            var handler = Handler(parts, "PlanetCoolDownHandler", "Custom.CoolDownSystem.CustomCoolDownHandler");
            TrySet(handler, "_cooldownTable", cooldowns);
            var build = SceneBuilder.Asset("CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelBuildAction", "PlanetBuildAction", ("actionName", "ContextWheelBuild"), ("_externalEventNotifier", parts.External));
            var ping = SceneBuilder.Asset("CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelPingAction", "PlanetPingAction", ("actionName", "ContextWheelPing"), ("_externalEventNotifier", parts.External), ("_cooldownTable", cooldowns));
            var data = SceneBuilder.Asset("CyneRa.PlanetCollabScene.UI.ContextWheel.PlanetContextWheelData", "PlanetContextWheelData",
                ("type", "Planet"), ("contextWheelName", "Planet"), ("contextWheelActions", new List<ScriptableObject> { build, ping }));
            TrySet(play, "_contextWheelData", data);
        }

        static Component Handler(Parts parts, string name, string typeName, Transform parent = null)
        {
            var handler = Add(Make(name, parent), typeName);
            TrySet(handler, "_externalEventNotifier", parts.External);
            TrySet(handler, "_externalDataBlackboard", parts.Board);
            return handler;
        }

        /// <summary>A state machine's common fields: local templates (cloned at init), runtime root and state templates.</summary>
        static void Machine(Component fsm, EventNotifier external, List<Component> states, Component defaultState, Component errorState = null)
        {
            if (fsm == null) return;
            var runtime = Make("RuntimeStates", fsm.transform).transform;
            TrySet(fsm, "_runtimeStateRoot", runtime);
            TrySet(fsm, "_localDataBlackBoardTemplate", ScriptableObject.CreateInstance<DataBlackboard>());
            TrySet(fsm, "_useClonedBlackBoardTemplate", true);
            TrySet(fsm, "_localEventNotifierTemplate", ScriptableObject.CreateInstance<EventNotifier>());
            TrySet(fsm, "_externalEventNotifier", external);
            states.RemoveAll(s => s == null);
            TrySet(fsm, "_stateTemplateDictionary", states);
            TrySet(fsm, "_defaultStateTemplate", defaultState);
            TrySet(fsm, "_errorStateTemplate", errorState ?? defaultState);
        }

        static Component Template(Transform holder, string typeName)
        {
            return Add(Make(typeName.Substring(typeName.LastIndexOf('.') + 1), holder), typeName);
        }

        static void BuildCamera(Parts parts)
        {
            var holder = Make("CameraStateTemplates", parts.Prefabs).transform;
            var reader = ScriptableObject.CreateInstance<CyneRa.PlanetCollabScene.InputSystem.PlanetCameraInputReader>();
            var states = new List<Component>();
            foreach (var type in new[] { "CameraIdleState", "CameraTransitionState", "CameraOrbitFollowState", "CameraTopDownState" })
            {
                var state = Template(holder, "CyneRa.PlanetCollabScene.CameraSystem." + type);
                TrySet(state, "_mainCamera", parts.Camera);
                TrySet(state, "_inputsReader", reader);
                states.Add(state);
            }
            TrySet(states[2], "_orbitSettingProfile", ScriptableObject.CreateInstance<CyneRa.PlanetCollabScene.CameraSystem.CameraOrbitFollowStateSettingProfile>());
            TrySet(states[3], "_topDownSettingProfile", ScriptableObject.CreateInstance<CyneRa.PlanetCollabScene.CameraSystem.CameraTopDownStateSettingProfile>());

            var eventSystemPrefab = new GameObject("PlanetEventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            eventSystemPrefab.transform.SetParent(parts.Prefabs, false);
            parts.CameraInputReader = reader;
            var input = Add(Make("PlanetInputManager"), "CyneRa.PlanetCollabScene.InputSystem.PlanetInputManager");
            parts.InputManager = input;
            TrySet(input, "_eventSystemGameObject", eventSystemPrefab);

            var fsm = Add(Make("PlanetCameraFSM"), "CyneRa.PlanetCollabScene.PlanetCameraFSM");
            parts.CameraFsm = fsm;
            Machine(fsm, parts.External, states, states[0]);
            TrySet(fsm, "_mainCamera", parts.Camera);
            TrySet(fsm, "_externalDataBlackboard", parts.Board);
            TrySet(fsm, "_downScaleRenderTexture", parts.DownScale);
        }

        static void BuildGameFsm(Parts parts)
        {
            var holder = Make("GameStateTemplates", parts.Prefabs).transform;
            var states = new List<Component>();
            foreach (var type in new[] { "Init", "Play", "AddDesign", "AddComment", "AddReaction", "UserFeedback", "DesignInspect", "ViewDesign", "Setting", "DesignTour", "ModifyDesign", "Exiting" })
            {
                var state = Template(holder, "CyneRa.PlanetCollabScene.PlanetGameState_" + type);
                TrySet(state, "_externalEventNotifier", parts.External);
                if (state == null) continue;
                foreach (var board in new[] { "_externalDataBlackBoard", "_externalDataBlackboard" })
                    if (HasField(state, board)) Set(state, board, parts.Board);
                if (HasField(state, "_uiEventNotifier")) Set(state, "_uiEventNotifier", parts.UI);
                states.Add(state);
            }

            var init = states.Find(s => s.GetType().Name == "PlanetGameState_Init");
            if (init != null)
            {
                var config = SceneBuilder.Asset("CyneRa.Common.DataModels.PlanetCollabConfigScriptable", "PlanetCollabDefaultConfig");
                var settingsType = Find("CyneRa.Common.DataModels.PlanetCollabConfigSettings");
                if (config != null && settingsType != null) Set(config, "_templateSettings", Activator.CreateInstance(settingsType));
                TrySet(init, "_defaultConfigTemplate", config);
                TrySet(init, "_downScaleRenderTexture", parts.DownScale);
            }
            var play = states.Find(s => s.GetType().Name == "PlanetGameState_Play");
            if (play != null)
            {
                TrySet(play, "planetSurfaceBuildMarkObject", Make("PlanetSurfaceBuildMark", parts.Prefabs));
                TrySet(play, "_detectionLayerMask", (LayerMask)(~0));
            }
            var modify = states.Find(s => s.GetType().Name == "PlanetGameState_ModifyDesign");
            if (modify != null)
            {
                var rte = Make("PlanetRuntimeEditor", parts.Prefabs);
                rte.AddComponent<Battlehub.RTCommon.RTEBase>();
                TrySet(modify, "_planetRTEPrefab", rte);
                var handles = Make("PlanetRuntimeHandles", parts.Prefabs);
                handles.AddComponent<Battlehub.RTHandles.PositionHandle>();
                TrySet(modify, "rtHandlerPrefab", handles);
            }

            var fsm = Add(Make("PlanetCollabGameFSM"), "CyneRa.PlanetCollabScene.PlanetCollabGameFSM");
            parts.GameFsm = fsm;
            // A state that completes (a modified design saved) goes on to play; errors leave the planet.
            Machine(fsm, parts.External, states, states.Find(s => s.GetType().Name == "PlanetGameState_Play"), states.Find(s => s.GetType().Name == "PlanetGameState_Exiting"));
            TrySet(fsm, "_uiEventNotifier", parts.UI);
            // The game states share the planet blackboard itself (not a copy): Play, Setting and AddDesign read the local
            // player controller the spawn manager puts there.
            TrySet(fsm, "_localDataBlackBoardTemplate", parts.Board);
            TrySet(fsm, "_useClonedBlackBoardTemplate", false);
        }

        static bool HasField(object target, string member)
        {
            try { Get(target, member); return true; }
            catch (MissingMemberException) { return false; }
        }

        static void BuildEnvironment(Parts parts)
        {
            const string ns = "CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.";
            var holder = Make("EnvironmentStateTemplates", parts.Prefabs).transform;
            var states = new Dictionary<string, Component>();
            foreach (var type in new[] { "Init", "Load", "Shape", "Generate", "CustomGenerate", "Decorate", "Fogger", "SetWeather", "Complete" })
                states[type] = Template(holder, ns + "PlanetEnvironmentState_" + type);

            // The standard pipeline: load the theme, shape and generate the 4x4 chunks, decorate, fog, weather.
            // (The weld state has no Enter of its own, so it never completes: it is left out of the queues.)
            var standard = new List<Component> { states["Load"], states["Shape"], states["Generate"], states["Decorate"], states["Fogger"], states["SetWeather"], states["Complete"] };
            var custom = new List<Component> { states["Load"], states["CustomGenerate"], states["Decorate"], states["Fogger"], states["SetWeather"], states["Complete"] };
            standard.RemoveAll(s => s == null);
            custom.RemoveAll(s => s == null);
            TrySet(states["Init"], "_standardStateQueue", standard);
            TrySet(states["Init"], "_customStateQueue", custom);
            TrySet(states["Init"], "_editorStateQueue", standard);
            TrySet(states["Init"], "_environmentStorageUrl", EnvironmentStorageUrl ?? CyneRa.Legacy.LocalServer.Address + "planets/environments/");
            TrySet(states["Init"], "_environmentListUrl", EnvironmentListUrl ?? CyneRa.Legacy.LocalServer.Address + "planet_environments/list");
            // The placeholder theme's content (its bundle, version 1.0.0): a blank terrain material and a blank rock, which the
            // decoration scatters over the terrain as objects of their own (one point in five).
            if (Resources.Load<Material>("PlanetThemes/" + PlaceholderTheme + "/1.0.0/TerrainMaterial") == null)
                Resources.Register("PlanetThemes/" + PlaceholderTheme + "/1.0.0/TerrainMaterial", new Material(Shader.Find("Standard")) { name = "PlaceholderTerrain" });
            var rock = Make("Rock", parts.Prefabs);
            rock.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Rock" };
            rock.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Rock" };
            var decorator = Add(rock, ns + "PlanetEnvironment_Decorator");
            foreach (var (field, value) in new (string, object)[] { ("customData", new object[0]), ("massDensity", 20f), ("slopeAngleMax", 90f), ("isInstanced", false) })
                TrySet(decorator, field, value);
            Resources.Register("PlanetThemes/" + PlaceholderTheme + "/1.0.0/Prefabs/Rock", rock);

            var drawer = Add(Make("DecorationDrawer", parts.Prefabs), ns + "PlanetEnvironment_DecorationDrawer");
            TrySet(drawer, "_externalEventNotifier", parts.External);
            TrySet(states["Decorate"], "_decorationDrawerPrefab", drawer);

            var fog = Make("Fog", parts.Prefabs);
            fog.AddComponent<MeshFilter>();
            fog.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "FogMaterial" };
            TrySet(states["Fogger"], "_fogPreFab", fog);

            TrySet(states["SetWeather"], "_skyboxMaterial", new Material(Shader.Find("Skybox/Procedural")) { name = "PlanetSkybox" });
            TrySet(states["SetWeather"], "_profile", ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>());

            var fsm = Add(Make("PlanetEnvironmentFSM"), ns + "PlanetEnvironmentFSM");
            parts.EnvironmentFsm = fsm;
            var list = new List<Component>(states.Values);
            Machine(fsm, parts.External, list, states["Complete"]);
            TrySet(fsm, "_externalDataBlackboard", parts.Board);
            TrySet(fsm, "_regenerateStateQueue", new List<Component> { states["Shape"], states["Generate"], states["Complete"] });
        }

        static void BuildFishNet(Parts parts)
        {
            const string client = "CyneRa.FishNetModule.Client.";
            var holder = Make("FishNetStateTemplates", parts.Prefabs).transform;
            var rpc = ScriptableObject.CreateInstance<EventNotifier>();
            var states = new List<Component>();
            foreach (var type in new[] { "Idle", "ConnectToLobby", "ConnectToRoom", "Error", "Disconnect", "Dispose" })
            {
                var state = Template(holder, client + "FN_ClientState_" + type);
                TrySet(state, "_rpcEventNotifier", rpc);
                states.Add(state);
            }

            var network = Make("PlanetFishNetNetworkManager");
            var manager = network.AddComponent<FishNet.Managing.NetworkManager>();
            manager.SpawnablePrefabs = FishNetPrefabs(parts, rpc);
            network.AddComponent<FishNet.Transporting.Tugboat.Tugboat>();

            var go = Make("PlanetCollabFishNetHandler", null, false);
            var handler = Add(go, "CyneRa.PlanetCollabScene.PlanetCollabFishNetHandler");
            parts.FishNetHandler = handler;
            Machine(handler, parts.External, states, states[0], states[3]);
            TrySet(handler, "_networkManager", manager);
            TrySet(handler, "_rpcEventNotifier", rpc);
            TrySet(handler, "_customContentEventNotifier", parts.FishNetClient);
            TrySet(handler, "_lobbyServerInfo", FishNetScenes.Lobby);
            TrySet(handler, "_planetCollabBlackBoard", parts.Board);
            go.SetActive(true);
        }

        /// <summary>The client's network prefabs, in the order the FishNet module's servers list theirs: lobby player, room player, network object, room data.</summary>
        static FishNet.Managing.Object.PrefabObjects FishNetPrefabs(Parts parts, EventNotifier rpc)
        {
            const string common = "CyneRa.FishNetModule.Common.";
            var lobbyPlayer = Make("LobbyPlayer", parts.Prefabs).AddComponent<FishNet.Object.NetworkObject>();
            TrySet(Add(lobbyPlayer.gameObject, common + "FN_ClientRequestRPC_ServerRoomHandler"), "_rpcEventNotifier", rpc);

            var networkObject = Make("NetworkObject", parts.Prefabs).AddComponent<FishNet.Object.NetworkObject>();
            var networkTransform = networkObject.gameObject.AddComponent<FishNet.Component.Transforming.NetworkTransform>();
            var animator = networkObject.gameObject.AddComponent<Animator>();
            var clientObject = Add(networkObject.gameObject, common + "FN_ClientNetworkObject");
            TrySet(clientObject, "_localNetworkObject", networkObject);
            TrySet(clientObject, "_localNetworkTransform", networkTransform);
            TrySet(clientObject, "_externalEventNotifier", parts.FishNetClient);
            TrySet(clientObject, "_debugVisualObject", Make("DebugVisual", networkObject.transform, false));
            TrySet(Add(networkObject.gameObject, common + "FN_ClientNetworkAnimator"), "_externalAnimator", animator);

            var roomPlayer = Make("RoomPlayer", parts.Prefabs).AddComponent<FishNet.Object.NetworkObject>();
            var calls = Add(roomPlayer.gameObject, common + "FN_ClientRequestRPC_CustomCallHandler");
            TrySet(calls, "_rpcEventNotifier", rpc);
            TrySet(calls, "_externalEventnotifier", parts.FishNetClient);
            var objects = Add(roomPlayer.gameObject, common + "FN_ClientRequestRPC_NetworkObjectHandler");
            TrySet(objects, "_rpcEventNotifier", rpc);
            TrySet(objects, "_clientNetworkObjectTemplatePrefab", networkObject.gameObject);

            var list = ScriptableObject.CreateInstance<FishNet.Managing.Object.PrefabObjects>();
            list.AddObject(lobbyPlayer);
            list.AddObject(roomPlayer);
            list.AddObject(networkObject);
            var roomData = Make("RoomData", parts.Prefabs).AddComponent<FishNet.Object.NetworkObject>();
            var data = Add(roomData.gameObject, common + "FN_ClientRequestRPC_GameRoomDataHandler");
            TrySet(data, "_rpcEventNotifier", rpc);
            TrySet(data, "_externalEventnotifier", parts.FishNetClient);
            TrySet(data, "_externalDataBlackboard", parts.Board);
            list.AddObject(roomData);
            return list;
        }

        static void BuildHandlers(Parts parts)
        {
            var handlers = Make("PlanetCollabHandlers").transform;

            // Social queries: the Rails/PHP/file handlers reach the app server at the address the login put on the
            // global blackboard ("ME_ServerUrl"), which points at this machine.
            var social = Handler(parts, "PlanetCollabSocialHandler", "CyneRa.PlanetCollabScene.PlanetCollabSocialHandler", handlers);
            parts.SocialHandler = social;
            if (social != null)
            {
                // Each query handler on its own object: the query helper answers a request by SendMessage("HandleReplies")
                // to the object that asked.
                var queryHelper = Add(social.gameObject, "CyneRa.Common.SocialEvents.SocialQueryHelper");
                foreach (var (field, type) in new[] { ("_railsQueryHandler", "Rails_QueryHandler"), ("_phpQueryHandler", "PHP_QueryHandler"),
                                                     ("_textureQueryHandler", "PHP_TextureQueryHandler"), ("_fileQueryHandler", "FileQueryHandler") })
                {
                    var queryHandler = Add(Make(type, social.transform), "CyneRa.Common.SocialEvents." + type);
                    if (queryHandler != null && HasField(queryHandler, "_externalEventNotifier")) Set(queryHandler, "_externalEventNotifier", parts.External);
                    TrySet(queryHandler, "_socialQueryHelper", queryHelper);
                    TrySet(social, field, queryHandler);
                }
            }

            // Designs: the manager loads each design into a copy of the design object template.
            // Its device memory table: the tier a device's memory (SystemInfo.systemMemorySize) scores, each tier taking a device with
            // more megabytes than its value (the tiers at or below 4 GB keep designs unsimplified and load them one or two at a time).
            var memoryTable = SceneBuilder.Asset("CyneRa.PlanetCollabScene.DataCaching.MemorySizeToIntSerializableDictionaryScriptable", "DeviceMemoryTable");
            Set(memoryTable, "MemorySizeToIntSerializableDictionary", new CyneRa.Common.MemorySizeToIntSerializableDictionary
            {
                [CyneRa.Common.DeviceMemorySizeType.BelowOrEqual_1GB] = 0, [CyneRa.Common.DeviceMemorySizeType.BelowOrEqual_2GB] = 1024,
                [CyneRa.Common.DeviceMemorySizeType.BelowOrEqual_4GB] = 2048, [CyneRa.Common.DeviceMemorySizeType.BelowOrEqual_6GB] = 4096,
                [CyneRa.Common.DeviceMemorySizeType.BelowOrEqual_8GB] = 6144, [CyneRa.Common.DeviceMemorySizeType.BelowOrEqual_16GB] = 8192,
                [CyneRa.Common.DeviceMemorySizeType.Above_16GB] = 16384,
            });
            var designManager = Handler(parts, "PlanetCollabDesignManager", "CyneRa.PlanetCollabScene.PlanetCollabDesignManager", handlers);
            parts.DesignManager = designManager;
            TrySet(designManager, "_deviceMemorySizeTable", memoryTable);
            TrySet(designManager, "_designDisplayTemplate", DesignObjectTemplate(parts, memoryTable));
            Handler(parts, "PlanetCollabDesignRPCHandler", "CyneRa.PlanetCollabScene.PlanetCollabDesignRPCHandler", handlers);

            // Players: the spawn manager asks FishNet for the local player's network object and puts the character on it.
            var spawn = Handler(parts, "PlanetPlayerSpawnManager", "CyneRa.PlanetCollabScene.PlanetPlayerControlSystem.PlanetPlayerSpawnManager", handlers);
            parts.SpawnManager = spawn;
            TrySet(spawn, "_playerCharPrefab", PlayerPrefab(parts, memoryTable));
            TrySet(spawn, "m_camera", parts.Camera);
            TrySet(spawn, "_fishNetClientEventNotifier", parts.FishNetClient);

            var inScene = Handler(parts, "PlanetCollabInSceneUIHandler", "CyneRa.PlanetCollabScene.UI.PlanetCollab_InSceneUIHandler", handlers);
            if (inScene != null)
            {
                var dictionary = (System.Collections.IDictionary)Get(inScene, "_sceneUIDictionary");
                var uiType = Find("CyneRa.PlanetCollabScene.UI.PlanetCollabInSceneUIType");
                foreach (var (key, typeName) in new[] { ("PlayerNamePlate", "PlanetCollab_InScenePlayerNameUI"), ("RandomNamePlate", "PlanetCollab_InSceneRandomNameUI"), ("PlayerDialogBubble", "PlanetCollab_InSceneDialogBubbleUI") })
                {
                    var plate = Make(typeName, parts.Prefabs);
                    var ui = Add(plate, "CyneRa.PlanetCollabScene.UI." + typeName);
                    if (typeName == "PlanetCollab_InScenePlayerNameUI")
                    {
                        foreach (var part in new[] { "level", "name" })
                        {
                            var parent = Make(part == "level" ? "Level" : "Name", plate.transform);
                            TrySet(ui, "_" + part + "Parent", parent);
                            TrySet(ui, "_" + part + "Text", Make("Text", parent.transform).AddComponent<TMPro.TextMeshPro>());
                            TrySet(ui, "_" + part + "TextShadow", Make("Shadow", parent.transform).AddComponent<TMPro.TextMeshPro>());
                        }
                    }
                    FillUI(parts, ui, null);
                    // The dialog bubble's face for each emote, shown over the player's head.
                    if (typeName == "PlanetCollab_InSceneDialogBubbleUI")
                        for (int i = 0; i < EmoteCount; i++) ((System.Collections.IDictionary)Get(ui, "_emoteDict"))[i] = Make("Emote" + i, plate.transform, false);
                    dictionary[Enum.Parse(uiType, key)] = plate;
                }
                // The busy bubble over another player who has a view open (the player's shared network state).
                var busy = Make("PlanetCollab_InSceneBusyIndicatorUI", parts.Prefabs);
                FillUI(parts, Add(busy, "CyneRa.PlanetCollabScene.UI.PlanetCollab_InSceneBusyIndicatorUI"), null);
                var busyTable = SceneBuilder.Asset("CyneRa.PlanetCollabScene.UI.PlanetCollabBusyIndicatorUIDictionaryScriptable", "PlanetCollabBusyIndicatorUIDictionaryScriptable",
                    ("planetCollabBusyIndicatorUIDictionary", Activator.CreateInstance(Find("CyneRa.PlanetCollabScene.UI.PlanetCollabBusyIndicatorUIDictionary"))));
                ((System.Collections.IDictionary)Get(busyTable, "planetCollabBusyIndicatorUIDictionary"))[Enum.Parse(Find("CyneRa.PlanetCollabScene.UI.PlanetCollabBusyIndicatorUIType"), "PlayerBusyIndicatorDotBubble")] = busy;
                TrySet(inScene, "_busyIndicatorUIDictionaryScriptable", busyTable);
            }

            // Hover and selection of designs and players (Play turns select-on-click on).
            var highlight = Handler(parts, "PlanetHighlightManager", "CyneRa.PlanetCollabScene.ActionDrivenObject.PlanetHighlightManager", handlers);
            TrySet(highlight, "_raycastCamera", parts.Camera);
            TrySet(highlight, "_downScaleRenderTexture", parts.DownScale);
            foreach (var profile in new[] { "_desginProfile", "_playerProfile", "_selectedProfile", "_selectedAndHighlightedProfile" })
                TrySet(highlight, profile, ScriptableObject.CreateInstance<HighlightPlus.HighlightProfile>());

            // Pings of other players: the ping effect (a trail falling onto the spot, then a burst) and its sound.
            var ping = Handler(parts, "PlanetCollabPingHandler", "CyneRa.PlanetCollabScene.PlanetPlayerCommunication.PlanetCollabPingHandler", handlers);
            if (ping != null)
            {
                var effect = Make("PingEffect", parts.Prefabs);
                var pingEffect = Add(effect, "CyneRa.PlanetCollabScene.PlanetPlayerCommunication.PingEffect");
                TrySet(pingEffect, "_trail", Make("Trail", effect.transform).AddComponent<TrailRenderer>());
                TrySet(pingEffect, "_burstParticle", Make("Burst", effect.transform).AddComponent<ParticleSystem>());
                TrySet(pingEffect, "_height", 5f);
                TrySet(pingEffect, "_trailDuration", 0.3f);
                TrySet(pingEffect, "_burstDelay", 0.3f);
                TrySet(ping, "_pingPrefab", effect);
                var emitter = Add(ping.gameObject, "CyneRa.PlanetCollabScene.AudioSystem.PlanetCollab_AudioEventEmitter");
                var audioEvents = Find("CyneRa.PlanetCollabScene.AudioSystem.AudioEvents");
                if (audioEvents != null) TrySet(emitter, "_eventToFire", Enum.Parse(audioEvents, "Ping"));
                TrySet(emitter, "_externalEventNotifier", parts.External);
                TrySet(ping, "_audioEventEmitter", emitter);
            }
            // Particle effects the planet asks for by name (a design added, loaded, disposed; a player joining, leaving):
            // each a particle object that clears itself after two seconds.
            var particles = Handler(parts, "PlanetParticleSystemHandler", "CyneRa.PlanetCollabScene.PlanetParticleSystem.PlanetParticleSystemHandler", handlers);
            if (particles != null)
            {
                var templates = (System.Collections.IDictionary)Get(particles, "_particleTemplatesDict");
                foreach (var name in new[] { "AddDesign", "LoadDesign", "LoadDesignComplete", "DisposingDesign", "PlayerJoinPlanet", "PlayerLeavePlanet", "DesignStartCulling", "DesignStartDeCulling" })
                {
                    var effect = Make("Particle_" + name, parts.Prefabs);
                    effect.AddComponent<ParticleSystem>();
                    Add(effect, "CyneRa.PlanetCollabScene.PlanetParticleSystem.PlanetParticleUnit");
                    templates["ParticleName_" + name] = SceneBuilder.Asset("CyneRa.PlanetCollabScene.PlanetParticleSystem.PlanetParticleEffect", name,
                        ("effectPrefab", effect), ("IsAutoDestory", true), ("AutoDestoryTime", 2f));
                }
            }
            // The planet's sounds: one audio event per sound the handler plays (clips are art, not here: blank ones), each
            // played by a copy of the audio player.
            var audio = Handler(parts, "PlanetCollabAudioHandler", "CyneRa.PlanetCollabScene.AudioSystem.PlanetCollab_AudioHandler", handlers);
            if (audio != null)
            {
                var playerPrefab = Make("PlanetCollabAudioPlayer", parts.Prefabs);
                var audioPlayer = Add(playerPrefab, "CyneRa.PlanetCollabScene.AudioSystem.PlanetCollabAudioPlayer");
                TrySet(audioPlayer, "_audioSource", playerPrefab.AddComponent<AudioSource>());
                TrySet(audio, "_audioPlayerPrefab", audioPlayer);
                TrySet(audio, "_audioMixer", new UnityEngine.Audio.AudioMixer { name = "PlanetMixer" });
                var sounds = (System.Collections.IDictionary)Get(audio, "_audioEventDictionary");
                foreach (var sound in new[] { "PlayerLand", "PlayerJump", "PlayerCrouch", "PlayerUnCrouch", "AddDesign", "RemoveDesign", "PlanetEnter", "DesignSpawning",
                                              "DesignSpawned", "Ping", "ContextWheelShow", "UIClick", "UIConfirm", "UIBack", "UIShow" })
                    sounds["PlanetCollab_Audio_" + sound] = SceneBuilder.Asset("CyneRa.PlanetCollabScene.AudioSystem.PlanetCollabAudioEvent", sound,
                        ("audioClip", AudioClip.Create(sound, 8820, 1, 44100, false)), ("volumeBaseLevel", 1f), ("pitchBaseLevel", 1f));
            }
            // The game feel: a Feel player per feedback the handler plays (its effects are inert).
            var feel = Handler(parts, "PlanetCollabGameFeelHandler", "CyneRa.PlanetCollabScene.GameFeelSystem.PlanetCollabGameFeelHandler", handlers);
            if (feel != null)
            {
                var feedbacks = (System.Collections.IDictionary)Get(feel, "_feedbackCandidateDict");
                foreach (var feedback in new[] { "OnPlayerLanded", "OnPlayerJumped", "OnPlayerCrouched", "OnPlayerInGhostMode", "OnPlayerAddDesign", "OnPlayerRemoveDesign",
                                                 "OnPlayerMoveDesign", "OnPlayerRotateDesign", "OnPlayerScaleDesign" })
                    feedbacks["PlanetCollab_MMF_" + feedback] = Make(feedback, feel.transform).AddComponent<MoreMountains.Feedbacks.MMF_Player>();
            }
            var postProcess = Handler(parts, "PlanetCollabPostProcess", "CyneRa.PlanetCollabScene.PlanetCollab_PostProcessEventHandler", handlers);
            if (postProcess != null) postProcess.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            var fog = Handler(parts, "PlanetCollabFog", "CyneRa.PlanetCollabScene.Fog.PlanetCollab_FogHandler", handlers);
            if (fog != null)
            {
                TrySet(fog, "_mainCam", parts.Camera);
                TrySet(fog, "_atmosphere", fog.gameObject.AddComponent<SpaceGraphicsToolkit.SgtAtmosphere>());
                var presets = new List<ScriptableObject>();
                // The presets' values as the assets hold them, one per graphics level (0 to 4): the fog sphere and how far
                // the camera then sees.
                foreach (var (preset, far) in new[] { ("FogLowest", 100f), ("FogPerformance", 150f), ("FogBalanced", 200f), ("FogQuality", 250f), ("FogHigh", 300f) })
                    presets.Add(SceneBuilder.Asset("CyneRa.PlanetCollabScene.Fog.PlanetCollab_FogDataScriptableObject", preset,
                        ("fogColor", new Color(1f, 1f, 1f, 0.5f)), ("innerMeshRadius", 40f), ("outerMeshRadius", 60f), ("outerSoftness", 0.5f), ("cameraFarClipPlane", far)));
                TrySet(fog, "fogPresets", presets);
            }
        }

        /// <summary>The design object template: a PlanetDesignObject state machine with its states.</summary>
        static GameObject DesignObjectTemplate(Parts parts, ScriptableObject memoryTable)
        {
            const string ns = "CyneRa.PlanetCollabScene.ActionDrivenObject.";
            var template = Make("PlanetDesignObject", parts.Prefabs);
            var holder = Make("DesignStateTemplates", parts.Prefabs).transform;
            var states = new List<Component>();
            foreach (var type in new[] { "Init", "Load", "Display", "RequestAdd", "RequestRemove", "SubmitChangeToServer", "ValidateComplexity", "SnapPosition", "ConstraintSize", "NonEditable", "Error", "Dispose" })
            {
                var state = Template(holder, ns + "PlanetDesignObject_" + type);
                TrySet(state, "_externalEventNotifier", parts.External);
                TrySet(state, "_externalDataBlackboard", parts.Board);
                states.Add(state);
            }
            // What a tap on the design's (display) colliders finds in their parents: the design is selectable.
            TrySet(Add(template, ns + "PlanetDesignDetectableObjectAction"), "_externalEventNotifier", parts.External);
            var design = Add(template, ns + "PlanetDesignObject");
            Machine(design, parts.External, states, states.Find(s => s != null && s.GetType().Name.EndsWith("_Init")), states.Find(s => s != null && s.GetType().Name.EndsWith("_Error")));
            TrySet(design, "_externalDataBlackboard", parts.Board);

            // Loading builds the design through a copy of the design display machine, on the invisible layer until shown.
            var load = states.Find(s => s != null && s.GetType().Name.EndsWith("_Load"));
            TrySet(load, "_designDisplayFSMTemplate", DesignDisplayTemplate(parts, memoryTable));
            TrySet(load, "_invisibleLayer", (LayerMask)(1 << 2));
            var display = states.Find(s => s != null && s.GetType().Name.EndsWith("_Display"));
            TrySet(display, "_displayLayer", (LayerMask)1);
            TrySet(display, "_memorySizeTable", memoryTable);
            // The complexity check shows its notice through the UI notifier the popup spawner hears.
            TrySet(states.Find(s => s != null && s.GetType().Name.EndsWith("_ValidateComplexity")), "_UIEventNotifier", parts.UI);
            // The sounds of a design being placed and of its appearing.
            var audioEvents = Find("CyneRa.PlanetCollabScene.AudioSystem.AudioEvents");
            foreach (var (state, field, sound) in new[] { ("_Display", "_designSpawnedEventEmitter", "DesignSpawned"), ("_RequestAdd", "_designRequestAddAudioEvent", "DesignSpawning") })
            {
                var at = states.Find(s => s != null && s.GetType().Name.EndsWith(state));
                var emitter = at == null ? null : Add(at.gameObject, "CyneRa.PlanetCollabScene.AudioSystem.PlanetCollab_AudioEventEmitter");
                TrySet(emitter, "_eventToFire", Enum.Parse(audioEvents, sound));
                TrySet(emitter, "_externalEventNotifier", parts.External);
                TrySet(at, field, emitter);
            }
            return template;
        }

        /// <summary>
        /// The design display machine each design object copies (Player.DesignDisplayMachine): the planet's preload (which also
        /// checks the local LOD cache) and mesh combine, and the standalone LOD (the planet's LOD runtime on a mesh of its own).
        /// The outfit loader's machine (outfit): the common preload and mesh combine, and the planet's outfit LOD.
        /// </summary>
        static GameObject DesignDisplayTemplate(Parts parts, ScriptableObject memoryTable, bool outfit = false)
        {
            const string ns = "CyneRa.PlanetCollabScene.ActionDrivenObject.";
            var lodObject = Make(outfit ? "PlanetOutfitLOD" : "PlanetDesignLOD", parts.Prefabs);
            var filter = lodObject.AddComponent<MeshFilter>();
            var renderer = lodObject.AddComponent<MeshRenderer>();
            var runtime = Add(lodObject, ns + (outfit ? "PlanetOutfitDesignDisplayLODRuntime" : "PlanetDesignDisplayLOD_Runtime"));
            TrySet(runtime, "_localMeshFilter", filter);
            TrySet(runtime, "_localMeshRenderer", renderer);
            if (!outfit) TrySet(runtime, "_externalEventNotifier", parts.External);
            TrySet(runtime, "_deviceMemorySizeTable", memoryTable);
            var level = Find("CyneRa.Common.LOD_Level_Settings");
            if (runtime != null && level != null)
            {
                var levels = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(level));
                foreach (var (ratio, distance) in new[] { (0.3f, 20f), (0.1f, 60f), (0.02f, 150f) })
                {
                    var entry = Activator.CreateInstance(level);
                    Set(entry, "triggerScreenRatio", ratio);
                    Set(entry, "triggerDistance", distance);
                    levels.Add(entry);
                }
                Set(runtime, "_lodLevelSettings", levels);
            }
            if (outfit) return DesignDisplayMachine.Template(parts.Prefabs, parts.Camera, lodObject, memoryTable, lodType: ns + "PlanetOutfitDesignDisplayMantis_LOD");
            return DesignDisplayMachine.Template(parts.Prefabs, parts.Camera, lodObject, memoryTable,
                ns + "PlanetDesignDisplayState_Preload", ns + "PlanetDesignDisplayState_EasyMeshCombiner", ns + "PlanetDesignDisplayState_MantisLod");
        }

        /// <summary>The player character: ECM2 character with the planet controller, input, animation and outfit loader.</summary>
        static GameObject PlayerPrefab(Parts parts, ScriptableObject memoryTable)
        {
            const string ns = "CyneRa.PlanetCollabScene.PlanetPlayerControlSystem.";
            var player = Make("PlanetPlayer", parts.Prefabs);
            player.AddComponent<Rigidbody>();
            player.AddComponent<CapsuleCollider>();
            // It stands on the terrain's chunks (the 3DScene layer).
            player.AddComponent<ECM2.CharacterMovement>().collisionLayers = LayerMask.GetMask("3DScene");
            var model = Make("Model", player.transform);
            var animator = model.AddComponent<Animator>();
            // The avatar's body mesh (art not here), on a child of the model beside its part bones: a blank one of the avatar's
            // size, the scale designs are measured against, with its material (the outfit's costume goes on it).
            var renderer = Make("Body", model.transform).AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = "AvatarBody", vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 2f, 0.5f) } };
            renderer.sharedMesh.RecalculateBounds();
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "AvatarBody" };
            var controller = Add(player, ns + "PlanetPlayerController");
            TrySet(controller, "_localDataBlackBoard", ScriptableObject.CreateInstance<DataBlackboard>());
            TrySet(controller, "_externalEventNotifier", parts.External);
            TrySet(controller, "_externalDataBlackboard", parts.Board);
            TrySet(controller, "_playerRenderer", renderer);
            // The input on a child object of its own (a remote player's copy loses that object).
            TrySet(Add(Make("Input", player.transform), ns + "PlanetPlayerInput"), "_playerController", controller);
            var animation = Add(model, ns + "PlanetAnimationController");
            TrySet(animation, "_externalEventNotifier", parts.External);
            TrySet(animation, "_playerController", controller);
            TrySet(animation, "_localAnimator", animator);
            var remote = Add(player, ns + "PlanetRemotePlayer");
            TrySet(remote, "_externalEventNotifier", parts.External);
            TrySet(remote, "_externalDataBlackboard", parts.Board);
            OutfitLoader(parts, memoryTable, player.transform, model.transform, renderer);
            return player;
        }

        /// <summary>
        /// The player's outfit loader (on a child of its own, which it hides once the outfit is on): idle, preload (the
        /// outfit design from the gateway, a design display machine on each part bone of the avatar), load (each part:
        /// a user design through that machine, the planet's outfit LOD), dispose, error.
        /// </summary>
        static void OutfitLoader(Parts parts, ScriptableObject memoryTable, Transform player, Transform avatarRoot, SkinnedMeshRenderer renderer)
        {
            const string ns = "CyneRa.Common.OutfitLoader.";
            var holder = Make("OutfitStateTemplates", parts.Prefabs).transform;
            var states = new Dictionary<string, Component>();
            foreach (var type in new[] { "Idle", "Preload", "Load", "Dispose", "Error" })
                states[type] = Template(holder, ns + "OutfitLoaderState_" + type);
            TrySet(states["Load"], "_assetBundleLoaderEventNotifier", ScriptableObject.CreateInstance<EventNotifier>());
            TrySet(states["Load"], "_externalEventNotifier", parts.External);
            TrySet(states["Load"], "_regularCostumeMat", new Material(Shader.Find("Standard")) { name = "RegularCostume" });
            TrySet(states["Load"], "_customCostumeMat", new Material(Shader.Find("Standard")) { name = "CustomCostume" });

            // The avatar's part bones, named as the part keys name them.
            var bones = new[] { (DataModel.MeshType.HeroHair, "Hair"), (DataModel.MeshType.HeroHead, "Head"), (DataModel.MeshType.HeroBack, "Back"),
                                (DataModel.MeshType.HeroRightHand, "RightHand"), (DataModel.MeshType.HeroLeftHand, "LeftHand") };
            var names = new List<string>();
            var partTypes = Find("CyneRa.Common.MeshTypeToStringSerializableDictionary");
            var dictionary = partTypes == null ? null : (System.Collections.IDictionary)Activator.CreateInstance(partTypes);
            foreach (var (type, bone) in bones)
            {
                Make(bone, avatarRoot);
                names.Add(bone);
                if (dictionary != null) dictionary[type] = bone;
            }

            var fsm = Add(Make("OutfitLoader", player), "CyneRa.PlanetCollabScene.PlanetCollabOutfitLoaderFSM");
            Machine(fsm, parts.External, new List<Component> { states["Idle"], states["Preload"], states["Load"], states["Dispose"], states["Error"] }, states["Idle"], states["Error"]);
            TrySet(fsm, "_candidateStateQueue", new List<Component> { states["Idle"], states["Preload"], states["Load"] });
            TrySet(fsm, "_avatarRoot", avatarRoot);
            TrySet(fsm, "_baseSkinnedMeshRenderer", renderer);
            TrySet(fsm, "_designDisplayFSMTemplate", DesignDisplayTemplate(parts, memoryTable, true));
            TrySet(fsm, "_outfitPartKeysTemplate", SceneBuilder.Asset("CyneRa.Common.OutfitPartKeys_Scriptable", "OutfitPartKeys", ("partTransfromNames", names)));
            TrySet(fsm, "_meshTypeToStringDict", dictionary);
            TrySet(fsm, "_externalDataBlackboard", parts.Board);
        }
    }
}
