// Stand-in for UnityEngine.GUI (Unity engine, immediate-mode GUI): the engine stand-in sends OnGUI only when the screen
// is looked at (EngineLoop.DrawGUI, the Player's `show` and `gui` lines), which keeps the text of the labels and
// buttons drawn (a button's as "[text]", a text field's as "{text}"); nothing else is drawn; a button is clicked, or a
// text field typed into (its text replaced by Typed), in the pass after the Player's `gui` line names it (Press).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>The labels drawn in the current OnGUI pass (null outside one).</summary>
        internal static List<string> s_Labels;

        /// <summary>The text of the button the next OnGUI pass clicks (the first drawn with it), or "{text}" of the text field it types into, until one is.</summary>
        public static string Press;

        /// <summary>The text typed into the text field named by Press.</summary>
        public static string Typed;

        public static GUISkin skin { get; set; }

        public static void Label(Rect position, string text) { if (s_Labels != null && !string.IsNullOrEmpty(text)) s_Labels.Add(text); }

        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text) { return s_Labels != null && Drawn("[" + text + "]", text); }

        public static string TextField(Rect position, string text) { return s_Labels != null && Drawn("{" + text + "}", "{" + text + "}") ? Typed : text; }

        /// <summary>Keeps a button or text field as drawn; whether it is the one Press names (which is then done).</summary>
        static bool Drawn(string drawn, string name)
        {
            s_Labels.Add(drawn);
            if (Press != name) return false;
            Press = null;
            return true;
        }
    }
}
