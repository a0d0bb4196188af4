// Stand-in for UnityEngine.AndroidJavaClass (Unity engine, Android only): there is no Java VM here, so making one throws, as Unity does off Android.
using System;

namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new NotSupportedException("AndroidJavaClass " + className + ": no Java VM off Android"); }
    }
}
