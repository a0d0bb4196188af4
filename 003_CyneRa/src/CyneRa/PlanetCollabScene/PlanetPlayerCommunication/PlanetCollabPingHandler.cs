/*
 * Sends and receives player pings over the network through the event bus. A local SendPlayerPing
 * event with a (Vector3, Quaternion) tuple is packed as JSON into an RPC payload naming the
 * receiving event, then handed to the custom-RPC event for all clients except the sender. When
 * that RPC comes back in as an event, the JSON is read back into a position and rotation, a ping
 * prefab is spawned under this object and the audio emitter fires at it.
 */
using Newtonsoft.Json;
using UnityEngine;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.AudioSystem;
using FishNet.Connection;

namespace CyneRa.PlanetCollabScene.PlanetPlayerCommunication
{
    public class PlanetCollabPingHandler : PlanetCollabEventBehaviour
    {
        [Header("Prefab Components")]
        [SerializeField] private GameObject _pingPrefab;
        [SerializeField] private PlanetCollab_AudioEventEmitter _audioEventEmitter;

        /// <summary>
        /// Both sending and receiving use this class, so its field names define the JSON format
        /// exchanged between clients.
        /// </summary>
        [System.Serializable]
        private class SerializedPingInfo
        {
            public SerializableVector3 pos;
            public SerializableQuaternion rot;
        }

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            if (string.IsNullOrEmpty(eventName))
                return;

            switch (eventName)
            {
                case "PlanetCollab_SendPlayerPing":
                    {
                        this.SendPlayerPingTriggerEvent(eventData);
                        break;
                    }

                case "PlanetCollab_RPC_OnOtherPlayerPinging":
                    {
                        this.HandlePlayerPingPlayEvent(eventData);
                        break;
                    }
            }
        }

        private void SendPlayerPingTriggerEvent(object eventData)
        {
            // Only a (Vector3, Quaternion) tuple is accepted; any other payload is ignored.
            if (!(eventData is (Vector3 pingPos, Quaternion pingRot)))
            {
                return;
            }

            var info = new SerializedPingInfo
            {
                pos = pingPos,
                rot = pingRot
            };
            var payload = new PlanetRPC_ContentPayload
            {
                targetMethod = "PlanetCollab_RPC_OnOtherPlayerPinging",
                serializedParameters = JsonConvert.SerializeObject(info)
            };
            // All_ExcludeSender means the sending client is not sent its own ping through this
            // RPC.
            var content = (payload.ToSerializedValue(), RPCTargetType.All_ExcludeSender);
            _externalEventNotifier.NotifyEvent("PlanetCollab_UserAction_SendCustomRPC", content);
        }

        private void HandlePlayerPingPlayEvent(object eventData)
        {
            (string, RPCTargetType, NetworkConnection)? rpcData = (eventData as (string, RPCTargetType, NetworkConnection)?);

            if (!rpcData.HasValue)
                return;

            // The target type is unpacked but not used; the connection supplies the client id for
            // the log.
            if (rpcData is not (var serializedJsonData, var targetType, var conn))
                return;

            // Any failure, such as malformed JSON, is logged rather than thrown, so one bad ping
            // does not stop event handling.
            try
            {
                var info = JsonConvert.DeserializeObject<SerializedPingInfo>(serializedJsonData);
                var ping = Object.Instantiate(_pingPrefab, info.pos, info.rot, transform);
                _audioEventEmitter.FireEvent(ping.transform);
                Debug.Log($"[<color=blue>{nameof(PlanetCollabPingHandler)}</color>]: <color=green>player {conn.ClientId} is pinging at position {info.pos}</color>");
            }
            catch (System.Exception exception)
            {
                Debug.LogError("[" + nameof(PlanetCollabPingHandler) + "]: error ocurred | " + exception.Message + " |");
            }
        }
    }
}
