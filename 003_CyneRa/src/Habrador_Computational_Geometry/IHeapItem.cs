/*
 * Heap element contract: comparable to its own kind and storing its own heap index.
 */
using System;

namespace Habrador_Computational_Geometry
{
    public interface IHeapItem<T> : IComparable<T>
    {
        int HeapIndex
        {
            get;
            set;
        }
    }
}
