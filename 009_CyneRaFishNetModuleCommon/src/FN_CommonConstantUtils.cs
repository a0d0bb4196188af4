/*
 * Holds shared string constants: a localhost server address key, data keys for the player list and
 * the shared custom data, and event names for network object spawn and despawn and for client
 * network and client start and stop. Being const, each value is compiled into the code that uses
 * it.
 */
namespace CyneRa.FishNetModule.Common
{  
   public static class FN_CommonConstantUtils
   {         
		public const string FN_ServerAddressKey_LocalHost = "localhost";
		public const string FN_DataKey_PlayerList = "FN_DataKey_PlayerList";
		public const string FN_DataKey_SharedCustomDatas = "FN_DataKey_SharedCustomDatas";
	   public const string FN_Event_OnNetworkObjectSpawned = "FN_Event_OnNetworkObjectSpawned";
		public const string FN_Event_OnNetworkObjectDeSpawned = "FN_Event_OnNetworkObjectDeSpawned";
		public const string FN_ClientEvent_OnStartNetwork = "FN_ClientEvent_OnStartNetwork";
		public const string FN_ClientEvent_OnStopNetwork = "FN_ClientEvent_OnStopNetwork";
		public const string FN_ClientEvent_OnStartClient = "FN_ClientEvent_OnStartClient";
		public const string FN_ClientEvent_OnStopClient = "FN_ClientEvent_OnStopClient";
   }
}
