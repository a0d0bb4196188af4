using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Custom.ColorToggleVisual
{
    /// <summary>
    /// Forces a Toggle's visual state (colours) to follow its `isOn` state.
    /// Designed for Toggles whose effective colours aren't being driven by their
    /// standard Toggle Graphic — e.g. when the visible "background" is an
    /// inner Image wrapped inside a parent shell that has its own Image.
    ///
    /// Attach to the same GameObject as the Toggle, then wire the background
    /// Image and the label TMP. Configure two pairs of colours; the script subscribes
    /// to Toggle.onValueChanged and applies them in real time, and force-applies
    /// once on OnEnable.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class ColorToggleVisual : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The Toggle whose state drives the visual. Defaults to the Toggle on this GameObject.")]
        [SerializeField] private Toggle _toggle;
        [Tooltip("Background Image to recolour. Often the Image on this GameObject.")]
        [SerializeField] private Image _background;
        [Tooltip("Label to recolour. Usually a TMP child of the toggle.")]
        [SerializeField] private TextMeshProUGUI _label;

        [Header("Colours")]
        [SerializeField] private Color _selectedBackgroundColor = Color.white;
        [SerializeField] private Color _inactiveBackgroundColor = new Color(0.86f, 0.86f, 0.86f, 1f);
        [SerializeField] private Color _selectedTextColor = new Color(0.09f, 0.17f, 0.46f, 1f);
        [SerializeField] private Color _inactiveTextColor = new Color(0.48f, 0.52f, 0.61f, 1f);

        private void Reset()
        {
            _toggle = GetComponent<Toggle>();
            // Leaves the background null when this GameObject has no Image; Apply then skips it.
            _background = GetComponent<Image>();
        }

        private void OnEnable()
        {
            // Falls back to the sibling Toggle when the reference was never wired, for example on
            // a component added before Reset populated it.
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }
            if (_toggle != null)
            {
                // Removing before adding keeps exactly one subscription; UnityEvent would
                // otherwise call Apply twice per change if OnEnable ran with the listener still
                // attached.
                _toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
                _toggle.onValueChanged.AddListener(OnToggleValueChanged);
                // Applies the current state now, since a change made while disabled raised no
                // event this component heard.
                Apply(_toggle.isOn);
            }
        }

        private void OnDisable()
        {
            if (_toggle != null)
            {
                // Unsubscribes so a disabled component stops recolouring; OnEnable re-subscribes
                // and resyncs.
                _toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
            }
        }

        private void OnToggleValueChanged(bool isOn) => Apply(isOn);

        /// <summary>
        /// Public hook in case the toggle's value flips by code (e.g. a Select
        /// All button) without going through the standard onValueChanged
        /// listener sequence — call this after setting isOn.
        /// </summary>
        public void ApplyCurrent()
        {
            if (_toggle != null)
            {
                Apply(_toggle.isOn);
            }
        }

        private void Apply(bool isOn)
        {
            // Either reference may be unset; each target is recoloured independently.
            if (_background != null)
            {
                _background.color = isOn ? _selectedBackgroundColor : _inactiveBackgroundColor;
            }
            if (_label != null)
            {
                _label.color = isOn ? _selectedTextColor : _inactiveTextColor;
            }
        }
    }
}
