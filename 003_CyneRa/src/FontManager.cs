using SmartLocalization;
using TMPro;
using UnityEngine;

/// <summary>
/// Holds the font assets for the languages whose glyphs the default fonts lack (Arabic, Chinese,
/// Ukrainian), and maps a text's original font to the one to use in the current language.
/// </summary>
public class FontManager : MonoBehaviour
{
    public static FontManager instance;

    public TMP_FontAsset ArabicTMPFont;
    public TMP_FontAsset ChineseTMPFont;
    public TMP_FontAsset UkrainianBoldTMPFont;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The font for the current language: the language's own font where it has one (and it is set),
    /// otherwise the original.
    /// </summary>
    public TMP_FontAsset GetFontAsset(TMP_FontAsset originalFont)
    {
        LanguageManager languageManager = LanguageManager.Instance;
        if (languageManager == null || languageManager.CurrentlyLoadedCulture == null)
        {
            return originalFont;
        }
        TMP_FontAsset languageFont = null;
        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
        {
            languageFont = ArabicTMPFont;
        }
        else if (languageManager.IsCurrentLanguageSimplifiedChinese || languageManager.IsCurrentLanguageTraditionalChinese)
        {
            languageFont = ChineseTMPFont;
        }
        else if (languageManager.IsCurrentLanguageUkrainian)
        {
            languageFont = UkrainianBoldTMPFont;
        }
        return languageFont != null ? languageFont : originalFont;
    }
}
