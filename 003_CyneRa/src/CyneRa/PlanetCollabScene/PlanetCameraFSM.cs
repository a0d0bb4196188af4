/*
 * Links the camera state machine to a scene-level blackboard. On Start it puts the down-scaled
 * render texture on the local blackboard. In each LateUpdate it reads the input-system value from
 * the external blackboard and raises an enable or disable camera-input event before the base
 * update runs, then copies the local zoom distance out to the external blackboard.
 */
using CyneRa.PlanetCollabScene.CameraSystem;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCameraFSM : CameraFSM
    {
        [Tooltip("The runtime scriptable data blackboard for internal data sharing.")]
        [SerializeField] protected DataBlackboard _externalDataBlackboard;
        [SerializeField] protected RenderTexture _downScaleRenderTexture;

        void Start()
        {
            _localDataBlackBoard.TryAddData("CameraFSM_CameraRenderTexture", _downScaleRenderTexture);
        }

        protected override void LateUpdate()
        {
            // if ui is on-screen, disable camera input, if not, re-enable it
            if(_externalDataBlackboard.TryGetData("PlanetCollab_CurrentInputSystem", out object currentInputSystem_obj))
            {
                // A stored value above zero disables camera input, and zero or below enables it;
                // the unboxing cast throws if the entry is not a boxed int.
                if((int)currentInputSystem_obj > 0)
                {
                    _localEventNotifier.NotifyEvent("CameraFSMEvent_OnDisableCameraInput", null);
                }
                else
                {
                    _localEventNotifier.NotifyEvent("CameraFSMEvent_OnEnableCameraInput", null);  
                }
            }

            // The input events go out before the base update, and the zoom distance is read after
            // it, so the exported value is the one left by this frame's base update.
            base.LateUpdate();
            
            // return camera zoom distance
            if(_localDataBlackBoard.TryGetData("CameraFSM_CameraZoomDistance", out object zoomDistance_obj))
            {
                _externalDataBlackboard.TryAddData("CameraFSM_CameraZoomDistance", zoomDistance_obj);
            }
        }
    }
}
