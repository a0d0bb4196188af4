// Stand-in for FishNet.Object.ServerAttribute (FishNet, asset store): marks a method meant to run on the server; kept
// as a marker.
using System;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ServerAttribute : Attribute
    {
    }
}
