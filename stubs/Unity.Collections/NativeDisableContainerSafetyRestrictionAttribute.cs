// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestrictionAttribute (Unity engine): a marker, no checks exist to lift.
using System;

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}
