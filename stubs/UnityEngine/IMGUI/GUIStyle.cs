// Stand-in for UnityEngine.GUIStyle (Unity engine, immediate-mode GUI): keeps its font size; text is measured at half the font size per character.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; } = 12;

        public Vector2 CalcSize(GUIContent content)
        {
            var text = content?.text ?? "";
            return new Vector2(text.Length * fontSize * 0.5f, fontSize * 1.2f);
        }
    }
}
