// Stand-in for FishNet.Object.Synchronizing.SyncDictionary<TKey, TValue> (FishNet, asset store): a dictionary whose
// changes the server sends to the object's clients (see SyncBase); Dirty(key) sends an entry changed in place.
// OnChange reports each change, then Complete on clients.
using System.Collections.Generic;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;

namespace FishNet.Object.Synchronizing
{
    /// <summary>
    /// Unlike FishNet's SyncDictionary, this stub has no Add, Clear or Values members, so the Clear
    /// operation is never reported here.
    /// </summary>
    public class SyncDictionary<TKey, TValue> : SyncBase
    {
        public delegate void SyncDictionaryChanged(SyncDictionaryOperation op, TKey key, TValue value, bool asServer);

        public event SyncDictionaryChanged OnChange;

        readonly Dictionary<TKey, TValue> m_Items = new Dictionary<TKey, TValue>();
        readonly List<(SyncDictionaryOperation op, TKey key)> m_Pending = new List<(SyncDictionaryOperation, TKey)>();

        public int Count { get { return m_Items.Count; } }

        public ICollection<TKey> Keys { get { return m_Items.Keys; } }

        public TValue this[TKey key]
        {
            get { return m_Items[key]; }
            set
            {
                bool had = m_Items.ContainsKey(key);
                m_Items[key] = value;
                Changed(had ? SyncDictionaryOperation.Set : SyncDictionaryOperation.Add, key, value);
            }
        }

        public bool ContainsKey(TKey key) { return m_Items.ContainsKey(key); }

        public bool TryGetValue(TKey key, out TValue value) { return m_Items.TryGetValue(key, out value); }

        public bool Remove(TKey key)
        {
            if (!m_Items.TryGetValue(key, out TValue value)) return false;
            m_Items.Remove(key);
            Changed(SyncDictionaryOperation.Remove, key, value);
            return true;
        }

        /// <summary>Sends the entry again (its value was changed in place).</summary>
        public void Dirty(TKey key)
        {
            if (m_Items.TryGetValue(key, out TValue value)) Changed(SyncDictionaryOperation.Set, key, value);
        }

        void Changed(SyncDictionaryOperation op, TKey key, TValue value)
        {
            if (!IsNetworkServer) return;
            m_Pending.Add((op, key));
            MarkDirty();
            OnChange?.Invoke(op, key, value, true);
        }

        internal override bool HasPending { get { return m_Pending.Count > 0; } }
        internal override void ResetPending() { m_Pending.Clear(); }

        internal override void WriteFull(Writer writer)
        {
            writer.WriteInt32(m_Items.Count);
            foreach (var pair in m_Items)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        internal override void ReadFull(Reader reader)
        {
            m_Items.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                TKey key = reader.Read<TKey>();
                m_Items[key] = reader.Read<TValue>();
            }
        }

        internal override void RaiseInitial()
        {
            if (m_Items.Count == 0) return;
            foreach (var pair in new List<KeyValuePair<TKey, TValue>>(m_Items)) OnChange?.Invoke(SyncDictionaryOperation.Add, pair.Key, pair.Value, false);
            OnChange?.Invoke(SyncDictionaryOperation.Complete, default, default, false);
        }

        /// <summary>Each change with the entry's value at sending time (the latest, as the tick sends it).</summary>
        internal override void WriteDelta(Writer writer)
        {
            writer.WriteInt32(m_Pending.Count);
            foreach (var (op, key) in m_Pending)
            {
                writer.WriteInt32((int)op);
                writer.Write(key);
                if (op == SyncDictionaryOperation.Remove) continue;
                bool present = m_Items.TryGetValue(key, out TValue value);
                writer.WriteBoolean(present);
                if (present) writer.Write(value);
            }
        }

        internal override void ReadDelta(Reader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var op = (SyncDictionaryOperation)reader.ReadInt32();
                TKey key = reader.Read<TKey>();
                if (op == SyncDictionaryOperation.Remove)
                {
                    if (m_Items.TryGetValue(key, out TValue removed))
                    {
                        m_Items.Remove(key);
                        OnChange?.Invoke(op, key, removed, false);
                    }
                    continue;
                }
                if (!reader.ReadBoolean()) continue;
                TValue value = reader.Read<TValue>();
                m_Items[key] = value;
                OnChange?.Invoke(op, key, value, false);
            }
            OnChange?.Invoke(SyncDictionaryOperation.Complete, default, default, false);
        }
    }
}
