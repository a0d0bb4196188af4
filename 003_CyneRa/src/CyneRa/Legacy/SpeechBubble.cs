/*
 * Shows a localized, randomly chosen line in an animated speech bubble. Awake caches the label's
 * width and its original fonts. SaySomething picks a key from the requested category, fills in
 * placeholders, re-wraps Arabic text and calls ApplyLocalisedFont before setting the label and
 * popping the bubble open. ApplyLocalisedFont does nothing until Awake has cached the fonts,
 * because it needs them to restore non-Chinese text.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using CyneRa.Legacy;
using GardaZo;
using ArabicSupport;
using SmartLocalization;

namespace CyneRa.Legacy
{
	public class SpeechBubble : MonoBehaviour
	{
		[SerializeField]private GameObject speechBubbleObject;
		[SerializeField]private UILabel speechLabel;

		[SerializeField]private SpeechKey[] speechKeys;
		[SerializeField] int originalLabelWidth;
		[SerializeField]
		int additionalWidthForArabic = 0;

		private void Awake()
		{
			originalLabelWidth = speechLabel.width + additionalWidthForArabic;
			_originalNguiFont = speechLabel.font;
			_originalTrueTypeFont = speechLabel.trueTypeFont;
			// Records which kind of font the label started with, so the matching kind can be
			// restored after Chinese text has swapped in a TrueType font.
			_originalUsedTrueType = speechLabel.trueTypeFont != null;
			_fontCached = true;
		}

		public void Hide()
		{
			speechBubbleObject.SetActive(false);
		}

		public void SaySomething(string category, string stringArg = "")
		{
			var textToSay = string.Empty;

			SpeechKey speechKey = GetSpeechKeyByCategory(category);

			if (speechKey != null)
			{
				// The upper bound of the integer Random.Range is exclusive, so with three keys the
				// index is 0, 1 or 2.
				var key = speechKey.keys[UnityEngine.Random.Range(0, speechKey.keys.Length)];
				// When the localization text is missing, the method returns before the scale
				// reset, so the bubble keeps whatever it was showing.
				if (string.IsNullOrEmpty(LanguageManager.Instance.GetTextValue(key)))
				{
					Debug.LogError("Localization doesn't contain \"" + key + "\"");
					return;
				}
				textToSay = LanguageManager.Instance.GetTextValue(key)
					.Replace("<arg>", SocialManager.Instance.m_sUsername);

				// At most one of these placeholders is filled, checked in this order. A line
				// holding both <cost> and <string> keeps <string> unreplaced.
				if(textToSay.Contains("<tok>"))
				{
					textToSay = textToSay.Replace("<tok>", ShapeExplorer.Instance.displayCard.dataModelMesh.cost.ToString());
				}
else if(textToSay.Contains("<cost>"))
			{textToSay = textToSay.Replace("<cost>", DesignManager.Instance.selectedDesign.cost.ToString());}
else if(textToSay.Contains("<string>"))
				{
					textToSay = textToSay.Replace("<string>", stringArg);
				}

				// Added to fix arabic sentence
				if (ArabicFixer.IsCurrentLanguageArabic == true)
				{
					// Get correct font
					var font = speechLabel.bitmapFont;
					var fontSize = speechLabel.ArabicFontSize;
					// Arabic text is re-wrapped to the label's width with its bitmap font and
					// Arabic size before it is assigned.
					textToSay = ArabicFixer.GetCorrectMultiLineText (textToSay, speechLabel.width, font, fontSize); 
				}
				// End Added to fix arabic sentence 
				// Added to fix arabic and multi language support
				ApplyLocalisedFont();
				// End Added to fix arabic and multi language support
				speechLabel.text = textToSay;
			}

			// The scale is zeroed so each shown line grows from nothing. An unknown category
			// leaves the text empty, which hides the bubble.
			speechBubbleObject.transform.localScale = Vector3.zero;

			if (textToSay != "")
			{
				speechBubbleObject.SetActive(true);
				iTween.ScaleTo(speechBubbleObject, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBack"));
			}
			else
			{
				speechBubbleObject.SetActive(false);
			}
		}

		/// <summary>
		/// Returns the first entry whose category matches exactly, or null when none match.
		/// </summary>
		private SpeechKey GetSpeechKeyByCategory(string category)
		{
			foreach (SpeechKey t in speechKeys)
			{
				if (t.category == category)
				{
					return t;
				}
			}
			return null;
		}

		/// <summary>
		/// Static, so the Chinese font is loaded from Resources once and shared by every bubble. If
		/// loading fails, the label keeps its current font.
		/// </summary>
		private static Font s_simplifiedChineseFont;
		private const string SimplifiedChineseFontResourcePath = "Fonts/Chinese/NotoSansSC-Regular";
		private UIFont _originalNguiFont;
		private Font _originalTrueTypeFont;
		private bool _originalUsedTrueType;
		private bool _fontCached;

		/// <summary>
		/// Simplified Chinese always uses the loaded TrueType font. Other languages get back the
		/// font kind the label had in Awake, and fonts are reassigned only when they differ.
		/// </summary>
		private void ApplyLocalisedFont()
		{
			if (speechLabel == null || !_fontCached)
			{
				return;
			}

			if (LanguageManager.HasInstance && LanguageManager.Instance.IsCurrentLanguageSimplifiedChinese)
			{
				if (s_simplifiedChineseFont == null)
				{
					s_simplifiedChineseFont = Resources.Load<Font>(SimplifiedChineseFontResourcePath);
				}

				if (s_simplifiedChineseFont != null && speechLabel.trueTypeFont != s_simplifiedChineseFont)
				{
					speechLabel.trueTypeFont = s_simplifiedChineseFont;
				}
				return;
			}

			if (_originalUsedTrueType)
			{
				if (_originalTrueTypeFont != null && speechLabel.trueTypeFont != _originalTrueTypeFont)
				{
					speechLabel.trueTypeFont = _originalTrueTypeFont;
				}
			}
			else if (_originalNguiFont != null && speechLabel.font != _originalNguiFont)
			{
				speechLabel.font = _originalNguiFont;
			}
		}

		[Serializable]
		public class SpeechKey
		{
			public string category;
			public string[] keys;
		}
	}
}
