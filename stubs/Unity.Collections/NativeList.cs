// Stand-in for Unity.Collections.NativeList<T> (Unity engine): a growable native buffer shared by every copy of the struct, usable until disposed. AsArray is a view of the current elements (invalid after the list grows, as in Unity).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        sealed class State
        {
            public NativeArray<T> Array;
            public int Length;
            public Allocator Allocator;
        }

        State m_State;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            if (initialCapacity < 0) throw new ArgumentOutOfRangeException(nameof(initialCapacity), "Capacity must be >= 0");
            m_State = new State { Array = new NativeArray<T>(Math.Max(1, initialCapacity), allocator), Allocator = allocator };
        }

        public bool IsCreated => m_State != null && m_State.Array.IsCreated;

        State S
        {
            get
            {
                if (!IsCreated) throw new ObjectDisposedException("The NativeList has been deallocated, it is not allowed to access it");
                return m_State;
            }
        }

        public int Length => S.Length;
        public int Capacity => S.Array.Length;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)S.Length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{m_State.Length}' Length.");
                return m_State.Array[index];
            }
            set
            {
                if ((uint)index >= (uint)S.Length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{m_State.Length}' Length.");
                m_State.Array[index] = value;
            }
        }

        void EnsureCapacity(int capacity)
        {
            var s = S;
            if (capacity <= s.Array.Length) return;
            var grown = new NativeArray<T>(Math.Max(capacity, s.Array.Length * 2), s.Allocator);
            s.Array.AsSpan().Slice(0, s.Length).CopyTo(grown.AsSpan());
            s.Array.Dispose();
            s.Array = grown;
        }

        public void Add(T value)
        {
            EnsureCapacity(S.Length + 1);
            m_State.Array[m_State.Length++] = value;
        }

        /// <summary>Removes the element at index; the later ones move down one place.</summary>
        public void RemoveAt(int index)
        {
            var s = S;
            if ((uint)index >= (uint)s.Length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{s.Length}' Length.");
            var span = s.Array.AsSpan();
            span.Slice(index + 1, s.Length - index - 1).CopyTo(span.Slice(index));
            s.Length--;
        }

        public void Clear() { S.Length = 0; }

        /// <summary>Sets the length; new elements are left as they are in memory.</summary>
        public void ResizeUninitialized(int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            // Fresh slots come from new managed arrays, so here they read as zero or as values
            // left by Clear or RemoveAt, while Unity leaves them as whatever the native memory
            // held.
            EnsureCapacity(length);
            m_State.Length = length;
        }

        public NativeArray<T> AsArray() { return S.Array.GetSubArray(0, m_State.Length); }

        public T[] ToArray() { return AsArray().ToArray(); }

        public void Dispose()
        {
            if (!IsCreated) throw new ObjectDisposedException("The NativeList is already disposed or was never created");
            m_State.Array.Dispose();
            m_State = null;
        }

        /// <summary>
        /// Enumerates a copy made by ToArray, so writes during the loop aren't seen; Unity's
        /// enumerator reads the list's memory directly.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
