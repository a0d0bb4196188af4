// Stand-in for Unity.Collections.ReadOnlyAttribute (Unity engine): marks a job's container as only read.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }
}
