// Stand-in for DeviceCameraController (Device Camera asset): shows the device camera on a plane; this machine has no camera, so the texture never plays.
using UnityEngine;

public class DeviceCameraController : MonoBehaviour
{
    public GameObject e_CameraPlaneObj;

    WebCamTexture _cameraTexture;

    public WebCamTexture cameraTexture
    {
        get
        {
            if (_cameraTexture == null) _cameraTexture = new WebCamTexture();
            return _cameraTexture;
        }
    }

    public void StopWork()
    {
        if (_cameraTexture != null) _cameraTexture.Stop();
    }
}
