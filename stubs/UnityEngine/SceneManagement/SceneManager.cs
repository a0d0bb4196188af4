// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine). Scene files are not source: a scene is built by code
// registered under its name (RegisterScene, called by the Player), which creates the scene's root objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public bool Loaded, Unloaded;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        static readonly Dictionary<string, Action<Scene>> s_Builders = new Dictionary<string, Action<Scene>>();
        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly Dictionary<int, SceneData> s_Unloaded = new Dictionary<int, SceneData>();
        static SceneData s_Active, s_Building, s_DontDestroy;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Registers the code that builds a scene's objects under the scene's name (not part of Unity's API).</summary>
        public static void RegisterScene(string sceneName, Action<Scene> build)
        {
            if (!s_Builders.ContainsKey(sceneName)) s_BuildOrder.Add(sceneName);
            s_Builders[sceneName] = build;
        }

        public static int sceneCount { get { return s_Loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return s_BuildOrder.Count; } }

        internal static SceneData DataOf(int handle)
        {
            if (handle == 0) return null;
            if (s_DontDestroy != null && s_DontDestroy.Handle == handle) return s_DontDestroy;
            return s_Loaded.FirstOrDefault(d => d.Handle == handle) ?? (s_Unloaded.TryGetValue(handle, out var gone) ? gone : null);
        }

        internal static int BuildIndexOf(string name) { return s_BuildOrder.IndexOf(name); }

        static SceneData Active
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = new SceneData { Handle = ++s_NextHandle, Name = "Untitled", Loaded = true };
                    s_Loaded.Add(s_Active);
                }
                return s_Active;
            }
        }

        public static Scene GetActiveScene() { return new Scene(Active.Handle); }

        public static bool SetActiveScene(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.Loaded || data == s_DontDestroy) { Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active"); return false; }
            var old = GetActiveScene();
            s_Active = data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) { return new Scene(s_Loaded[index].Handle); }
        /// <summary>
        /// Matches the name only, unlike Unity, which also accepts the scene's path.
        /// </summary>
        public static Scene GetSceneByName(string name) { var d = s_Loaded.FirstOrDefault(s => s.Name == name); return new Scene(d == null ? 0 : d.Handle); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return buildIndex >= 0 && buildIndex < s_BuildOrder.Count ? GetSceneByName(s_BuildOrder[buildIndex]) : default; }

        /// <summary>
        /// A name already loaded is accepted again here, whereas Unity refuses a duplicate scene
        /// name.
        /// </summary>
        public static Scene CreateScene(string sceneName)
        {
            var data = new SceneData { Handle = ++s_NextHandle, Name = sceneName, Loaded = true };
            s_Loaded.Add(data);
            return new Scene(data.Handle);
        }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(s_BuildOrder.ElementAtOrDefault(sceneBuildIndex) ?? "#" + sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(s_BuildOrder.ElementAtOrDefault(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode); }

        /// <summary>Loads over the next frames: progress stops at 0.9 until allowSceneActivation, then the scene is built and activated.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_Builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            op.m_Step = o =>
            {
                if (o.progress < 0.9f) { o.progress = 0.9f; return false; }
                if (!o.allowSceneActivation) return false;
                Build(sceneName, build, mode);
                return true;
            };
            EngineLoop.AddOperation(op);
            return op;
        }

        static void Build(string sceneName, Action<Scene> build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var d in s_Loaded.ToList()) Unload(d);
            var data = new SceneData { Handle = ++s_NextHandle, Name = sceneName };
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single) s_Active = data;
            var scene = new Scene(data.Handle);
            var outer = s_Building;
            s_Building = data;
            Lifecycle.Suspended++;
            try { build(scene); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Lifecycle.Suspended--; s_Building = outer; }
            data.Loaded = true;
            foreach (var go in data.Roots.SelectMany(r => r.SelfAndDescendants(true)).ToList())
                foreach (var c in go.ComponentList) Cloner.FillDefaults(c);
            if (Lifecycle.Suspended == 0)
            {
                ScriptableObject.WakeWaiting();
                foreach (var root in data.Roots.ToList()) Lifecycle.Activate(root);
                // What the builder added to, hid or disabled in the scenes already loaded wakes or goes to sleep too, as at once in Unity.
                foreach (var root in AllRoots()) { Lifecycle.Settle(root); Lifecycle.Activate(root); }
            }
            Time.LevelLoadTime = Time.time;
            sceneLoaded?.Invoke(scene, mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.Data;
            // The last loaded scene may be unloaded here; Unity refuses to unload it.
            if (data == null || data == s_DontDestroy || !s_Loaded.Contains(data))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            op.m_Step = o => { Unload(data); return true; };
            EngineLoop.AddOperation(op);
            return op;
        }

        static void Unload(SceneData data)
        {
            if (!s_Loaded.Contains(data)) return;
            foreach (var root in data.Roots.ToList()) root.DestroyNow();
            s_Loaded.Remove(data);
            data.Loaded = false;
            data.Unloaded = true;
            s_Unloaded[data.Handle] = data;
            if (s_Active == data) s_Active = s_Loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(data.Handle));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Returns silently for a child object or an invalid scene, where Unity raises an
            // error.
            if (go.transform.parent != null || !scene.IsValid()) return;
            RemoveRoot(go);
            go.m_Scene = scene;
            scene.Data.Roots.Add(go);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (s_DontDestroy == null) s_DontDestroy = new SceneData { Handle = ++s_NextHandle, Name = "DontDestroyOnLoad", Loaded = true };
            MoveGameObjectToScene(root, new Scene(s_DontDestroy.Handle));
        }

        internal static void AddRoot(GameObject go)
        {
            var target = s_Building ?? Active;
            go.m_Scene = new Scene(target.Handle);
            target.Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { go.m_Scene.Data?.Roots.Remove(go); }

        internal static int RootIndex(GameObject go) { return go.m_Scene.Data == null ? 0 : go.m_Scene.Data.Roots.IndexOf(go); }

        static IEnumerable<SceneData> AllScenes() { return s_DontDestroy == null ? s_Loaded : s_Loaded.Concat(new[] { s_DontDestroy }); }

        internal static IEnumerable<GameObject> AllRoots() { return AllScenes().SelectMany(s => s.Roots).ToList(); }

        internal static List<GameObject> AllGameObjects()
        {
            var all = new List<GameObject>();
            foreach (var root in AllRoots()) all.AddRange(root.SelfAndDescendants(true));
            return all;
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_Unloaded.Clear();
            s_Active = s_Building = s_DontDestroy = null;
        }
    }
}
