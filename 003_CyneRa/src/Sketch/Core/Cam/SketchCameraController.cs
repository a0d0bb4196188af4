/*
 * Makes a registered camera the active one and remembers the previous one as LastActiveCamera. It
 * then clones that camera's settings profile, binds the clone to the camera and its root, and
 * starts the matching Sketch camera state.
 */
using Custom;
using Custom.Tool;
using System;
using UnityEngine;

namespace Sketch.Core.Cam
{
    public class SketchCameraController : CustomCameraController
    {
        protected override void SwitchToCamState(string uniqueId)
        {
            if (CurrentActiveCamera != null)
            {
                LastActiveCamera = CurrentActiveCamera;
            }

            CurrentActiveCamera = RegisteredCameras[uniqueId];

            // State changes such as zoom distance land on this clone, so the registered camera's
            // own profile asset is left as it was.
            var profile = UnityEngine.Object.Instantiate(CurrentActiveCamera.ProfileSetting);
            profile.targetCamera = CurrentActiveCamera.TargetCamera;
            profile.targetCameraRoot = CurrentActiveCamera.TargetCameraRoot;

            if (profile is CustomOrbitSettingProfile)
            {
                ChangeState(new SketchStereoOrbitCameraState(), null, profile);

            }
            else if (profile is CustomTopDownSettingProfile)
            {
                ChangeState(new SketchTopDownCameraState(), null, profile);
            }
            else if (profile is CustomFreeFlySettingProfile)
            {
                ChangeState(new SketchFreeFlyCameraState(), null, profile);
            }
            else
            {
                // For any other profile type the active camera has still been switched, but the
                // current state stays as it was.
                Debug.LogError("CustomCameraController: state not implemented");
            }
        }
    }
}
