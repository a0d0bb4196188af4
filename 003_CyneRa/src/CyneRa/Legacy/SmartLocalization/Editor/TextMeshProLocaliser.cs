/*
 * Localises a TextMeshPro UGUI label by key and adjusts its font, size, line spacing, alignment
 * and style for each language category. Awake records the label's original formatting and
 * subscribes to language changes. Each localisation first restores that recorded formatting and
 * then adds the language's offsets, so repeated switches don't stack them. When the serialized key
 * is empty, the text is set in code through LocalisationKey.
 */
using System;
using SmartLocalization;
using SmartLocalization.Editor;
using TMPro;
using UnityEngine;

namespace SmartLocalization.Editor
{
    /// <summary>
    /// An extension to allow localization in gameobjects with TextMeshProGUIText script.
    /// </summary>
    public class TextMeshProLocaliser : MonoBehaviour
    {
        /// <summary>
        /// When left unset, Awake falls back to the TextMeshProUGUI on this GameObject.
        /// </summary>
        [SerializeField, UnityEngine.Tooltip("Set this if you have multiple text objects in this gameobject... Why do you have that?")]
        private TextMeshProUGUI _textDisplay;

        [Header("Arabic"), UnityEngine.Tooltip("Makes it so Arabic can be left justified if it is set that way already."), SerializeField]
        private bool _arabicForceKeepAlignment;

        /// <summary>
        /// Added on top of the fixed Arabic constants, so each label can tune its own size and
        /// spacing.
        /// </summary>
        [SerializeField] private float _arabicExtraFontSize;
        [SerializeField] private float _arabicLineSpacingOffset;

        [Header("Chinese"), SerializeField]
        private float _chineseExtraFontSize;

        [SerializeField, UnityEngine.Tooltip("Use empty to handle setting the localised text in code instead.")]
        private string _localisationKey = string.Empty;

        /// <summary>
        /// Captured once in Awake; ApplyOriginalFormatting restores from these before any
        /// language's formatting is applied.
        /// </summary>
        private TMP_FontAsset _fontAssetOriginal;
        private TextAlignmentOptions _alignmentOriginal;
        private FontStyles _fontStyleOriginal;
        private float _lineSpacingOriginal;
        private float _fontSizeOriginal;

        /// <summary>
        /// Offsets are added to the recorded originals, not assigned: an original line spacing of 0
        /// with a per-label Arabic offset of 10 ends at -97.
        /// </summary>
        private const float ArabicConstantLineSpacingOffset = -107f;
        private const float UkrainianConstantLineSpacingOffset = -20f;

        private const float ArabicConstantExtraFontSize = 2f;
        private const float ChineseConstantExtraFontSize = 4f;

        /// <summary>
        /// Write-only: setting it stores the key and localises straight away, without the empty-key
        /// check used by Awake and OnChangeLanguage.
        /// </summary>
        public string LocalisationKey
        {
            set
            {
                _localisationKey = value;
                LocaliseTextToCurrentLanguage(_localisationKey);
            }
        }

        /// <summary>
        /// A case-insensitive name test on the original font asset; it decides whether the
        /// replacement font gets a bold style.
        /// </summary>
        private bool OriginalFontAssetIsBold => _fontAssetOriginal.name.ToLower().Contains("bold");

        #region Unity

        private void Awake()
        {
            if (_textDisplay == null)
            {
                _textDisplay = GetComponent<TextMeshProUGUI>();
            }

            // The originals are recorded before any localisation touches the label, so Awake must
            // run before the first LocaliseTextToCurrentLanguage.
            _fontAssetOriginal = _textDisplay.font;
            _alignmentOriginal = _textDisplay.alignment;
            _fontStyleOriginal = _textDisplay.fontStyle;
            _lineSpacingOriginal = _textDisplay.lineSpacing;
            _fontSizeOriginal = _textDisplay.fontSize;

            // Unsubscribed in OnDestroy.
            LanguageManager.Instance.OnChangeLanguage += OnChangeLanguage;

            if (_localisationKey != string.Empty)
            {
                LocaliseTextToCurrentLanguage(_localisationKey);
            }
        }

