/*
 * Sends one UDP datagram to a multicast group and gathers the replies that arrive within a fixed
 * wait. The instance SendMessage sends, starts an asynchronous receive loop, sleeps for the
 * timeout, and then passes a snapshot of the collected replies to a callback in parallel. The
 * static SendMessage wraps this with a callback that keeps one reply per sender address.
 * m_receiveData is shared between the receive callback thread and the sending thread, and both
 * lock it when adding or copying.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.PelneNex.Protocol.Slp.Utility
{
    public class Multicast
    {
        /// <summary>
        /// Filled by adder during one static call, and each static call uses a new instance.
        /// </summary>
        private Dictionary<IPAddress, byte[]> m_receiveBytes;
        private IPAddress m_localAddress;
        private List<Tuple<IPAddress, byte[]>> m_receiveData = new List<Tuple<IPAddress, byte[]>>();

        public Multicast()
        {
            m_localAddress = null;
        }

        public Multicast(IPAddress i_localAddress)
        {
            m_localAddress = i_localAddress;
        }

        
        public static Dictionary<IPAddress, byte[]> SendMessage(int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, Int32 i_timeout, Int16 i_ttl)
        {
            Multicast multicast = new Multicast();
            return  multicast.sendMessage(i_dstPort, i_dstIpAddress, i_message, i_timeout, i_ttl);
        }

        private Dictionary<System.Net.IPAddress, byte[]> sendMessage(int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, Int32 i_timeout, Int16 i_ttl)
        {
            m_receiveBytes = new Dictionary<IPAddress, byte[]>();
            this.SendMessage(i_dstPort, i_dstIpAddress, i_message, i_timeout, i_ttl, 
                new Action<IPAddress, byte[]>(adder));
            return m_receiveBytes;
        }

        private void adder(IPAddress i_from, byte[] i_receiveBytes)
        {
            lock (m_receiveBytes)
            {
                // A second reply from the same address replaces the earlier one, so each sender
                // keeps one byte array per call.
                m_receiveBytes[i_from] = i_receiveBytes;
            }
        }

        public void SendMessage(int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, Int32 i_timeout, Int16 i_ttl, Action<IPAddress, byte[]> i_callback)
        {
            if(i_dstIpAddress == null || i_message == null)
            {
                throw new ArgumentNullException();
            }

            // When a local address is fixed, the destination must be of the same family, because
            // the socket is bound to that address.
            if(m_localAddress != null && (i_dstIpAddress.AddressFamily != m_localAddress.AddressFamily))
            {
                throw new ArgumentOutOfRangeException("address family of local and destination mismatch.");
            }

                    

            IPEndPoint localEndPoint = makeLocalEndPoint(i_dstIpAddress.AddressFamily);
            
            //for multicast sending
            IPEndPoint dstEndPoint = new IPEndPoint(i_dstIpAddress, i_dstPort);


            // Binding to port 0 lets the system choose the local port, and replies come back to
            // that port.
            using (UdpClient udpClient = new UdpClient(localEndPoint))
            {
                //for receiveing
                Tuple<UdpClient, IPEndPoint> tuple = new Tuple<UdpClient, IPEndPoint>(udpClient, dstEndPoint);

                //set hop limit
                udpClient.JoinMulticastGroup(i_dstIpAddress, (int)i_ttl);
                // Sets the unicast TTL as well as the multicast one given to the join.
                udpClient.Ttl = i_ttl;                


                // Cleared before sending so that replies from an earlier call on the same instance
                // are dropped.
                m_receiveData.Clear();

                //sending packet
                udpClient.Send(i_message, i_message.Length, dstEndPoint);
                
                //receiving  packet
                udpClient.BeginReceive(new AsyncCallback(receiveCallback), tuple);

                // Replies are gathered only during this sleep. i_timeout is in milliseconds, and
                // the callback runs only after the sleep ends, not as each reply arrives.
                Thread.Sleep(i_timeout);

                if (i_callback != null)
                {
                    List<Tuple<IPAddress, byte[]>> received;
                    lock (m_receiveData)
                    {
                        // A copy is taken so the callbacks run without holding the lock while the
                        // receive loop may still add entries.
                        received = new List<Tuple<IPAddress, byte[]>>(m_receiveData);
                    }
                    // Callbacks can run on several threads at once, so the callback must handle
                    // concurrent calls, as adder does with its lock.
                    Parallel.ForEach(received, x =>
                    {
                        i_callback.Invoke(x.Item1, x.Item2);
                    });
                }
            }
        }

        private System.Net.IPEndPoint makeLocalEndPoint(AddressFamily i_family)
        {
            if(m_localAddress != null)
            {
                return new IPEndPoint(m_localAddress, 0);
            }
            // Without a local address, the socket binds to the wildcard address of the
            // destination's family.
            return new IPEndPoint((i_family == AddressFamily.InterNetwork)?IPAddress.Any : IPAddress.IPv6Any, 0);
        }

        /// <summary>
        /// 受信処理
        /// </summary>
        private void receiveCallback(IAsyncResult ar)
        {
            UdpClient udpClient = ((Tuple<UdpClient, IPEndPoint>)ar.AsyncState).Item1;
            IPEndPoint remoteEP = ((Tuple<UdpClient, IPEndPoint>)ar.AsyncState).Item2;

            try
            {
                // EndReceive replaces remoteEP with the sender's endpoint, and that address is
                // recorded with the data.
                byte[] receiveData = udpClient.EndReceive(ar, ref remoteEP);

                // The next receive starts before the data is stored, so a datagram arriving
                // meanwhile is not missed. Once the using block disposes the client, EndReceive
                // throws and the empty catch ends the loop.
                udpClient.BeginReceive(receiveCallback, ar.AsyncState);

                if (receiveData != null)
                {
                    // This list is written from the receive callback thread under its lock.
                    lock (m_receiveData)
                    {
                        m_receiveData.Add(new Tuple<IPAddress, byte[]>(remoteEP.Address, receiveData));
                    }
                    
                }
            }
            catch
            {
            }
        }
    }
}
