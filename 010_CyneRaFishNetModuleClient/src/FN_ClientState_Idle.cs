/*
 * Resting state with no Execute override: it runs only the shared setup and logs on Enter, and
 * stays until some other code requests a change.
 */
using Custom.Tool;
using FishNet.Transporting;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_Idle : FN_ClientState_Base
    {
        public new const string StateName = nameof(FN_ClientState_Idle);
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log($"[<color=blue>FN_ClientFSM</color>]: <color=green>entering FN_ClientState_Idle</color>");
        }
    }
}
