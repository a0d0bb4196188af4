/*
 * Error state: Enter raises OnThrownError with the blackboard error code if one is stored, Execute
 * waits about one second and then requests Disconnect, and Exit resets the stored code to 0.
 */
using Custom.Tool;
using FishNet.Managing.Client;
using FishNet.Transporting;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_Error : FN_ClientState_Base
    {
        public new const string StateName = nameof(FN_ClientState_Error);
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log($"[<color=blue>FN_ClientFSM</color>]: <color=green>entering FN_ClientState_Error</color>");

            if (_localDataBlackBoard.TryGetData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, out object dataObject))
            {
                _localEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnThrownError, dataObject);
            }
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            DelayThenChangeState(FN_ClientState_Disconnect.StateName);
        }

        public override void Exit(object dataObj)
        {
            // Reset before base.Exit so a later pass through this state does not report the same
            // code again.
            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, 0);

            base.Exit(dataObj);
        }
    }
}
