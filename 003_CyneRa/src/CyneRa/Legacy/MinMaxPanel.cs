/*
 * Forwards a click to whichever panel button is current in the active view, the 3D view or the
 * editor, and flips an arrow icon to show whether that panel is selected. Refresh records the
 * first selected button of the active view as current; if none is selected the previous choice is
 * kept.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class MinMaxPanel : MonoBehaviour
    {
        public static MinMaxPanel Instance;

        public UIButtonSelectable[] panelButtonsEditor;
        public UIButtonSelectable[] panelButtons3DView;

        public UIButtonSelectable currentPanelInEditor;
        public UIButtonSelectable currentPanelIn3DView;
        public Transform iconTransform;

        void Awake()
        {
            Instance = this;
        }

        void OnClick()
        {
            GameObject button;
            if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
            {
                button = currentPanelIn3DView.gameObject;
            }
            else
            {
                button = currentPanelInEditor.gameObject;
            }

            // The button's UIPlaySound is switched off around the forwarded OnClick so the relayed
            // click makes no sound, then switched back on.
            button.GetComponent<UIPlaySound>().enabled = false;
            button.SendMessage("OnClick");
            button.GetComponent<UIPlaySound>().enabled = true;
        }

        public void Refresh()
        {
            if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
            {
                foreach (UIButtonSelectable button in panelButtons3DView)
                {
                    if (button.isSelected)
                    {
                        currentPanelIn3DView = button;
                        break;
                    }
                }

                // The icon is at 0 degrees when the current panel is selected and 180 when it is
                // not; the same rule applies in the editor branch.
                iconTransform.localEulerAngles = new Vector3(0, 0, currentPanelIn3DView.isSelected ? 0 : 180);
            }
            else if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                foreach (UIButtonSelectable button in panelButtonsEditor)
                {
                    if (button.isSelected)
                    {
                        currentPanelInEditor = button;
                        break;
                    }
                }

                iconTransform.localEulerAngles = new Vector3(0, 0, currentPanelInEditor.isSelected ? 0 : 180);
            }
        }
    }
}
