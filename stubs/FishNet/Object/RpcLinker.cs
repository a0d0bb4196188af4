// Stand-in part of FishNet's code generation (no FishNet type). FishNet's weaver rewrites each [ServerRpc],
// [ObserversRpc] and [TargetRpc] method at build time so that calling it sends its arguments and its body runs where the
// attribute says. Here the same is done at run time with Harmony: when a NetworkBehaviour type is first created, each of
// its RPC methods gets a prefix that writes the arguments (Writer, with the registered writers) and sends them through
// the object's NetworkManager instead of running the body; the receiving side reads them (Reader) and runs the body
// there. The checks are FishNet's: a ServerRpc is sent by a client (by the owner unless RequireOwnership is false) and
// its last NetworkConnection parameter with a default gets the caller on the server; Observers and Target RPCs are sent
// by the server, to every client (but the owner with ExcludeOwner) or to the client of the first parameter, which on
// that client is its own connection; RunLocally also runs the body where it was called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Serializing;
using FishNet.Transporting;
using HarmonyLib;
using UnityEngine;

namespace FishNet.Object
{
    internal static class RpcLinker
    {
        internal enum Kinds { Server, Observers, Target }

        internal sealed class Rpc
        {
            internal MethodInfo Method;
            internal string Key;
            internal Kinds Kind;
            internal bool RequireOwnership;
            internal bool ExcludeOwner;
            internal bool RunLocally;
            internal Type[] ParameterTypes;
            /// <summary>The parameters whose values travel (not the caller of a ServerRpc, not the target of a TargetRpc).</summary>
            internal int[] Sent;
            internal bool HasCaller;
            internal bool HasTarget;
        }

        static readonly HashSet<Type> s_Linked = new HashSet<Type>();
        static readonly Dictionary<RuntimeMethodHandle, Rpc> s_ByMethod = new Dictionary<RuntimeMethodHandle, Rpc>();
        static readonly Dictionary<string, Rpc> s_ByKey = new Dictionary<string, Rpc>();
        static Harmony s_Harmony;
        static HarmonyMethod s_Prefix;

        /// <summary>Set while a received call runs its body: the prefix of that method lets it through once.</summary>
        [ThreadStatic] static MethodBase s_PassMethod;
        [ThreadStatic] static object s_PassTarget;

