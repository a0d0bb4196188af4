// Stand-in for UnityEngine.GUI (Unity engine, immediate-mode GUI): the engine stand-in sends OnGUI only when the screen
// is looked at (EngineLoop.DrawGUI, the Player's `show` and `gui` lines), which keeps the text of the labels and
// buttons drawn (a button's as "[text]"); nothing else is drawn; a button is clicked in the pass after the Player's
// `gui` line names it (Press), a text field returns its text unchanged.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>The labels drawn in the current OnGUI pass (null outside one).</summary>
        internal static List<string> s_Labels;

        /// <summary>The text of the button the next OnGUI pass clicks (the first drawn with it), until one is.</summary>
        public static string Press;

        public static GUISkin skin { get; set; }

        public static void Label(Rect position, string text) { if (s_Labels != null && !string.IsNullOrEmpty(text)) s_Labels.Add(text); }

        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text)
        {
            if (s_Labels == null) return false;
            s_Labels.Add("[" + text + "]");
            if (Press == null || text != Press) return false;
            Press = null;
            return true;
        }

        public static string TextField(Rect position, string text) { return text; }
    }
}
