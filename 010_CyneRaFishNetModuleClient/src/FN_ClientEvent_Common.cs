/*
 * Each name is a const copied from FN_ClientConstants or FN_RPCConstantUtils, so it holds the same
 * string. Consts are compiled into the code that reads them, so a change to a source constant only
 * takes effect after that code is rebuilt.
 */
using CyneRa.FishNetModule.Common;

namespace CyneRa.FishNetModule.Client
{
    /// <summary>
    /// Client event names as the demo listens to them; the values are those of FN_ClientConstants and
    /// FN_RPCConstantUtils.
    /// </summary>
    public static class FN_ClientEvent_Common
    {
        public const string FN_ClientEvent_OnConnectionStateChanged = FN_ClientConstants.FN_ClientEvent_OnConnectionStateChanged;
        public const string FN_ClientEvent_OnLobbyServerConnected = FN_ClientConstants.FN_ClientEvent_OnLobbyServerConnected;
        /// <summary>
        /// The name here is shorter than the source constant's, but the value is the room request
        /// reply event.
        /// </summary>
        public const string FN_ClientEvent_OnRecevieRequestReply = FN_ClientConstants.FN_ClientEvent_OnRecevieRoomRequestReply;
        public const string FN_ClientEvent_OnGameRoomJoined = FN_ClientConstants.FN_ClientEvent_OnGameRoomJoined;
        public const string FN_ClientEvent_OnJoinGameRoomFailed = FN_ClientConstants.FN_ClientEvent_OnJoinGameRoomFailed;
        public const string FN_RPC_ClientEvent_OnCustomContentCalled = FN_RPCConstantUtils.FN_RPC_ClientEvent_OnCustomContentCalled;
        public const string FN_ClientEvent_OnNetworkPlayerListChanged = FN_RPCConstantUtils.FN_ClientEvent_OnNetworkPlayerListChanged;
    }
}
