/*
 * Opens the terms and conditions popup, either from a direct call or from NGUI's OnClick when the
 * current touch pressed this object.
 */
using UnityEngine;

namespace CyneRa.Maker3DStartScene
{
    public class TermsAndConditionsButtonHolder : MonoBehaviour
    {
        public void ShowTermsAndConditionsPopup()
        {
            Custom.Tool.PopupGenerator.ShowViewPopup("TermsAndConditionsPopup");
        }
        
        private void OnClick()
        {
            if (UICamera.currentTouch == null || UICamera.currentTouch.pressed != gameObject) return;
            
            ShowTermsAndConditionsPopup();
        }
    }
}
