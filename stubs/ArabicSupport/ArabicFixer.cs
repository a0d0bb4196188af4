// Stand-in for ArabicSupport.ArabicFixer (Arabic Support, with the app's own IsCurrentLanguageArabic): text with Arabic letters is put in visual (right-to-left) order, a run of Latin words, numbers and signs in it keeping its own; letters are not joined into their presentation forms, and lines are not re-wrapped.
using SmartLocalization;
using UnityEngine;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        /// <summary>True when the loaded language is Arabic or Persian.</summary>
        public static bool IsCurrentLanguageArabic
        {
            get
            {
                if (!LanguageManager.HasInstance) return false;
                var code = LanguageManager.Instance.CurrentlyLoadedCulture?.languageCode;
                return code != null && (code.StartsWith("ar") || code.StartsWith("fa"));
            }
        }

        public static bool HasArabicCharacters(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char c in text)
                if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\uFB50' && c <= '\uFEFF')) return true;
            return false;
        }

        /// <summary>
        /// As the package's line fixing: the line is read from its end, and a run of Latin letters, digits, signs and
        /// punctuation (with the spaces between its words and numbers) keeps its own order.
        /// </summary>
        public static string Fix(string str, bool showTashkeel = false, bool useHinduNumbers = true)
        {
            if (!HasArabicCharacters(str)) return str;
            var line = new System.Text.StringBuilder(str.Length);
            var run = new System.Collections.Generic.List<char>();
            for (int i = str.Length - 1; i >= 0; i--)
            {
                char c = str[i];
                bool spaceInRun = c == ' ' && i > 0 && i < str.Length - 1 && IsWordChar(str[i - 1]) && IsWordChar(str[i + 1]);
                if (spaceInRun || char.IsSymbol(c) || char.IsPunctuation(c) || IsWordChar(c))
                {
                    run.Add(c);
                    continue;
                }
                for (int j = run.Count - 1; j >= 0; j--) line.Append(run[j]);
                run.Clear();
                line.Append(c);
            }
            for (int j = run.Count - 1; j >= 0; j--) line.Append(run[j]);
            return line.ToString();
        }

        static bool IsWordChar(char c) { return char.IsNumber(c) || char.IsLower(c) || char.IsUpper(c); }

        /// <summary>The already fixed text, left on one line (lines are not re-wrapped).</summary>
        public static string GetCorrectMultiLineText(string text, int width, UIFont font, int fontSize)
        {
            return text;
        }

        /// <summary>The already fixed text, left on one line (lines are not re-wrapped).</summary>
        public static string GetCorrectMultiLineTextTMP(TMPro.TMP_Text textComponent, string text, int width, float fontSize)
        {
            return text;
        }

        /// <summary>In Arabic, left and right pivots swap sides.</summary>
        public static UIWidget.Pivot GetProperPivot(UIWidget.Pivot pivot)
        {
            if (!IsCurrentLanguageArabic) return pivot;
            switch (pivot)
            {
                case UIWidget.Pivot.TopLeft: return UIWidget.Pivot.TopRight;
                case UIWidget.Pivot.TopRight: return UIWidget.Pivot.TopLeft;
                case UIWidget.Pivot.Left: return UIWidget.Pivot.Right;
                case UIWidget.Pivot.Right: return UIWidget.Pivot.Left;
                case UIWidget.Pivot.BottomLeft: return UIWidget.Pivot.BottomRight;
                case UIWidget.Pivot.BottomRight: return UIWidget.Pivot.BottomLeft;
                default: return pivot;
            }
        }
    }
}
