// Part of the Unity.Collections stand-in: the memory behind a NativeArray and its views (a managed array, null once freed).
using System;

namespace Unity.Collections
{
    internal sealed class NativeBuffer
    {
        public Array Items;
    }
}
