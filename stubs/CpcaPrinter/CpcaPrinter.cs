// Stands in for a printer's CPCA service: answers CPCA requests over UDP on 127.0.0.1 from
// attribute values that the test sets. Only what the code sends is answered: GetListElement
// (operation 103) on list attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.CpcaPrinter
{
    public sealed class CpcaPrinter : IDisposable
    {
        private const int HEADER_SIZE = 11;
        private const ushort OK = 1;
        private const ushort CONTINUE = 29;
        private const ushort NO_ATTRIBUTE = 2;

        private readonly UdpClient m_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly Dictionary<Tuple<uint, ushort>, byte[][]> m_lists = new Dictionary<Tuple<uint, ushort>, byte[][]>();
        private readonly Thread m_thread;

        public CpcaPrinter()
        {
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        public int Port { get { return ((IPEndPoint)m_udp.Client.LocalEndPoint).Port; } }

        /// <summary>
        /// Sets a list attribute of an object, each element already in its wire form.
        /// </summary>
        public void SetList(uint i_handle, ushort i_attributeId, IEnumerable<byte[]> i_elements)
        {
            lock (m_lists) m_lists[Tuple.Create(i_handle, i_attributeId)] = i_elements.ToArray();
        }

        public static byte[] BigEndian(uint i_value, int i_size)
        {
            return Enumerable.Range(0, i_size).Select(i => (byte)(i_value >> ((i_size - 1 - i) * 8))).ToArray();
        }

        private static uint Read(byte[] i_buffer, int i_start, int i_size)
        {
            return Enumerable.Range(i_start, i_size).Aggregate(0u, (v, i) => (v << 8) | i_buffer[i]);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = m_udp.Receive(ref from);
                    if (Read(request, 0, 2) == 103)
                    {
                        byte[] reply = GetListElement(request);
                        m_udp.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        // Request data: handle 4, attribute ID 2, start index 2, separation size 2. Reply data:
        // attribute ID 2, next index 2, element count 2, elements.
        private byte[] GetListElement(byte[] i_request)
        {
            uint handle = Read(i_request, HEADER_SIZE, 4);
            ushort attributeId = (ushort)Read(i_request, HEADER_SIZE + 4, 2);
            int start = (int)Read(i_request, HEADER_SIZE + 6, 2);
            int separation = (int)Read(i_request, HEADER_SIZE + 8, 2);
            byte[][] elements;
            lock (m_lists) m_lists.TryGetValue(Tuple.Create(handle, attributeId), out elements);
            if (elements == null)
            {
                return Reply(i_request, NO_ATTRIBUTE, new byte[0]);
            }
            var sent = new List<byte[]>();
            for (int i = start; i < elements.Length && (sent.Count == 0 || sent.Sum(e => e.Length) + elements[i].Length <= separation); i++)
            {
                sent.Add(elements[i]);
            }
            int next = start + sent.Count;
            byte[] data = BigEndian(attributeId, 2).Concat(BigEndian((uint)next, 2)).Concat(BigEndian((uint)sent.Count, 2))
                .Concat(sent.SelectMany(e => e)).ToArray();
            return Reply(i_request, next < elements.Length ? CONTINUE : OK, data);
        }

        // Header: operation ID 2, flags 1 (0x80 reply), sequence 2, status 2, data length 4.
        private static byte[] Reply(byte[] i_request, ushort i_status, byte[] i_data)
        {
            return i_request.Take(2).Concat(new byte[] { 0x80 }).Concat(i_request.Skip(3).Take(2))
                .Concat(BigEndian(i_status, 2)).Concat(BigEndian((uint)i_data.Length, 4)).Concat(i_data).ToArray();
        }

        public void Dispose()
        {
            m_udp.Close();
        }
    }
}
