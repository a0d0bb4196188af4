// Stand-in for FishNet.Object.TargetRpcAttribute (FishNet, asset store): a method the server calls to run its body on the
// client of its first parameter (routed by RpcLinker); there that parameter is the client's own connection.
using System;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class TargetRpcAttribute : Attribute
    {
        public bool RunLocally = false;
    }
}
