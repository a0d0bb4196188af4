// Stand-in part of FishNet's transports (no FishNet type): one message on the in-process loopback network between a
// stand-in server and its clients (what FishNet writes into its packets; here the envelope stays an object and only the
// values a method or a synchronized type sends are written with Writer).
using System;
using UnityEngine;

namespace FishNet.Transporting
{
    internal sealed class LoopbackPacket
    {
        internal enum Kinds
        {
            /// <summary>Server to a new client: the ids of all clients of the server.</summary>
            ClientIds,
            ClientIdAdded,
            ClientIdRemoved,
            Spawn,
            Despawn,
            /// <summary>A remote procedure call, either way.</summary>
            Rpc,
            /// <summary>Server to client: the changes of one synchronized type.</summary>
            SyncType
        }

        internal Kinds Kind;
        internal int ObjectId;
        internal int Behaviour;
        internal int Index;
        internal string Key;
        internal int[] Ids;
        internal int PrefabId;
        internal int OwnerId;
        internal Vector3 Position;
        internal Quaternion Rotation;
        internal Vector3 Scale;
        internal byte[] Payload;

        internal ArraySegment<byte> Data { get { return new ArraySegment<byte>(Payload ?? Array.Empty<byte>()); } }
    }
}
