// Stand-in for MEC.CoroutineHandle (More Effective Coroutines, asset store): identifies a coroutine run by Timing.
using System;

namespace MEC
{
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        internal readonly int m_Key;

        internal CoroutineHandle(int key) { m_Key = key; }

        /// <summary>True while the coroutine has not finished or been killed (also while paused or waiting to start).</summary>
        public bool IsRunning { get { return Timing.IsRunning(this); } }

        /// <summary>True for a handle given by Timing (default(CoroutineHandle) is not valid).</summary>
        public bool IsValid { get { return m_Key != 0; } }

        public bool Equals(CoroutineHandle other) { return m_Key == other.m_Key; }
        public override bool Equals(object other) { return other is CoroutineHandle h && Equals(h); }
        public override int GetHashCode() { return m_Key; }
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) { return a.m_Key == b.m_Key; }
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) { return a.m_Key != b.m_Key; }
        public override string ToString() { return "CoroutineHandle " + m_Key; }
    }
}
