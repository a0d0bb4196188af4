// Stand-in for UnityEngine.AddComponentMenu (Unity engine): an inspector/serialization marker, kept for the scripts' declarations.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }
}
