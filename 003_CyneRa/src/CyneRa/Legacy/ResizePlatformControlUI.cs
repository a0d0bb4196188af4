/*
 * Holds the three platform dimension inputs, with helpers that reduce an input's text to its first
 * number and turn label markup back on when an input is deselected.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ResizePlatformControlUI : MonoBehaviour
    {
        public UIInput platformWidthInput;
        public UIInput platformHeightInput;
        public UIInput platformDepthInput;

        private void Awake()
        {
        }

        private void SelectedInput(UIInput input)
        {
            var value = Regex.Match(input.value, @"(\d+(\.\d+)?)|(\.\d+)").Value;
            input.value = value;
        }

        private void DeselectedInput(UIInput input)
        {
            input.label.supportEncoding = true;
        }
    }
}
