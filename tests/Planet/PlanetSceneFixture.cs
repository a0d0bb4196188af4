using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Planet
{
    /// <summary>
    /// The planet scene as the Player builds it ("Maker3D_PlanetCollabScene", loaded additively as the module loader
    /// does), with a fresh data folder, the environment storage on this machine (a file:// folder the test fills),
    /// and a record of the events on the planet's notifier.
    /// </summary>
    sealed class PlanetSceneFixture
    {
        public Player.PlanetCollabScene.Parts Parts;
        public string Storage;
        public readonly List<(string Name, object Data)> Events = new List<(string, object)>();

        public EventNotifier External => Parts.External;
        public DataBlackboard Board => Parts.Board;

        /// <summary>
        /// Resets the engine, runs the setup (e.g. the FishNet module's lobby server coming up), loads the Player's first
        /// scene (the persistent scene: the app's event system, which the planet's input manager swaps for its own, and its
        /// blackboard, which sign-in fills) and what it opens (splash, then login), then the planet scene as the module
        /// loader opens it (through the persistent scene's manager: additive, made the active scene).
        /// </summary>
        public static PlanetSceneFixture Load(Action setup = null)
        {
            Persistent(setup);
            var fixture = new PlanetSceneFixture();
            fixture.Storage = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "storage");
            Directory.CreateDirectory(Path.Combine(fixture.Storage, "Config"));
            Player.PlanetCollabScene.EnvironmentStorageUrl = new Uri(fixture.Storage + "/").AbsoluteUri;
            fixture.Global = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
            SignedIn(fixture.Global);
            CyneRa.Utilities.ME_EventService.TriggerEvent("ME_TryOpenScene", new CustomEventData(new CyneRa.Common.SceneChangeConfig(Player.PlanetCollabScene.Name, LoadSceneMode.Additive, false, true)));
            if (!EngineLoop.RunUntil(() => Loaded(Player.PlanetCollabScene.Name), 60)) throw new TimeoutException("planet scene");
            EngineLoop.Frames(2);
            fixture.Parts = Player.PlanetCollabScene.Last;
            fixture.External.OnEventNotified += (name, data) => fixture.Events.Add((name, data));
            return fixture;
        }

        /// <summary>
        /// The engine reset, the setup run (what runs beside the app, e.g. the FishNet module's servers, outlives the app's
        /// own scene loads), a fresh data folder, the Player's scenes registered and its first scene (the persistent scene)
        /// loaded as far as the login scene it opens.
        /// </summary>
        internal static void Persistent(Action setup = null)
        {
            EngineLoop.Reset();
            if (setup != null)
            {
                setup();
                foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects()) UnityEngine.Object.DontDestroyOnLoad(root);
            }
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "planet-tests-" + Guid.NewGuid().ToString("N"), "data");
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.logMessageReceived -= OnLog;
            Application.logMessageReceived += OnLog;
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            if (!EngineLoop.RunUntil(() => Loaded(Player.LoginScene.Name), 900)) throw new TimeoutException("login scene");
        }

        public bool Saw(string eventName) => Events.Exists(e => e.Name == eventName);

        static readonly List<string> s_Errors = new List<string>();

        static void OnLog(string condition, string stack, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error) lock (s_Errors) s_Errors.Add(type + ": " + condition.Split('\n')[0]);
        }

        /// <summary>The errors and exceptions logged since the boot, one line each.</summary>
        public static string Errors() { lock (s_Errors) return string.Join("\n", s_Errors); }

        public static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>The app as far as the home world (persistent, login, home and legacy editor scenes), from where the planet is entered.</summary>
        public static void BootToHome(Action setup = null)
        {
            Persistent(setup);
            // The app opens the home scene itself once its connection test has its answer.
            if (!EngineLoop.RunUntil(() => Loaded(Player.StartScene.Name), 900)) throw new TimeoutException("home scene");
            SceneManager.LoadSceneAsync(Player.EditorScene.Name, LoadSceneMode.Additive);
            if (!EngineLoop.RunUntil(() => Loaded(Player.EditorScene.Name), 60)) throw new TimeoutException("editor scene");
            lock (s_Errors) s_Errors.Clear();
        }

        /// <summary>
        /// The account as sign-in leaves it (the app server stand-in's user ada online; her folders and the global
        /// blackboard set as the end of sign-in sets them), and the planet the home's planet entry targets.
        /// </summary>
        public static void SignIn()
        {
            var social = CyneRa.Legacy.SocialManager.Instance;
            social.m_bIsLoggedIn = true;
            social.m_bIsConnectedToInternet = true;
            social.offlineFromLogin = false;
            social.m_nUserID = 501;
            social.m_sUsername = "ada";
            CyneRa.Legacy.MakerAssets.Instance.SetPaths(false);
            NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard").AddVariable("ME_TargetPlanetCode", PlanetCode);
        }

        public const string PlanetCode = "3_ME_CLASS1";

        /// <summary>The planet entered from the home world as its planet entry enters it (the module loader), recording the planet's events once its scene is loaded.</summary>
        public static PlanetSceneFixture EnterFromHome()
        {
            CyneRa.Utilities.ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new CustomEventData(new CyneRa.Common.SubModuleConfigs("PlanetCollabModuleLoader", null)));
            if (!EngineLoop.RunUntil(() => Loaded(Player.PlanetCollabScene.Name), 300, 0.1f)) throw new TimeoutException("planet scene: " + Errors());
            var fixture = new PlanetSceneFixture { Parts = Player.PlanetCollabScene.Last };
            fixture.External.OnEventNotified += (name, data) => fixture.Events.Add((name, data));
            return fixture;
        }

        /// <summary>
        /// The app server stand-in, with its planet (lobby at the FishNet module's port) in the test environment and,
        /// unless kept (then only alan's tower, pd-1), none of its placed or allowed designs.
        /// </summary>
        public static AppServer.Server PlanetServer(bool keepDesigns = false)
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            var planet = Planet(server);
            planet.environment = PlanetEnvironmentTests.Key;
            if (!keepDesigns) { planet.designs.Clear(); planet.allowed.Clear(); }
            else planet.designs.RemoveAll(d => d.uid != "pd-1");
            return server;
        }

        public static AppServer.Planet Planet(AppServer.Server server) => server.Store.planets.Single(p => p.code == PlanetCode);

        /// <summary>The planet environment in storage (a file:// folder the scene's builder reads), in the Player's placeholder theme.</summary>
        public static void Environment()
        {
            string storage = Path.Combine(Path.GetTempPath(), "planet-tests-" + Guid.NewGuid().ToString("N"), "storage");
            Directory.CreateDirectory(Path.Combine(storage, "Config"));
            Player.PlanetCollabScene.EnvironmentStorageUrl = new Uri(storage + "/").AbsoluteUri;
            File.WriteAllText(Path.Combine(storage, "Config", PlanetEnvironmentTests.Key + "_Config.json"), PlanetEnvironmentTests.Config("1.0.0"));
        }

        /// <summary>The planet scene with the FishNet servers up and the environment in storage, started as the module loader starts it.</summary>
        public static PlanetSceneFixture LoadAndInit()
        {
            var scene = Load(() => Tests.FishNet.FishNetWorld.Start());
            scene.WriteEnvironmentConfig(PlanetEnvironmentTests.Key, PlanetEnvironmentTests.Config("1.0.0"));
            CyneRa.PlanetCollabScene.PlanetCollabEventService.TriggerEvent("PlanetCollab_OnInit", new CustomEventData("CustomData"));
            return scene;
        }

        /// <summary>Waits for the tutorial view the end of loading shows and presses its "continue", as a first-time user does
        /// (whileShowing: in the frame the view appears, before its show ends).</summary>
        public void ContinueTutorial(float frameTime = 1f / 60f, bool whileShowing = false)
        {
            if (!EngineLoop.RunUntil(() => Parts.TutorialView.gameObject.activeInHierarchy, (int)(60f / frameTime), frameTime)) throw new TimeoutException(string.Join(", ", Events.ConvertAll(e => e.Name)));
            if (!whileShowing) EngineLoop.Frames(2); // (the view's show ends, and its controller sets it up, a frame on)
            var tutorial = Parts.TutorialView.GetComponentInChildren<CyneRa.PlanetCollabScene.UI.PlanetCollab_TutorialViewUI>();
            Get<UnityEngine.UI.Button>(tutorial, "_finishButton").onClick.Invoke();
            EngineLoop.Frames(2);
        }

        public string GameState => ((Custom.Tool.CustomStateQueueGeneric)Parts.GameFsm).CurrentState?.GetStateName;

        public int IndexOf(string eventName) => Events.FindIndex(e => e.Name == eventName);

        public NodeCanvas.Framework.GlobalBlackboard Global;

        /// <summary>The persistent scene's "CyneRaBlackBoard" as the home scene (MakerAssets) leaves it once a user has signed in.</summary>
        static void SignedIn(NodeCanvas.Framework.GlobalBlackboard board)
        {
            board.AddVariable("ME_UserID", 501);
            board.AddVariable("ME_UserName", "Tester");
            board.AddVariable("ME_Legacy_UserLevel", 3);
            board.AddVariable("ME_IsLoggedIn", true);
            board.AddVariable("ME_IsConnectedToInternet", true);
            board.AddVariable("ME_IsAdmin", false);
            board.AddVariable("ME_IsSchoolUser", false);
            board.AddVariable("ME_AppVersion", "6.0.0");
            board.AddVariable("ME_SessionToken", "session");
            board.AddVariable("ME_ClientSessionToken", "client");
            board.AddVariable("ME_ServerUrl", CyneRa.Legacy.LocalServer.Address);
            board.AddVariable("ME_PlayerOwnedDesigns", new CyneRa.Legacy.OrderedDict<string, CyneRa.Legacy.DesignInfo>());
            board.AddVariable("ME_TargetPlanetCode", "3_ME_CLASS1");
        }

        public void WriteEnvironmentConfig(string key, string json)
        {
            File.WriteAllText(Path.Combine(Storage, "Config", key + "_Config.json"), json);
        }

        public static T Get<T>(object target, string field) { return (T)Player.SceneBuilder.Get(target, field); }

        public static T Set<T>(T target, string field, object value) { return Player.SceneBuilder.Set(target, field, value); }
    }
}
