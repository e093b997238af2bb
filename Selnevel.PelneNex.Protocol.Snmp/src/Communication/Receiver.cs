/*
 * Receives UDP datagrams for a callback. StartReceiveMessage launches ReceiveMessage, which
 * creates and binds the socket, writes the bound port into m_srcPort, and then passes each
 * datagram's sender address and bytes to the callback. SourcePort and Stop both depend on that
 * socket and port, so they only work once the receive task has bound. Stop sends the stop byte
 * from that same socket to its own port, which ends the loop and completes the task with true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication
{
    /// <summary>
    /// Listens on one UDP port on a thread of its own (not a pool thread, which its blocking
    /// receive would hold for good) until a one-byte stop datagram arrives from the
    /// loopback address. Use StartReceiveMessage, then SourcePort or Stop.
    /// </summary>
    public class Receiver : IDisposable
    {
        /// <summary>
        /// A port of 0 lets the operating system choose one when the receive task binds. The family
        /// selects IPv4 or IPv6 for both the bind address and the loopback stop address.
        /// </summary>
        public Receiver(int i_srcPort, AddressFamily i_family = AddressFamily.InterNetwork)
        {
            m_family = i_family;
            m_srcPort = i_srcPort;
        }

        public Task<bool> StartReceiveMessage(Action<IPAddress, byte[]> callback)
        {
            m_started = true;
            return Task.Factory.StartNew(() => ReceiveMessage(callback), TaskCreationOptions.LongRunning);
        }

        public int SourcePort
        {
            get
            {
                // Throws before the start so that a caller does not wait on a port that no task
                // will ever set.
                if (m_started == false)
                {
                    throw new InvalidOperationException("StartReceiveMessage not called.");
                }

                // Polls every 100 ms until ReceiveMessage has written the bound port. With a
                // nonzero constructor port this returns at once.
                while (m_srcPort == 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
                return m_srcPort;
            }
        }

        private bool ReceiveMessage(Action<IPAddress, byte[]> callback)
        {
            using (var udpClient = m_udpClient = new UdpClient(m_family))
            {
                m_udpClient.ExclusiveAddressUse = false;
                // Address reuse lets another socket configured the same way, as Sender is, bind
                // the same port.
                m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_udpClient.Client.Bind(new IPEndPoint(GetBindAddress(), m_srcPort));
                // Reads back the actual port, so a constructor port of 0 is replaced by the one
                // the operating system assigned, which unblocks SourcePort.
                m_srcPort = ((IPEndPoint)m_udpClient.Client.LocalEndPoint).Port;

                while (true)
                {
                    try
                    {
                        // @param remote IPEndPoint _/\_ this object is overwritten 
                        IPEndPoint remote = new IPEndPoint(GetBindAddress(), 0);
                        byte[] bytes = m_udpClient.Receive(ref remote);

                        // Only a loopback sender can stop the loop. A remote datagram whose first
                        // byte equals the stop value still goes to the callback.
                        if (IPAddress.IsLoopback(remote.Address) && bytes[0] == STOPFLAG)
                        {
                            break;
                        }

                        if (callback != null)
                        {
                            // Runs on the receive thread. Any exception other than SocketException
                            // thrown here leaves the loop and faults the task.
                            callback.Invoke(remote.Address, bytes);
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }
            }
            Dispose();
            return true;
        }

        public void Stop()
        {
            // Needs the socket that the receive task created. The datagram arrives from loopback
            // at the bound port, which satisfies the stop check in ReceiveMessage.
            m_udpClient.Send(new byte[] { STOPFLAG }, 1, new IPEndPoint(GetLoopBack(), m_srcPort));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_udpClient.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private IPAddress GetLoopBack()
        {
            if (m_family == AddressFamily.InterNetworkV6)
                return IPAddress.IPv6Loopback;
            return IPAddress.Loopback;
        }

        private IPAddress GetBindAddress()
        {
            if (m_family == AddressFamily.InterNetworkV6)
                return IPAddress.IPv6Any;
            return IPAddress.Any;
        }

        private const byte STOPFLAG = 0x1;
        private UdpClient m_udpClient;
        private int m_srcPort;
        private readonly AddressFamily m_family;
        private bool m_started = false;
    }
}
