// Stand-in for DeviceCameraController (Device Camera asset): starts the device camera and shows it on a plane (the camera is the
// picture the Player's file line names, WebCamTexture).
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

    void Start() { cameraTexture.Play(); }

    public void StopWork()
    {
        if (_cameraTexture != null) _cameraTexture.Stop();
    }
}
