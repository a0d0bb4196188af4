/*
 * Defines the string constants the camera state machine shares. The first group names events:
 * external init, camera change, dispose, sensitivity change, layer mask, transition finish, and
 * enabling or disabling input. The second group names keys for values passed between states, such
 * as the target transform, offsets, sensitivity, final pose, zoom distance and render texture.
 * CameraFSMHelper re-exposes each one under a shorter alias.
 */
namespace CyneRa.PlanetCollabScene.CameraSystem
{
    public static class CameraFSMConstants
    {
        /// <summary>
        /// Each value spells out its own field name, and senders and listeners match on that text,
        /// so changing a value breaks the match for both sides.
        /// </summary>
        public const string CameraFSMEvent_InitExternal = "CameraFSMEvent_InitExternal";
        public const string CameraFSMEvent_ChangeCameraExternal = "CameraFSMEvent_ChangeCameraExternal";
        public const string CameraFSMEvent_DisposeExternal = "CameraFSMEvent_DisposeExternal";
        public const string CameraFSMEvent_OnSensitivitySettingsChange = "CameraFSMEvent_OnSensitivitySettingsChange";
        public const string CameraFSMEvent_SetLayerMask = "CameraFSMEvent_SetLayerMask";
        public const string CameraFSMEvent_OnCameraTransitionFinish = "CameraFSMEvent_OnCameraTransitionFinish";
        public const string CameraFSMEvent_OnEnableCameraInput = "CameraFSMEvent_OnEnableCameraInput";
        public const string CameraFSMEvent_OnDisableCameraInput = "CameraFSMEvent_OnDisableCameraInput";
        
        public const string CameraFSM_TargetTransform = "CameraFSM_TargetTransform";
        public const string CameraFSM_OrbitFollowOffset = "CameraFSM_OrbitFollowOffset";
        public const string CameraFSM_TopDownPositionOffset = "CameraFSM_TopDownPositionOffset";
        public const string CameraFSM_TopDownRotate = "CameraFSM_TopDownRotate";
        public const string CameraFSM_Sensitivity = "CameraFSM_Sensitivity";
        public const string CameraFSM_CameraFinalPosition = "CameraFSM_CameraFinalPosition";
        public const string CameraFSM_CameraFinalRotation = "CameraFSM_CameraFinalRotation";
        public const string CameraFSM_CameraZoomDistance = "CameraFSM_CameraZoomDistance";
        public const string CameraFSM_CameraRenderTexture = "CameraFSM_CameraRenderTexture";
    }
}
