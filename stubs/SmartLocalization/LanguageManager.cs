// Stand-in for SmartLocalization.LanguageManager (Smart Localization, with the app's own IsCurrentLanguage* members): reads the languages and texts from the Resources the package ships them in — "Localization/AvailableCultures" (culture list XML) and "Localization/Language.<code>" (.resx XML) — and raises OnChangeLanguage when the language changes.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager : MonoBehaviour
    {
        public const string DefaultLanguageCode = "en";
        const string ResourceFolder = "Localization/";

        static LanguageManager s_Instance;

        readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();
        bool m_HasFile;
        SmartCultureInfoCollection m_Cultures;

        public event ChangeLanguageEventHandler OnChangeLanguage;

        /// <summary>The manager, made (kept across scenes) on first use, with the default language loaded.</summary>
        public static LanguageManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("LanguageManager");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<LanguageManager>();
                }
                return s_Instance;
            }
        }

        public static bool HasInstance => s_Instance != null;

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        /// <summary>The languages of the AvailableCultures resource (the default language alone when there is none).</summary>
        public SmartCultureInfoCollection GetAvailableLanguages
        {
            get
            {
                if (m_Cultures == null) m_Cultures = LoadCultures();
                return m_Cultures;
            }
        }

        public bool IsCurrentLanguageSimplifiedChinese => Code == "zh-CHS" || Code == "zh-CN" || Code == "zh-Hans";
        public bool IsCurrentLanguageTraditionalChinese => Code == "zh-CHT" || Code == "zh-HK" || Code == "zh-TW" || Code == "zh-Hant";
        public bool IsCurrentLanguageUkrainian => Code == "uk" || Code == "uk-UA";

        string Code => CurrentlyLoadedCulture?.languageCode;

        void Awake()
        {
            if (s_Instance == null) s_Instance = this;
            if (CurrentlyLoadedCulture == null) Load(GetAvailableLanguages.FindCulture(DefaultLanguageCode) ?? new SmartCultureInfo(DefaultLanguageCode, "English", "English", false));
        }

        void OnDestroy()
        {
            if (s_Instance == this) s_Instance = null;
        }

        /// <summary>The text of a key in the current language, or null when there is none. Without the language's file
        /// (the texts are assets, not in the source) every key stands for its own text.</summary>
        public string GetTextValue(string key)
        {
            if (!m_HasFile) return key;
            return key != null && m_Texts.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>The app's overload (whether to fix Arabic, and the label the text goes to): with the flag, Arabic text comes
        /// fixed for display (right to left), as its callers put it on labels as it is and ask for it without the flag where they
        /// keep the unfixed text or fix it themselves.</summary>
        public string GetTextValue(string key, bool fixArabic, UILabel label = null)
        {
            var text = GetTextValue(key);
            return fixArabic && ArabicSupport.ArabicFixer.IsCurrentLanguageArabic ? ArabicSupport.ArabicFixer.Fix(text) : text;
        }

        public bool HasKey(string key) { return key != null && m_Texts.ContainsKey(key); }

        public bool IsCultureSupported(string languageCode)
        {
            return GetAvailableLanguages.FindCulture(languageCode) != null;
        }

        public void ChangeLanguage(string languageCode)
        {
            var culture = GetAvailableLanguages.FindCulture(languageCode);
            if (culture == null)
            {
                Debug.LogError("LanguageManager: language '" + languageCode + "' is not supported");
                return;
            }
            ChangeLanguage(culture);
        }

        public void ChangeLanguage(SmartCultureInfo culture)
        {
            if (culture == null) return;
            Load(culture);
            OnChangeLanguage?.Invoke(this);
        }

        void Load(SmartCultureInfo culture)
        {
            CurrentlyLoadedCulture = culture;
            m_Texts.Clear();
            var asset = Resources.Load<TextAsset>(ResourceFolder + "Language." + culture.languageCode);
            m_HasFile = asset != null;
            if (asset == null) return;
            foreach (var data in XDocument.Parse(asset.text).Root.Elements("data"))
            {
                var name = (string)data.Attribute("name");
                if (name != null) m_Texts[name] = (string)data.Element("value") ?? "";
            }
        }

        static SmartCultureInfoCollection LoadCultures()
        {
            var cultures = new SmartCultureInfoCollection();
            var asset = Resources.Load<TextAsset>(ResourceFolder + "AvailableCultures");
            if (asset != null)
            {
                foreach (var info in XDocument.Parse(asset.text).Root.Descendants("SmartCultureInfo"))
                {
                    cultures.cultureInfos.Add(new SmartCultureInfo(
                        (string)info.Element("languageCode"), (string)info.Element("englishName"),
                        (string)info.Element("nativeName"), string.Equals((string)info.Element("isRightToLeft"), "true", StringComparison.OrdinalIgnoreCase)));
                }
            }
            if (cultures.FindCulture(DefaultLanguageCode) == null && cultures.cultureInfos.Count == 0)
                cultures.cultureInfos.Add(new SmartCultureInfo(DefaultLanguageCode, "English", "English", false));
            return cultures;
        }
    }
}
