/*
 * Forces snapping off through the shared shape manager when the popup's cancel button is pressed.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EditorMessagePopup : MonoBehaviour
    {

        public void CancelButtonPressed()
        {
            ShapeManager.Instance.SnappingTool.ForceDisableSnapping();
        }
    }
}
