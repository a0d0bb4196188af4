/*
 * Builds and closes a popup of language buttons and shows the chosen language's flag colour and
 * label. The parallel arrays are indexed by LoginManager.Instance.visibleIdx, so each needs an
 * entry at that index. PopupLanguages wires each button to LanguagePicked, which switches the
 * language, refreshes the display through SetCurrentLanguage and empties the grid through
 * CloseFlags.
 */
using ArabicSupport;
using CyneRa;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy{
    public class LanguageSelector : MonoBehaviour
    {
    
        /// <summary>
        /// Data for each selectable language; a position in this array is the languageIndex that
        /// SetLanguageInfo reads.
        /// </summary>
        public Language[] languages;
        public UISprite[] selectedFlagSprite;
    
        public UIGrid[] languageButtonGrid;
        public GameObject[] languageButton;
    
        public UILabel[] languageLabel;

        public void PopupLanguages()
        {
            // An empty grid means the popup is closed, so this call opens it; otherwise the same
            // call closes it.
            if (languageButtonGrid[LoginManager.Instance.visibleIdx].transform.childCount == 0)
            {
                for (int i = 0; i < languages.Length; i++)
                {
                    // The language already loaded gets no button.
                    if (languages[i].languageCode != LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
                    {
                        GameObject button = Instantiate(languageButton[LoginManager.Instance.visibleIdx], languageButtonGrid[LoginManager.Instance.visibleIdx].transform);
                        button.name = languages[i].languageCode;
                        SetLanguageInfo(i, button.GetComponent<UISprite>(), button.GetComponentInChildren<UILabel>());

                        // NGUI resolves the target by method name, so renaming LanguagePicked
                        // breaks every button; parameter slot 0 carries the Language this button
                        // picks.
                        EventDelegate evnt = new EventDelegate(this, "LanguagePicked");
                        evnt.parameters[0] = new EventDelegate.Parameter(languages[i]);
                        button.GetComponent<UIButton>().onClick.Add(evnt);
                    }
                }
                // Reposition lays out the buttons created above.
                languageButtonGrid[LoginManager.Instance.visibleIdx].Reposition();
            }
            else
            {
                CloseFlags();
            }
        }

        public void LanguagePicked(Language language)
        {
            // Picking the current language skips the change and the social update but still
            // refreshes the display and closes the popup.
            if (language.languageCode != LanguageManager.Instance.CurrentlyLoadedCulture.languageCode)
            {
                LanguageManager.Instance.ChangeLanguage(language.languageCode);

                if (SocialManager.IsLoggedIn)
                {
                    SocialManager.Instance.SetLanguage(language.languageCode, HandleSocialEvents.Instance.gameObject);
                }
            }
            SetCurrentLanguage(language.languageCode);

            CloseFlags();
        }

        public void CloseFlags()
        {
            // Destroy only takes effect at the end of the frame, so childCount does not shrink
            // during this loop and every child is still visited.
            for (int i = languageButtonGrid[LoginManager.Instance.visibleIdx].transform.childCount - 1; i >= 0; i--)
            {
                Destroy(languageButtonGrid[LoginManager.Instance.visibleIdx].GetChild(i).gameObject);
            }
        }

        public void SetCurrentLanguage(string languageCode)
        {
            for (int i = 0; i < languages.Length; i++)
            {
                if (languages[i].languageCode == languageCode)
                {
                    // Without labels the matching language is found but nothing is updated.
                    if (languageLabel != null && languageLabel.Length > 0)
                    {
                        // The layout at visibleIdx 1 scales the font by 1.86; for example,
                        // fontSize 20 becomes (int)37.2 = 37.
                        SetLanguageInfo(i,selectedFlagSprite[LoginManager.Instance.visibleIdx], languageLabel[LoginManager.Instance.visibleIdx],LoginManager.Instance.visibleIdx == 1 ? 1.86f : 1f);
                    }
                    return;
                }
            }
            // Reached only when no entry in languages has this code.
            Debug.LogFormat("Missing language name for language code {0}", languageCode);
        }

        private void SetLanguageInfo(int languageIndex,UISprite flag, UILabel label , float fontSizeMultiplier = 1f)
        {
            if (flag == null || label == null)
            {
                Debug.LogError("null ref... ");
                return;
            }
            
            string lang = languages[languageIndex].languageCode;
            flag.color = languages[languageIndex].spriteColor;
            label.color = languages[languageIndex].labelColor;
            // Turns literal backslash-n sequences in the stored text into real line breaks.
            label.text = languages[languageIndex].labelText.Replace("\\n", "\n");
            // The cast truncates toward zero.
            label.fontSize = (int) (languages[languageIndex].fontSize * fontSizeMultiplier);
            if (lang == "ar-AE")
            {
                // For the ar-AE code, ArabicFixer.Fix runs after the line breaks have been
                // inserted.
                label.text = ArabicFixer.Fix(label.text, true);
            }
        }
    }
}
