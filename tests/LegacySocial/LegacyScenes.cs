using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>Opens the app as the Player does (persistent scene, splash, login scene, home scene) and waits for the home scene.</summary>
    static class LegacyScenes
    {
        public static void BootToHome()
        {
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => ReferenceManagerStart.Instance != null && DesignManager.Instance != null && GallerySearch.Instance != null, 3000));
            EngineLoop.Frames(5);
        }

        /// <summary>With no server (nothing answers on this machine), a fresh start on to the login screen.</summary>
        public static void BootOffline()
        {
            LocalServer.Address = null;
            EngineLoop.Reset();
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => LoginManager.Instance != null && LoginManager.Instance.hasStarted && ReferenceManagerStart.Instance != null, 3000));
        }

        /// <summary>The UAE ministry's sign-in keeps the endpoint it was given, or its own defaults when the server gave none, for as long as
        /// the process runs (UAEMOEOAuth2's statics): forgotten, as by a new start, its next sign-in asks the server again.</summary>
        public static void ForgetUAEEndpoint()
        {
            typeof(CyneRa.OAuth2.UAEMOEOAuth2).GetField("clientID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, "");
        }

        /// <summary>A server reply as SocialManager hands it on: the JSON read by the same reader, with the request's method and data.</summary>
        public static Dictionary<string, object> Reply(string method, string json, string clientData = null)
        {
            var data = (Dictionary<string, object>)Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(json);
            data["request_type"] = method;
            if (clientData != null) data["clientData"] = clientData;
            return data;
        }

        /// <summary>One design as the gateway lists it.</summary>
        public static string Design(string uid, string title, int owner = 42)
        {
            return "{\"DesignUID\":\"" + uid + "\",\"DisplayName\":\"" + title + "\",\"OwnerUID\":\"" + owner + "\",\"OwnerName\":\"maker" + owner + "\"," +
                   "\"Type\":\"1\",\"CreationDate\":\"2024-03-01 10:00:00\",\"ModificationDate\":\"2024-03-02 10:00:00\",\"ParentUID\":\"\"," +
                   "\"PictureUrl\":\"\",\"ThumbnailUrl\":\"\",\"Likes\":\"3\",\"ViewCount\":\"10\",\"Comments\":\"1\",\"Description\":\"\"," +
                   "\"language_code\":\"en\",\"cost\":\"0\",\"bg_color\":\"\"}";
        }

        /// <summary>
        /// Opens the app as the Player does with a saved user (of the app server stand-in's store) who logs in to it, and
        /// waits until the login screen has given way to the home screen (with a data folder, on the same device as an earlier start).
        /// </summary>
        public static void LoginOnline(string name = "ada", string password = "ada-pw", string persistentDataPath = null)
        {
            EngineLoop.Reset();
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.SetString("Username", name);
            PlayerPrefs.SetString("PasswordHash", AppServer.Server.Md5(password));
            PlayerPrefs.SetInt("AutoLogin", 1);
            Player.Scenes.Register();
            SceneManager.LoadScene(Player.Scenes.Persistent);
            Assert.True(EngineLoop.RunUntil(() => HandleSocialEvents.Instance != null && HandleSocialEvents.Instance.isLoggedIn && LoginManager.Instance.hasLoggedInThisSession
                                                 && !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf, 3000));
            EngineLoop.Frames(10);
        }

        public const string LoginUI = "Cameras/LoginScreenCamera/LoginUI/";
        public const string TopBar = "Cameras/PopupsCamera/HomeMenu/TopBar/";
        public const string Profile = "Cameras/PopupsCamera/ProfileMasterPanel/";
        public const string Selected = "StartRoot/Gallery/SelectedGalleryItem/";
        public const string Popups = "ReferenceManagerSplash/popupHighRoot/";
        /// <summary>The login's news closed (while it shows, the world and the editor behind it take no press).</summary>
        public const string CloseNews = "click Cameras/PopupsCamera/NewsModal/CloseButton";

        /// <summary>A line as the Player reads it on stdin (click, type, file...), then a frame.</summary>
        public static void Line(string line)
        {
            Player.Commands.Run(line);
            EngineLoop.Frame();
        }

        /// <summary>The gallery tab, then the gallery's cell that shows the design: its click opens the selected design's screen.</summary>
        public static DesignInfo OpenFromGallery(string uid)
        {
            Line("click " + TopBar + "GalleryTab");
            BrowserItemClick cell = null;
            Assert.True(EngineLoop.RunUntil(() => (cell = UnityEngine.Object.FindObjectsOfType<BrowserItemClick>().FirstOrDefault(c => c.designInfo?.globalUID == uid && c.transform.parent.name == "GalleryWrapContent")) != null, 600));
            Line("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/" + cell.name);
            Assert.True(DesignManager.Instance.selectedGalleryItemRoot.activeSelf);
            return DesignManager.Instance.selectedDesign;
        }

        /// <summary>Runs frames until the server has had a request for the method.</summary>
        public static AppServer.Server.Request WaitForCall(AppServer.Server server, string method, int frames = 600)
        {
            Assert.True(EngineLoop.RunUntil(() => server.Calls(method).Any(), frames), "no " + method + " request");
            return server.Calls(method).Last();
        }

        /// <summary>The patch updater's threads, one a start (the persistent scene's launcher runs it, PatchUpdater/Updater.cs), known by their greeting.</summary>
        static readonly ConcurrentQueue<Thread> s_Updaters = new ConcurrentQueue<Thread>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepUpdaterThreads()
        {
            Application.logMessageReceivedThreaded += (message, trace, type) => { if (message.StartsWith("[PATCH] Hello from the updater thread")) s_Updaters.Enqueue(Thread.CurrentThread); };
        }

        /// <summary>Each EngineLoop.Reset also forgets an earlier start's failed HttpClient test (UnifiedHttpClient's report flag), as a new
        /// process does: kept, every online login after a start with no server sent its HttpClientTestFailed report (each start's
        /// PlayerPrefs, which mark it sent, are new), and a test's own e-mail request was taken for it.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ForgetHttpClientReportOnReset()
        {
            EngineLoop.OnReset += () => typeof(CyneRa.Utilities.UnifiedHttpClient).GetField("doSendExceptionReport", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>The app server stand-in, freshly seeded, with the app's server address pointed at it.</summary>
        public static AppServer.Server Serve()
        {
            // An earlier start's updater reads the address at each request, on after its test has ended: it ends before this address is set.
            while (s_Updaters.TryDequeue(out var updater)) updater.Join(10000);
            var server = AppServer.Server.Start();
            LocalServer.Address = server.Address;
            // Its planets name the lobby the tests start (CYNERA_LOBBY_PORT), as the Player's do.
            server.Store.planets.ForEach(p => p.lobbyPort = Player.FishNetScenes.LobbyPort);
            return server;
        }

        public static void Stop(AppServer.Server server)
        {
            server.Dispose();
            LocalServer.Address = null;
        }

        public static void Cleanup()
        {
            foreach (var key in new[] { "Username", "PasswordHash", "Password", "AutoLogin", "UserID" }) PlayerPrefs.DeleteKey(key);
        }
    }
}
