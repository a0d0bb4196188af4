/*
 * Forwards AR panel controls to ARManager: scan, pause, edit, snapshot, the scale and rotation
 * knobs with their text fields, the active toggle and the camera facing. OnEnable uses ARManager's
 * support flag, mode, state and the design type to decide which controls appear. Scanning turns AR
 * on, raises shields and spins the scan icon with a DOTween loop until ResetScanIcon stops it.
 * Scan, pause and photo presses send funnel events through SocialManager. On platforms without AR,
 * the active toggle switches the webcam instead.
 */
using DG.Tweening;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;


namespace CyneRa.UI
{
    public class ARPanel : MonoBehaviour
    {
        public MEButtonUGUI scanButton;
        public MEButtonUGUI pauseButton;
        public MEButtonUGUI editButton;
        public Transform scanIconTransform;
        public UI_Knob sizeKnob;
        public TMP_InputField sizeInputField;
        public UI_Knob rotateKnob;
        public TMP_InputField rotationInputField;
        public GameObject shield;
        public GameObject pausePhotoShield;
        public GameObject designControlsShield;
        public GameObject scanShield;
        public GameObject arFeaturesMessage;
        public METoggle activeToggle;
        /// <summary>
        /// With incremental loops, each one-second loop adds another -90° about z, so the icon
        /// keeps spinning.
        /// </summary>
        private Vector3 _rotation = new Vector3(0, 0, -90);

        private void OnEnable()
        {
            // If either manager is missing, nothing is changed and the controls keep their current
            // visibility.
            if (ARManager.Instance != null && ShapeManager.Instance != null)
            {
                activeToggle.gameObject.SetActive(ARManager.Instance.arMode != ARManager.ARMode.NoEditingAutoEnableWithTab);
                // The edit button needs all of these: AR supported and enabled, a mode other than
                // NoEditingAutoEnableWithTab, a non-Voxel design, and the Active state.
                editButton.gameObject.SetActive(ARManager.Instance.isARSupported && ARManager.Instance.isAREnabled && ARManager.Instance.arMode != ARManager.ARMode.NoEditingAutoEnableWithTab &&
                                                ShapeManager.Instance.GetDesignType() != EnuDesignType.Voxel && ARManager.Instance.arState == ARManager.ARState.Active);
                // NoEditing shows the "edit" theme; any other mode shows "view". This is the same
                // rule EditButtonPressed uses after a toggle.
                if (ARManager.Instance.arMode != ARManager.ARMode.NoEditingAutoEnableWithTab)
                    ReferenceManagerStart.Instance.arPanel.editButton.SetTheme(ARManager.Instance.arMode == ARManager.ARMode.NoEditing ? "edit" : "view");

                // If the platform doesn't support ARFoundation, show a special message
                if (!ARManager.Instance.isARSupported)
                {
                    scanButton.gameObject.SetActive(false);
                    arFeaturesMessage.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Shared by ScanButtonPressed and by ActiveStateToggled when the AR state is None.
        /// </summary>
        private void StartScanning()
        {
            ARManager.Instance.SetAREnabled(true);
            shield.SetActive(true);
            designControlsShield.SetActive(true);
            ReferenceManagerStart.Instance.arPanel.scanShield.SetActive(false);
            pauseButton.SetTheme("pause");
            // A loop count of -1 repeats forever; only the DOKill in ResetScanIcon ends it.
            scanIconTransform.DORotate(_rotation, 1).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }

        public void ScanButtonPressed()
        {
            // When a setup popup exists, AR is switched off first, and StartScanning then switches
            // it on again.
            if (ARManager.Instance.setupPopup != null)
            {
                ARManager.Instance.SetAREnabled(false);
            }
            
            StartScanning();
            
            SocialManager.Instance.HitFunnelEvent("AR:Scan");
        }

        public void PauseButtonPressed()
        {
            ARManager.Instance.TogglePause();
            // The theme reflects the state after the toggle: once paused, the button offers
            // "play".
            pauseButton.SetTheme(ARManager.Instance.isPaused ? "play" : "pause");
            SocialManager.Instance.HitFunnelEvent("AR:Pause:" + (ARManager.Instance.isPaused ? "Paused" : "Resumed"));
        }

        public void EditButtonPressed()
        {
            ARManager.Instance.ToggleEdit();
            editButton.SetTheme(ARManager.Instance.arMode == ARManager.ARMode.NoEditing ? "edit" : "view");
        }

        public void PhotoButtonPressed()
        {
            ARManager.Instance.OnSnapshot();
            
            SocialManager.Instance.HitFunnelEvent("AR:Photo");
        }

        /// <summary>
        /// The knob value goes to OnScaleKnobChanged, while typed sizes go to SetScale instead.
        /// </summary>
        public void ScaleKnobTurned(float value)
        {
            ARManager.Instance.OnScaleKnobChanged(value);
        }

        public void SizeInputChanged(TMP_InputField inputField)
        {
            // float.TryParse here uses the current culture, so the accepted decimal separator
            // depends on the device locale.
            if (float.TryParse(inputField.text, out float result))
            {
                ARManager.Instance.SetScale(result);
            }
            else
            {
                Debug.LogError($"Couldn't parse size value: {inputField.text}");
            }
        }

        public void RotationKnobTurned(float value)
        {
            ARManager.Instance.OnRotationChanged(value);
        }

        public void RotateInputChanged(TMP_InputField inputField)
        {
            if (float.TryParse(inputField.text, out float result))
            {
                // Typed degrees are divided by 360 to match the knob scale. Example: "90" becomes
                // 0.25.
                ARManager.Instance.OnRotationChanged(result / 360);
            }
            else
            {
                Debug.LogError($"Couldn't parse rotation value: {inputField.text}");
            }
        }

        public void ActiveStateToggled()
        {
            // With AR support, the first toggle starts scanning and later toggles pass the toggle
            // state on. Without AR support, the toggle switches the webcam on or off.
            if (ARManager.Instance.isARSupported)
            {
                if (ARManager.Instance.arState == ARManager.ARState.None)
                {
                    StartScanning();
                }
                else
                {
                    ARManager.Instance.ToggleActiveState(activeToggle.isOn);
                }
            }
            else
            {
                if (!ARManager.Instance.isWebcamOn)
                {
                    // The coroutine runs on this panel, so it stops if the panel's GameObject is
                    // deactivated.
                    StartCoroutine(ARManager.Instance.TurnOnWebcam());
                }
                else
                {
                    ARManager.Instance.TurnOffWebcam();
                }
            }
        }

        public void CameraFacingDirectionToggled()
        {
            ARManager.Instance.ToggleCameraFacing();
        }

        /// <summary>
        /// Kills every tween on the transform, including the infinite spin, and puts the icon back
        /// at zero rotation.
        /// </summary>
        public void ResetScanIcon()
        {
            scanIconTransform.DOKill();
            scanIconTransform.localEulerAngles = Vector3.zero;
        }
    }
}
