/*
 * Each time it is enabled, opens the gesture selector popup and hands it this launcher's options,
 * label, keys and sprite. ForceOpen reopens the choice through the tutorial, and
 * CreateGesturePrefab spawns the chosen gesture.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class InputSelectorLauncher : MonoBehaviour
    {
        public InputSelector.GestureOption[] gestureOptions;
        public UILabel labelToAlter;
        public KeyCode keyCode, keyCode2;

        public UISprite inputSprite;

        private bool _forceOpen;

        /// <summary>
        /// Readable name of keyCode: a leading Left is dropped and Control becomes Ctrl, so
        /// LeftControl shows as Ctrl and LeftShift as Shift; keyCode2 is not included.
        /// </summary>
        public string KeyCodeString => (keyCode.ToString().StartsWith("Left")
            ? keyCode.ToString().Substring(4)
            : keyCode.ToString()).Replace("Control", "Ctrl");

        private void OnEnable()
        {
            Instantiate(Resources.Load("Prefabs/InputSelector") as GameObject,
                ReferenceManagerSplash.Instance.popupHighRoot).GetComponent<InputSelector>().SetValues(this, _forceOpen);
        }

        public void ForceOpen()
        {
            // The flag is true only during PreviousStep, so only an OnEnable run inside that call
            // opens the selector with its panels instead of reapplying the saved gesture.
            _forceOpen = true;
            PopupTutorials.Instance.PreviousStep();
            _forceOpen = false;
        }

        public GameObject CreateGesturePrefab()
        {
            // Loads gestures/ plus the selected prefab name and adds it under gesturesParent;
            // key-based gestures get the key name on the first UILabel found in the object or its
            // children.
            GameObject gesture = NGUITools.AddChild(
                ReferenceManagerStart.Instance.gesturesParent.gameObject,
                Resources.Load($"gestures/{UserSettings.selectedGesture.prefabName}") as GameObject);

            if (UserSettings.selectedGesture.customInt)
            {
                gesture.GetComponentInChildren<UILabel>().text = KeyCodeString;
            }

            return gesture;
        }
    }
}
