using System.Net;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Transporting;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Object.Synchronizing.Internal;
using FishNet;

namespace CyneRa.FishNetModule.Common
{
    public class FN_CommonDatas
    {

    }
    
    /// <summary>
    /// This class is used for player info cache for network connection authentication. 
    /// </summary>
    [System.Serializable]
    public class PlayerInfo
    {
        /// <summary>
        /// Entries are looked up by client id in GameServerOverview.playerInfos.
        /// </summary>
        public int playerId;
        public string address;
        public System.DateTime connectedAt;
    }

    /// <summary>
    /// This class represents a game server info.
    /// Since FishNet will use transport with different address types, so here the data information should be appropriate
    /// too. Because the serverAddress most likey to be ipv4 or ipv6, we store it as string and will be validated and converted
    /// to IPEndPoint when initializing transport.
    /// Different platform will also require different dependencies.
    /// For example:
    /// Tugboat transport for regular desktop,mobile,webgl platforms.
    /// Steamworks.net transport for steam platform. 
    /// </summary>
    [System.Serializable]
    public class ServerInfo
    {
        public string serverName;
        public string serverAddress;
        public ushort serverPort;
        /// <summary>
        /// Kept alongside the address string so transport setup knows how to parse it.
        /// </summary>
        public IPAddressType addressType;   // Add for samll utility reason
    }

    /// <summary>
    /// This class is mainly used for custom game room information.
    /// </summary>
    [System.Serializable]
    public class JoinOrCreateRoomRequest
    {
        /// <summary>
        /// This is the only room identity sent with the request, so the lobby matches rooms on it.
        /// </summary>
        public string roomName;                     // game room name. This will normally be the unique code, or the name that player input.
        public bool visibility;                     // visiblity of the game room.
        /// <summary>
        /// Copied unchanged into GameServerSettings.maxPlayerLimit; zero or less makes
        /// GameServerOverview.IsFull true even when empty.
        /// </summary>
        public int playerLimit;                      // max player limit in the game room.
        public Dictionary<string, string> customProperties;  // additional custom properties.
    }

    /// <summary>
    /// This class represents a request issued to FN_LobbyServer by Server
    /// when requesting a new game server . FN_LobbyServer will assess its current status
    /// and availability of free resources before committing to fulfilling the request. 
    /// </summary>
    [System.Serializable]
    public class GameServerRequest
    {
        public NetworkConnection clientConn;                // only for linking client when request game server.
        public ServerInfo gameServerInfo;                   // game server info to return to client's request when the server is started and running.
        public GameServerSettings gameServerSettings;       // game server's within lobby server management.
        public System.DateTime updateTime;                  // last request update time.
        public GameServerStatus requestingServerStatus;     // the status of the game server is in when the request is processed .
        public int errorCode;                               // error code indicates the error type.
    }

    /// <summary>
    /// This class represents the overview information of the currently running game server.
    /// </summary>
    [System.Serializable]
    public class GameServerOverview
    {
        public ServerInfo serverInfo;                                // game server info.
        public GameServerSettings gameServerSettings;                // game server settings.
        public Dictionary<int, PlayerInfo> playerInfos = new Dictionary<int, PlayerInfo>();     // a dictionary of information about the players currently in the game server (key value is cliendId).  
        /// <summary>
        /// Uses &gt;= so a room over its limit still counts as full; a limit of 0 makes every room
        /// full. Throws if gameServerSettings is null.
        /// </summary>
        public bool IsFull => this.playerInfos.Count >= this.gameServerSettings.maxPlayerLimit;     // is the game server full.
        public bool IsEmpty => this.playerInfos.Count == 0;                                         // is the game server empty.
        public int processId;                       // the process id of the game server.
        public System.DateTime lastUpdateAt;        // last update time.
        public System.DateTime createAt;            // time when the game server is created.
        public GameServerStatus serverStatus;       // game server status.
    }

    /// <summary>
    /// This class represents a game server's settings.
    /// </summary>
    [System.Serializable]
    public class GameServerSettings
    {
        /// <summary>
        /// For example an args string split into two parts fills maxPlayerLimit and
        /// maxRequestTimeOut.
        /// </summary>
        public const int MinSettingArgLength = 2; // The args string length after splitting, meant to be maxPlayerLimit and maxRequestTimeOut

        public bool visibility;                                // The visibility of the game server.
        public Dictionary<string, string> customProperties;    // game server's customProperties.
        public int maxPlayerLimit;                           // Dertermines nunber of clients allowed connecting.
        public int maxRequestTimeOut = 60;                                // The respone time out of the game server on sending connection request to the game client.
    }

