// Stand-in for FishNet.Transporting.ClientReceivedDataArgs (FishNet, asset store): bytes the local client received.
using System;

namespace FishNet.Transporting
{
    public struct ClientReceivedDataArgs
    {
        public ArraySegment<byte> Data;
        public int TransportIndex;

        public ClientReceivedDataArgs(ArraySegment<byte> data, int transportIndex)
        {
            Data = data;
            TransportIndex = transportIndex;
        }
    }
}
