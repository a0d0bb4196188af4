/*
 * Switches a button among named visual states set in the inspector. SetState takes the first state
 * with a matching id; when none matches, it logs an error and changes nothing. Otherwise it
 * applies the background colour, the icon sprite, size and offset, collider clickability,
 * localised label text and the enable and disable lists.
 */
using System.Linq;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy {
    [RequireComponent(typeof(UIButton))]
    public class MEButton : MonoBehaviour {
        public UISprite background;
        public UISprite icon;
        public UILabel label;
        public Collider collider;

        public ButtonState[] myStates;

        [System.Serializable]
        public class ButtonState {
            public string id;
            public Color backgroundColour;
            public string iconSpriteName;
            public bool pixelPerfectIcon;
            public Vector2 iconSize;
            public string labelKey;
            public Vector2 iconOffset;
            public bool clickable = true;
            public GameObject[] enable;
            public GameObject[] disable;
        }   

        public UIButton button;
        public string currentState;

        public void SetState(string id) {
            var state = myStates.Where(x => x.id == id).FirstOrDefault();

            if (state == null) {
                Debug.LogError("failed to set state " + id + " on button " + transform.name);
                return;
            }

            currentState = id;

            background.color = state.backgroundColour;

            if (icon != null) {
                
                // An empty sprite name hides the icon, though the name is still assigned below.
                if (state.iconSpriteName == "") {
                    icon.gameObject.SetActive(false);
                }
                else {
                    icon.gameObject.SetActive(true);
                }
                icon.spriteName = state.iconSpriteName;

                // Pixel-perfect uses the sprite's own size and ignores iconSize; otherwise
                // iconSize is cut to whole numbers, so 32.7 becomes 32.
                if (state.pixelPerfectIcon) {
                    icon.MakePixelPerfect();
                }
                else {
                    icon.width = (int)state.iconSize.x;
                    icon.height = (int)state.iconSize.y;
                }

                icon.transform.localPosition = state.iconOffset;
            }

            collider.enabled = state.clickable;

            // An empty key leaves the previous label text in place.
            if (!string.IsNullOrEmpty(state.labelKey)) {
                label.text = LanguageManager.Instance.GetTextValue(state.labelKey, true);
            }

            foreach (var go in state.enable) {
                go.SetActive(true);
            }

            // Runs after the enable list, so an object in both lists ends inactive.
            foreach (var go in state.disable) {
                go.SetActive(false);
            }
           

        }
    }
}