        internal static void Link(Type type)
        {
            var patched = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                if (!s_Linked.Add(t)) break;
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Rpc rpc = Describe(method);
                    if (rpc == null) continue;
                    s_ByMethod[method.MethodHandle] = rpc;
                    s_ByKey[rpc.Key] = rpc;
                    if (Patch(method, rpc, false)) patched.Add(method);
                }
            }
            // A patched method's body is compiled when patched, and may take in an RPC method of the same type patched
            // after it (as an inlined call, which no prefix sees): patched again once all are patched, it calls them.
            if (patched.Count > 1)
                foreach (MethodInfo method in patched) Patch(method, s_ByMethod[method.MethodHandle], true);
        }

        static bool Patch(MethodInfo method, Rpc rpc, bool again)
        {
            try
            {
                if (s_Harmony == null)
                {
                    s_Harmony = new Harmony("stand-in.fishnet.rpc");
                    s_Prefix = new HarmonyMethod(typeof(RpcLinker).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.Public));
                }
                if (again) s_Harmony.Unpatch(method, HarmonyPatchType.Prefix, s_Harmony.Id);
                s_Harmony.Patch(method, prefix: s_Prefix);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[FishNet stand-in] cannot route RPC {rpc.Key}: {e.Message}");
                return false;
            }
        }

        static Rpc Describe(MethodInfo method)
        {
            var server = method.GetCustomAttribute<ServerRpcAttribute>();
            var observers = method.GetCustomAttribute<ObserversRpcAttribute>();
            var target = method.GetCustomAttribute<TargetRpcAttribute>();
            if (server == null && observers == null && target == null) return null;

            ParameterInfo[] parameters = method.GetParameters();
            var rpc = new Rpc
            {
                Method = method,
                Key = method.DeclaringType.FullName + "::" + method.Name,
                Kind = server != null ? Kinds.Server : observers != null ? Kinds.Observers : Kinds.Target,
                RequireOwnership = server != null && server.RequireOwnership,
                ExcludeOwner = observers != null && observers.ExcludeOwner,
                RunLocally = server != null ? server.RunLocally : observers != null ? observers.RunLocally : target.RunLocally,
                ParameterTypes = parameters.Select(p => p.ParameterType).ToArray()
            };
            int first = 0, end = parameters.Length;
            if (rpc.Kind == Kinds.Target && end > 0 && parameters[0].ParameterType == typeof(NetworkConnection))
            {
                rpc.HasTarget = true;
                first = 1;
            }
            if (rpc.Kind == Kinds.Server && end > 0 && parameters[end - 1].ParameterType == typeof(NetworkConnection) && parameters[end - 1].IsOptional)
            {
                rpc.HasCaller = true;
                end--;
            }
            rpc.Sent = Enumerable.Range(first, Math.Max(0, end - first)).ToArray();
            return rpc;
        }

        /// <summary>Runs before every RPC method: sends the call, and returns whether the body runs here too.</summary>
        public static bool Prefix(object __instance, MethodBase __originalMethod, object[] __args)
        {
            if (s_PassMethod != null && ReferenceEquals(s_PassTarget, __instance) && s_PassMethod.MethodHandle == __originalMethod.MethodHandle)
            {
                s_PassMethod = null;
                s_PassTarget = null;
                return true;
            }
            if (!(__instance is NetworkBehaviour nb) || !s_ByMethod.TryGetValue(__originalMethod.MethodHandle, out Rpc rpc)) return true;
            return Send(nb, rpc, __args);
        }

        static bool Send(NetworkBehaviour nb, Rpc rpc, object[] args)
        {
            NetworkObject nob = nb.NetworkObject;
            if (rpc.Kind == Kinds.Server)
            {
                if (!nb.IsClientInitialized)
                {
                    Debug.LogWarning($"Cannot complete action because client is not active. This may also occur if the object is not yet initialized, has deinitialized, or if it does not contain a NetworkObject component. ({rpc.Key})");
                    return false;
                }
                if (rpc.RequireOwnership && !nb.IsOwner)
                {
                    Debug.LogWarning($"Cannot complete action because you are not the owner of this object. ({rpc.Key})");
                    return false;
                }
                nob.NetworkManager.ClientManager.Send(Packet(nb, rpc, args));
                return rpc.RunLocally;
            }

            if (!nb.IsServerInitialized)
            {
                Debug.LogWarning($"Cannot complete action because server is not active. This may also occur if the object is not yet initialized, has deinitialized, or if it does not contain a NetworkObject component. ({rpc.Key})");
                return false;
            }
            ServerManager server = nob.NetworkManager.ServerManager;
            if (rpc.Kind == Kinds.Observers)
            {
                server.SendToObservers(nob, Packet(nb, rpc, args), rpc.ExcludeOwner ? nob.Owner : null);
                return rpc.RunLocally;
            }

            var target = args.Length > 0 ? args[0] as NetworkConnection : null;
            if (target == null || !ReferenceEquals(server.GetConnection(target.ClientId), target))
                Debug.LogWarning($"Action cannot be completed as no Target is specified, or the target is not a client of this server. ({rpc.Key})");
            else
                server.Send(target, Packet(nb, rpc, args));
            return rpc.RunLocally;
        }

        static LoopbackPacket Packet(NetworkBehaviour nb, Rpc rpc, object[] args)
        {
            var writer = new Writer();
            foreach (int i in rpc.Sent) writer.WriteBoxed(rpc.ParameterTypes[i], args[i]);
            return new LoopbackPacket
            {
                Kind = LoopbackPacket.Kinds.Rpc,
                ObjectId = nb.NetworkObject.ObjectId,
                Behaviour = nb.BehaviourIndex,
                Key = rpc.Key,
                Payload = writer.GetArraySegment().ToArray()
            };
        }

        /// <summary>A call arrived: reads its arguments and runs the method's body on this side's copy.</summary>
        internal static void Receive(NetworkBehaviour nb, string key, byte[] payload, NetworkConnection caller, bool asServer)
        {
            if (!s_ByKey.TryGetValue(key, out Rpc rpc)) return;
            if (asServer != (rpc.Kind == Kinds.Server)) return;
            if (asServer && rpc.RequireOwnership && !ReferenceEquals(nb.Owner, caller))
            {
                Debug.LogWarning($"Connection {caller} sent {rpc.Key} for an object it does not own; the call is dropped.");
                return;
            }

            var args = new object[rpc.ParameterTypes.Length];
            var reader = new Reader(payload, nb.NetworkManager, asServer);
            foreach (int i in rpc.Sent) args[i] = reader.ReadBoxed(rpc.ParameterTypes[i]);
            if (rpc.HasCaller) args[args.Length - 1] = caller;
            if (rpc.HasTarget) args[0] = nb.LocalConnection;

            s_PassMethod = rpc.Method;
            s_PassTarget = nb;
            try { rpc.Method.Invoke(nb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            finally
            {
                s_PassMethod = null;
                s_PassTarget = null;
            }
        }
    }
}
