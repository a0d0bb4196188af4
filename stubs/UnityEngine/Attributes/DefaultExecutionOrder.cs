// Stand-in for UnityEngine.DefaultExecutionOrder (Unity engine): an inspector/serialization marker, kept for the scripts' declarations.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
}
