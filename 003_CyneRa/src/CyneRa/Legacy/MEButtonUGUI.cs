/*
 * Switches a button between named colour themes. Each theme is a set of image colours, objects to
 * show, pointer sounds, a localised label key and an interactable flag. SetTheme hides every other
 * theme's objects and then applies the chosen one. The two context-menu methods build the theme
 * data in the editor: one copies the current image colours into a theme, the other appends a theme
 * that reuses the first theme's images.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    [System.Obsolete("The way this works is not great. Don't add new users of this.")]
    public class MEButtonUGUI : MonoBehaviour
    {
        /// <summary>
        /// Themes are matched by name in SetTheme; with duplicate names, the first match is the one
        /// applied.
        /// </summary>
        public ColourTheme[] colourThemes;

        public Button button { get; protected set; }

        public TextMeshProUGUI label;
        public int indexToSetColours;

        private EventSounds _eventSounds;

        /// <summary>
        /// Looks the Button up here, so other callers see it once the component has been awakened.
        /// </summary>
        private void Awake()
        {
            _eventSounds = GetComponent<EventSounds>();
            button = GetComponent<Button>();
        }

        [System.Obsolete("Setting them by string literal is bad. Don't add new dependencies for this.")]
        public void SetTheme(string themeName)
        {
            // FirstOrDefault on a struct array gives a default theme with null arrays when no name
            // matches, so an unknown name leaves the button as it is.
            if (!colourThemes.Any(x => x.name == themeName))
            {
                Debug.LogWarning("No colour theme named " + themeName);
                return;
            }
            var currentColours = colourThemes.Where(x => x.name == themeName).FirstOrDefault();

            // Others are hidden before the chosen theme is applied, so an object listed in both
            // the chosen theme and another one ends up active.
            foreach (ColourTheme colourTheme in colourThemes)
            {
                if (colourTheme.name != themeName)
                    colourTheme.Disable();
            }

            currentColours.Apply();
            currentColours.UpdateSounds(_eventSounds);
            currentColours.UpdateLabel(label);
            // Covers calls made before Awake has run, such as while the object is still inactive.
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            button.interactable = currentColours.interactable;

        }


        /// <summary>
        /// Copies the colour each image currently shows into the theme at indexToSetColours, so a
        /// look set up by hand in the scene can be stored as a theme.
        /// </summary>
        [ExecuteInEditMode]
        [ContextMenu("Add current colours to images")]
        public void AddCurrentColoursToImages()
        {
            if (colourThemes == null)
            {
                Debug.LogWarning("Add a colour theme and fill the images first");
                return;
            }
            if (indexToSetColours > colourThemes.Length - 1)
            {
                Debug.LogError("the indexToSetColours is out of range");
                return;
            }

            for (int i = 0; i < colourThemes[indexToSetColours].imageColours.Length; i++)
            {
                // The struct is written through the array element itself; a foreach copy would
                // leave the stored theme unchanged.
                colourThemes[indexToSetColours].imageColours[i].colour = colourThemes[indexToSetColours].imageColours[i].image.color;
            }
        }

        [ExecuteInEditMode]
        [ContextMenu("Add a new colour theme")]
        public void AddNewColourTheme()
        {
            if (colourThemes == null)
            {
                Debug.LogWarning("Need a colour theme to copy first");
                return;
            }
            else
            {
                // The new theme takes theme 0's images but keeps default colours (all zero, fully
                // transparent) until AddCurrentColoursToImages fills them.
                var newColourTheme = new MEButtonUGUI.ColourTheme();
                newColourTheme.imageColours = new MEButtonUGUI.ImageColour[colourThemes[0].imageColours.Length];
                for (int i = 0; i < colourThemes[0].imageColours.Length; i++)
                {
                    newColourTheme.imageColours[i].image = colourThemes[0].imageColours[i].image;
                }
                colourThemes = colourThemes.AddtoArray(newColourTheme);
            }
        }


        /// <summary>
        /// Pairs an image with the colour it takes when its theme is applied.
        /// </summary>
        [System.Serializable]
        public struct ImageColour
        {
            public Image image;
            public Color colour;

            public void Apply()
            {
                image.color = colour;
            }
        }

        [System.Serializable]
        [System.Obsolete("Don't add new users of this.")]
        public struct ColourTheme
        {
            public string name;
            public ImageColour[] imageColours;
            public GameObject[] enableObjects;
            public bool interactable;
            public string buttonDownSound;
            public string buttonUpSound;
            public string labelKey;

            public void Apply()
            {
                foreach (var item in imageColours)
                {
                    item.Apply();
                }

                foreach (GameObject eObject in enableObjects)
                {
                    eObject.SetActive(true);
                }
            }

            /// <summary>
            /// Only the first sound event of each pointer handler is changed, and an empty sound
            /// name leaves the existing sound in place.
            /// </summary>
            public void UpdateSounds(EventSounds eventSounds)
            {
                if (eventSounds == null)
                    return;

                if (!string.IsNullOrEmpty(buttonDownSound))
                    eventSounds.unityPointerDownSound.SoundEvents[0].soundType = buttonDownSound;
                if (!string.IsNullOrEmpty(buttonUpSound))
                    eventSounds.unityPointerUpSound.SoundEvents[0].soundType = buttonUpSound;
            }

            public void UpdateLabel(TextMeshProUGUI label)
            {
                // An empty key keeps the label's current text; otherwise the text comes from the
                // localisation lookup for that key.
                if (!string.IsNullOrEmpty(labelKey))
                {
                    label.text = LanguageManager.Instance.GetTextValue(labelKey, true, null);
                }
            }

            /// <summary>
            /// Only hides this theme's objects; colours and sounds stay as the last applied theme
            /// left them.
            /// </summary>
            public void Disable()
            {
                foreach (GameObject eObject in enableObjects)
                {
                    eObject.SetActive(false);
                }
            }
        }
    }
}
