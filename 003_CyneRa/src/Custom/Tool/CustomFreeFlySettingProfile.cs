using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// Settings of the free-fly camera (CustomFreeFlyState): move speed (with a boost while Shift
    /// is held) and mouse-look sensitivity.
    /// </summary>
    [CreateAssetMenu(fileName = "CustomFreeFlySettingProfile ", menuName = "CustomCameraSettings/CustomFreeFlySettingProfile", order = 1)]
    public class CustomFreeFlySettingProfile : CustomCameraSettingProfile
    {
        public float MoveSpeed = 5f;
        public float BoostMultiplier = 3f;
        public float LookSensitivity = 2f;
        public float MinPitch = -89f;
        public float MaxPitch = 89f;
    }
}
