/*
 * Holds the tuning for the orbit-follow camera as a ScriptableObject: vertical angle limits,
 * rotation speed and smoothing, input response time, and the follow offset with its minimum and
 * maximum distance. It can be created as an asset from the create menu, or at runtime through the
 * two factory methods, which make a fresh instance and pass their arguments through Init to
 * override the defaults.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    // Camera follow state data
    [CreateAssetMenu(fileName = "CameraOrbitFollowStateSettingProfile", menuName = "PlanetCustomCameraData/CameraOrbitFollowStateSettingProfile")]
    public class CameraOrbitFollowStateSettingProfile : ScriptableObject
    {
        [Header("Rotation Settings")]
        [Range(0f, 90f)]
        public float upperVerticalLimit = 89f;
        
        [Range(0f, 90f)]
        public float lowerVerticalLimit = 30f;
        
        public float cameraSpeed = 120f;
        
        public bool smoothCameraRotation = true;
        
        [Range(1f, 50f)]
        public float cameraSmoothingFactor = 10f;
        
        [Header("Input Smoothing")]
        [Range(0.01f, 0.3f)]
        public float inputResponseTime = 0.05f;
        
        [Tooltip("The default distance behind the Follow target.")]
        [SerializeField] public Vector3 followDistance = new Vector3(0f, 1f, 7f);
        
        [Tooltip("The minimum distance to Follow target.")]
        [SerializeField] public float followMinDistance = 2.0f;
        
        [Tooltip("The maximum distance to Follow target.")]
        [SerializeField] public float followMaxDistance = 15.0f;

        /// <summary>
        /// Overrides a default only when its argument is non-zero, so this path can never set a
        /// field to exactly zero; the Range limits apply only in the inspector and are not enforced
        /// here.
        /// </summary>
        private void Init(Vector3 followDistance, float followMinDistance, float followMaxDistance, 
            float lowerVerticalLimit, float upperVerticalLimit, float scaleMultipler = 0f)
        {
            if (followDistance != Vector3.zero)
                this.followDistance = followDistance;
            
            if (followMinDistance != 0)
                this.followMinDistance = followMinDistance;

            if (followMaxDistance != 0)
                this.followMaxDistance = followMaxDistance;

            if (lowerVerticalLimit != 0)
                this.lowerVerticalLimit = lowerVerticalLimit;

            if (upperVerticalLimit != 0)
                this.upperVerticalLimit = upperVerticalLimit;

            // Scales whichever maximum distance is in place after the step above, so a maximum of
            // 15 with a multiplier of 2 gives 30, while 0 leaves it unchanged.
            if (scaleMultipler != 0)
                this.followMaxDistance *= scaleMultipler;
        }

        public static CameraOrbitFollowStateSettingProfile ThirdPersonFollowSetting()
        {
            CameraOrbitFollowStateSettingProfile temp = CreateInstance<CameraOrbitFollowStateSettingProfile>();
            // Gives offset (0, 2, 6), a distance range of 0.01 to 8, lower limit 45 and upper
            // limit 70; the zero multiplier keeps the maximum at 8.
            temp.Init(new Vector3(0, 2, 6), 0.01f, 8f, 45, 70, 0f);
            return temp;
        }

        public static CameraOrbitFollowStateSettingProfile CustomOrbitFollowSetting(Vector3 followDistance, float followMinDistance, float followMaxDistance,
            float lowerVerticalLimit, float upperVerticalLimit, float scaleMultipler)
        {
            CameraOrbitFollowStateSettingProfile temp = CreateInstance<CameraOrbitFollowStateSettingProfile>();
            temp.Init(followDistance, followMinDistance, followMaxDistance, lowerVerticalLimit, upperVerticalLimit, scaleMultipler);
            return temp;
        }
    }
}
