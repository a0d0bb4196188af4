// Stand-in for FishNet.Object.Synchronizing.Internal.SyncBase (FishNet, asset store): the base of the synchronized
// types. Changes made on a spawned server copy are kept and sent to the object's clients at the next network tick; a
// client applies them and raises their callbacks (asServer false), then Complete. A spawning client gets the full
// state, and the callbacks of its non-empty values after OnStartClient.
using System;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;

namespace FishNet.Object.Synchronizing.Internal
{
    public class SyncBase
    {
        [NonSerialized] internal NetworkBehaviour m_Behaviour;
        [NonSerialized] internal int m_SyncIndex;
        [NonSerialized] internal bool m_AsServer;

        internal void InitializeInstance(NetworkBehaviour behaviour, int syncIndex, bool asServer)
        {
            m_Behaviour = behaviour;
            m_SyncIndex = syncIndex;
            m_AsServer = asServer;
        }

        /// <summary>Whether changes made now are sent: this is a spawned server copy.</summary>
        internal bool IsNetworkServer { get { return m_AsServer && m_Behaviour != null && m_Behaviour.IsServerInitialized; } }

        internal void MarkDirty()
        {
            if (IsNetworkServer) LoopbackNetwork.MarkDirty(this);
        }

        internal void Flush()
        {
            if (!IsNetworkServer || !HasPending) return;
            var writer = new Writer();
            WriteDelta(writer);
            ResetPending();
            NetworkObject nob = m_Behaviour.NetworkObject;
            nob.NetworkManager.ServerManager.SendToObservers(nob, new LoopbackPacket
            {
                Kind = LoopbackPacket.Kinds.SyncType,
                ObjectId = nob.ObjectId,
                Behaviour = m_Behaviour.BehaviourIndex,
                Index = m_SyncIndex,
                Payload = writer.GetArraySegment().ToArray()
            });
        }

        internal virtual bool HasPending { get { return false; } }
        internal virtual void ResetPending() { }
        internal virtual void WriteFull(Writer writer) { }
        internal virtual void ReadFull(Reader reader) { }
        internal virtual void RaiseInitial() { }
        internal virtual void WriteDelta(Writer writer) { }
        internal virtual void ReadDelta(Reader reader) { }
    }
}
