/*
 * String identifiers for RPC calls between clients and a lobby. They cover room requests and
 * replies, object spawn and despawn requests, custom calls, and player-info and blackboard
 * updates, plus two client event names. Strings are compared by value, so the sender and the
 * receiver must agree on the literal text, not on the constant's name.
 */
namespace CyneRa.FishNetModule.Common
{  
   public static class FN_RPCConstantUtils
   {         
		/// <summary>
		/// Each value equals its constant's name, so renaming a constant without changing its
		/// literal leaves the wire identifier as it was.
		/// </summary>
		public const string FN_RPC_ClientEvent_RequestRoom                                   = "FN_RPC_ClientEvent_RequestRoom";
	   public const string FN_RPC_LobbyEvent_OnClientCreateOrJoinRequest                    = "FN_RPC_LobbyEvent_OnClientCreateOrJoinRequest";
	   public const string FN_RPC_LobbyEvent_ReplyJoinRoom                                  = "FN_RPC_LobbyEvent_ReplyJoinRoom";
	   public const string FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequest           = "FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequest";
	   public const string FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequestFailed      = "FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequestFailed";
	   public const string FN_RPC_ClientEvent_RequestToSpawnObject                          = "FN_RPC_ClientEvent_RequestToSpawnObject";
	   public const string FN_RPC_ClientEvent_RequestToDespawnObject                        = "FN_RPC_ClientEvent_RequestToDespawnObject";
	   public const string FN_RPC_ClientEvent_RequestCustomCall                             = "FN_RPC_ClientEvent_RequestCustomCall";
	   public const string FN_RPC_ClientEvent_OnCustomContentCalled                         = "FN_RPC_ClientEvent_OnCustomContentCalled";
	   public const string FN_RPC_ClientEvent_AddOrUpdatePlayerInfo                         = "FN_RPC_ClientEvent_AddOrUpdatePlayerInfo";
	   public const string FN_RPC_ClientEvent_AddOrUpdateBlackboardData                     = "FN_RPC_ClientEvent_AddOrUpdateBlackboardData";
	   public const string FN_RPC_ClientEvent_RemoveBlackboardData                          = "FN_RPC_ClientEvent_RemoveBlackboardData";


	   
	   /// <summary>
	   /// These two names drop the FN_RPC_ prefix that the constants above carry.
	   /// </summary>
	   public const string FN_ClientEvent_OnNetworkPlayerListChanged                        = "FN_ClientEvent_OnNetworkPlayerListChanged";	   
	   /// <summary>
	   /// Unlike its name, the value starts with FN_RPC_, so anything matching on the string must
	   /// use that literal.
	   /// </summary>
	   public const string FN_ClientEvent_OnNetworkBlackboardDataChanged                    = "FN_RPC_ClientEvent_OnNetworkBlackboardDataChanged";
   }
}
