/*
 * When this object is enabled, each entry in lockStates sets one camera lock flag on the tutorial
 * that PopupTutorials currently has active, and the flag is the inverse of the entry's unlock
 * value. Entries are applied in array order, so a later entry for the same action overrides an
 * earlier one.
 */
using System;
using UnityEngine;


namespace CyneRa.Legacy
{
    public class AdjustCameraLock : MonoBehaviour
    {

        [Serializable]
        public struct LockState
        {
            public CameraAction cameraAction;
            public bool unlock;
        }
        public enum CameraAction
        {
            Orbit,
            Zoom,
            Pan,
            Reset,
            Focus,
            Rotate
        }
        public LockState[] lockStates;
        void OnEnable()
        {
            foreach (var lockState in lockStates)
            {
                switch (lockState.cameraAction)
                {
                    case CameraAction.Orbit:
                        PopupTutorials.Instance.ActiveTutorial.lockCameraOrbit = !lockState.unlock;
                        break;

                    case CameraAction.Zoom:
                        PopupTutorials.Instance.ActiveTutorial.lockCameraZoom = !lockState.unlock;
                        break;

                    case CameraAction.Pan:
                        PopupTutorials.Instance.ActiveTutorial.lockCameraPan = !lockState.unlock;
                        break;

                    case CameraAction.Reset:
                        PopupTutorials.Instance.ActiveTutorial.lockResetCamera = !lockState.unlock;
                        break;

                    case CameraAction.Focus:
                        // Focus is the one action whose flag name does not match its own name: it
                        // drives lockZoomToShape.
                        PopupTutorials.Instance.ActiveTutorial.lockZoomToShape = !lockState.unlock;
                        break;

                    case CameraAction.Rotate:
                        PopupTutorials.Instance.ActiveTutorial.lockCameraRotate = !lockState.unlock;
                        break;
                }
            }
        }
    }
}
