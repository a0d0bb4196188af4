/*
 * Keeps a TextMeshPro label in the current language: it looks up a key through LanguageManager,
 * applies optional format arguments and case rules, then sets font, size, spacing and alignment
 * for the language group. Awake assigns the initial key, and Start caches the label's original
 * look before subscribing to language changes. Every change reruns
 * LocaliseAndFormatToCurrentLanguage, which chooses a formatting routine with
 * GetCurrentLanguageFormattingType. Several routines restore from the cached originals, so
 * GetCacheData must run before them. With _ignoreKeyChanges set, key lookups are skipped and the
 * label's current text is only restyled.
 */
using CyneRa.Utilities;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using SmartLocalization;
using ArabicSupport;

using TMPro;

namespace CyneRa.Common
{
[RequireComponent(typeof(TMP_Text))]
public class LocalizedTextExtension : MonoBehaviour
{
    /// <summary>
    /// Sentinel key held by the key fields until a real key is assigned.
    /// </summary>
    private const string _keyDefaultValue = "INSERT_KEY_KERE";

    /// <summary>
    /// Write-only: assigning a key immediately tries to show its translation.
    /// </summary>
    public string LocalisedKey
    {
        set
        {
            this._localisedKey = value;
            this.OnKeyChanged(value);
        }
    }

    private void Awake()
    {
        this._textObject = base.GetComponent<TMP_Text>();
        if (this._textObject == null)
        {
            DebugLogUtils.LogErrorRelease("null uiLabel on UGUILabel " + base.transform.name);
            return;
        }

        // Labels flagged for runtime keys skip the initial key, so the inspector default is never
        // looked up.
        if (_isRuntimeAssignLocalisedKey)
        {
            Debug.Log($"<color=blue>[{_textObject}]</color>: <color=green>this tmp object will assign localised key at runtime</color>");
            return;
        }

        if (!this._ignoreKeyChanges)
        {
            // During Awake _started is still false, so this only sets the raw translation; the
            // full formatting happens in Start.
            this.LocalisedKey = this.initialKey;
        }
    }


    /// <summary>
    /// The original look is cached before the first format pass, because the formatting routines
    /// restore fonts, sizes and positions from those cached values.
    /// </summary>
    private void Start()
    {
        GetCacheData();
        this._started = true;

        LanguageManager.Instance.OnChangeLanguage += this.OnChangeLanguage;
        this.LocaliseAndFormatToCurrentLanguage();
    }

    /// <summary>
    /// Public so the original look can be captured again, for example after the label has been
    /// changed by other code.
    /// </summary>
    public void GetCacheData()
    {
        if (_textObject == null)
        {
            _textObject = GetComponent<TMP_Text>();
        }

        this._originalAlignment = this._textObject.alignment;
        this._originalLabelWidth = this._textObject.rectTransform.rect.width;
        this._originalLabelPosition = this._textObject.transform.localPosition;
        this._originalFontSize = (float)this._textObject.fontSize;
        this._originalFont = this._textObject.font;
        this._originalFontStyle = this._textObject.fontStyle;
        this._originalResizeSetting = this._textObject.enableAutoSizing;
        this._originalLineSize = this._textObject.lineSpacing;

        this.CacheOriginalRectAfterLayout();
    }

    private void OnDestroy()
    {
        // Unsubscribes only when a LanguageManager instance exists.
        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= this.OnChangeLanguage;
        }
    }

    /// <summary>
    /// Switches the label to manual text: the keys are cleared and _ignoreKeyChanges is set. Later
    /// language changes therefore keep this text and only reapply case and font styling.
    /// </summary>
    public void SetLocalisedText(string textLocalised)
    {
        if (this._textObject == null)
        {
            this._textObject = base.GetComponent<TMP_Text>();
        }
        this.initialKey = string.Empty;
        this._localisedKey = string.Empty;
        this._ignoreKeyChanges = true;
        this._textObject.text = textLocalised;
    }

    public void SetIgnoreKeyChangesRuntime(bool b)
    {
        _ignoreKeyChanges = b;
    }

