/*
 * Holds the plain serializable settings a camera change carries: the camera mode to enter, its
 * target and flags. For orbital follow it also holds an OrbitCameraType, whose constructor builds
 * the follow profile either from a preset or from the distances it is given.
 */
using CyneRa.PlanetCollabScene.InputSystem;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    [System.Serializable]
    public class CameraFSMSetting
    {
        public OrbitCameraType orbitCameraSetting;

        public CameraChooseType cameraType;
        /// <summary>
        /// Several names share one value, so a switch on this enum can have a case for
        /// OrbitalFollow, TopDown and ExternalCamera only, not for the aliases.
        /// </summary>
        public enum CameraChooseType
        {
            OrbitalFollow,
            TopDown,
            // The names the planet scene (003) uses: its orbit is this orbital follow; the
            // external camera is a camera mode of its own (modify design).
            Orbit = OrbitalFollow,
            orbit = OrbitalFollow,
            /// <summary>
            /// Value 2 has no named case in CameraTransitionState's switch, so it falls to that
            /// switch's default, which picks the idle state.
            /// </summary>
            ExternalCamera = 2
        }

        public Transform targetTransform;
        /// <summary>
        /// In the top-down state, isLockRotateLimit skips desktop rotation, isFreeze makes Execute
        /// return at once, and isKeepPreviousAngle keeps the camera's current rotation.
        /// </summary>
        public bool isLockRotateLimit;
        public bool isFreeze;
        public bool isKeepPreviousAngle;
    }

    [System.Serializable]
    public class OrbitCameraType
    {
        public OrbitCameraType(OrbitCameraChooseType type,
                                     Vector3 followDistance = default,
                                     float scaleMultipler = 0f,
                                     float followMinDistance = 0f,
                                     float followMaxDistance = 0f,
                                     float lowerVerticalLimit = 0f,
                                     float upperVerticalLimit = 0f)
        {
            // A value outside the three named members leaves the profile null and the type at
            // defaultOrbitalFollow; the aliases equal named members, so they take the matching
            // case.
            switch (type)
            {
                default:
                    break;

                case OrbitCameraChooseType.ThirdPersonFollow:
                    orbitCameraChooseSetting = CameraOrbitFollowStateSettingProfile.ThirdPersonFollowSetting();
                    orbitCameraType = OrbitCameraChooseType.ThirdPersonFollow;
                    break;

                case OrbitCameraChooseType.CustomOrbitFollow:
                    // The arguments reach the profile in its own order, with scaleMultipler moved
                    // from second to last.
                    orbitCameraChooseSetting = CameraOrbitFollowStateSettingProfile.CustomOrbitFollowSetting(
                        followDistance,
                        followMinDistance,
                        followMaxDistance,
                        lowerVerticalLimit,
                        upperVerticalLimit,
                        scaleMultipler
                    );
                    orbitCameraType = OrbitCameraChooseType.CustomOrbitFollow;
                    break;
                case OrbitCameraChooseType.defaultOrbitalFollow:

                    // A new profile instance holding its field defaults; the distance arguments
                    // are not applied here.
                    orbitCameraChooseSetting = ScriptableObject.CreateInstance<CameraOrbitFollowStateSettingProfile>();
                    orbitCameraType = OrbitCameraChooseType.defaultOrbitalFollow;
                    break;
            }

        }

        public CameraOrbitFollowStateSettingProfile orbitCameraChooseSetting;
        public OrbitCameraChooseType orbitCameraType;
        public enum OrbitCameraChooseType
        {
            defaultOrbitalFollow,
            ThirdPersonFollow,
            CustomOrbitFollow,
            // The names the planet scene (003) uses: its fixed, simple-target and default cameras
            // are the default orbital follow; its design view passes custom distances.
            Fixed = defaultOrbitalFollow,
            SimpleTarget = defaultOrbitalFollow,
            default_cam = defaultOrbitalFollow,
            regular_default_cam = defaultOrbitalFollow,
            designView = CustomOrbitFollow
        }




        /// <summary>
        /// The constructor does not assign these fields; its distance arguments go into the profile
        /// instead.
        /// </summary>
        public Vector3 followDistance;
        public float followMinDistance;
        public float followMaxDistance;
        public float lowerVerticalLimit;
        public float upperVerticalLimit;
        public float scaleMultipler;
    }
}
