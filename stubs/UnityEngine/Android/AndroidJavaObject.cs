// Stand-in for UnityEngine.AndroidJavaObject (Unity engine, Android only): there is no Java VM here, so making one throws, as Unity does off Android.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every call and field read throws, and Dispose does nothing here, whereas Unity's releases
    /// the Java object reference.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { throw new NotSupportedException("AndroidJavaObject " + className + ": no Java VM off Android"); }
        protected AndroidJavaObject() { }

        public T Call<T>(string methodName, params object[] args) { throw new NotSupportedException("no Java VM off Android"); }
        public void Call(string methodName, params object[] args) { throw new NotSupportedException("no Java VM off Android"); }
        public T Get<T>(string fieldName) { throw new NotSupportedException("no Java VM off Android"); }
        public T CallStatic<T>(string methodName, params object[] args) { throw new NotSupportedException("no Java VM off Android"); }
        public void CallStatic(string methodName, params object[] args) { throw new NotSupportedException("no Java VM off Android"); }
        public T GetStatic<T>(string fieldName) { throw new NotSupportedException("no Java VM off Android"); }
        public void Dispose() { }
    }
}
