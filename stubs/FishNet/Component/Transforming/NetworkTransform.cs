// Stand-in for FishNet.Component.Transforming.NetworkTransform (FishNet, asset store): keeps an object's transform the
// same on the server and its clients. Client authoritative (FishNet's default): the owner's copy sends its position,
// rotation and scale when they change, the server applies them and sends them on to the other clients.
using FishNet.Object;
using UnityEngine;

namespace FishNet.Component.Transforming
{
    public class NetworkTransform : NetworkBehaviour
    {
        [System.NonSerialized] Vector3 m_Position;
        [System.NonSerialized] Quaternion m_Rotation;
        [System.NonSerialized] Vector3 m_Scale;

        public override void OnStartNetwork()
        {
            base.OnStartNetwork();
            Remember();
        }

        private void LateUpdate()
        {
            if (!IsOwner) return;
            if (transform.position == m_Position && transform.rotation == m_Rotation && transform.localScale == m_Scale) return;
            Remember();
            SendTransform_ServerRpc(m_Position, m_Rotation, m_Scale);
        }

        [ServerRpc]
        private void SendTransform_ServerRpc(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Apply(position, rotation, scale);
            ObserversTransform_Rpc(position, rotation, scale);
        }

        [ObserversRpc(ExcludeOwner = true)]
        private void ObserversTransform_Rpc(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Apply(position, rotation, scale);
        }

        void Apply(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            transform.position = position;
            transform.rotation = rotation;
            transform.localScale = scale;
            Remember();
        }

        void Remember()
        {
            m_Position = transform.position;
            m_Rotation = transform.rotation;
            m_Scale = transform.localScale;
        }
    }
}
