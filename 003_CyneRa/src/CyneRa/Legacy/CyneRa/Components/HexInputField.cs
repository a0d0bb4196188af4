/*
 * Keeps the shared text-selection state off while this input field has focus, and restores it
 * afterwards. On select, it clears the isTextObjectSelected flag on TextPanelState and remembers
 * the text object selected in ShapeManager. On deselect, it sets the flag again and reselects that
 * object through OnLayerSelect.
 */
using UnityEngine;
using CyneRa.Legacy;

namespace CyneRa.Components
{
    public class HexInputField : MonoBehaviour
    {
        private bool _isTextObjectSelected = false;
        private GameObject _selectedTextObject = null;
        public void OnInputFieldSelected()
        {
            if (TextPanelState.Instance.isTextObjectSelected)
            {
                _isTextObjectSelected = true;
                TextPanelState.Instance.isTextObjectSelected = false;
                if (ShapeManager.Instance)
                {
                    _selectedTextObject = ShapeManager.Instance.selectedText;
                }

            }
        }

        public void OnInputFieldDeselected()
        {
            // Acts only if the matching select cleared the flag, so a deselect without such a
            // select does nothing.
            if (_isTextObjectSelected)
            {
                TextPanelState.Instance.isTextObjectSelected = true;
                TextPanelState.Instance.OnLayerSelect(_selectedTextObject, true);
                _isTextObjectSelected = false;
            }
        }
    }
}
