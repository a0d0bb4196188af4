// Stand-in for UnityEngine.ExecuteAlways (Unity engine): an inspector/serialization marker, kept for the scripts' declarations.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)] // Unity declares no usage, so methods may carry it too.
    public class ExecuteAlways : Attribute
    {

    }
}