        private void OnDestroy()
        {
            // Checks HasInstance instead of reading Instance during teardown.
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        #endregion

        #region Private methods

        private void LocaliseTextToCurrentLanguage(string localisationKey)
        {
            var localizedText = LanguageManager.Instance.GetTextValue(localisationKey);
            var languageFormatCategory = LocalisedTextExtension.GetCurrentLanguageFormattingType();

            // Resetting first means every language starts from the same base; without it, Arabic's
            // -107 line spacing would add up on every language change.
            ApplyOriginalFormatting();

            switch (languageFormatCategory)
            {
                case LocalisedTextExtension.LanguageFormatCategory.Arabic:
                    ApplyArabicFormatting();
                    break;
                case LocalisedTextExtension.LanguageFormatCategory.Chinese:
                    ApplyChineseFormatting();
                    break;
                case LocalisedTextExtension.LanguageFormatCategory.Ukrainian:
                    ApplyUkrainianFormatting();
                    break;
                case LocalisedTextExtension.LanguageFormatCategory.Other:
                default:
                    break;
            }

            _textDisplay.text = localizedText;
        }

        private void ApplyArabicFormatting()
        {
            // Arabic gets a font swap, line spacing and size offsets, and right alignment in place
            // of left unless _arabicForceKeepAlignment is set. Example: size 24 with an extra size
            // of 1 becomes 24 + 2 + 1 = 27.
            _textDisplay.font = FontManager.instance.ArabicTMPFont;

            _textDisplay.lineSpacing += ArabicConstantLineSpacingOffset + _arabicLineSpacingOffset;

            _textDisplay.fontSize += ArabicConstantExtraFontSize + _arabicExtraFontSize;

            // Tested against the recorded original, which after the reset matches the current
            // alignment.
            if (!_arabicForceKeepAlignment && IsLeftAligned(_alignmentOriginal))
            {
                _textDisplay.alignment = GetRightAligned(_textDisplay.alignment);
            }

            // The replacement is a different font asset, so an originally bold font is reproduced
            // by adding the Bold style.
            if (OriginalFontAssetIsBold)
            {
                _textDisplay.fontStyle = GetBolded(_textDisplay.fontStyle);
            }
        }

        private void ApplyChineseFormatting()
        {
            _textDisplay.font = FontManager.instance.ChineseTMPFont;
            // Example: an original size of 24 with an extra size of 1 gives 24 + 4 + 1 = 29.
            _textDisplay.fontSize += ChineseConstantExtraFontSize + _chineseExtraFontSize;

            if (OriginalFontAssetIsBold)
            {
                _textDisplay.fontStyle = GetBolded(_textDisplay.fontStyle);
            }
        }

        private void ApplyUkrainianFormatting()
        {
            // Ukrainian uses the bold Ukrainian font and a fixed -20 line spacing offset, with no
            // per-label fields.
            _textDisplay.font = FontManager.instance.UkrainianBoldTMPFont;

            _textDisplay.lineSpacing += UkrainianConstantLineSpacingOffset;
        }

        private void ApplyOriginalFormatting()
        {
            _textDisplay.font = _fontAssetOriginal;
            _textDisplay.alignment = _alignmentOriginal;
            _textDisplay.fontStyle = _fontStyleOriginal;
            _textDisplay.lineSpacing = _lineSpacingOriginal;
            _textDisplay.fontSize = _fontSizeOriginal;
        }

        private void OnChangeLanguage(LanguageManager languageManagerInstance)
        {
            if (_localisationKey != string.Empty)
            {
                LocaliseTextToCurrentLanguage(_localisationKey);
            }
        }

        private static FontStyles GetBolded(FontStyles fontStyle)
        {
            return fontStyle.Add(FontStyles.Bold);
        }

        /// <summary>
        /// Called only for left-aligned labels: drops the Left horizontal option and adds Right.
        /// </summary>
        private static TextAlignmentOptions GetRightAligned(TextAlignmentOptions alignmentOptions)
        {
            alignmentOptions = alignmentOptions.Remove(HorizontalAlignmentOptions.Left);
            alignmentOptions = alignmentOptions.Add(HorizontalAlignmentOptions.Right);

            return alignmentOptions;
        }

        private static bool IsLeftAligned(TextAlignmentOptions alignmentOptions) =>
            alignmentOptions.Has(HorizontalAlignmentOptions.Left);

        #endregion
    }
}
