// Stand-in part of FishNet's transports (no FishNet type): the in-process loopback network of the stand-in servers and
// clients. Servers are never reached by address: every address the code names is replaced by ServerAddress (this
// machine, where the stand-in servers of this process listen), and a connection reaches the server listening on its
// port here or is refused. What is sent during a frame arrives at the next network tick (the engine's update phase),
// in the order sent; changed synchronized types are sent at the start of each tick.
using System;
using System.Collections.Generic;
using FishNet.Object.Synchronizing.Internal;
using UnityEngine;

namespace FishNet.Transporting
{
    internal static class LoopbackNetwork
    {
        /// <summary>The setting that replaces every server address: this machine.</summary>
        internal const string ServerAddress = "127.0.0.1";

        static readonly Dictionary<ushort, Transport> s_Listeners = new Dictionary<ushort, Transport>();
        static List<Action> s_Pending = new List<Action>();
        static readonly List<SyncBase> s_Dirty = new List<SyncBase>();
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

        static void Hook()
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
        }
    }
}
