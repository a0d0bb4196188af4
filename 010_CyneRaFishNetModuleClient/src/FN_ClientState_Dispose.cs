/*
 * Short pass-through state: each Execute call logs and counts toward a half-second delay, after
 * which it requests the Idle state, so the log line repeats every frame until then.
 */
using Custom.Tool;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_Dispose : FN_ClientState_Base
    {
        public new const string StateName = nameof(FN_ClientState_Dispose);
        public override string GetStateName => StateName;

        #region FSM STATES CALLBACKS
        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            Debug.Log($"[<color=blue>FN_ClientFSM</color>]: <color=green>entering FN_ClientState_Dispose</color>");
            DelayThenChangeState(FN_ClientState_Idle.StateName, .5f);
        }
        #endregion
    }
}
