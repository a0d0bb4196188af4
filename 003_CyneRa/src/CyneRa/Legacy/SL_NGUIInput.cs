using ArabicSupport;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Sits beside an NGUI UIInput: keeps what the user typed (textBeforeFixes) while the input
    /// shows it fixed for right-to-left display when the text holds Arabic.
    /// </summary>
    public class SL_NGUIInput : MonoBehaviour
    {
        public string textBeforeFixes = string.Empty;

        private UIInput _input;
        private bool _updating;

        private void Awake()
        {
            _input = GetComponent<UIInput>();
            if (_input != null)
            {
                textBeforeFixes = _input.value;
                _input.onChange.Add(new EventDelegate(OnTextChanged));
            }
        }

        /// <summary>
        /// Takes the input's new value as typed text and shows its fixed form.
        /// </summary>
        public void OnTextChanged()
        {
            if (_updating || _input == null)
            {
                return;
            }
            textBeforeFixes = _input.value;
            if (ArabicFixer.HasArabicCharacters(textBeforeFixes))
            {
                UpdateFixedText(ArabicFixer.Fix(textBeforeFixes));
            }
        }

        public void UpdateTextBeforeFixes(string text)
        {
            textBeforeFixes = text ?? string.Empty;
        }

        /// <summary>
        /// Shows text in the input without taking it as typed text.
        /// </summary>
        public void UpdateFixedText(string text)
        {
            if (_input == null)
            {
                return;
            }
            _updating = true;
            _input.value = text;
            _updating = false;
        }
    }
}
