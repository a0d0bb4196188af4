// Stand-in for UnityEngine.GUI (Unity engine, immediate-mode GUI): the engine stand-in sends OnGUI only when the screen
// is looked at (EngineLoop.DrawGUI, the Player's `show`), which keeps the text of the labels drawn; nothing else is
// drawn, a button is not clicked, a text field returns its text unchanged.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>The labels drawn in the current OnGUI pass (null outside one).</summary>
        internal static List<string> s_Labels;

        public static GUISkin skin { get; set; }

        public static void Label(Rect position, string text) { if (s_Labels != null && !string.IsNullOrEmpty(text)) s_Labels.Add(text); }

        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text) { return false; }

        public static string TextField(Rect position, string text) { return text; }
    }
}
