// Stand-in for FishNet.Transporting.ServerReceivedDataArgs (FishNet, asset store): bytes the server received from a client.
using System;

namespace FishNet.Transporting
{
    public struct ServerReceivedDataArgs
    {
        public ArraySegment<byte> Data;
        public int ConnectionId;
        public int TransportIndex;

        public ServerReceivedDataArgs(ArraySegment<byte> data, int connectionId, int transportIndex)
        {
            Data = data;
            ConnectionId = connectionId;
            TransportIndex = transportIndex;
        }
    }
}
