// Stand-in for FishNet.Object.Synchronizing.SyncList<T> (FishNet, asset store): a list whose changes the server sends
// to the object's clients (see SyncBase); OnChange reports each change, then Complete on clients.
using System.Collections.Generic;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;

namespace FishNet.Object.Synchronizing
{
    /// <summary>
    /// Keeps the items in m_Items. On the server, each Clear and each item of AddRange is recorded
    /// in m_Pending, marks the list dirty and raises OnChange as server. A client's ReadDelta
    /// replays each Clear and Add in order and then raises Complete.
    /// </summary>
    public class SyncList<T> : SyncBase
    {
        public delegate void SyncListChanged(SyncListOperation op, int index, T oldItem, T newItem, bool asServer);

        public event SyncListChanged OnChange;

        readonly List<T> m_Items = new List<T>();
        readonly List<(SyncListOperation op, T item)> m_Pending = new List<(SyncListOperation, T)>();

        public int Count { get { return m_Items.Count; } }

        /// <summary>
        /// The indexer only gets here, unlike FishNet's SyncList&lt;T&gt;, whose indexer can also
        /// set an item.
        /// </summary>
        public T this[int index] { get { return m_Items[index]; } }

        public void Clear()
        {
            m_Items.Clear();
            Changed(SyncListOperation.Clear, -1, default, default);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                m_Items.Add(item);
                Changed(SyncListOperation.Add, m_Items.Count - 1, default, item);
            }
        }

        void Changed(SyncListOperation op, int index, T oldItem, T newItem)
        {
            if (!IsNetworkServer) return;
            m_Pending.Add((op, newItem));
            MarkDirty();
            OnChange?.Invoke(op, index, oldItem, newItem, true);
        }

        internal override bool HasPending { get { return m_Pending.Count > 0; } }
        internal override void ResetPending() { m_Pending.Clear(); }

        internal override void WriteFull(Writer writer)
        {
            writer.WriteInt32(m_Items.Count);
            foreach (T item in m_Items) writer.Write(item);
        }

        internal override void ReadFull(Reader reader)
        {
            m_Items.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) m_Items.Add(reader.Read<T>());
        }

        internal override void RaiseInitial()
        {
            if (m_Items.Count == 0) return;
            for (int i = 0; i < m_Items.Count; i++) OnChange?.Invoke(SyncListOperation.Add, i, default, m_Items[i], false);
            OnChange?.Invoke(SyncListOperation.Complete, -1, default, default, false);
        }

        internal override void WriteDelta(Writer writer)
        {
            writer.WriteInt32(m_Pending.Count);
            foreach (var (op, item) in m_Pending)
            {
                writer.WriteInt32((int)op);
                if (op == SyncListOperation.Add) writer.Write(item);
            }
        }

        internal override void ReadDelta(Reader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var op = (SyncListOperation)reader.ReadInt32();
                if (op == SyncListOperation.Clear)
                {
                    m_Items.Clear();
                    OnChange?.Invoke(op, -1, default, default, false);
                }
                else if (op == SyncListOperation.Add)
                {
                    T item = reader.Read<T>();
                    m_Items.Add(item);
                    OnChange?.Invoke(op, m_Items.Count - 1, default, item, false);
                }
            }
            OnChange?.Invoke(SyncListOperation.Complete, -1, default, default, false);
        }
    }
}
