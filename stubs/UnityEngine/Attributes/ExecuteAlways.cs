// Stand-in for UnityEngine.ExecuteAlways (Unity engine): an inspector/serialization marker, kept for the scripts' declarations.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ExecuteAlways : Attribute
    {

    }
}
