// Stand-in for TMPro.TMP_Text (TextMesh Pro): keeps the text and its settings; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
        public TMP_FontAsset font { get; set; }
        public virtual float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Material fontSharedMaterial { get; set; }
        /// <summary>
        /// This is a rough estimate from the character count, tags included, unlike TextMesh Pro,
        /// which measures the laid-out glyphs. For example, ten characters at size 36 give 10 * 36
        /// * 0.5 = 180.
        /// </summary>
        public float preferredWidth { get { return m_text.Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return m_text.Split('\n').Length * fontSize * 1.2f; } }

        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        /// <summary>The local bounds of the text: the preferred size, centred on the pivot.</summary>
        public Bounds textBounds { get { return new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0f)); } }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public string GetParsedText() { return System.Text.RegularExpressions.Regex.Replace(m_text, "<[^>]*>", ""); }
        /// <summary>
        /// This does nothing here, so textInfo is never filled, whereas TextMesh Pro rebuilds the
        /// mesh and the text info.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }
}
