/*
 * Performs a request–reply exchange over UDP with retries, in a blocking form and an asynchronous
 * form. Each attempt opens a fresh socket on i_srcPort, connects it to the destination, sends the
 * message and waits up to i_timeout for one reply. A failed or timed-out attempt is repeated until
 * i_maxRetry extra attempts are used up. Both methods return the first reply's bytes, or null if
 * every attempt failed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication
{
    public class Unicast
    {
        public byte[] SendMessage(int i_srcPort, int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, int i_timeout, int i_maxRetry)
        {
            if (i_dstIpAddress == null)
            {
                throw new ArgumentNullException();
            }

            if (i_message == null)
            {
                throw new ArgumentNullException();
            }

            if (i_maxRetry < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] result = null;

            // Runs at most i_maxRetry + 1 times. For example, with i_maxRetry 2, a target that
            // never answers costs three attempts and about three timeouts.
            for(int i = 0; result == null && i <= i_maxRetry; i++)
            {
                // The socket is created outside the try, so a bind failure on i_srcPort propagates
                // to the caller instead of counting as a failed attempt.
                using (var udpClient = new UdpClient(i_srcPort, i_dstIpAddress.AddressFamily))
                {
                    udpClient.Client.SendTimeout = i_timeout;
                    // Timeouts are in milliseconds. A timed-out Receive throws SocketException,
                    // which the catch turns into another attempt.
                    udpClient.Client.ReceiveTimeout = i_timeout;
                    var destination = new IPEndPoint(i_dstIpAddress, i_dstPort);
                    var responsed = new IPEndPoint(i_dstIpAddress, i_srcPort);
                    try
                    {
                        // Connecting makes the socket drop datagrams from any endpoint other than
                        // destination.
                        udpClient.Connect(destination);
                        udpClient.Send(i_message, i_message.Length);
                        result = udpClient.Receive(ref responsed);
                    }
                    catch
                    {
                        result = null;
                    }
                }
            }

            return result;
        }

        public async Task<byte[]> SendMessageAsync(int i_srcPort, int i_dstPort, IPAddress i_dstIpAddress, byte[] i_message, int i_timeout, int i_maxRetry)
        {
            if (i_dstIpAddress == null)
            {
                throw new ArgumentNullException();
            }

            if (i_message == null)
            {
                throw new ArgumentNullException();
            }

            if (i_maxRetry < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] resultBytes  = null;

            for (int i = 0; resultBytes == null && i <= i_maxRetry; i++)
            {
                using (var udpClient = new UdpClient(i_srcPort, i_dstIpAddress.AddressFamily))
                {
                    udpClient.Client.SendTimeout = i_timeout;
                    udpClient.Client.ReceiveTimeout = i_timeout;

                    IPEndPoint destination = new IPEndPoint(i_dstIpAddress, i_dstPort);
                    try
                    {
                        udpClient.Connect(destination);
                        await udpClient.SendAsync(i_message, i_message.Length);

                        // ReceiveAsync does not honor ReceiveTimeout, so this timer closes the
                        // client after i_timeout. Closing it makes the pending receive throw into
                        // the catch below.
                        var timer = new System.Threading.Timer(
                            CancelReceiveTask,
                            udpClient,
                            i_timeout,
                            i_timeout);

                        UdpReceiveResult udpReceiveResult = await udpClient.ReceiveAsync();
                        // Compares the raw address bytes. A reply from a different address leaves
                        // resultBytes null, and the loop tries again.
                        if (udpReceiveResult.RemoteEndPoint.Address.GetAddressBytes().SequenceEqual(i_dstIpAddress.GetAddressBytes()))
                        {
                            // Stops the timer so it does not close the client after a matching
                            // reply.
                            timer.Change(Timeout.Infinite, Timeout.Infinite);
                            resultBytes = udpReceiveResult.Buffer;
                        }
                    }
                    catch
                    {
                        resultBytes = null;
                    }
                }

            }

            return resultBytes;
        }

        /// <summary>
        /// Timer callback. The state is the current attempt's UdpClient, which is closed to abort
        /// its pending receive.
        /// </summary>
        private static void CancelReceiveTask(object args)
        {
            ((UdpClient)args)?.Close();
        }
    }
}
