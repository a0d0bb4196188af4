/*
 * When enabled, loosens the active tutorial's limits. With unlock set, it marks the tutorial
 * unlocked and clears all four camera locks. It appends the listed control names to showControls
 * and unhides shape controls both on the tutorial and on ShapeManager. For Shaper designs it also
 * refreshes the shape controls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EnableControl : MonoBehaviour
    {
        public bool unlock;
        public List<string> enabledControlNames = new List<string>();
        
        private void OnEnable()
        {
            if (unlock)
            {
                PopupTutorials.Instance.ActiveTutorial.unlocked = true;

                PopupTutorials.Instance.ActiveTutorial.lockCameraOrbit = false;
                PopupTutorials.Instance.ActiveTutorial.lockCameraZoom = false;
                PopupTutorials.Instance.ActiveTutorial.lockCameraPan = false;
                PopupTutorials.Instance.ActiveTutorial.lockCameraRotate = false;
            }

            if (enabledControlNames.Count > 0)
            {
                // AddRange appends, so each enable adds the names again, duplicates included.
                PopupTutorials.Instance.ActiveTutorial.showControls.AddRange(enabledControlNames);
            }

            PopupTutorials.Instance.ActiveTutorial.hideShapeControls = false;

            ShapeManager.Instance.hideShapeControls = false;

            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper)
            {
                ShapeManager.Instance.RefreshShapeControls();
            }
        }
    }
}
