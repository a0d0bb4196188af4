
/*
 * Drives a two-colour preset swatch. SetColours tints its first two sprites. SetEnabled switches
 * the button, its scale effect, the background tint and the shadow, empty and selected markers
 * together. Both setters call Initialize first if it has not run, so the component lookups happen
 * on first use even if nothing else called Initialize.
 */
using UnityEngine;

namespace CyneRa.Legacy {
    public class ColourPreset : MonoBehaviour
    {
        public UISprite[] sprites;
        public GameObject selected;
        public GameObject shadow;
        public GameObject empty;
        private UIButton _button;
        private UIButtonScale _buttonScale;
        private UISprite _sprite;
        private bool _initialized;

        /// <summary>
        /// Reads the cached button, so Initialize must already have run, directly or through one of
        /// the setters, and this object must carry a UIButton.
        /// </summary>
        public bool IsEnabled
        {
            get {
                return _button.enabled;
            }
        }

        public void SetColours(Color first, Color second)
        {
            if (!_initialized) Initialize();
            
            // sprites must hold at least two entries: index 0 takes the first colour and index 1
            // the second.
            sprites[0].color = first;
            sprites[1].color = second;
        }
    
        public void SetEnabled(bool isEnabled)
        {
            if (!_initialized) Initialize();
            
            if (_sprite != null)
            {
                // Enabled and disabled presets get two distinct fixed tints on this object's own
                // sprite, if it has one.
                _sprite.color = isEnabled ? new Color(0f, 0.6784314f, 0.65882355f) : new Color(0.7411765f, 0.8666667f, 0.8627451f);
            }

            if (_button != null)
            {
                _button.enabled = isEnabled;
            }
            if (_buttonScale != null)
            {
                _buttonScale.enabled = isEnabled;
            }

            if (shadow != null)
            {
                shadow.SetActive(isEnabled);
            }
            if (empty != null)
            {
                empty.SetActive(!isEnabled);
            }

            // Disabling also hides the selected marker, so a disabled preset never appears
            // selected; enabling leaves that marker as it is.
            if (!isEnabled && selected != null && selected.activeSelf)
            {
                selected.SetActive(false);
            }
        }

        /// <summary>
        /// Caches the button, scale and sprite found on this same GameObject; any of them may be
        /// null, and SetEnabled checks each before use.
        /// </summary>
        public void Initialize()
        {            
            _button = GetComponent<UIButton>();
            _buttonScale = GetComponent<UIButtonScale>();
            _sprite = GetComponent<UISprite>();
            _initialized = true;
        }
    }
}
