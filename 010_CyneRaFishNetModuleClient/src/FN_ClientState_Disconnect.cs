/*
 * Client state that closes the connection: Enter stops the client unless the transport is already
 * stopped or stopping, and Execute then waits about one second before requesting the Dispose
 * state.
 */
using Custom.Tool;
using FishNet.Managing.Client;
using FishNet.Transporting;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_Disconnect : FN_ClientState_Base
    {
        public new const string StateName = nameof(FN_ClientState_Disconnect);
        public override string GetStateName => StateName;

        #region FSM STATES CALLBACKS
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            Debug.Log($"[<color=blue>FN_ClientFSM</color>]: <color=green>entering FN_ClientState_Disconnect</color>");
            if (_localTransporter == null || _localClientManager == null) return;
            TryDisconnect();
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            // Uses the default one-second wait; the request is sent whether or not the transport
            // has reached Stopped.
            DelayThenChangeState(FN_ClientState_Dispose.StateName);
        }
        #endregion

        #region CONNECTION
        private void TryDisconnect()
        {
            LocalConnectionState tempLocalConnState = _localTransporter.GetConnectionState(false);
            // Skipping these states avoids a second stop request on a connection that is already
            // going down.
            if (tempLocalConnState == LocalConnectionState.Stopped || tempLocalConnState == LocalConnectionState.Stopping)
            {
                return;
            }
            _localClientManager.StopConnection();
        }
        #endregion
    }
}
