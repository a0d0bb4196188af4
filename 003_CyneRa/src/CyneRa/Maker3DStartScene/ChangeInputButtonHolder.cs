/*
 * Shows the icon for the current input mode, read from GestureOptionTable through
 * CurrentModeOrDefault, and refreshes it whenever the object is enabled; ShowChangeInput opens the
 * popup for changing the mode.
 */
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Maker3DStartScene
{
    public class ChangeInputButtonHolder : MonoBehaviour
    {
        [Tooltip("NGUI sprite that displays the icon for the currently selected input method. Its atlas must hold the 64px_Input_* sprites.")]
        [SerializeField] private UISprite _inputIcon;

        [Tooltip("Optional. If the icon sprite is the UIButton's normal/hover sprite target, assign the button here so its normalSprite stays in sync — otherwise hover reverts the icon to a stale sprite.")]
        [SerializeField] private UIButton _button;

        public void RefreshIcon()
        {
            if (_inputIcon == null)
            {
                return;
            }
            
            string iconSpriteName = GestureOptionTable.GetIconSpriteName(GestureOptionTable.CurrentModeOrDefault);
            _inputIcon.spriteName = iconSpriteName;
            // An empty sprite name hides the sprite instead of showing a blank or stale one, and
            // leaves the button's normalSprite as it was.
            _inputIcon.enabled = !string.IsNullOrEmpty(iconSpriteName);
            if (_button != null && !string.IsNullOrEmpty(iconSpriteName))
            {
                _button.normalSprite = iconSpriteName;
            }
        }

        private void OnEnable() => RefreshIcon();

        public void ShowChangeInput()
        {
            // Passes this holder as the popup's data.
            Custom.Tool.PopupGenerator.ShowViewPopup("ChangeInputPopup",this);
        }
    }
}
