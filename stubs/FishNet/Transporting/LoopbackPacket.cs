// Stand-in part of FishNet's transports (no FishNet type): one message on the loopback network between a stand-in
// server and its clients (what FishNet writes into its packets; in one process the envelope stays an object and only the
// values a method or a synchronized type sends are written with Writer; between processes (SocketLink) the envelope is
// written too).
using System;
using System.IO;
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
            SyncType,
            /// <summary>Server to a client of another process, first: its connection is started, with its client id (OwnerId).</summary>
            Accepted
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

        internal void Write(BinaryWriter w)
        {
            w.Write((int)Kind);
            w.Write(ObjectId);
            w.Write(Behaviour);
            w.Write(Index);
            w.Write(Key != null);
            if (Key != null) w.Write(Key);
            w.Write(Ids == null ? -1 : Ids.Length);
            foreach (int id in Ids ?? Array.Empty<int>()) w.Write(id);
            w.Write(PrefabId);
            w.Write(OwnerId);
            foreach (float f in new[] { Position.x, Position.y, Position.z, Rotation.x, Rotation.y, Rotation.z, Rotation.w, Scale.x, Scale.y, Scale.z }) w.Write(f);
            w.Write(Payload == null ? -1 : Payload.Length);
            if (Payload != null) w.Write(Payload);
        }

        internal static LoopbackPacket Read(BinaryReader r)
        {
            var packet = new LoopbackPacket { Kind = (Kinds)r.ReadInt32(), ObjectId = r.ReadInt32(), Behaviour = r.ReadInt32(), Index = r.ReadInt32() };
            if (r.ReadBoolean()) packet.Key = r.ReadString();
            int count = r.ReadInt32();
            if (count >= 0)
            {
                packet.Ids = new int[count];
                for (int i = 0; i < count; i++) packet.Ids[i] = r.ReadInt32();
            }
            packet.PrefabId = r.ReadInt32();
            packet.OwnerId = r.ReadInt32();
            packet.Position = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            packet.Rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            packet.Scale = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            int length = r.ReadInt32();
            if (length >= 0) packet.Payload = r.ReadBytes(length);
            return packet;
        }
    }
}
