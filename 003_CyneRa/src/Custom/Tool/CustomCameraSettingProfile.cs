/*
 * Base settings asset for camera states. It holds the target camera and root, which the controller
 * fills in on a runtime copy, and a flag choosing unscaled or scaled delta time.
 */
using UnityEngine;

namespace Custom.Tool
{
    [CreateAssetMenu(fileName = "CustomCameraSettingProfile ", menuName = "CustomCameraSettings/CustomCameraSettingProfile", order = 1)]
    public class CustomCameraSettingProfile : ScriptableObject
    {
        [Header("Camera components")] 
        public Transform targetCameraRoot;
        public Camera targetCamera;
        
        [Tooltip("Whether to use Scaled or Unscaled Time for movement")]
        public bool UseUnscaledTime;
    }
}
