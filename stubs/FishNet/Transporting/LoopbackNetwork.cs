// Stand-in part of FishNet's transports (no FishNet type): the loopback network of the stand-in servers and clients.
// Servers are never reached by address: every address the code names is replaced by ServerAddress (this machine), and a
// connection reaches the server of this process listening on its port, else (JoinOtherProcesses) the one of another
// process on this machine listening on that port (SocketLink), or is refused. With ServeOtherProcesses a server also
// listens on its port for other processes' clients. What is sent during a frame arrives at the next network tick (the
// engine's update phase), in the order sent; changed synchronized types are sent at the start of each tick.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using FishNet.Object.Synchronizing.Internal;
using UnityEngine;

namespace FishNet.Transporting
{
    public static class LoopbackNetwork
    {
        /// <summary>The setting that replaces every server address: this machine.</summary>
        internal const string ServerAddress = "127.0.0.1";

        /// <summary>Whether servers also listen on their port of this machine for the clients of other processes (the Player's own servers).</summary>
        public static bool ServeOtherProcesses;

        /// <summary>Whether a client reaches a port no server of this process listens on at another process's server (a second user's Player).</summary>
        public static bool JoinOtherProcesses;

        static readonly Dictionary<ushort, Transport> s_Listeners = new Dictionary<ushort, Transport>();
        static List<Action> s_Pending = new List<Action>();
        static readonly List<SyncBase> s_Dirty = new List<SyncBase>();
        static readonly ConcurrentQueue<Action> s_Arrived = new ConcurrentQueue<Action>();
        static bool s_Hooked;

        internal static bool Listen(ushort port, Transport server)
        {
            if (s_Listeners.TryGetValue(port, out Transport other) && other != null && !ReferenceEquals(other, server)) return false;
            s_Listeners[port] = server;
            return true;
        }

        internal static void Unlisten(ushort port, Transport server)
        {
            if (s_Listeners.TryGetValue(port, out Transport other) && ReferenceEquals(other, server)) s_Listeners.Remove(port);
        }

        internal static Transport Find(ushort port)
        {
            return s_Listeners.TryGetValue(port, out Transport server) && server != null ? server : null;
        }

        /// <summary>Queues a delivery for the next network tick.</summary>
        internal static void Post(Action delivery)
        {
            Hook();
            s_Pending.Add(delivery);
        }

        /// <summary>Queues, from a socket's thread, what arrived from another process, for the next network tick.</summary>
        internal static void Arrive(Action delivery) { s_Arrived.Enqueue(delivery); }

        internal static void MarkDirty(SyncBase syncType)
        {
            Hook();
            if (!s_Dirty.Contains(syncType)) s_Dirty.Add(syncType);
        }

        /// <summary>Sends the changes of every changed synchronized type now.</summary>
        internal static void FlushDirty()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var syncType in dirty) Guard(syncType.Flush);
        }

        /// <summary>Raises an event, each handler on its own: one that throws is logged and the others still run.</summary>
        internal static void Raise<T>(Action<T> handlers, T args)
        {
            if (handlers == null) return;
            foreach (Action<T> handler in handlers.GetInvocationList()) Guard(() => handler(args));
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.OnUpdate += Tick;
        }

        static void Tick()
        {
            FlushDirty();
            var batch = s_Pending;
            s_Pending = new List<Action>();
            foreach (var delivery in batch) Guard(delivery);
            while (s_Arrived.TryDequeue(out Action arrived)) Guard(arrived);
        }
    }
}
