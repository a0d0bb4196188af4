/*
 * Turns off MSAA on the camera of the same GameObject when running on Android or iOS with system
 * memory at or below a configurable threshold.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    public class CameraSettingController : MonoBehaviour
    {
        [SerializeField] private Camera _currentCamera;
        [SerializeField] private int _MinimumSystemMemorySize = 4000;
    
        private void Awake()
        {
            // Replaces any camera assigned in the inspector; without a Camera component on this
            // GameObject the field becomes null and Start logs an error.
            _currentCamera = GetComponent<Camera>();
        }

        private void Start()
        {
            InitialiseGraphicSettings();
        }

        private void InitialiseGraphicSettings()
        {
            if (_currentCamera == null)
            {
                Debug.LogError($"[<color=blue>CameraSettingController</color>]: <color=red>Fail to get the camera</color>");
                return;
            }

            // Turn off MSAA if system memory is low
            bool noMSAA = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            if (noMSAA)
            {
                if (SystemInfo.systemMemorySize <=  _MinimumSystemMemorySize)
                {
                    _currentCamera.allowMSAA = false;
                }
            }
        }
    }
}
