// Stand-in for FishNet.Managing.Transporting.TransportManager (FishNet, asset store): gives the NetworkManager's transport
// (the Transport on its object, a Tugboat if there is none).
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Transporting
{
    public sealed class TransportManager : MonoBehaviour
    {
        [SerializeField] private Transport _transport;

        public Transport Transport
        {
            get
            {
                if (_transport == null) _transport = GetComponent<Transport>();
                if (_transport == null && this != null) _transport = gameObject.AddComponent<FishNet.Transporting.Tugboat.Tugboat>();
                return _transport;
            }
        }
    }
}
