/*
 * Records camera availability by creating a WebCamTexture and reading its device name. Any name
 * other than the "no camera available." text marks the camera as both available and allowed.
 */
using UnityEngine;

namespace CyneRa.PlatformPermissions
{
    public class CameraPermission
    {
        public static bool isCameraAvailable = false;
        public static bool hasCheckedCameraPermission = false;
        public static bool isCameraAllowed = false;

        public static void RequestWindowsCameraPersmission()
        {
            WebCamTexture cameraTexture = new WebCamTexture();
            string deviceName = cameraTexture.deviceName;
            UnityEngine.Object.Destroy(cameraTexture);
            // Allowed always mirrors availability, and hasCheckedCameraPermission is set on both
            // branches.
            if (deviceName != "no camera available.")
            {
                isCameraAvailable = true;
                isCameraAllowed = true;
                hasCheckedCameraPermission = true;
            }
            else
            {
                isCameraAvailable = false;
                isCameraAllowed = false;
                hasCheckedCameraPermission = true;
            }
        }
    }
}
