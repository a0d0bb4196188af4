// Stand-in for UnityEngine.UI.Text (Unity UI): keeps its text and font settings.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        /// <summary>
        /// Rough estimate; Unity measures with the font's text generator.
        /// </summary>
        public float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return (m_Text.Split('\n').Length) * fontSize * 1.2f; } }
    }
}
