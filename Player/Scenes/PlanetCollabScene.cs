using System;
using System.Collections.Generic;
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
    /// The environment storage the builder downloads configs from is not rebuilt: it points at this machine
    /// (EnvironmentStorageUrl, which the Player and tests may set, e.g. to a file:// folder).
    /// </summary>
    public static class PlanetCollabScene
    {
        public const string Name = "Maker3D_PlanetCollabScene";

        /// <summary>Where the environment builder downloads "Config/{key}_Config.json" and "Data/{key}_Data.json".</summary>
        public static string EnvironmentStorageUrl = "http://127.0.0.1:8080/planets/environments/";
        /// <summary>The environment list the builder checks cached configs against.</summary>
        public static string EnvironmentListUrl = "http://127.0.0.1:8080/planet_environments/list";

        /// <summary>The objects a test or the Player reaches after the scene is built.</summary>
        public sealed class Parts
        {
            public EventNotifier External, UI, FishNetClient;
            public DataBlackboard Board;
            public Component GameFsm, EnvironmentFsm, FishNetHandler, DesignManager, SpawnManager, SocialHandler;
            public Camera Camera;
            public Transform Prefabs;
            /// <summary>The down-scaled texture the scene camera renders into (taps are scaled to its size).</summary>
            public RenderTexture DownScale;
            public Doozy.Engine.UI.UIView LoadingView, TutorialView;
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
            parts.Camera = Make("PlanetSceneCamera").AddComponent<Camera>();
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

        /// <summary>
        /// The views the planet's start and end go through (Doozy views, hidden until shown): the loading view and the
        /// tutorial view, each a view UI and its controller sharing a local notifier; and the part of the Doozy graph the
        /// game states' events drive: "ShowLoadingView" and "ShowTutorialView" show them, and the tutorial view, once
        /// shown, runs its controller's LateInit.
        /// </summary>
        static void BuildUI(Parts parts)
        {
            var canvas = MakeUI("PlanetCollabCanvas");
            canvas.AddComponent<Canvas>();
            var loading = View(parts, canvas.transform, "LoadingView", "PlanetCollab_LoadingViewUI", "PlanetCollab_LoadingViewController");
            var tutorial = View(parts, canvas.transform, "TutorialView", "PlanetCollab_TutorialViewUI", "PlanetCollab_TutorialViewController");
            parts.LoadingView = loading;
            parts.TutorialView = tutorial;
            var tutorialController = tutorial.GetComponent(Find("CyneRa.PlanetCollabScene.UI.PlanetCollab_TutorialViewController"));
            TrySet(tutorialController, "_externalDataBlackboard", parts.Board);
            var lateInit = tutorialController?.GetType().GetMethod("LateInit");
            if (lateInit != null) tutorial.ShowBehavior.OnFinished.Event.AddListener(() => lateInit.Invoke(tutorialController, null));

            var graph = Make("PlanetCollabUIGraph", canvas.transform);
            foreach (var (gameEvent, view) in new[] { ("ShowLoadingView", loading), ("ShowTutorialView", tutorial) })
            {
                var listener = graph.AddComponent<Doozy.Engine.GameEventListener>();
                listener.GameEvent = gameEvent;
                listener.Event.AddListener(() => { if (view != null) view.Show(); });
            }
        }

        static Doozy.Engine.UI.UIView View(Parts parts, Transform canvas, string name, string uiType, string controllerType)
        {
            var go = MakeUI(name, canvas, false);
            var view = go.AddComponent<Doozy.Engine.UI.UIView>();
            view.ViewCategory = "PlanetCollab";
            view.ViewName = name;
            var local = ScriptableObject.CreateInstance<EventNotifier>();
            foreach (var typeName in new[] { uiType, controllerType })
            {
                var component = Add(go, "CyneRa.PlanetCollabScene.UI." + typeName);
                TrySet(component, "_externalEventNotifier", parts.External);
                TrySet(component, "_localEventNotifier", local);
                if (typeName == controllerType) TrySet(component, "_localDataBlackboard", ScriptableObject.CreateInstance<DataBlackboard>());
                FillUI(component);
            }
            return view;
        }

        /// <summary>
        /// What a view's prefab holds: each UI reference the component serializes and has not been given (images, canvas
        /// groups, buttons, texts, its own sub-components) becomes a child object, and serialized lists start empty.
        /// </summary>
        static void FillUI(Component component)
        {
            if (component == null) return;
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var field in t.GetFields(flags))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    var type = field.FieldType;
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (field.GetValue(component) == null) field.SetValue(component, Activator.CreateInstance(type));
                        continue;
                    }
                    if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || field.GetValue(component) as UnityEngine.Object != null) continue;
                    var child = MakeUI(field.Name.TrimStart('_'), component.transform);
                    var value = type == typeof(RectTransform) || type == typeof(Transform) ? child.transform : child.AddComponent(type);
                    field.SetValue(component, value);
                    if (type.Namespace != null && type.Namespace.StartsWith("CyneRa")) FillUI(value);
                }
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
            var input = Add(Make("PlanetInputManager"), "CyneRa.PlanetCollabScene.InputSystem.PlanetInputManager");
            TrySet(input, "_eventSystemGameObject", eventSystemPrefab);

            var fsm = Add(Make("PlanetCameraFSM"), "CyneRa.PlanetCollabScene.PlanetCameraFSM");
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
                TrySet(play, "_contextWheelEventNotifier", ScriptableObject.CreateInstance<EventNotifier>());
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
            Machine(fsm, parts.External, states, init ?? (states.Count > 0 ? states[0] : null));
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
            TrySet(states["Init"], "_environmentStorageUrl", EnvironmentStorageUrl);
            TrySet(states["Init"], "_environmentListUrl", EnvironmentListUrl);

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
            TrySet(handler, "_planetCollabBlackBoard", parts.Board);
            go.SetActive(true);
        }

        /// <summary>The client's network prefabs, in the order the FishNet module's servers list theirs: lobby player, room player, network object.</summary>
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
            TrySet(Add(networkObject.gameObject, common + "FN_ClientNetworkAnimator"), "_externalAnimator", animator);

            var roomPlayer = Make("RoomPlayer", parts.Prefabs).AddComponent<FishNet.Object.NetworkObject>();
            var data = Add(roomPlayer.gameObject, common + "FN_ClientRequestRPC_GameRoomDataHandler");
            TrySet(data, "_rpcEventNotifier", rpc);
            TrySet(data, "_externalEventnotifier", parts.FishNetClient);
            TrySet(data, "_externalDataBlackboard", parts.Board);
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
                    TrySet(queryHandler, "_externalEventNotifier", parts.External);
                    TrySet(queryHandler, "_socialQueryHelper", queryHelper);
                    TrySet(social, field, queryHandler);
                }
            }

            // Designs: the manager loads each design into a copy of the design object template.
            var memoryTable = SceneBuilder.Asset("CyneRa.PlanetCollabScene.DataCaching.MemorySizeToIntSerializableDictionaryScriptable", "DeviceMemoryTable");
            var tableType = Find("CyneRa.Common.MemorySizeToIntSerializableDictionary");
            if (memoryTable != null && tableType != null) Set(memoryTable, "MemorySizeToIntSerializableDictionary", Activator.CreateInstance(tableType));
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
                    TrySet(ui, "_externalEventNotifier", parts.External);
                    TrySet(ui, "_externalDataBlackboard", parts.Board);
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
                    dictionary[Enum.Parse(uiType, key)] = plate;
                }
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
            var postProcess = Handler(parts, "PlanetCollabPostProcess", "CyneRa.PlanetCollabScene.PlanetCollab_PostProcessEventHandler", handlers);
            if (postProcess != null) postProcess.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            var fog = Handler(parts, "PlanetCollabFog", "CyneRa.PlanetCollabScene.Fog.PlanetCollab_FogHandler", handlers);
            if (fog != null)
            {
                TrySet(fog, "_mainCam", parts.Camera);
                TrySet(fog, "_atmosphere", fog.gameObject.AddComponent<SpaceGraphicsToolkit.SgtAtmosphere>());
                var presets = new List<ScriptableObject>();
                // The presets' values as the assets hold them: the fog sphere and how far the camera then sees.
                foreach (var (preset, far) in new[] { ("FogPerformance", 150f), ("FogHigh", 300f) })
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
            return template;
        }

        /// <summary>
        /// The design display machine each design object copies: idle, then preload (the planet's, which also checks the
        /// local LOD cache), mesh combine and the standalone LOD (the planet's LOD runtime on a mesh of its own), and dispose.
        /// The outfit loader's machine (outfit): the common preload and mesh combine, and the planet's outfit LOD.
        /// </summary>
        static GameObject DesignDisplayTemplate(Parts parts, ScriptableObject memoryTable, bool outfit = false)
        {
            const string ns = "CyneRa.PlanetCollabScene.ActionDrivenObject.";
            var template = Make("DesignDisplayFSM", parts.Prefabs);
            var holder = Make("DesignDisplayStateTemplates", parts.Prefabs).transform;
            var idle = Template(holder, "CyneRa.Common.DesignDisplayState_Idle");
            var preload = Template(holder, outfit ? "CyneRa.Common.DesignDisplayState_Preload" : ns + "PlanetDesignDisplayState_Preload");
            var combine = Template(holder, outfit ? "CyneRa.Common.DesignDisplayState_EasyMeshCombiner" : ns + "PlanetDesignDisplayState_EasyMeshCombiner");
            if (!outfit) TrySet(combine, "_deviceMemorySizeTable", memoryTable);
            var lod = Template(holder, ns + (outfit ? "PlanetOutfitDesignDisplayMantis_LOD" : "PlanetDesignDisplayState_MantisLod"));
            TrySet(lod, "_deviceMemorySizeTable", memoryTable);
            var dispose = Template(holder, "CyneRa.Common.DesignDisplayState_Dispose");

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
            TrySet(lod, "_standaloneLODTemplate", lodObject);

            var fsm = Add(template, "CyneRa.Common.DesignDisplayFSM");
            Machine(fsm, null, new List<Component> { idle, preload, combine, lod, dispose }, idle);
            TrySet(fsm, "_candidateStateQueue", new List<Component> { preload, combine, lod });
            TrySet(fsm, "_targetCamera", parts.Camera);
            return template;
        }

        /// <summary>The player character: ECM2 character with the planet controller, input, animation and outfit loader.</summary>
        static GameObject PlayerPrefab(Parts parts, ScriptableObject memoryTable)
        {
            const string ns = "CyneRa.PlanetCollabScene.PlanetPlayerControlSystem.";
            var player = Make("PlanetPlayer", parts.Prefabs);
            player.AddComponent<Rigidbody>();
            player.AddComponent<CapsuleCollider>();
            player.AddComponent<ECM2.CharacterMovement>();
            var model = Make("Model", player.transform);
            var animator = model.AddComponent<Animator>();
            var renderer = model.AddComponent<SkinnedMeshRenderer>();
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
