/*
 * SetData raises the invisible UI blocker, keeps the button holder it receives, attaches the
 * button listeners, resets the title and shows the first view. The two views are switched by
 * turning button GameObjects on and off. Each mode button goes through SelectMode, which applies
 * the mode, refreshes the holder's icon, lowers the blocker and hides the popup. Back lowers the
 * blocker and hides without changing the mode.
 */
using CyneRa.Legacy;
using CyneRa.Maker3DStartScene;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.UI
{
    /// <summary>
    /// Change Input popup: the player picks Touch, Trackpad or Mouse; Mouse opens a
    /// second view asking whether the mouse has a wheel. Every choice is applied
    /// through GestureOptionTable.ApplyMode and refreshes the opening button's icon.
    /// </summary>
    public class ChangeInputPopup : UIPopupExtension
    {
        [Header("Custom Components")]
        [SerializeField] private TextMeshProUGUI _titleText;

        [Tooltip("Dismisses the popup without changing the input method.")]
        [SerializeField] private Button _backButton;

        [Header("Initial View Buttons")]
        [SerializeField] private Button _touchButton;
        [SerializeField] private Button _trackpadButton;

        [Tooltip("Navigation only — reveals the mouse view, does not apply a mode.")]
        [SerializeField] private Button _mouseButton;

        [Header("Mouse View Buttons")]
        [SerializeField] private Button _mouseWheelButton;
        [SerializeField] private Button _mouseNoWheelButton;

        /// <summary>
        /// Null when dataObj is not a ChangeInputButtonHolder. A choice is still applied then, but
        /// no icon is refreshed.
        /// </summary>
        private ChangeInputButtonHolder _holder;

        public override void SetData(object dataObj)
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);

            _holder = dataObj as ChangeInputButtonHolder;

            WireModeButton(_touchButton, GestureOptionTable.InputMode.Touch);
            WireModeButton(_trackpadButton, GestureOptionTable.InputMode.Trackpad);

            if (_mouseButton != null) _mouseButton.onClick.AddListener(ShowMouseView);

            WireModeButton(_mouseWheelButton, GestureOptionTable.InputMode.MouseWithWheel);
            WireModeButton(_mouseNoWheelButton, GestureOptionTable.InputMode.MouseWithoutWheel);

            if (_backButton != null) _backButton.onClick.AddListener(OnBack);

            // The title is reset here because ShowMouseView changes it, so every SetData call
            // starts from the first view's wording.
            _titleText.text = "Are you using...";

            UpdatePreview();
            // Shown last, so a popup that was closed on the mouse view reopens on the first view.
            ShowInitialView();
        }

        /// <summary>
        /// Each call's lambda captures its own mode argument, so every button applies its own mode.
        /// Missing buttons are skipped.
        /// </summary>
        private void WireModeButton(Button button, GestureOptionTable.InputMode mode)
        {
            if (button == null) return;
            button.onClick.AddListener(() => SelectMode(mode));
        }

        private void ShowInitialView()
        {
            SetActive(_touchButton, true);
            SetActive(_trackpadButton, true);
            SetActive(_mouseButton, true);
            SetActive(_mouseWheelButton, false);
            SetActive(_mouseNoWheelButton, false);
        }

        private void ShowMouseView()
        {
            SetActive(_touchButton, false);
            SetActive(_trackpadButton, false);
            SetActive(_mouseButton, false);
            SetActive(_mouseWheelButton, true);
            SetActive(_mouseNoWheelButton, true);
            // The only place the title changes after SetData.
            _titleText.text = "Does it have...";
        }

        /// <summary>
        /// The mode is applied first so that RefreshIcon sees the new mode, and the popup then
        /// hides itself.
        /// </summary>
        private void SelectMode(GestureOptionTable.InputMode mode)
        {
            GestureOptionTable.ApplyMode(mode);

            if (_holder != null)
            {
                _holder.RefreshIcon();
            }

            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
        }

        private void UpdatePreview()
        {
            // CurrentMode is nullable, and no icon lookup happens before any mode has been chosen.
            GestureOptionTable.InputMode? mode = GestureOptionTable.CurrentMode;
            if (mode != null)
            {
                GestureOptionTable.GetIconSpriteName(mode.Value);
            }
        }

        private void OnBack()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
        }

        /// <summary>
        /// Works on the button's GameObject and does nothing for an unassigned button.
        /// </summary>
        private static void SetActive(Button button, bool active)
        {
            if (button != null) button.gameObject.SetActive(active);
        }

    }
}
