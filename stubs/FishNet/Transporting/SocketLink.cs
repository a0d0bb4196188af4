// Stand-in part of FishNet's transports (no FishNet type): the connection between a stand-in server and a client of
// another process on this machine, a loopback TCP socket that carries the packets (LoopbackPacket) both ways in the
// order sent. Sent now; what arrives is read on a thread of its own and handed to the engine's thread, which handles it
// at the next network tick (LoopbackNetwork); so is the end of the connection (closed by the other side or its process).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace FishNet.Transporting
{
    internal sealed class SocketLink
    {
        readonly TcpClient m_Client;
        readonly NetworkStream m_Stream;
        volatile bool m_Closed;

        internal SocketLink(TcpClient client, Action<LoopbackPacket> received, Action closed)
        {
            client.NoDelay = true;
            m_Client = client;
            m_Stream = client.GetStream();
            new Thread(() => Read(received, closed)) { IsBackground = true, Name = "FishNet stand-in link" }.Start();
        }

        void Read(Action<LoopbackPacket> received, Action closed)
        {
            var reader = new BinaryReader(m_Stream);
            try
            {
                while (!m_Closed)
                {
                    LoopbackPacket packet = LoopbackPacket.Read(reader);
                    LoopbackNetwork.Arrive(() => received(packet));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            LoopbackNetwork.Arrive(closed);
        }

        internal void Send(LoopbackPacket packet)
        {
            if (m_Closed) return;
            var buffer = new MemoryStream();
            packet.Write(new BinaryWriter(buffer));
            try { m_Stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { Close(); }
        }

        internal void Close()
        {
            m_Closed = true;
            m_Client.Close();
        }
    }
}
