/*
 * Keeps a TextMeshPro label showing the localised value of a key and restyles it for Arabic,
 * Chinese and Ukrainian text. Awake finds the label and writes the raw looked-up value of
 * initialKey. Start then records the label's original font, size, style, alignment, position,
 * spacing and auto-size setting, subscribes to language changes and runs
 * LocaliseAndFormatToCurrentLanguage. That method picks a format category and hands the text to
 * one of the Do...Formatting methods, which all write to the same label, with DoOriginalFormatting
 * putting the recorded values back. SetLocalisedText switches the component to manual text, after
 * which language changes restyle whatever text is already shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using CyneRa.Utilities;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace SmartLocalization.Editor
{
    [RequireComponent(typeof(TMP_Text))]
    public class LocalisedTextExtension : MonoBehaviour
    {
        /// <summary>
        /// Placeholder held by both initialKey and the backing key until a real key is assigned.
        /// </summary>
        private const string KeyDefaultValue = "INSERT_KEY_KERE";

        public string initialKey = KeyDefaultValue;

        /// <summary>
        /// Write-only: assigning stores the key and then calls OnKeyChanged, which does nothing
        /// while ignoreKeyChanges is set.
        /// </summary>
        public string LocalisedKey
        {
            set
            {
                _localisedKey = value;
                OnKeyChanged(value);
            }
        }

        private string _localisedKey = KeyDefaultValue;

        public TMP_Text textObject;

        public bool forceUpperCase;

        public bool upperCaseFirstLetter;

        /// <summary>
        /// When true, DoOriginalFormatting restores the recorded alignment, and DoArabicFormatting
        /// right-aligns unless alwaysKeepAlignment is also true.
        /// </summary>
        [SerializeField]
        bool makeTextRTLForArabic = true;

        [SerializeField]
        bool fixArabicMultiline = true;

        [SerializeField]
        bool alwaysKeepAlignment = true;

        /// <summary>
        /// When true, Chinese and Arabic formatting turn auto-sizing off and use the recorded size
        /// plus that language's extra size.
        /// </summary>
        [SerializeField]
        bool forceMaxSize = true;

        [SerializeField]
        private int arabicExtraFontSize = 2;

        [SerializeField]
        private float chineseLineSize;

        [SerializeField]
        private float arabicLineSize = -107f;

        [SerializeField]
        private float ukrainianLineSize = -20f;

        [SerializeField]
        private int chineseExtraFontSize = 4;

        [SerializeField]
        private float arabicTextHeightIncrement = 10f;

        /// <summary>
        /// Width recorded in Start; the Arabic multi-line pass measures against it rather than the
        /// current width.
        /// </summary>
        [SerializeField]
        private float originalLabelWidth;

        public bool _allowFixArabicAtStart = true;

        private TextAlignmentOptions originalAlignment;

        [SerializeField]
        private Vector3 originalLabelPosition;

        /// <summary>
        /// Set by each special-language path and never reset to false, so once one has run, a later
        /// switch to an Other language restores the recorded look instead of only replacing the
        /// text.
        /// </summary>
        private bool languageChanged;

        /// <summary>
        /// False until Start records the original values, so a key set in Awake only writes the
        /// looked-up text and styling waits for Start.
        /// </summary>
        private bool originalsCaptured;

        [SerializeField]
        private float originalFontSize;

        private Rect originalTextRect;

        private TMP_FontAsset originalFont;

        private FontStyles originalFontStyle;

        private bool originalResizeSetting;

        private float originalLineSize;

        [Tooltip("Set this to true if you are setting the localised text manually - common in popups.")]
        [SerializeField]
        private bool ignoreKeyChanges;

        /// <summary>
        /// Arabic text as it was before ArabicFixer ran, kept so RefixArabicText can redo the fix
        /// from scratch.
        /// </summary>
        public string arabicUnfixedText;

        private void Awake()
        {
            // The class requires a TMP_Text on the same object, so this normally succeeds; the
            // null branch only logs and skips the key lookup.
            textObject = GetComponent<TMP_Text>();

            if (textObject == null)
            {
                DebugLogUtils.LogErrorRelease($"null uiLabel on SL_NGUILabel {transform.name}");
                return;
            }

            if (!ignoreKeyChanges)
            {
                // Goes through the setter, so the looked-up text is written now; styling is
                // skipped because originals are not captured yet.
                LocalisedKey = initialKey;
            }
        }

        private void Start()
        {
            // Start runs once, so these are the label's authored values; every format path reads
            // them, which is why they must be recorded before the first formatting call.
            originalAlignment = textObject.alignment;
            originalLabelWidth = textObject.rectTransform.rect.width;
            originalLabelPosition = textObject.transform.localPosition;
            originalFontSize = textObject.fontSize;
            originalFont = textObject.font;
            originalFontStyle = textObject.fontStyle;
            originalTextRect = textObject.rectTransform.rect;
            originalResizeSetting = textObject.enableAutoSizing;
            originalLineSize = textObject.lineSpacing;
            originalsCaptured = true;

            // Undone in OnDestroy; the first formatting pass follows at once so the label matches
            // the language loaded at start.
            LanguageManager.Instance.OnChangeLanguage += OnChangeLanguage;
            LocaliseAndFormatToCurrentLanguage();
        }

        private void OnDestroy()
        {
            // HasInstance is checked so destruction does not go through Instance when no manager
            // exists.
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        public void SetLocalisedText(string textLocalised)
        {
            if (textObject == null)
            {
                textObject = GetComponent<TMP_Text>();
            }

            // Clearing the keys and setting ignoreKeyChanges makes later key assignments do
            // nothing and makes LocaliseAndFormatToCurrentLanguage style the text set here instead
            // of looking up a key.
            initialKey = string.Empty;
            _localisedKey = string.Empty;
            ignoreKeyChanges = true;

            textObject.text = textLocalised;
        }

        private void OnKeyChanged(string localisationKey)
        {
            if (ignoreKeyChanges)
            {
                return;
            }

            if (textObject == null)
            {
                textObject = GetComponent<TMP_Text>();
                initialKey = localisationKey;
            }

            var newText = LanguageManager.Instance.GetTextValue(localisationKey, true, null);

            // A missing translation shows the key itself and returns before restyling, so the
            // label keeps its current font and size.
            if (newText == null || newText == string.Empty)
            {
                textObject.text = localisationKey;
                return;
            }
            textObject.text = newText;
            // Before Start has captured originals only the text changes; afterwards the key is
            // looked up again and the label restyled.
            if (originalsCaptured)
            {
                LocaliseAndFormatToCurrentLanguage();
            }
        }

        private void OnChangeLanguage(LanguageManager languageManager)
        {
            LocaliseAndFormatToCurrentLanguage();
        }

        public enum LanguageFormatCategory
        {
            Arabic,
            Chinese,
            Ukrainian,
            Other
        }

        private void LocaliseAndFormatToCurrentLanguage()
        {
            if (textObject == null)
            {
                textObject = GetComponent<TMP_Text>();
            }

            if (textObject == null)
            {
                DebugLogUtils.LogWarningRelease($"Null uiLabel in OnChangeLanguage {gameObject.name}");
                return;
            }

            // Starts from the label's current text, which is what gets styled when
            // SetLocalisedText has set ignoreKeyChanges.
            var newText = textObject.text;
            if (!ignoreKeyChanges)
            {
                newText = LanguageManager.Instance.GetTextValue(_localisedKey, false, null);
                if (String.IsNullOrEmpty(newText))
                {
                    // A missing key is shown as the key itself with the recorded look, skipping
                    // case changes and language styling.
                    Debug.Log($"missing key {_localisedKey} for language code {LanguageManager.Instance.CurrentlyLoadedCulture.languageCode} in path: {transform.GetPathInHierarchy()}");
                    DoOriginalFormatting(_localisedKey);
                    return;
                }
            }

            // forceUpperCase takes precedence over upperCaseFirstLetter.
            if (forceUpperCase)
            {
                newText = newText.ToUpper();
            }
            else if (upperCaseFirstLetter)
            {
                // Example: "hELLO wORLD" becomes "Hello world"; the length check keeps Substring
                // from failing on empty text.
                if (newText.Length > 0)
                {
                    newText = newText.Substring(0, 1).ToUpper() + newText.Substring(1).ToLower();
                }
            }

            switch (GetCurrentLanguageFormattingType())
            {
                // Reached only for values outside the four named categories, and then the new text
                // is not written at all.
                default:
                    return;

                case LanguageFormatCategory.Arabic:
                    DoArabicFormatting(newText);
                    break;

                case LanguageFormatCategory.Chinese:
                    DoChineseFormatting(newText);
                    break;

                case LanguageFormatCategory.Ukrainian:
                    DoUkrainianFormatting(newText);
                    break;

                case LanguageFormatCategory.Other:
                    // Leaving a special language restores the recorded look; if none was ever
                    // applied, only the text is replaced.
                    if (languageChanged)
                    {
                        DoOriginalFormatting(newText);
                    }
                    else
                    {
                        textObject.text = newText;
                    }

                    break;
            }
        }

        /// <summary>
        /// Checks run in this order, so Arabic wins if several would be true; both Chinese variants
        /// share one category.
        /// </summary>
        public static LanguageFormatCategory GetCurrentLanguageFormattingType()
        {
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                return LanguageFormatCategory.Arabic;
            }

            if (LanguageManager.Instance.IsCurrentLanguageTraditionalChinese || LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese)
            {
                return LanguageFormatCategory.Chinese;
            }

            if (LanguageManager.Instance.IsCurrentLanguageUkrainian)
            {
                return LanguageFormatCategory.Ukrainian;
            }

            return LanguageFormatCategory.Other;
        }

        private void DoUkrainianFormatting(string newText)
        {
            languageChanged = true;
            // Ukrainian starts from the original look and changes font and spacing only.
            DoOriginalFormatting(newText);
            textObject.font = FontManager.instance.UkrainianBoldTMPFont;
            textObject.lineSpacing = ukrainianLineSize;
        }

        private void DoOriginalFormatting(string displayedText)
        {
            if (makeTextRTLForArabic)
            {
                textObject.alignment = originalAlignment;
            }

            textObject.font = originalFont;
            textObject.fontSize = originalFontSize;
            textObject.text = displayedText;
            textObject.fontStyle = originalFontStyle;
            textObject.transform.localPosition = originalLabelPosition;
            textObject.enableAutoSizing = originalResizeSetting;
            textObject.lineSpacing = originalLineSize;
        }

        private void DoChineseFormatting(string displayedText)
        {
            languageChanged = true;
            textObject.font = FontManager.instance.ChineseTMPFont;

            // The Chinese font replaces the original one, so bold is kept by setting the Bold
            // style when the original font's name contains "bold" in any case.
            if (originalFont.name.ToLower().Contains("bold"))
            {
                textObject.fontStyle = FontStyles.Bold;
            }

            textObject.text = displayedText;

            textObject.lineSpacing = chineseLineSize;

            if (forceMaxSize)
            {
                textObject.enableAutoSizing = false;
                // Example: a recorded size of 30 with chineseExtraFontSize 4 gives 34; auto-sizing
                // is turned off first so it does not pick its own size.
                textObject.fontSize = originalFontSize + chineseExtraFontSize;
            }
        }

        public void DoArabicFormatting(string text)
        {
            languageChanged = true;
            // Saved before fixing so RefixArabicText can start again from the raw text.
            arabicUnfixedText = text;
            if (_allowFixArabicAtStart)
            {
                text = ArabicFixer.Fix(text, true);
            }

            textObject.font = FontManager.instance.ArabicTMPFont;

            textObject.lineSpacing = arabicLineSize;

            if (originalFont && originalFont.name.ToLower().Contains("bold"))
            {
                textObject.fontStyle = FontStyles.Bold;
            }

            if (forceMaxSize)
            {
                textObject.enableAutoSizing = false;
                // Size is set before the multi-line pass because that pass is given
                // textObject.fontSize.
                textObject.fontSize = originalFontSize + arabicExtraFontSize;
            }

            if (fixArabicMultiline)
            {
                // Lines are measured against the width recorded in Start, truncated to an int.
                text = ArabicFixer.GetCorrectMultiLineTextTMP(textObject, text, (int)originalLabelWidth, textObject.fontSize);
            }

            textObject.text = text;

            // Right alignment applies only when RTL is on and alignment is not pinned; otherwise
            // the label is moved back to its recorded position.
            if (makeTextRTLForArabic && !alwaysKeepAlignment)
            {
                textObject.alignment = TextAlignmentOptions.Right;
            }
            else
            {
                textObject.transform.localPosition = originalLabelPosition;
            }
        }

        /// <summary>
        /// Must be run through StartCoroutine; it repeats the full localise and format pass one
        /// frame later.
        /// </summary>
        public IEnumerator RefreshLabel()
        {
            yield return null;//wait for next frame to refresh the label, for issues with USB keyboard or gamepad input

            LocaliseAndFormatToCurrentLanguage();
        }

        /// <summary>
        /// After 0.2 seconds re-fixes arabicUnfixedText and wraps it to the label's width at that
        /// moment rather than the recorded width; outside Arabic it ends without waiting.
        /// </summary>
        public IEnumerator RefixArabicText()
        {
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                yield return new WaitForSeconds(0.2f);

                string text = ArabicFixer.Fix(arabicUnfixedText, true);
                text = ArabicFixer.GetCorrectMultiLineTextTMP(textObject, text, (int)textObject.rectTransform.rect.width, textObject.fontSize);
                textObject.text = text;
            }
        }

        /// <summary>
        /// Rewrites space-separated words holding both an opening color tag and a closing tag;
        /// other words pass through, and words are rejoined with single spaces, so empty entries
        /// from repeated spaces keep the spacing.
        /// </summary>
        public string ParseArabicText(string _text)
        {
            List<string> split = _text.Split(" ").ToList<string>();
            string output_text = "";
            for (int i = 0; i < split.Count; i++)
            {
                if (split[i].Contains("<color=") && split[i].Contains("</color>"))
                {
                    // Example: "<color=red>word</color>" split on the angle brackets and reversed,
                    // with empty pieces dropped, gives "/color", "word", "color=red"; wrapping
                    // items 0 and 2 in brackets yields "</color>word<color=red>".
                    string[] splitt = split[i].Split(new[] { '<', '>' }).Reverse().ToArray().RemoveEmptyEntries();
                    string tempp = "";
                    for (int j = 0; j < splitt.Length; j++)
                    {
                        if (splitt[j] != "")
                        {
                            if (j == 0 || j == 2)
                                splitt[j] = "<" + splitt[j] + ">";
                            tempp += splitt[j];
                        }
                    }

                    // The word is replaced only when something was rebuilt.
                    if (tempp != "")
                        split[i] = tempp;
                }
                output_text += i == 0 ? split[i] : " " + split[i];
            }

            return output_text;
        }
    }
}
