using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Sits beside an NGUI UILabel: shows the text of localizedKey in the current language, when
    /// enabled and on each language change. Code that sets the label's text itself disables or
    /// removes this component first.
    /// </summary>
    public class SL_NGUILabel : MonoBehaviour
    {
        public string localizedKey = "INSERT_KEY_HERE";

        private void OnEnable()
        {
            if (!LanguageManager.HasInstance)
            {
                return;
            }
            LanguageManager.Instance.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(LanguageManager.Instance);
        }

        private void OnDisable()
        {
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        private void OnChangeLanguage(LanguageManager languageManager)
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null)
            {
                label.text = languageManager.GetTextValue(localizedKey);
            }
        }
    }
}
