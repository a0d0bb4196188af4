/*
 * Shared enums and string constants for the client states. The key constants name blackboard
 * entries and the event constants name notifier events; most take their own name as value through
 * nameof.
 */
namespace CyneRa.FishNetModule.Client
{
    /// <summary>
    /// Selects a FishNet transport kind; None is the zero default.
    /// </summary>
    public enum ClientTransportType
    {
        None = 0,
        Tugboat = 1,
        Yak = 2,
    }

    /// <summary>
    /// Stage of the current connection.
    /// </summary>
    public enum ConnectionStatusType
    {
        None = 0,
        Connecting = 1,
        Lobby = 2,
        GameRoom = 3,
        Stopping = 4,
        /// <summary>
        /// The names the demo (ConnectedToLobby, ConnectedToGame) and the planet scene (ConnectedLobby,
        /// ConnectedRoom) compare with.
        /// </summary>
        ConnectedToLobby = Lobby,
        ConnectedToGame = GameRoom,
        ConnectedLobby = Lobby,
        ConnectedRoom = GameRoom,
    }

    public static class FN_ClientConstants
    {
        public const string FN_ClientKey_ClientManager = nameof(FN_ClientKey_ClientManager);
        public const string FN_ClientKey_Transporter = nameof(FN_ClientKey_Transporter);
        public const string FN_ClientKey_LobbyInfo = nameof(FN_ClientKey_LobbyInfo);
        public const string FN_ClientKey_CurrentServerInfo = nameof(FN_ClientKey_CurrentServerInfo);
        public const string FN_ClientKey_RequestErrorCode = nameof(FN_ClientKey_RequestErrorCode);
        public const string FN_ClientEvent_OnConnectionStateChanged = nameof(FN_ClientEvent_OnConnectionStateChanged);
        public const string FN_ClientEvent_OnLobbyServerConnected = nameof(FN_ClientEvent_OnLobbyServerConnected);
        public const string FN_ClientEvent_OnConnectLobbyServerFailed = nameof(FN_ClientEvent_OnConnectLobbyServerFailed);
        public const string FN_ClientEvent_OnThrownError = nameof(FN_ClientEvent_OnThrownError);
        /// <summary>
        /// Unlike the others, this value differs from the constant's name, so listeners must match
        /// on the constant and not on its name.
        /// </summary>
        public const string FN_ClientEvent_OnRecevieRoomRequestReply = "FN_ClientEvent_OnRecevieRequestReply";
        public const string FN_ClientEvent_OnGameRoomJoined = nameof(FN_ClientEvent_OnGameRoomJoined);
        public const string FN_ClientEvent_OnJoinGameRoomFailed = nameof(FN_ClientEvent_OnJoinGameRoomFailed);
    }
}
