using UnityEngine;
namespace CyneRa.Legacy
{
    [System.Serializable]
    public class Language
    {
        /// <summary>
        /// Code compared against the current language to pick these display settings.
        /// </summary>
        public string languageCode; // Language code (e.g. "en", "es", "hu", "ja", "nl", "pt" , "ru", "zu-ZA", "zh-CN", "zh-TW", "ko" ...). 

        public Color spriteColor;

        public Color labelColor;

        public string labelText;

        public int fontSize;
    }
}
