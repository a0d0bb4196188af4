// Stand-in for UnityEngine.GUIContent (Unity engine, immediate-mode GUI): the text of a GUI element.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }
}
