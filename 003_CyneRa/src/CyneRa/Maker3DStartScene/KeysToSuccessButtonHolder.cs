/*
 * Opens the Keys to Success popup, either from a direct call or from NGUI's OnClick when the
 * current touch pressed this object.
 */
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Maker3DStartScene
{
    public class KeysToSuccessButtonHolder : MonoBehaviour
    {
        public void ShowKeysToSuccessPopup()
        {
            Custom.Tool.PopupGenerator.ShowViewPopup("KeysToSuccessPopup");
        }

        private void OnClick()
        {
            if (UICamera.currentTouch == null || UICamera.currentTouch.pressed != gameObject) return;
            
            ShowKeysToSuccessPopup();
        }
    }
}
