// Stand-in for Unity.Collections.NativeHashMap<TKey, TValue> (Unity engine): a key/value map shared by every copy of the struct, usable until disposed.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeHashMap<TKey, TValue> : IDisposable where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        sealed class State { public Dictionary<TKey, TValue> Map; }

        State m_State;

        public NativeHashMap(int initialCapacity, Allocator allocator)
        {
            // The allocator is neither checked nor used here, and the map lives in a managed
            // Dictionary; Unity's map allocates native memory with it.
            m_State = new State { Map = new Dictionary<TKey, TValue>(Math.Max(0, initialCapacity)) };
        }

        public bool IsCreated => m_State != null && m_State.Map != null;

        Dictionary<TKey, TValue> Map
        {
            get
            {
                if (!IsCreated) throw new ObjectDisposedException("The NativeHashMap has been deallocated, it is not allowed to access it");
                return m_State.Map;
            }
        }

        public int Count => Map.Count;

        public bool TryGetValue(TKey key, out TValue item) { return Map.TryGetValue(key, out item); }

        /// <summary>Adds a new key; an existing key throws, as in Unity.</summary>
        public void Add(TKey key, TValue item)
        {
            if (!Map.TryAdd(key, item)) throw new ArgumentException($"An item with the same key has already been added: {key}");
        }

        public bool TryAdd(TKey key, TValue item) { return Map.TryAdd(key, item); }
        public bool ContainsKey(TKey key) { return Map.ContainsKey(key); }
        public bool Remove(TKey key) { return Map.Remove(key); }
        public void Clear() { Map.Clear(); }

        public TValue this[TKey key]
        {
            // A missing key throws KeyNotFoundException here, while Unity's NativeHashMap throws
            // ArgumentException.
            get => Map[key];
            set => Map[key] = value;
        }

        public void Dispose()
        {
            if (!IsCreated) throw new ObjectDisposedException("The NativeHashMap is already disposed or was never created");
            m_State.Map = null;
            m_State = null;
        }
    }
}
