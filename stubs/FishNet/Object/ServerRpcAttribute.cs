// Stand-in for FishNet.Object.ServerRpcAttribute (FishNet, asset store): a method a client calls to run its body on the
// server (routed by RpcLinker); a last NetworkConnection parameter with a default receives the caller there.
using System;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class ServerRpcAttribute : Attribute
    {
        /// <summary>Only the owner of the object may call it (FishNet's default).</summary>
        public bool RequireOwnership = true;
        public bool RunLocally = false;
    }
}
