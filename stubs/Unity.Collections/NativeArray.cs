// Stand-in for Unity.Collections.NativeArray<T> (Unity engine): a fixed-length buffer shared by every copy of the struct, usable until disposed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        sealed class Buffer { public T[] Items; }

        Buffer m_Buffer;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            m_Buffer = new Buffer { Items = new T[length] };
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array, m_Buffer.Items, array.Length);
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array.Items, m_Buffer.Items, array.Length);
        }

        /// <summary>Stand-in only: a NativeArray over an existing managed buffer (writes go to that buffer).</summary>
        internal static NativeArray<T> Wrap(T[] items) { return new NativeArray<T> { m_Buffer = new Buffer { Items = items } }; }

        public bool IsCreated => m_Buffer != null && m_Buffer.Items != null;
        public int Length => Items.Length;

        T[] Items
        {
            get
            {
                if (m_Buffer == null || m_Buffer.Items == null)
                    throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
                return m_Buffer.Items;
            }
        }

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public void Dispose()
        {
            if (!IsCreated) throw new ObjectDisposedException("The NativeArray is already disposed or was never created");
            m_Buffer.Items = null;
            m_Buffer = null;
        }

        public T[] ToArray() => (T[])Items.Clone();
        public void CopyFrom(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, Items, array.Length);
        }
        public void CopyTo(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(Items, array, array.Length);
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
