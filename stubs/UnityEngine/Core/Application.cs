// Stand-in for UnityEngine.Application (Unity engine): paths under the temp dir, platform facts, the log event and Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        /// <summary>Set once Quit has been called; the Player stops its frames then.</summary>
        public static bool QuitRequested { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                    s_PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "UnityPlayer", "persistent");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>The data folder of the player's install, which sits in the launcher's folder ("launcher", where the patch
        /// updater looks for version folders) under its four-part version name (the app's version, build 0), as the launcher
        /// installs each version: no other folder is taken for either.</summary>
        public static string dataPath { get { return Dir(Path.Combine("launcher", version + ".0", "data")); } }
        public static string streamingAssetsPath { get { return Dir("StreamingAssets"); } }
        public static string temporaryCachePath { get { return Dir("cache"); } }

        static string Dir(string name)
        {
            var path = Path.Combine(Path.GetDirectoryName(persistentDataPath), name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>The old scene loading calls: the scene is loaded as SceneManager loads it.</summary>
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        public static void LoadLevelAdditive(string name) { SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive); }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isFocused { get { return true; } }
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Player";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string unityVersion { get { return "2021.3"; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool HasProLicense() { return false; }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            QuitRequested = true;
            foreach (var go in SceneManagement.SceneManager.AllGameObjects())
                foreach (var c in go.ComponentList)
                    if (c is MonoBehaviour mb) Lifecycle.Send(mb, "OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }

        public static void CancelQuit() { QuitRequested = false; }

        internal static void RaiseLog(string condition, string trace, LogType type)
        {
            logMessageReceived?.Invoke(condition, trace, type);
            logMessageReceivedThreaded?.Invoke(condition, trace, type);
        }

        /// <summary>Each start over (tests) is a fresh install: its own persistent data folder, launcher and streaming assets.</summary>
        internal static void Reset()
        {
            QuitRequested = false;
            s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityPlayer", "run-" + Guid.NewGuid().ToString("N"), "persistent");
        }
    }
}