    private void OnKeyChanged(string localisationKey)
    {
        if (this._ignoreKeyChanges)
        {
            return;
        }

        if (this._textObject == null)
        {
            this._textObject = base.GetComponent<TMP_Text>();
            this.initialKey = localisationKey;
        }

        string textValue = LanguageManager.Instance.GetTextValue(localisationKey, true);

        // A key with no translation is shown as the key itself.
        if (textValue == null || textValue == "")
        {
            this._textObject.text = localisationKey;
            return;
        }
        this._textObject.text = textValue;
        if (this._started)
        {
            this.LocaliseAndFormatToCurrentLanguage();
        }
    }

    private void OnChangeLanguage(LanguageManager languageManager)
    {
        this.LocaliseAndFormatToCurrentLanguage();
    }

    public void LocaliseAndFormatToCurrentLanguage()
    {
        if (this._textObject == null)
        {
            this._textObject = base.GetComponent<TMP_Text>();
        }
        if (this._textObject == null)
        {
            DebugLogUtils.LogWarningRelease("Null uiLabel in OnChangeLanguage " + base.gameObject.name);
            return;
        }

        // In manual mode the text already on the label is the starting point; otherwise it is
        // replaced by the lookup for _localisedKey.
        string localisedText = this._textObject.text;
        if (!this._ignoreKeyChanges)
        {
            localisedText = LanguageManager.Instance.GetTextValue(this._localisedKey, false);
            if (string.IsNullOrEmpty(localisedText))
            {
                Debug.Log("missing key " + this._localisedKey + " for language code "
                    + LanguageManager.Instance.CurrentlyLoadedCulture.languageCode + $" in path: {this.transform.GetPathInHierarchy()}");
                // A missing translation shows the key in the label's original style and skips the
                // case and language steps.
                this.DoOriginalFormatting(this._localisedKey);
                return;
            }

            if (_formatArgs != null && _formatArgs.Length > 0)
            {
                // Example: "Hi {0}, <arg1>" with args ["A","B"] becomes "Hi A, B", and a bare
                // "<arg>" takes the first argument. If string.Format throws, for example on "{2}"
                // with two args, the text stays unformatted and no tag replacement runs.
                try
                {
                    // 1) string.Format only handles positional placeholders ({0}, {1}…)
                    localisedText = string.Format(localisedText, _formatArgs);

                    // 2) Optional: replace <arg0>, <arg1>… etc.
                    for (int i = 0; i < _formatArgs.Length; i++)
                        localisedText = localisedText.Replace($"<arg{i}>", _formatArgs[i]);

                    // 3) Optional: maintain <arg> support
                    if (_formatArgs.Length > 0)
                        localisedText = localisedText.Replace("<arg>", _formatArgs[0]);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"{this} Format failed on key '{_localisedKey}' with args count {_formatArgs.Length}: {ex.Message}");
                }
            }
        }
        if (this._forceUpperCase)
        {
            localisedText = localisedText.ToUpper();
        }
        else if (this._upperCaseFirstLetter && localisedText.Length > 0)
        {
            // Capitalises the first character and lowercases the rest, so "hELLO world" becomes
            // "Hello world". _forceUpperCase takes priority when both are set.
            localisedText = localisedText.Substring(0, 1).ToUpper() + localisedText.Substring(1).ToLower();
        }
        switch (GetCurrentLanguageFormattingType())
        {
            case LanguageFormatCategory.Arabic:
                this.DoArabicFormatting(localisedText);
                break;
            case LanguageFormatCategory.Chinese:
                this.DoChineseFormatting(localisedText);
                break;
            case LanguageFormatCategory.Ukrainian:
                this.DoUkrainianFormatting(localisedText);
                break;

            case LanguageFormatCategory.Spinash:
                this.DoSpinashFormatting(localisedText);
                break;
            case LanguageFormatCategory.Other:
                // Once an Arabic, Chinese or Ukrainian pass has run, _languageChanged stays true,
                // so every later pass for other languages restores the cached original style
                // instead of only setting the text.
                if (this._languageChanged)
                {
                    this.DoOriginalFormatting(localisedText);
                    return;
                }
                this._textObject.text = localisedText;
                break;
        }
    }

    /// <summary>
    /// Checks are ordered: Arabic first, then either Chinese variant, then Ukrainian, then the
    /// language code "es"; anything else is Other.
    /// </summary>
    public static LanguageFormatCategory GetCurrentLanguageFormattingType()
    {
        if (ArabicFixer.IsCurrentLanguageArabic)
            return LanguageFormatCategory.Arabic;

        if (LanguageManager.Instance.IsCurrentLanguageTraditionalChinese || LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese)
            return LanguageFormatCategory.Chinese;

        if (LanguageManager.Instance.IsCurrentLanguageUkrainian)
            return LanguageFormatCategory.Ukrainian;

        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "es")
            return LanguageFormatCategory.Spinash;

        return LanguageFormatCategory.Other;
    }

    /// <summary>
    /// Sets _languageChanged so that switching back to an Other language restores the original
    /// style.
    /// </summary>
    private void DoUkrainianFormatting(string newText)
    {
        this._languageChanged = true;
        // Ukrainian starts from the original look and changes font and spacing only.
        this.DoOriginalFormatting(newText);
        this._textObject.font = FontManager.instance.UkrainianBoldTMPFont;
        this._textObject.lineSpacing = this._ukrainianLineSize;
    }

    /// <summary>
    /// Alignment is restored only when RTL handling is enabled, since only then can the Arabic pass
    /// have changed it.
    /// </summary>
    private void DoOriginalFormatting(string displayedText)
    {
        if (this._makeTextRTLForArabic)
        {
            this._textObject.alignment = this._originalAlignment;
        }
        this._textObject.font = this._originalFont;
        this._textObject.fontSize = this._originalFontSize;
        this._textObject.text = displayedText;
        this._textObject.fontStyle = this._originalFontStyle;
        this._textObject.transform.localPosition = this._originalLabelPosition;
        this._textObject.enableAutoSizing = this._originalResizeSetting;
        this._textObject.lineSpacing = this._originalLineSize;
    }

    /// <summary>
    /// The Chinese font gets a bold style when the original font's name contains "bold". With
    /// _forceMaxSize, auto-sizing is turned off and the size becomes original plus the extra
    /// amount; with the defaults, 30 becomes 34.
    /// </summary>
    private void DoChineseFormatting(string displayedText)
    {
        this._languageChanged = true;
        this._textObject.font = FontManager.instance.ChineseTMPFont;
        if (_originalFont.name.ToLower().Contains("bold"))
        {
            this._textObject.fontStyle = FontStyles.Bold;
        }

        this._textObject.text = displayedText;
        this._textObject.lineSpacing = this._chineseLineSize;

        if (_forceMaxSize)
        {
            this._textObject.enableAutoSizing = false;
            this._textObject.fontSize = this._originalFontSize + (float)this._chineseExtraFontSize;
        }
    }

    /// <summary>
    /// Restores the original font, size, style and auto-size setting and applies its own line
    /// spacing; unlike DoOriginalFormatting it leaves the position unchanged and does not set
    /// _languageChanged.
    /// </summary>
    private void DoSpinashFormatting(string displayedText)
    {
        if (this._makeTextRTLForArabic)
        {
            this._textObject.alignment = this._originalAlignment;
        }
        this._textObject.font = this._originalFont;
        this._textObject.fontSize = this._originalFontSize;
        this._textObject.text = displayedText;
        this._textObject.fontStyle = this._originalFontStyle;

        this._textObject.enableAutoSizing = this._originalResizeSetting;
        this._textObject.lineSpacing = this._spinashLineSize;
    }

    public void DoArabicFormatting(string text)
    {
        this._languageChanged = true;
        // Keeps the text as it was before ArabicFixer changed it.
        this.arabicUnfixedText = text;
        if (this._allowFixArabicAtStart)
        {
            text = ArabicFixer.Fix(text);
        }

        // Font and size are set before the multi-line step, so line wrapping is measured with the
        // final Arabic font and size against the cached original width.
        this._textObject.font = FontManager.instance.ArabicTMPFont;
        this._textObject.lineSpacing = this._arabicLineSize;

        if (_originalFont && _originalFont.name.ToLower().Contains("bold"))
        {
            this._textObject.fontStyle = FontStyles.Bold;
        }

        if (this._forceMaxSize)
        {
            this._textObject.enableAutoSizing = false;
            this._textObject.fontSize = this._originalFontSize + (float)this._arabicExtraFontSize;
        }

        if (this._fixArabicMultiline)
        {
            text = ArabicFixer.GetCorrectMultiLineTextTMP(this._textObject, text, (int)this._originalLabelWidth, this._textObject.fontSize);
        }

        this._textObject.text = FixReversedColorTags(text);

        if (!this._makeTextRTLForArabic)
        {
            return;
        }

        // With the default _alwaysKeepAlignment of true, the alignment is kept even when RTL
        // handling is on.
        if (!this._alwaysKeepAlignment)
        {
            this._textObject.alignment = TextAlignmentOptions.MidlineRight;
        }
    }

    private IEnumerator CacheOriginalRectAfterLayout()
    {
        yield return new WaitForEndOfFrame();
        _originalTextRect = this._textObject.rectTransform.rect;
    }

    /// <summary>
    /// Rewrites each span where a closing color tag is followed by plain text and then an opening
    /// tag, trimming the whitespace around the text. For example, "x&lt;/color&gt; hi
    /// &lt;color=#f00&gt;y" becomes "x&lt;color=#f00&gt;hi&lt;/color&gt;y".
    /// </summary>
    private string FixReversedColorTags(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        var pattern = @"(?s)</color>\s*([^<>]+?)\s*<color=([^>]+)>";
        var regex = new Regex(pattern, RegexOptions.Compiled);

        text = regex.Replace(text, m =>
        {
            var innerText = m.Groups[1].Value;
            var colorValue = m.Groups[2].Value;
            return $"<color={colorValue}>{innerText}</color>";
        });

        return text;
    }

    /// <summary>
    /// The arguments are used on the next format pass; setting them does not refresh the label by
    /// itself.
    /// </summary>
    public void SetFormatArgs(params string[] args)
    {
        _formatArgs = args;
    }

    public enum LanguageFormatCategory
    {
        Arabic,
        Chinese,
        Ukrainian,
        Spinash,
        Other,
    }

    /// <summary>
    /// The key currently shown; it changes only through the LocalisedKey setter or
    /// SetLocalisedText.
    /// </summary>
    private string _localisedKey = LocalizedTextExtension._keyDefaultValue;

    public string initialKey = LocalizedTextExtension._keyDefaultValue;
    [Header("Formatting Arguments (for {0} or <arg> replacements)")]
    [SerializeField] private string[] _formatArgs;

    [Header("Arabic Support")]
    [SerializeField]
    private bool _makeTextRTLForArabic = true;
    [SerializeField]
    private bool _fixArabicMultiline = true;
    [SerializeField]
    private bool _allowFixArabicAtStart = true;

    [Header("General Setting")]
    [SerializeField]
    private bool _alwaysKeepAlignment = true;
    [SerializeField]
    private bool _forceUpperCase;
    [SerializeField]
    private bool _upperCaseFirstLetter;
    [SerializeField]
    private bool _forceMaxSize = true;

    [Header("Language Setting")]
    [SerializeField]
    private int _arabicExtraFontSize = 2;
    [SerializeField]
    private int _chineseExtraFontSize = 4;
    [SerializeField]
    private int _ukrainianExtraFontSize;
    [SerializeField]
    private int _spinashExtraFontSize;
    [SerializeField]
    private float _arabicLineSize = -107f;
    [SerializeField]
    private float _chineseLineSize;
    [SerializeField]
    private float _ukrainianLineSize = -20f;
    [SerializeField]
    private float _spinashLineSize;
    [SerializeField]
    private float _arabicTextHeightIncrement = 10f;

    [Tooltip("Set this to true if you are setting the localised text manually - common in popups.")]
    [SerializeField]
    private bool _ignoreKeyChanges;

    [Header("Set this to true if you are assign the localised key in runtime")]
    [SerializeField]
    private bool _isRuntimeAssignLocalisedKey;

    /// <summary>
    /// These serialized values are overwritten by GetCacheData when Start runs.
    /// </summary>
    [Header("original Setting")]
    [SerializeField]
    private float _originalLabelWidth;
    [SerializeField]
    private Vector3 _originalLabelPosition;
    [SerializeField]
    private float _originalFontSize;

    private TextAlignmentOptions _originalAlignment;
    private bool _languageChanged;
    private bool _started;
    private TMP_Text _textObject;
    private Rect _originalTextRect;
    private TMP_FontAsset _originalFont;
    private FontStyles _originalFontStyle;
    private bool _originalResizeSetting;
    private float _originalLineSize;

    /// <summary>
    /// Arabic text before ArabicFixer is applied, kept from the last Arabic pass.
    /// </summary>
    public string arabicUnfixedText;
}
}
