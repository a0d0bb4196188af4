// Stand-in for NGUI's UILabel (NGUI): keeps its text and text settings; sizes are estimated (nothing is drawn).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Crispness { Never, OnDesktop, Always }
    public enum Modifier { None, ToUppercase, ToLowercase, Custom = 255 }

    [Multiline(6)] [SerializeField] protected string mText = "";
    [SerializeField] protected int mFontSize = 16;
    [SerializeField] protected UIFont mFont;
    [SerializeField] protected Font mTrueTypeFont;
    [SerializeField] protected NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] protected Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] protected Effect mEffectStyle = Effect.None;
    [SerializeField] protected Color mEffectColor = Color.black;
    [SerializeField] protected int mMaxLineCount = 0;
    [SerializeField] protected int mOverflowWidth = 0;

    // The project's additions for Arabic text: the text before shaping and the size used to wrap it.
    public int ArabicFontSize = 0;
    public string textBeforeFixes;
    public string arabicUnfixedText;

    public bool supportEncoding = true;
    public Modifier modifier = Modifier.None;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
    public UIFont bitmapFont { get { return mFont; } set { mFont = value; } }
    public UIFont font { get { return mFont; } set { mFont = value; } }
    public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; } }
    public Object ambigiousFont { get { return mFont != null ? (Object)mFont : mTrueTypeFont; } set { mFont = value as UIFont; mTrueTypeFont = value as Font; } }
    public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
    public int overflowWidth { get { return mOverflowWidth; } set { mOverflowWidth = value; } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
    public bool multiLine { get { return mMaxLineCount != 1; } set { mMaxLineCount = value ? 0 : 1; } }

    /// <summary>
    /// Both give the raw text here; NGUI gives it after encoding, wrapping and overflow handling.
    /// </summary>
    public string processedText { get { return mText; } }
    public string printedText { get { return mText; } }

    /// <summary>Estimated size of the printed text: half an em per character on its longest line.</summary>
    public Vector2 printedSize
    {
        // NGUI measures the text with its font; here each character is half the font size wide and
        // each line one font size tall, so "ab\ncde" at size 16 gives 24 by 32.
        get
        {
            int longest = 0, lines = 1;
            foreach (var line in (mText ?? "").Split('\n')) { if (line.Length > longest) longest = line.Length; }
            lines = (mText ?? "").Split('\n').Length;
            return new Vector2(longest * mFontSize * 0.5f, lines * mFontSize);
        }
    }

    public Vector3[] GetSides(Transform relativeTo)
    {
        var c = worldCorners;
        var sides = new Vector3[4];
        sides[0] = (c[0] + c[1]) * 0.5f;
        sides[1] = (c[1] + c[2]) * 0.5f;
        sides[2] = (c[2] + c[3]) * 0.5f;
        sides[3] = (c[3] + c[0]) * 0.5f;
        if (relativeTo != null) for (int i = 0; i < 4; i++) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
        return sides;
    }

    /// <summary>
    /// Does nothing here; NGUI's ProcessText wraps and fits the text.
    /// </summary>
    public void ProcessText() { }
    public void MarkAsChanged2() { }
    public void AssumeNaturalSize() { var s = printedSize; SetDimensions(Mathf.CeilToInt(s.x), Mathf.CeilToInt(s.y)); }
}
