/*
 * Popup that picks the input gesture the user plays with and shows the choice on the launcher's
 * label and sprite. The launcher instantiates it and calls SetValues, which either reapplies the
 * saved gesture name and closes at once, or opens the panels. A panel button then reaches
 * ChoiceMade, or a key press while the find-key panel is up completes the selection.
 * CompleteInputSelection saves the gesture name, writes localized text and icon to the launcher,
 * advances the tutorial and destroys the popup.
 */
using System;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class InputSelector : MonoBehaviour
    {
        public GameObject openPanel;
        public GameObject findKeyPanel;
        public UILabel findKeyLabel;
        public GameObject mouseWheelPanel;

        private InputSelectorLauncher _launcher;
        private NGUIText.Alignment originalTextAlignment;

        public void SetValues(InputSelectorLauncher launcher, bool forceOpen)
        {
            _launcher = launcher;
            // The label's alignment is remembered so non-Arabic text can get it back after an
            // Arabic selection set it to right.
            originalTextAlignment = launcher.labelToAlter.alignment;

            if (!string.IsNullOrEmpty(UserSettings.selectedGestureName) && !forceOpen)
            {
                // A saved name that matches no option is logged and replaced by option index 3, so
                // gestureOptions needs at least four entries.
                var gestureMatches = _launcher.gestureOptions.Where(x => x.name == UserSettings.selectedGestureName);

                if (!gestureMatches.Any())
                {
                    Debug.LogError("Incorrect User Gesture Setting Attempted: " + UserSettings.selectedGestureName);
                    UserSettings.selectedGesture = _launcher.gestureOptions[3];
                }
                else
                {
                    UserSettings.selectedGesture = gestureMatches.FirstOrDefault();
                }

                CompleteInputSelection();
            }
            else
            {
                ResetPanels();
            }
        }

        private void Update()
        {
            if (findKeyPanel.activeSelf)
            {
                // Either launcher key completes the selection with whatever gesture UserSettings
                // currently holds.
                if (Input.GetKeyDown(_launcher.keyCode) || Input.GetKeyDown(_launcher.keyCode2))
                {
                    CompleteInputSelection();
                }
            }
        }

        public void ResetPanels()
        {
            findKeyPanel.SetActive(false);
            mouseWheelPanel.SetActive(false);
            openPanel.SetActive(true);
        }

        public void MouseSelected()
        {
            openPanel.SetActive(false);
            mouseWheelPanel.SetActive(true);
        }

        public void BackPressed()
        {
            // Back from a sub-panel returns to the open panel; from the open panel it leaves
            // through LoginManager and closes without choosing.
            if (findKeyPanel.activeSelf || mouseWheelPanel.activeSelf)
            {
                ResetPanels();
            }
            else if (openPanel.activeSelf)
            {
                LoginManager.Instance.OnBackButtonClicked();
                Destroy(gameObject);
            }
        }

        public void ChoiceMade(string buttonName)
        {
            // Matching is by substring: the first option whose name occurs in the button name
            // wins, so a button name holding two option names picks the earlier one in the array.
            var gestureMatches = _launcher.gestureOptions.Where(x => buttonName.Contains(x.name));

            if (!gestureMatches.Any())
            {
                Debug.LogError("Incorrect User Gesture Setting Attempted: " + UserSettings.selectedGestureName);
                UserSettings.selectedGesture = _launcher.gestureOptions[3];
            }
            else
            {
                UserSettings.selectedGesture = gestureMatches.FirstOrDefault();
            }

            CompleteInputSelection();
        }

        public void CompleteInputSelection()
        {
            // The name is persisted so a later SetValues without forceOpen can restore this
            // choice.
            UserSettings.selectedGestureName = UserSettings.selectedGesture.name;

            string displayText;
            if (UserSettings.selectedGesture.customInt)
            {
                // For key-based gestures the localized text's <arg> placeholder is replaced with
                // the launcher's readable key name.
                displayText = global::SmartLocalization.LanguageManager.Instance.GetTextValue(UserSettings.selectedGesture.key).Replace("<arg>", _launcher.KeyCodeString);
            }
            else
            {
                displayText = global::SmartLocalization.LanguageManager.Instance.GetTextValue(UserSettings.selectedGesture.key);
            }

            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
                // For Arabic the unfixed text is kept on the label, then the text is reshaped and
                // wrapped to the label's width, font and Arabic font size.
                _launcher.labelToAlter.textBeforeFixes = displayText;
                displayText = ArabicSupport.ArabicFixer.Fix(displayText, true);
                displayText = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(displayText, _launcher.labelToAlter.width, _launcher.labelToAlter.font, _launcher.labelToAlter.ArabicFontSize);
            }
            _launcher.labelToAlter.alignment = ArabicSupport.ArabicFixer.IsCurrentLanguageArabic ? NGUIText.Alignment.Right : originalTextAlignment;
            _launcher.labelToAlter.text = displayText;
            
            _launcher.inputSprite.spriteName = UserSettings.selectedGesture.iconName;

            PopupTutorials.Instance.NextPressed(false);

            Destroy(gameObject);
        }

        /// <summary>
        /// Serializable so the launcher's array can be filled in the Inspector; name is matched and
        /// saved, key is the localization key, prefabName is loaded from the gestures resources,
        /// customInt marks gestures that show the key name, and iconName is the sprite shown.
        /// </summary>
        [Serializable]
        public class GestureOption
        {
            public string name;
            public string key;
            public string prefabName;

            public bool hasVideos;
            public bool customInt;
            public string customAnim;
            public string videoPrefix;
            public bool hasMacVariants;

            public string iconName;
        }
    }
}
