/*
 * Settings state of the planet game FSM. On entry it reads the local player controller from the
 * local blackboard, and only if found runs the base entry, orbits the camera around the player
 * with the rotation limit locked and the previous angle kept, and shows the settings view.
 */
using Doozy.Engine;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using Custom.Editor;
using Custom.PriorityEventService;
using CyneRa.PlanetCollabScene.CameraSystem;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    [System.Serializable]
    public class PlanetGameState_Setting : PlanetGameState
    {
        public const string StateName = "PlanetGameState_Setting";
        public override string GetStateName => StateName;

        [InspectorReadOnly][SerializeField] private PlanetPlayerController _playerReference;


        public override void Enter(object dataObj)
        {
            // A missing player entry skips base.Enter and every step below.
            if (!CollectionInfo())
            {
                return;
            }
            
            base.Enter(dataObj);
            
            // invoke on planet camera system to change camera to orbit state
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraFSMSetting()
            {
                cameraType = CameraFSMSetting.CameraChooseType.orbit,
                targetTransform = _playerReference.transform,
                orbitCameraSetting = new OrbitCameraType(OrbitCameraType.OrbitCameraChooseType.regular_default_cam, default, default, default, default, default, default),
                
                isLockRotateLimit = true,
                isKeepPreviousAngle = true,
            }) ;
            
            // Shown through a Doozy game event.
            GameEventMessage.SendEvent("ShowSettingsView");
        }

        private bool CollectionInfo() 
        {
            // get planet player controller
            if(!_localDataBlackBoard.TryGetData("PlanetCollab_LocalPlayerController", out object playerController_data)) 
            {
                Debug.LogError("<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get player reference: Fail</color>");
                return false;
            }

            // Only presence is checked; the value is cast with as.
            _playerReference = playerController_data as PlanetPlayerController;

            return true;
        }
    }
}
