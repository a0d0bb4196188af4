// Stand-in for UnityEngine.GUI (Unity engine, immediate-mode GUI): the engine stand-in sends no OnGUI, so nothing is
// drawn; a label does nothing, a button is not clicked, a text field returns its text unchanged.
namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; set; }

        public static void Label(Rect position, string text) { }

        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text) { return false; }

        public static string TextField(Rect position, string text) { return text; }
    }
}
