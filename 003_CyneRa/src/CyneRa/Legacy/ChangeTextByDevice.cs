using UnityEngine;
using SmartLocalization;
using ArabicSupport;


namespace CyneRa.Legacy
{
    public class ChangeTextByDevice : MonoBehaviour
    {
        public string windowsKey;
        public string macKey;
        public string otherKey;
        public string iOSKey;
        public string androidTouchKey;
        public string androidNoTouchKey;

        private NGUIText.Alignment originalAlignment;
        private bool hasBeenArabic;

        void Start()
        {
            var uiLabel = GetComponent<UILabel>();

            string txt = null;

            var correctKey = GetCorrectOSKey();
            txt = LanguageManager.Instance.GetTextValue(correctKey);
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                uiLabel.textBeforeFixes = txt;
                txt = ArabicFixer.Fix(txt);
                txt = ArabicFixer.GetCorrectMultiLineText(txt, uiLabel.width, uiLabel.bitmapFont, uiLabel.ArabicFontSize);
                uiLabel.alignment = NGUIText.Alignment.Right;
                hasBeenArabic = true;
            }
            else if (hasBeenArabic)
            {
                uiLabel.alignment = originalAlignment;
                hasBeenArabic = false;
            }
            uiLabel.text = txt;
        }

        private string GetCorrectOSKey()
        {
#if UNITY_EDITOR
            return windowsKey;
#elif UNITY_STANDALONE_WIN
            return windowsKey;
#elif UNITY_ANDROID
            if (PlatformManager.Instance.Platform == PlatformManager.PlatformType.MobileNoMouse)
            {
                return androidTouchKey;
            }
            else
            {
                return androidNoTouchKey;
            }
#elif UNITY_IOS || UNITY_IPHONE
            return iOSKey;
#elif UNITY_STANDALONE_OSX
            return macKey;
#else
            return otherKey;
#endif
        }
    }
}
