/*
 * Sends one UDP datagram to a single address and waits for one reply, which it returns keyed by
 * the destination address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.PelneNex.Protocol.Slp.Utility
{
    public static class Unicast
    {
        public static Dictionary<IPAddress, byte[]> SendMessage(int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, Int32 i_timeout, Int16 i_ttl)
        {

            if(i_dstIpAddress == null || i_message == null)
            {
                throw new ArgumentNullException();
            }

            IPEndPoint localEndPoint = new IPEndPoint(i_dstIpAddress, i_dstPort);
            IPEndPoint dstEndPoint = new IPEndPoint(i_dstIpAddress, i_dstPort);

            Dictionary<IPAddress, byte[]> i_receiveBytes = new Dictionary<IPAddress, byte[]>();

            using (UdpClient udpClient = new UdpClient(i_dstIpAddress.AddressFamily))
            {
                udpClient.Ttl           = i_ttl;
                udpClient.Client.SendTimeout      = i_timeout;
                udpClient.Client.ReceiveTimeout   = i_timeout;
                // Connecting fixes the peer, so Send needs no endpoint and Receive takes only
                // datagrams from that address and port.
                udpClient.Connect(localEndPoint);

                udpClient.Send(i_message, i_message.Length);
                // Receive blocks for up to i_timeout milliseconds and throws a SocketException if
                // no reply arrives, so the method either throws or returns exactly one entry.
                byte[] dummy = udpClient.Receive(ref dstEndPoint);
                i_receiveBytes.Add(localEndPoint.Address, dummy);
            }

            return i_receiveBytes;
        }
    }
}
