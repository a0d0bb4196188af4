/*
 * Serializable request and payload types for rooms and RPC content. The payload round-trips
 * through Newtonsoft JSON.
 */
using FishNet;
using FishNet.Connection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// Unless set otherwise, the field initializers give a room named "defaultRoom" with a 5-player
    /// limit and visibility on.
    /// </summary>
    [Serializable]
    public class CreateOrJoinRoomRequest
    {
        public Dictionary<string, string> customSettings;


        public string roomName = "defaultRoom";

        public int playerLimit = 5;

        public bool visibility = true;
    }
    [Serializable]
    public class PlanetRPC_ContentPayload
    {
        #region Core


        public string targetMethod;
        /// <summary>
        /// Holds text that is already serialized, so the outer JSON escapes it as a string.
        /// </summary>
        public string serializedParameters;


        #endregion


        #region Public Method

        public string ToSerializedValue()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Logs the message and returns null on any deserialization exception, so callers must
        /// check for null.
        /// </summary>
        public static PlanetRPC_ContentPayload ParseValue(string value)
        {
            try
            {
                return JsonConvert.DeserializeObject<PlanetRPC_ContentPayload>(value);
            }
            catch(Exception ex)
            {
                Debug.LogError($"[PlanetRPC_ContentPayload]: deserialize failed with error | {ex.Message} |");
            }

            return null;
        }

        #endregion
    }
}
