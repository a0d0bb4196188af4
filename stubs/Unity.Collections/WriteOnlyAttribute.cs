// Stand-in for Unity.Collections.WriteOnlyAttribute (Unity engine): marks a job's container as only written.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute { }
}
