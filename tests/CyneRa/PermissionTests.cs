/*
 * Each test sets a static permission flag to the value the check should change, calls the desktop
 * request method and asserts the flags it leaves: camera unavailable but checked, storage granted
 * and checked.
 */
using CyneRa.PlatformPermissions;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>J80: the desktop permission checks.</summary>
    public class PermissionTests
    {
        [Fact]
        public void WithNoCameraDeviceTheCameraCountsAsUnavailableButChecked()
        {
            // An empty next picture gives the webcam no device to find.
            UnityEngine.WebCamTexture.NextPicture = "";
            // Both flags start opposite to the expected result, so each assertion below shows the
            // request itself wrote it.
            CameraPermission.isCameraAvailable = true;
            CameraPermission.hasCheckedCameraPermission = false;
            CameraPermission.RequestWindowsCameraPersmission();
            Assert.True(CameraPermission.hasCheckedCameraPermission);
            Assert.False(CameraPermission.isCameraAvailable);
        }

        [Fact]
        public void StorageIsGrantedOnTheDesktop()
        {
            // Starts false so the true read below can only come from the request.
            StoragePermission.isStoragePermission = false;
            StoragePermission.RequestWindowsStoragePermission();
            Assert.True(StoragePermission.isStoragePermission);
            Assert.True(StoragePermission.hasCheckedStoragePermission);
        }
    }
}
