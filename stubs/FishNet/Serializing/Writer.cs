// Stand-in for FishNet.Serializing.Writer (FishNet, asset store): writes values into a growing byte buffer, little
// endian: with the writer registered for a type (GenericWriter), else FishNet's built-in ones (bool, int, float, strings as
// a length and UTF-8 bytes with -1 for null, DateTime, enums as Int32, Vector3, Quaternion, a connection as its
// client id); lists and dictionaries as a count (-1 for null) and their items.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using FishNet.Connection;
using UnityEngine;

namespace FishNet.Serializing
{
    /// <summary>
    /// Appends values at m_Position. When a write does not fit, the buffer grows to double its size
    /// or to the needed length, whichever is larger. For example, writing 100 bytes into a new
    /// 64-byte writer resizes it to Math.Max(128, 100) = 128. GetArraySegment wraps m_Buffer
    /// itself, so later writes can change or replace the array behind a segment already taken.
    /// Write&lt;T&gt; finds its writer the same way Reader.Read&lt;T&gt; finds its reader.
    /// </summary>
    public class Writer
    {
        byte[] m_Buffer = new byte[64];
        int m_Position;

        static readonly Dictionary<Type, Action<Writer, object>> s_Boxed = new Dictionary<Type, Action<Writer, object>>();

        public int Length { get { return m_Position; } }

        public ArraySegment<byte> GetArraySegment() { return new ArraySegment<byte>(m_Buffer, 0, m_Position); }

        Span<byte> Take(int count)
        {
            if (m_Position + count > m_Buffer.Length) Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Position + count));
            var span = new Span<byte>(m_Buffer, m_Position, count);
            m_Position += count;
            return span;
        }

        public void WriteBoolean(bool value) { Take(1)[0] = value ? (byte)1 : (byte)0; }

        public void WriteInt32(int value) { BinaryPrimitives.WriteInt32LittleEndian(Take(4), value); }

        public void WriteSingle(float value) { BinaryPrimitives.WriteInt32LittleEndian(Take(4), BitConverter.SingleToInt32Bits(value)); }

        public void WriteString(string value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt32(bytes.Length);
            bytes.CopyTo(Take(bytes.Length));
        }

        public void WriteDateTime(DateTime value) { BinaryPrimitives.WriteInt64LittleEndian(Take(8), value.ToBinary()); }

        public void WriteList<T>(List<T> value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            WriteInt32(value.Count);
            foreach (T item in value) Write(item);
        }

        public void WriteDictionary<TKey, TValue>(Dictionary<TKey, TValue> value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            WriteInt32(value.Count);
            foreach (var pair in value)
            {
                Write(pair.Key);
                Write(pair.Value);
            }
        }

        public void Write<T>(T value)
        {
            Action<Writer, T> registered = GenericWriter<T>.Write;
            if (registered == null && !BuiltIn(typeof(T)) && GeneratedSerializers.EnsureLoaded()) registered = GenericWriter<T>.Write;
            if (registered != null) registered(this, value);
            else WriteBuiltIn(typeof(T), value);
        }

        #region Stand-in plumbing
        internal static bool BuiltIn(Type type)
        {
            return type.IsEnum || type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string)
                || type == typeof(DateTime) || type == typeof(Vector3) || type == typeof(Quaternion)
                || typeof(NetworkConnection).IsAssignableFrom(type);
        }

        void WriteBuiltIn(Type type, object value)
        {
            if (type.IsEnum) WriteInt32(Convert.ToInt32(value));
            else if (type == typeof(bool)) WriteBoolean((bool)value);
            else if (type == typeof(int)) WriteInt32((int)value);
            else if (type == typeof(float)) WriteSingle((float)value);
            else if (type == typeof(string)) WriteString((string)value);
            else if (type == typeof(DateTime)) WriteDateTime((DateTime)value);
            else if (type == typeof(Vector3)) { var v = (Vector3)value; WriteSingle(v.x); WriteSingle(v.y); WriteSingle(v.z); }
            else if (type == typeof(Quaternion)) { var q = (Quaternion)value; WriteSingle(q.x); WriteSingle(q.y); WriteSingle(q.z); WriteSingle(q.w); }
            else if (typeof(NetworkConnection).IsAssignableFrom(type)) WriteInt32(value is NetworkConnection conn ? conn.ClientId : -1);
            else throw new InvalidOperationException($"No writer is registered for {type}.");
        }

        /// <summary>Writes a value given as object, with the writer of the given type.</summary>
        internal void WriteBoxed(Type type, object value)
        {
            if (!s_Boxed.TryGetValue(type, out Action<Writer, object> write))
            {
                MethodInfo method = typeof(Writer).GetMethod(nameof(WriteAs), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type);
                s_Boxed[type] = write = (Action<Writer, object>)method.CreateDelegate(typeof(Action<Writer, object>));
            }
            write(this, value);
        }

        static void WriteAs<T>(Writer writer, object value) { writer.Write(value == null ? default : (T)value); }
        #endregion
    }
}
