// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (Unity engine): an inspector/serialization marker, kept for the scripts' declarations.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}
