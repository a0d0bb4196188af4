// Stand-in for FishNet.Object.ObserversRpcAttribute (FishNet, asset store): a method the server calls to run its body on
// every client that observes the object (routed by RpcLinker).
using System;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class ObserversRpcAttribute : Attribute
    {
        public bool ExcludeOwner = false;
        public bool RunLocally = false;
    }
}
