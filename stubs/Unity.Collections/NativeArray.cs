// Stand-in for Unity.Collections.NativeArray<T> (Unity engine): a fixed-length buffer shared by every copy of the struct, usable until disposed; GetSubArray and Reinterpret give views of the same memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        // The memory: a managed array of T, or of another element type when reached through Reinterpret.
        NativeBuffer m_Buffer;
        int m_ByteOffset;
        int m_Length;
        bool m_IsView;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            m_Buffer = new NativeBuffer { Items = new T[length] };
            m_ByteOffset = 0;
            m_Length = length;
            m_IsView = false;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            array.AsSpan().CopyTo(AsSpan());
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator)
        {
            array.AsSpan().CopyTo(AsSpan());
        }

        /// <summary>Stand-in only: a NativeArray over an existing managed buffer (writes go to that buffer).</summary>
        internal static NativeArray<T> Wrap(T[] items) { return new NativeArray<T> { m_Buffer = new NativeBuffer { Items = items }, m_Length = items.Length }; }

        public bool IsCreated => m_Buffer != null && m_Buffer.Items != null;
        public int Length { get { Check(); return m_Length; } }

        void Check()
        {
            if (m_Buffer == null || m_Buffer.Items == null)
                throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
        }

        /// <summary>Stand-in only: the elements as a span over the shared memory.</summary>
        internal Span<T> AsSpan()
        {
            Check();
            if (m_Buffer.Items is T[] array) return new Span<T>(array, m_ByteOffset / Unsafe.SizeOf<T>(), m_Length);
            ref byte data = ref MemoryMarshal.GetArrayDataReference(m_Buffer.Items);
            return MemoryMarshal.CreateSpan(ref Unsafe.As<byte, T>(ref Unsafe.Add(ref data, m_ByteOffset)), m_Length);
        }

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return AsSpan()[index];
            }
            set
            {
                if ((uint)index >= (uint)Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                AsSpan()[index] = value;
            }
        }

        /// <summary>Frees the memory; views (GetSubArray, Reinterpret) can't be disposed, as in Unity.</summary>
        public void Dispose()
        {
            if (!IsCreated) throw new ObjectDisposedException("The NativeArray is already disposed or was never created");
            if (m_IsView) throw new InvalidOperationException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
            m_Buffer.Items = null;
            m_Buffer = null;
        }

        /// <summary>A view of length elements from start, sharing this array's memory.</summary>
        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > Length) throw new ArgumentOutOfRangeException(nameof(start), "The sub array is out of range.");
            return new NativeArray<T> { m_Buffer = m_Buffer, m_ByteOffset = m_ByteOffset + start * Unsafe.SizeOf<T>(), m_Length = length, m_IsView = true };
        }

        /// <summary>The same memory seen as elements of U (of the same size).</summary>
        public NativeArray<U> Reinterpret<U>() where U : struct
        {
            Check();
            if (Unsafe.SizeOf<U>() != Unsafe.SizeOf<T>())
                throw new InvalidOperationException($"Types {typeof(T)} ({Unsafe.SizeOf<T>()} bytes) and {typeof(U)} ({Unsafe.SizeOf<U>()} bytes) are different sizes - direct reinterpretation is not possible.");
            return NativeArray<U>.View(m_Buffer, m_ByteOffset, m_Length);
        }

        // A view shares the source's buffer object, so disposing the source ends the view too.
        internal static NativeArray<T> View(NativeBuffer buffer, int byteOffset, int length)
        {
            return new NativeArray<T> { m_Buffer = buffer, m_ByteOffset = byteOffset, m_Length = length, m_IsView = true };
        }

        public T[] ToArray() => AsSpan().ToArray();
        public void CopyFrom(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            array.AsSpan().CopyTo(AsSpan());
        }
        public void CopyFrom(NativeArray<T> array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            array.AsSpan().CopyTo(AsSpan());
        }
        public void CopyTo(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            AsSpan().CopyTo(array);
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
