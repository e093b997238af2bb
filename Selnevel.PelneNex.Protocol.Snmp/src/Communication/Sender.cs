/*
 * Sends UDP datagrams from one fixed local port. The constructor creates and binds the socket
 * immediately, so a port conflict surfaces there. SendMessage then reuses that socket for every
 * destination until Stop or Dispose closes it.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication
{
    public class Sender : IDisposable
    {
        public Sender(int i_srcPort, AddressFamily i_family = AddressFamily.InterNetwork)
        {
            m_family = i_family;
            m_udpClient = new UdpClient(m_family);
            // The reuse settings match Receiver's, so both can share the same source port.
            m_udpClient.ExclusiveAddressUse = false;
            m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Any family other than InterNetwork binds the IPv6 wildcard address.
            m_udpClient.Client.Bind(new IPEndPoint(m_family == AddressFamily.InterNetwork ?
                                   IPAddress.Any : IPAddress.IPv6Any, i_srcPort));
        }

        public void SendMessage(int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message)
        {
            if (i_dstIpAddress == null)
            {
                throw new ArgumentNullException("i_dstIpAddress");
            }

            // The socket was created for one address family, so a destination of the other family
            // is rejected here instead of failing inside Send.
            if (i_dstIpAddress.AddressFamily != m_family)
            {
                throw new ArgumentException("address family mismatch.");
            }

            if (i_message == null)
            {
                throw new ArgumentNullException("i_message");
            }

            var destination = new IPEndPoint(i_dstIpAddress, i_dstPort);
            m_udpClient.Send(i_message, i_message.Length, destination);
        }

        public void Stop()
        {
            Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After closing, further sends on this instance throw ObjectDisposedException.
                m_udpClient.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private readonly UdpClient m_udpClient;
        private readonly AddressFamily m_family;
    }
}
