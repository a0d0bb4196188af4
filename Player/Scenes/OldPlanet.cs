using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The old planet of the legacy editor scene (PlanetManager, PlanetGenerator): the planet root (shown while a planet
    /// design is open) with the planets' parent, its camera and the hero walking on it, the planet game (PlanetMaker), the
    /// generator with its planet prefab, default planet and generation data and the planet settings (one kind of ground, of
    /// sea and of population, and the star backdrop's options); and the challenge browser's button that makes a planet.
    /// </summary>
    public static class OldPlanet
    {
        public static void Build(Transform root, Transform held)
        {
            var managerType = Find("CyneRa.Legacy.OldPlanet.PlanetManager");
            if (managerType == null || UnityEngine.Object.FindObjectOfType(managerType) != null) return;

            var manager = Make("PlanetManager", root).AddComponent(managerType);
            var planetRoot = Make("PlanetRoot", manager.transform, false);
            TrySet(manager, "planetRoot", planetRoot);
            var planets = Make("Planets", planetRoot.transform).transform;
            TrySet(manager, "planetParent", planets);
            TrySet(manager, "camFocus", Make("CamFocus", planetRoot.transform).transform);
            // The ground the code casts its rays against (the planets' layer: the generator's, the mission control's).
            TrySet(manager, "groundMask", (LayerMask)(1 << GroundLayer));

            // The hero on the planet: its body, the animator and the rigid body its movement drives, kept on the planet by gravity.
            var hero = Make("PlanetHero", planetRoot.transform);
            // The planet's camera follows the hero from above and behind, looking down at it.
            var camera = Make("PlanetCamera", hero.transform).AddComponent<Camera>();
            camera.transform.localPosition = new Vector3(0f, 15f, -10f);
            camera.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, -15f, 10f), Vector3.up);
            TrySet(manager, "cam", camera);
            var movement = Walker(hero);
            var heroPart = Add(hero, "CyneRa.Legacy.Hero");
            TrySet(manager, "avatar", heroPart);
            TrySet(movement, "cam", camera);
            // It walks around the planets' parent (the characters take it on waking).
            TrySet(movement, "planetTransform", planets);
            TrySet(manager, "avatarMovement", movement);

            // The planet game the game maker plays while a planet is made.
            var maker = Add(Make("PlanetMaker", manager.transform), "CyneRa.Legacy.PlanetMaker");
            TrySet(maker, "name", "PlanetMaker");
            // Its avatar is the planet's hero.
            TrySet(maker, "avatar", hero);
            TrySet(manager, "planetMaker", maker);
            // The commands its items' scripts name: a design display's design, a character's words and animation.
            var commands = (System.Collections.IDictionary)Activator.CreateInstance(Find("CyneRa.Legacy.CommandDictionary"));
            foreach (var (command, type) in new[] { ("Display Design", "CommandDisplayDesign"), ("Say On Press", "CommandSayOnPress"), ("Play Animation", "CommandPlayAnimation") })
                commands[command] = ScriptableObject.CreateInstance(Find("CyneRa.Legacy.MiniGameKit." + type));
            TrySet(maker, "commandDictionary", commands);
            // The planet's name field: an edit saves the planet under its new name.
            var nameInput = MakeUI("PlanetNameInput", planetRoot.transform).AddComponent<TMPro.TMP_InputField>();
            var rename = maker.GetType().GetMethod("UpdatePlanetName");
            nameInput.onEndEdit.AddListener(_ => rename.Invoke(maker, new object[] { nameInput }));
            TrySet(manager, "planetNameInput", nameInput);

            var generator = Add(Make("PlanetGenerator", manager.transform), "CyneRa.Legacy.OldPlanet.PlanetGenerator");
            generator.gameObject.layer = GroundLayer;
            TrySet(generator, "planetParent", planets);
            var prefab = Make("Planet", Make("PlanetPrefab", held, false).transform);
            // The planet prefab pulls what walks on it (its gravity attractor) and finds saved planets' assets in the settings.
            var planet = Add(prefab, "CyneRa.Legacy.OldPlanet.Planet");
            TrySet(planet, "gravityAttractor", Add(prefab, "CyneRa.Legacy.OldPlanet.GravityAttractor"));
            var settings = Settings();
            TrySet(planet, "settings", settings);
            TrySet(generator, "planetPrefab", prefab);
            TrySet(generator, "defaultPlanetData", ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.PlanetData")));
            TrySet(generator, "defaultGenerationData", ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.GenerationData")));
            TrySet(generator, "settings", settings);
            TrySet(generator, "backdropCamera", Make("BackdropCamera", planetRoot.transform).AddComponent<Camera>());
            TrySet(generator, "starBackdrop", Make("StarBackdrop", planetRoot.transform).AddComponent<SpaceGraphicsToolkit.SgtBackdrop>());
            TrySet(generator, "viewer", hero);

            PlayKit(manager, planetRoot.transform, held);

            // Every other reference gets a plain object of its own (the planet game's avatar has no maze avatar; the mission
            // control is the one placed on the planet; its item buttons' parent, which the planet game never reads, stays unset).
            SceneReferences.Fill(manager, 1, "currentMissionControl");
            SceneReferences.Fill(maker, 1, "mazeAvatar", "itemButtonParent");
            // Its jump button holds its icon and count; its title card the game's name and author.
            foreach (var (panel, parts) in new[] { ("jumpButton", new[] { "jumpIconTexture", "jumpCountLabel" }), ("titlePanel", new[] { "titleNameLabel", "titleAuthorLabel" }) })
                foreach (var part in parts) maker.transform.Find(part).SetParent(((GameObject)Get(maker, panel)).transform, false);
            foreach (var component in new[] { generator, movement, (Component)Get(movement, "gravityBody") })
                SceneReferences.Fill(component, 1);
            SceneReferences.Fill(heroPart, 1, "avatarMovement");

            // The characters' talk buttons face the planet's camera (each character takes it on waking while the planet is there).
            var characterType = Find("CyneRa.Legacy.MECharacter");
            var faceType = Find("CyneRa.Legacy.OldPlanet.FaceCamera");
            if (characterType != null && faceType != null)
                foreach (Component character in UnityEngine.Object.FindObjectsOfType(characterType, true))
                    if (Get(character, "talkButtonParent") is Transform talk && talk.GetComponent(faceType) == null) talk.gameObject.AddComponent(faceType);

            // The challenge browser's button that makes a new planet, on its list's panel beside its create button (the press hides that panel: ChallengeBrowser.CreateChallengeButtonPressed).
            var browserType = Find("CyneRa.Legacy.ChallengeBrowser");
            var browser = browserType != null ? (Component)UnityEngine.Object.FindObjectOfType(browserType) : null;
            if (browser != null)
            {
                var button = MakeUI("CreatePlanetButton", ((GameObject)Get(browser, "browserPanel")).transform);
                button.AddComponent<BoxCollider>();
                var create = new EventDelegate((MonoBehaviour)browser, "CreateChallengeButtonPressed");
                create.parameters[0].value = true;
                button.AddComponent<UIButton>().onClick.Add(create);
            }
        }

        /// <summary>The planets' ground layer (a user layer no code names).</summary>
        const int GroundLayer = 27;

        /// <summary>
        /// The planet's edit button (the play kit), the add-item popup it opens at a pointed ground point (a character, a
        /// design, a mission control), the player's rocket and the mission control placed on the planet: its landing pad, the
        /// starmap with its rings, its button that shows near the hero and the selected planet's panel (go, back).
        /// </summary>
        /// <summary>A body that walks a planet: a hero body with its animator and the rigid body its movement drives, kept on the planet by gravity.</summary>
        static Component Walker(GameObject go)
        {
            var anim = go.AddComponent<Animator>();
            var body = go.AddComponent<Rigidbody>();
            HomeHub.HeroBody(go.transform);
            var gravity = Add(go, "CyneRa.Legacy.OldPlanet.GravityBody");
            TrySet(gravity, "body", body);
            var movement = Add(go, "CyneRa.Legacy.OldPlanet.PlanetMovement");
            TrySet(movement, "gravityBody", gravity);
            TrySet(movement, "anim", anim);
            TrySet(movement, "body", body);
            TrySet(movement, "groundMask", (LayerMask)(1 << GroundLayer));
            return movement;
        }

        static void PlayKit(Component manager, Transform planetRoot, Transform held)
        {
            var editRoot = MakeUI("EditButtonRoot", planetRoot);
            TrySet(manager, "editButtonRoot", editRoot.transform);
            var edit = Add(MakeUI("PlanetEditButton", editRoot.transform), "CyneRa.Legacy.OldPlanet.PlanetEditButton");
            TrySet(edit, "backgroundColours", new[] { Color.green, Color.white });
            TrySet(edit, "stripeColours", new[] { Color.white, Color.green });
            var icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            TrySet(edit, "iconImages", new[] { icon, icon });
            SceneReferences.Fill(edit, 1);
            edit.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(manager, "PlayKitButtonPressed");
            TrySet(manager, "planetEditButton", edit);

            // The add-item popup: its background and submenu grow, one tail points at the ground point.
            var addItem = Add(MakeUI("UIAddItem", planetRoot, false), "CyneRa.Legacy.OldPlanet.UIAddItem");
            var rect = addItem.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(300f, 200f);
            TrySet(addItem, "widget", rect);
            foreach (var (field, height) in new[] { ("backgroundHeight", 200f), ("tailHeight", 40f), ("sizeUpDuration", 0.2f), ("sizeDownDuration", 0.2f), ("yOffset", 120f) })
                TrySet(addItem, field, height);
            Component Resizer(string name, Transform parent)
            {
                var resizer = Add(MakeUI(name, parent), "CyneRa.Legacy.OldPlanet.RectTransformResize");
                TrySet(resizer, "rectTransform", resizer.GetComponent<RectTransform>());
                return resizer;
            }
            foreach (var tail in new[] { "topTail", "bottomTail", "backgroundResizer" }) TrySet(addItem, tail, Resizer(tail, addItem.transform));
            var subMenu = Resizer("SubMenu", addItem.transform);
            TrySet(addItem, "subMenuResizer", subMenu);
            var select = addItem.GetType().GetMethod("SelectItem");
            foreach (var (item, parent) in new[] { ("Character", addItem.transform), ("Build", addItem.transform), ("MissionControl", addItem.transform),
                                                    ("NewDesign", subMenu.transform), ("ChooseDesign", subMenu.transform) })
                MakeUI(item + "Button", parent).AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => select.Invoke(addItem, new object[] { item }));
            TrySet(manager, "uiAddItem", addItem);

            // The selected item's panel: its header's icon for each kind of item placed (a title, two circle colours) and the
            // state buttons (a title, a description, a colour bar) it lists under their parent.
            var playPanel = Add(MakeUI("PlayPanel", planetRoot), "CyneRa.Legacy.OldPlanet.PlayPanel");
            var iconType = playPanel.GetType().GetNestedType("SelectedIconType");
            var icons = new System.Collections.Generic.List<object>();
            foreach (var (kind, title) in new[] { (DataModel.ItemType.Character, "Character"), (DataModel.ItemType.DesignDisplay, "Design"), (DataModel.ItemType.MissionControl, "Mission Control") })
            {
                var entry = Activator.CreateInstance(iconType);
                Set(entry, "itemType", kind);
                Set(entry, "title", title);
                Set(entry, "circleColours", new[] { Color.white, Color.green });
                Set(entry, "iconImage", icon);
                icons.Add(entry);
            }
            TrySet(playPanel, "selectedIconTypes", icons);
            TrySet(playPanel, "stateParent", MakeUI("States", playPanel.transform).AddComponent<UnityEngine.UI.GridLayoutGroup>());
            var state = Add(MakeUI("StateButton", MakeUI("StatePrefab", held, false).transform), "CyneRa.Legacy.OldPlanet.StateButton");
            state.gameObject.AddComponent<UnityEngine.UI.Button>();
            TrySet(state, "titleText", MakeUI("Title", state.transform).AddComponent<TMPro.TextMeshProUGUI>());
            TrySet(state, "descriptionText", MakeUI("Description", state.transform).AddComponent<TMPro.TextMeshProUGUI>());
            TrySet(state, "titleBar", MakeUI("TitleBar", state.transform).AddComponent<UnityEngine.UI.Image>());
            TrySet(playPanel, "statePrefab", state.gameObject);
            // The colours the add-action and choice lists cycle through.
            var schemeType = playPanel.GetType().GetNestedType("ActionColourScheme");
            var schemes = Array.CreateInstance(schemeType, 3);
            for (int i = 0; i < 3; i++)
                schemes.SetValue(Set(Set(Set(Activator.CreateInstance(schemeType), "bgColour", Color.HSVToRGB(i / 3f, 0.5f, 1f)), "linesColour", Color.white), "textColour", Color.black), i);
            TrySet(playPanel, "actionColourSchemes", schemes);
            // A selected state's two groups of actions (run as it starts, checked to leave it): each one's add button opens the
            // list of actions of its kind, whose rows (an action's title on its coloured button) add the one pressed.
            var action = Add(MakeUI("PlayAction", MakeUI("ActionPrefab", held, false).transform), "CyneRa.Legacy.OldPlanet.PlayActionDisplay");
            TrySet(action, "titleText", MakeUI("Title", action.transform).AddComponent<TMPro.TextMeshProUGUI>());
            TrySet(action, "backgroundImage", action.gameObject.AddComponent<UnityEngine.UI.Image>());
            TrySet(action, "linesImage", MakeUI("Lines", action.transform).AddComponent<UnityEngine.UI.Image>());
            var actionButton = action.gameObject.AddComponent<UnityEngine.UI.Button>();
            actionButton.onClick.AddPersistentListener(action, "ActionClicked");
            TrySet(action, "actionButton", actionButton);
            foreach (var side in new[] { "dropdownL", "dropdownR" }) TrySet(action, side, MakeUI(side, action.transform, false).AddComponent<TMPro.TMP_Dropdown>());
            TrySet(playPanel, "actionPrefab", action.gameObject);
            var selectedPanel = MakeUI("SelectedStatePanel", playPanel.transform);
            TrySet(playPanel, "selectedPanelRectTransform", selectedPanel.GetComponent<RectTransform>());
            var script = Find("CyneRa.Legacy.MiniGameKit.Script");
            foreach (var (field, eventType) in new[] { ("onStateStartActionGroup", "OnStateStart"), ("checkStateTransitionActionGroup", "CheckStateTransition") })
            {
                var group = Add(MakeUI(field, selectedPanel.transform), "CyneRa.Legacy.OldPlanet.PlayActionGroup");
                TrySet(group, "playPanel", playPanel);
                TrySet(group, "eventType", script.GetField(eventType).GetValue(null));
                TrySet(group, "actionParent", MakeUI("Actions", group.transform).AddComponent<UnityEngine.UI.VerticalLayoutGroup>());
                TrySet(group, "groupBackgroundImage", group.gameObject.AddComponent<UnityEngine.UI.Image>());
                TrySet(group, "titleText", MakeUI("Title", group.transform).AddComponent<TMPro.TextMeshProUGUI>());
                MakeUI("AddButton", group.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(group, "AddNewAction");
                TrySet(playPanel, field, group);
            }
            // A character's set-animation button lists the animations (a choice each, which sets it) in the choice panel; the animation
            // set shows with its name and a clear button (no animation).
            var characterRoot = MakeUI("CharacterItemRoot", playPanel.transform, false);
            TrySet(playPanel, "characterItemRoot", characterRoot);
            MakeUI("SetAnimationButton", characterRoot.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(playPanel, "AddAnimationClicked");
            var setAnimation = MakeUI("SetAnimation", characterRoot.transform, false);
            TrySet(playPanel, "setAnimationObject", setAnimation);
            TrySet(playPanel, "setAnimationText", MakeUI("Name", setAnimation.transform).AddComponent<TMPro.TextMeshProUGUI>());
            MakeUI("ClearButton", setAnimation.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(playPanel, "ClearAnimation");
            var choice = MakeUI("Choice", MakeUI("ChoicePrefab", held, false).transform);
            choice.AddComponent<UnityEngine.UI.Image>();
            choice.AddComponent<UnityEngine.UI.Button>();
            MakeUI("Label", choice.transform).AddComponent<TMPro.TextMeshProUGUI>();
            TrySet(playPanel, "choiceItemPrefab", choice);
            SceneReferences.Fill(playPanel, 1);
            TrySet(manager, "playPanel", playPanel);
            // The selected item's buttons: back to the planet, and delete (the item taken off the planet).
            var selectedButtons = MakeUI("SelectedItemButtons", planetRoot, false);
            MakeUI("BackButton", selectedButtons.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(manager, "DeselectItemObject");
            MakeUI("DeleteButton", selectedButtons.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(manager, "DeleteSelectedItemObject");
            TrySet(manager, "selectedItemButtonRoot", selectedButtons);

            // The design browser its choose-design opens (the design manager loads it from the resources): a search field, a
            // close button and the scroll panel, whose list (its wrap content) has eight rows, each a design's title and picture.
            var browser = MakeUI("DesignBrowser", Make("DesignBrowserPrefab", held, false).transform);
            var scrollPanel = MakeUI("scrollPanel", browser.transform);
            scrollPanel.AddComponent<UIPanel>();
            var list = MakeUI("List", scrollPanel.transform);
            var wrap = list.AddComponent<UIWrapContent>();
            for (int i = 0; i < 8; i++)
            {
                var row = Add(Button("Design" + i, list.transform, null, null), "CyneRa.Legacy.DesignScrollItemDisplay");
                TrySet(row, "titleLabel", MakeUI("Title", row.transform).AddComponent<UILabel>());
                TrySet(row, "snapshotTexture", MakeUI("Snapshot", row.transform).AddComponent<UITexture>());
                TrySet(row, "loadingIndicator", MakeUI("Loading", row.transform, false));
            }
            var designs = Add(list, "CyneRa.Legacy.InfiniteScrollDesigns");
            TrySet(designs, "wrapContent", wrap);
            TrySet(designs, "scrollView", scrollPanel.AddComponent<UIScrollView>());
            TrySet(designs, "searchInput", MakeInput("SearchInput", browser.transform, designs, null, "SearchSubmit"));
            TrySet(designs, "searchClearButton", Button("SearchClearButton", browser.transform, null, null).GetComponent<UIButton>());
            TrySet(designs, "root", browser);
            foreach (var field in new[] { "loadingIndicator", "noResultsObject", "offlineIndicator" }) TrySet(designs, field, MakeUI(field, browser.transform, false));
            Button("CloseButton", browser.transform, designs, "Close");
            Resources.Register("Prefabs/DesignBrowser", browser);

            // The player's rocket, which lands on the mission control and flies between planets.
            var rocket = Add(Make("PlayerRocket", planetRoot), "CyneRa.Legacy.Rocketship");
            TrySet(rocket, "launchParticle", Make("LaunchParticle", rocket.transform).AddComponent<ParticleSystem>());
            TrySet(rocket, "warpParticle", Make("WarpParticle", rocket.transform).AddComponent<ParticleSystem>());
            TrySet(rocket, "launchVelocityCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            TrySet(rocket, "design", Make("Design", rocket.transform).AddComponent(Find("CyneRa.Legacy.DesignDisplay")));
            TrySet(manager, "playerRocket", rocket);

            // The mission control: its rocket pad, its world canvas with the starmap button (facing the planet's camera) and the
            // starmap (named as the code looks for it), whose rings hold the planets and whose canvas shows the selected one.
            var prefab = Make("MissionControl", Make("MissionControlPrefab", held, false).transform);
            prefab.layer = GroundLayer;
            var missionControl = Add(prefab, "CyneRa.Legacy.OldPlanet.MissionControl");
            // The rocket's pad faces down into the ground (the rocket launches along its back and comes down along it); the hero
            // steps out 10 units along its -up, beside the starmap.
            var pad = Make("RocketLandingPoint", prefab.transform);
            pad.transform.localPosition = new Vector3(4f, 0f, 0f);
            pad.transform.localRotation = Quaternion.LookRotation(Vector3.down, Vector3.right);
            TrySet(missionControl, "rocketLandingPoint", pad.transform);
            var canvas = Make("WorldCanvas", prefab.transform).AddComponent<Canvas>();
            TrySet(missionControl, "worldCanvas", canvas);
            var buttonParent = MakeUI("StarmapButtonParent", canvas.transform, false);
            Add(buttonParent, "CyneRa.Legacy.OldPlanet.FaceCamera");
            TrySet(missionControl, "starmapButtonParent", buttonParent.transform);
            var starmap = Add(Make("Starmap", prefab.transform), "CyneRa.Legacy.OldPlanet.Starmap");
            starmap.gameObject.layer = GroundLayer;
            starmap.transform.localPosition = new Vector3(0f, 2f, 0f);
            TrySet(missionControl, "starmap", starmap);
            TrySet(missionControl, "starmapTransform", starmap.transform);
            MakeUI("StarmapButton", buttonParent.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(starmap, "Focus");
            TrySet(starmap, "mapCenter", Make("MapCenter", starmap.transform).transform);
            TrySet(starmap, "activeParticle", Make("ActiveParticle", starmap.transform, false).AddComponent<ParticleSystem>());
            TrySet(starmap, "planetScale", 0.1f);
            foreach (var (ring, radius) in new[] { ("innerRing", 3f), ("outerRing", 5f), ("youAreHereRing", 0.5f) })
            {
                var disc = Make(ring, starmap.transform).AddComponent<Shapes.Disc>();
                disc.Radius = radius;
                disc.enabled = false;
                TrySet(starmap, ring, disc);
            }
            var planetCanvas = Make("SelectedPlanetCanvas", starmap.transform).AddComponent<Canvas>();
            TrySet(starmap, "selectedPlanetCanvas", planetCanvas);
            var back = MakeUI("BackButton", planetCanvas.transform);
            back.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(starmap, "BackFromStarmap");
            var selected = MakeUI("SelectedPlanet", planetCanvas.transform, false);
            TrySet(starmap, "selectedPlanetUI", selected);
            TrySet(starmap, "selectedPlanetTitleText", MakeUI("Title", selected.transform).AddComponent<TMPro.TextMeshProUGUI>());
            MakeUI("GoButton", selected.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(starmap, "GoToPlanet");
            MakeUI("BackButton", selected.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(starmap, "DeselectPlanet");
            var selectedParent = Make("SelectedPlanetParent", starmap.transform);
            selectedParent.transform.localPosition = new Vector3(0f, 1f, 0f);
            TrySet(starmap, "selectedPlanetParent", selectedParent.transform);
            TrySet(manager, "missionControlPrefab", prefab);

            // A character to place: a hero body with its animator, its talk button (facing the camera) on its button canvas,
            // walking the planet as the hero does, on its own.
            var character = Make("Character", Make("CharacterPrefab", held, false).transform);
            var walk = Walker(character);
            // A placed item, which a click in the play kit selects (its panel, with its states and actions).
            character.tag = "PlanetItem";
            character.layer = GroundLayer;
            character.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            var meCharacter = Add(character, "CyneRa.Legacy.MECharacter");
            var buttonCanvas = Make("ButtonCanvas", character.transform).AddComponent<Canvas>();
            TrySet(meCharacter, "buttonCanvas", buttonCanvas);
            var talk = MakeUI("TalkButtonParent", buttonCanvas.transform, false);
            Add(talk, "CyneRa.Legacy.OldPlanet.FaceCamera");
            TrySet(meCharacter, "talkButtonParent", talk.transform);
            TrySet(meCharacter, "talkButton", MakeUI("TalkButton", talk.transform).AddComponent<UnityEngine.UI.Button>());
            SceneReferences.Fill(meCharacter, 0);
            TrySet(walk, "isNPC", true);
            SceneReferences.Fill(walk, 0);
            TrySet(manager, "characterPrefab", character);
        }

        /// <summary>The planet settings: one kind of ground (seven layers from sea blue to snow), of sea, of population (trees), and the stars.</summary>
        static ScriptableObject Settings()
        {
            var layer = ScriptableObject.CreateInstance(Find("LayerData"));
            layer.name = "Rocky";
            var layers = (Array)Get(layer, "layers");
            var layerType = layers.GetType().GetElementType();
            for (int i = 0; i < layers.Length; i++)
            {
                var entry = Activator.CreateInstance(layerType);
                Set(entry, "layer", i);
                Set(entry, "colour", Color.Lerp(new Color(0.2f, 0.4f, 0.8f), Color.white, i / 7f));
                layers.SetValue(entry, i);
            }
            var ocean = ScriptableObject.CreateInstance(Find("OceanData"));
            ocean.name = "Sea";
            Set(ocean, "material", new Material(Shader.Find("Ocean")));
            var population = ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.PopulateData"));
            population.name = "Trees";
            Set(population, "prefabs", new[] { new GameObject("Tree") });
            Set(population, "count", 6);
            var settings = ScriptableObject.CreateInstance(Find("CyneRa.Legacy.OldPlanet.GlobalPlanetSettings"));
            foreach (var (field, value) in new (string, ScriptableObject)[] { ("layerDatas", layer), ("oceanDatas", ocean), ("populationOptions", population) })
            {
                var array = Array.CreateInstance(value.GetType(), 1);
                array.SetValue(value, 0);
                Set(settings, field, array);
            }
            var stars = Get(settings, "starOptions");
            Set(stars, "backgroundColours", new[] { Color.black });
            Set(stars, "starGradients", new[] { new Gradient() });
            Set(stars, "minStarCount", 500);
            Set(stars, "maxStarCount", 1000);
            Set(settings, "starOptions", stars);
            return settings;
        }
    }
}