    /// <summary>
    /// This class represents a lobby server's settings.
    /// </summary>
    [System.Serializable]
    public class LobbyServerSettings
    {
        public int maxLobbyPlayerLimit = 300;               // max player limit number the lobby server can hold.
        public int maxNumGameServerLimit = 50;              // max game server limit number the lobby server can create.
        public int maxGameServerPlayerLimit = 40;           // max player limit number of each game server (if this number is set to be bigger than 2,then backfilling is enabled ).  
        public float maxRequestTimeOut = 60f;               // the max allowd request response waiting time. 
        public float gameServerValidationTime = 30f;        // game server's validation time. The game server will be put into an 'InValid' status and get rid of within this
                                                            // limited time setting, if it did not ever recieve any connection requests .
        public float maxGameServerIdleTime = 30f;           // The game server will be closed if the number of players is zero, and it still has not been getting any game requests for
                                                            // certain seconds, depends on the set period of this variable.
    }
    
    /// <summary>
    /// Represents a read-only view of a player's state in a game room.
    /// </summary>
    [System.Serializable]
    public struct GameRoomPlayerInfo
    {
        public int clientId;
        public string playerInfo;

        public GameRoomPlayerInfo(int id, string info)
        {
            clientId = id;
            playerInfo = info;
        }
    }

    public class GameRoomPlayerInfoReadOnly : SyncBase, ICustomSync
    {
        /// <summary>
        /// Tells FishNet which element type this custom sync carries so it can find the
        /// GameRoomPlayerInfo writer.
        /// </summary>
        public object GetSerializedType()
        {
            return typeof(GameRoomPlayerInfo);
        }
    }


    /// <summary>
    /// Generic data bucket for transferring client "UI input experimental data" to server for shared display
    /// Key-value structure supporting CRUD operations 
    /// </summary>
    [System.Serializable]
    public class CustomDataContainer
    {
        public int intData;
        public bool boolData;
        public float floatData;
        public string jsonData;
        public System.DateTime createdAt;
        private const int maxJsonLength = 500;
        /// <summary>
        /// Null or empty JSON is allowed; otherwise at most 500 characters.
        /// </summary>
        public bool IsValidJsonData()
        {
            if (string.IsNullOrEmpty(jsonData)) return true;
            return jsonData.Length <= maxJsonLength;
        }
    }

    /// <summary>
    /// Keys and values are kept as parallel lists so Unity and the network writers can serialize
    /// them; index i of keys pairs with index i of values.
    /// </summary>
    [System.Serializable]
    public class FN_SharedDataBucket
    {
        public List<string> keys = new List<string>();
        public List<CustomDataContainer> values = new List<CustomDataContainer>();
        
        public Dictionary<string, CustomDataContainer> ToDictionary()
        {
            Dictionary<string, CustomDataContainer> dict = new Dictionary<string, CustomDataContainer>();
            for (int i = 0; i < keys.Count; i++)
            {
                // Keys without a matching value are skipped; a duplicate key keeps the later
                // value.
                if (i < values.Count)
                {
                    dict[keys[i]] = values[i];
                }
            }
            return dict;
        }
        
        /// <summary>
        /// Clears both lists first, then drops null entries and over-long JSON, so keys and values
        /// stay the same length.
        /// </summary>
        public void FromDictionary(Dictionary<string, CustomDataContainer> source)
        {
            keys.Clear();
            values.Clear();
            
            foreach (var kvp in source)
            {
                if (kvp.Value != null)
                {
                    if (!kvp.Value.IsValidJsonData())
                    {
                        Debug.LogError("[FN_SharedDataBucket]: invalid Json data, skipped...");
                        continue;
                    }
                    keys.Add(kvp.Key);
                    values.Add(kvp.Value);
                }
            }
        }
        
        public void UpdateEntry(string key, CustomDataContainer data)
        {
            // Linear search; the list keeps insertion order and each key once when added through
            // this method.
            int index = keys.IndexOf(key);
            if (index >= 0)
            {
                values[index] = data;
            }
            else
            {
                keys.Add(key);
                values.Add(data);
            }
        }
        
        public void RemoveEntry(string key)
        {
            int index = keys.IndexOf(key);
            if (index >= 0)
            {
                // Both lists are removed at the same index to keep them paired.
                keys.RemoveAt(index);
                values.RemoveAt(index);
            }
            
        }
    }
}
