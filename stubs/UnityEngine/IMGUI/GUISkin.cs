// Stand-in for UnityEngine.GUISkin (Unity engine, immediate-mode GUI): a set of styles.
namespace UnityEngine
{
    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }
}
