// Stand-in for Doozy.Engine.UI.UICanvas (Doozy UI): a named canvas, found by GetUICanvas.
using System.Collections.Generic;
using UnityEngine;

namespace Doozy.Engine.UI
{
    public class UICanvas : MonoBehaviour
    {
        static readonly List<UICanvas> s_Canvases = new List<UICanvas>();

        public string CanvasName = "MasterCanvas";

        public Canvas Canvas => GetComponent<Canvas>();

        void OnEnable() { if (!s_Canvases.Contains(this)) s_Canvases.Add(this); }
        void OnDisable() { s_Canvases.Remove(this); }

        /// <summary>The enabled canvas with that name, or null.</summary>
        public static UICanvas GetUICanvas(string canvasName)
        {
            s_Canvases.RemoveAll(c => c == null);
            return s_Canvases.Find(c => c.CanvasName == canvasName);
        }
    }
}
