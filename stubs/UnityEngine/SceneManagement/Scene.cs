// Stand-in for UnityEngine.SceneManagement.Scene (Unity engine): a handle to a loaded scene and its root objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneManager.SceneData Data { get { return SceneManager.DataOf(m_Handle); } }

        public int handle { get { return m_Handle; } }
        public string name { get { return Data?.Name; } }
        /// <summary>
        /// Always under Assets/Scenes here; in Unity the path is wherever the scene asset lies.
        /// </summary>
        public string path { get { return Data == null ? null : "Assets/Scenes/" + Data.Name + ".unity"; } }
        public int buildIndex { get { return Data == null ? -1 : SceneManager.BuildIndexOf(Data.Name); } }
        public bool isLoaded { get { return Data != null && Data.Loaded; } }
        public bool isDirty { get { return false; } }
        public int rootCount { get { return Data == null ? 0 : Data.Roots.Count; } }

        public bool IsValid() { return Data != null && !Data.Unloaded; }

        public GameObject[] GetRootGameObjects() { return Data == null ? new GameObject[0] : Data.Roots.Where(g => g).ToArray(); }

        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return m_Handle; }
    }
}
