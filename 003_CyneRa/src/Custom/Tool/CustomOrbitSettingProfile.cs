/*
 * Holds the tunable values of the orbit camera as an asset created from the editor menu. The
 * Header attributes group the values in the inspector under target, orbit, distance, obstruction
 * and follow.
 */
using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// Settings of the orbit camera (CustomOrbitState): the target it orbits, the distance and
    /// angle limits, the input axes and their sensitivities, and how it follows a moving target.
    /// </summary>
    [CreateAssetMenu(fileName = "CustomOrbitSettingProfile ", menuName = "CustomCameraSettings/CustomOrbitSettingProfile", order = 1)]
    public class CustomOrbitSettingProfile : CustomCameraSettingProfile
    {
        [Header("Target")]
        public Transform obitTarget;

        [Header("Orbit")]
        public float OrbitSpeed = 10f;
        public float MinVerticalAngle = -89f;
        public float MaxVerticalAngle = 89f;
        public string HorizontalAxis = "Mouse X";
        public float HorizontalSensitivity = 10f;
        public string VerticalAxis = "Mouse Y";
        public float VerticalSensitivity = 10f;
        public float PanHorizontalSensitivity = 0.01f;
        public float PanVerticalSensitivity = 0.01f;

        [Header("Distance")]
        public float TargetDistance = 10f;
        public float MinTargetDistance = 1f;
        /// <summary>
        /// The default TargetDistance of 10 lies inside this 1 to 50 range.
        /// </summary>
        public float MaxTargetDistance = 50f;
        public string DistanceAxis = "Mouse ScrollWheel";
        public float DistanceStep = 1f;
        public bool MultiplyByDistanceAxis;

        [Header("Obstruction")]
        public bool CollideWithEnvironment;
        /// <summary>
        /// The value -1 sets every bit, so by default all layers are in the mask.
        /// </summary>
        public LayerMask ObstructionMask = -1;

        [Header("Follow")]
        public bool StayBehindTarget;
        public float StayBehindDelay = 1f;
        /// <summary>
        /// The Range attributes only limit the inspector slider. Code that sets these values is not
        /// clamped by them.
        /// </summary>
        [Range(0f, 90f)] public float AlignSmoothRange = 45f;
        [Range(0f, 1f)] public float TargetCentering = 0.5f;
        public bool UseTargetDeviation;
        public float TargetDeviation = 1f;
    }
}
