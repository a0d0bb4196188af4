// Stand-in for UnityEngine.CreateAssetMenuAttribute (Unity engine): an inspector/serialization marker, kept for the scripts' declarations.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}
