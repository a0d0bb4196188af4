// Stand-in for FishNet.Serializing.Reader (FishNet, asset store): reads what Writer wrote, with the reader registered
// for a type (GenericReader), else FishNet's built-in ones; a connection is read as this side's connection of that
// client id (null for -1).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using UnityEngine;

namespace FishNet.Serializing
{
    /// <summary>
    /// Reads in order from a window of a byte array, from the segment's offset up to its end. Each
    /// read takes its bytes at m_Position and moves past them, and throws if fewer remain.
    /// Read&lt;T&gt; uses the registered reader. For a type that is neither registered nor built
    /// in, it first runs any generated registrations not yet run, and otherwise falls back to
    /// ReadBuiltIn, which throws for a type it does not know. Lists and dictionaries read as null
    /// when their count is negative.
    /// </summary>
    public class Reader
    {
        readonly byte[] m_Buffer;
        readonly int m_End;
        int m_Position;
        readonly bool m_AsServer;

        static readonly Dictionary<Type, Func<Reader, object>> s_Boxed = new Dictionary<Type, Func<Reader, object>>();

        public NetworkManager NetworkManager { get; }

        public Reader(byte[] bytes, NetworkManager networkManager) : this(new ArraySegment<byte>(bytes ?? Array.Empty<byte>()), networkManager) { }

        public Reader(ArraySegment<byte> segment, NetworkManager networkManager)
        {
            m_Buffer = segment.Array ?? Array.Empty<byte>();
            m_Position = segment.Offset;
            m_End = segment.Offset + segment.Count;
            NetworkManager = networkManager;
        }

        internal Reader(byte[] bytes, NetworkManager networkManager, bool asServer) : this(bytes, networkManager) { m_AsServer = asServer; }

        public int Remaining { get { return m_End - m_Position; } }

        ReadOnlySpan<byte> Take(int count)
        {
            if (m_Position + count > m_End) throw new IndexOutOfRangeException($"Read of {count} bytes exceeds the {Remaining} remaining.");
            var span = new ReadOnlySpan<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        public bool ReadBoolean() { return Take(1)[0] != 0; }

        public int ReadInt32() { return BinaryPrimitives.ReadInt32LittleEndian(Take(4)); }

        public float ReadSingle() { return BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(Take(4))); }

        public string ReadStringAllocated()
        {
            int length = ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(Take(length));
        }

        public DateTime ReadDateTime() { return DateTime.FromBinary(BinaryPrimitives.ReadInt64LittleEndian(Take(8))); }

        public List<T> ReadList<T>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var list = new List<T>(count);
            for (int i = 0; i < count; i++) list.Add(Read<T>());
            return list;
        }

        public Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>()
        {
            int count = ReadInt32();
            if (count < 0) return null;
            var dictionary = new Dictionary<TKey, TValue>(count);
            for (int i = 0; i < count; i++)
            {
                TKey key = Read<TKey>();
                dictionary[key] = Read<TValue>();
            }
            return dictionary;
        }

        public T Read<T>()
        {
            Func<Reader, T> registered = GenericReader<T>.Read;
            if (registered == null && !Writer.BuiltIn(typeof(T)) && GeneratedSerializers.EnsureLoaded()) registered = GenericReader<T>.Read;
            if (registered != null) return registered(this);
            return (T)ReadBuiltIn(typeof(T));
        }

        #region Stand-in plumbing
        object ReadBuiltIn(Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, ReadInt32());
            if (type == typeof(bool)) return ReadBoolean();
            if (type == typeof(int)) return ReadInt32();
            if (type == typeof(float)) return ReadSingle();
            if (type == typeof(string)) return ReadStringAllocated();
            if (type == typeof(DateTime)) return ReadDateTime();
            if (type == typeof(Vector3)) return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
            if (type == typeof(Quaternion)) return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
            if (typeof(NetworkConnection).IsAssignableFrom(type)) return ReadNetworkConnection();
            throw new InvalidOperationException($"No reader is registered for {type}.");
        }

        NetworkConnection ReadNetworkConnection()
        {
            int clientId = ReadInt32();
            if (clientId < 0) return null;
            if (NetworkManager != null && m_AsServer)
            {
                ServerManager server = NetworkManager.GetComponent<ServerManager>();
                NetworkConnection known = server == null ? null : server.GetConnection(clientId);
                if (known != null) return known;
            }
            if (NetworkManager != null && !m_AsServer)
            {
                ClientManager client = NetworkManager.GetComponent<ClientManager>();
                if (client != null) return client.GetConnection(clientId);
            }
            return new NetworkConnection(NetworkManager, clientId, false);
        }

        /// <summary>Reads a value of the given type, as object.</summary>
        internal object ReadBoxed(Type type)
        {
            if (!s_Boxed.TryGetValue(type, out Func<Reader, object> read))
            {
                MethodInfo method = typeof(Reader).GetMethod(nameof(ReadAs), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type);
                s_Boxed[type] = read = (Func<Reader, object>)method.CreateDelegate(typeof(Func<Reader, object>));
            }
            return read(this);
        }

        static object ReadAs<T>(Reader reader) { return reader.Read<T>(); }
        #endregion
    }
}
