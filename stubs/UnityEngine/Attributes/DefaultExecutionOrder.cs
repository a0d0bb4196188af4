// Stand-in for UnityEngine.DefaultExecutionOrder (Unity engine): a script's execution order; the engine loop sends FixedUpdate, Update and LateUpdate lowest first.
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
