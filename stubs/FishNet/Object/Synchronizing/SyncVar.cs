// Stand-in for FishNet.Object.Synchronizing.SyncVar<T> (FishNet, asset store): one value the server sends to the
// object's clients when it changes (see SyncBase); set elsewhere, it changes only the local copy.
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;

namespace FishNet.Object.Synchronizing
{
    public class SyncVar<T> : SyncBase
    {
        T m_Value;
        bool m_Changed;

        public SyncVar() { }

        public T Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                if (!IsNetworkServer) return;
                m_Changed = true;
                MarkDirty();
            }
        }

        internal override bool HasPending { get { return m_Changed; } }
        internal override void ResetPending() { m_Changed = false; }
        internal override void WriteFull(Writer writer) { writer.Write(m_Value); }
        internal override void ReadFull(Reader reader) { m_Value = reader.Read<T>(); }
        internal override void WriteDelta(Writer writer) { writer.Write(m_Value); }
        internal override void ReadDelta(Reader reader) { m_Value = reader.Read<T>(); }
    }
}
