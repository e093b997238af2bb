// Stands in for a printer's CPCA service: answers CPCA requests on 127.0.0.1 from attribute
// values and resource contents that the test sets. UDP: GetListElement (103), Get2 (102) and
// Set2 (105); TCP: AcquireResource (49).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.CpcaPrinter
{
    public sealed class CpcaPrinter : IDisposable
    {
        private const int HEADER_SIZE = 11;
        private const int CHUNK_SIZE = 1024;
        private const ushort OK = 1;
        private const ushort NO_OBJECT = 2;
        private const ushort CONTINUE = 29;
        private const ushort IMPERFECT = 33;

        private readonly UdpClient m_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly TcpListener m_tcp = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<Tuple<uint, ushort>, byte[][]> m_lists = new Dictionary<Tuple<uint, ushort>, byte[][]>();
        private readonly Dictionary<Tuple<uint, ushort>, byte[]> m_values = new Dictionary<Tuple<uint, ushort>, byte[]>();
        private readonly Dictionary<uint, byte[]> m_resources = new Dictionary<uint, byte[]>();

        public CpcaPrinter()
        {
            m_tcp.Start();
            new Thread(ServeUdp) { IsBackground = true }.Start();
            new Thread(ServeTcp) { IsBackground = true }.Start();
        }

        public int UdpPort { get { return ((IPEndPoint)m_udp.Client.LocalEndPoint).Port; } }

        public int TcpPort { get { return ((IPEndPoint)m_tcp.LocalEndpoint).Port; } }

        /// <summary>
        /// Sets a list attribute of an object, each element already in its wire form.
        /// </summary>
        public void SetList(uint i_handle, ushort i_attributeId, IEnumerable<byte[]> i_elements)
        {
            lock (m_lists) m_lists[Tuple.Create(i_handle, i_attributeId)] = i_elements.ToArray();
        }

        /// <summary>
        /// Sets an attribute of an object, its value in wire form.
        /// </summary>
        public void SetValue(uint i_handle, ushort i_attributeId, byte[] i_value)
        {
            lock (m_values) m_values[Tuple.Create(i_handle, i_attributeId)] = i_value;
        }

        public byte[] GetValue(uint i_handle, ushort i_attributeId)
        {
            byte[] value;
            lock (m_values) m_values.TryGetValue(Tuple.Create(i_handle, i_attributeId), out value);
            return value;
        }

        public void SetResource(uint i_handle, byte[] i_content)
        {
            lock (m_resources) m_resources[i_handle] = i_content;
        }

        public static byte[] BigEndian(uint i_value, int i_size)
        {
            return Enumerable.Range(0, i_size).Select(i => (byte)(i_value >> ((i_size - 1 - i) * 8))).ToArray();
        }

        private static uint Read(byte[] i_buffer, int i_start, int i_size)
        {
            return Enumerable.Range(i_start, i_size).Aggregate(0u, (v, i) => (v << 8) | i_buffer[i]);
        }

        private void ServeUdp()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = m_udp.Receive(ref from);
                    foreach (byte[] reply in Answer(request))
                    {
                        m_udp.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        private void ServeTcp()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_tcp.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var reader = new BinaryReader(stream);
                        byte[] header = reader.ReadBytes(HEADER_SIZE);
                        byte[] request = header.Concat(reader.ReadBytes((int)Read(header, 7, 4))).ToArray();
                        foreach (byte[] reply in Answer(request))
                        {
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (InvalidOperationException) { }
        }

        private IEnumerable<byte[]> Answer(byte[] i_request)
        {
            if ((i_request[2] & 0x80) != 0)
            {
                return new byte[0][];
            }
            switch (Read(i_request, 0, 2))
            {
                case 103: return new[] { GetListElement(i_request) };
                case 102: return new[] { Get2(i_request) };
                case 105: return new[] { Set2(i_request) };
                case 49: return AcquireResource(i_request);
                default: return new byte[0][];
            }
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
                return Reply(i_request, NO_OBJECT, new byte[0], false);
            }
            var sent = new List<byte[]>();
            for (int i = start; i < elements.Length && (sent.Count == 0 || sent.Sum(e => e.Length) + elements[i].Length <= separation); i++)
            {
                sent.Add(elements[i]);
            }
            int next = start + sent.Count;
            byte[] data = BigEndian(attributeId, 2).Concat(BigEndian((uint)next, 2)).Concat(BigEndian((uint)sent.Count, 2))
                .Concat(sent.SelectMany(e => e)).ToArray();
            return Reply(i_request, next < elements.Length ? CONTINUE : OK, data, false);
        }

        // Request data: list16 of handles, list16 of attribute IDs. Reply data: object count 2,
        // per object handle 4 and attribute count 2, per attribute ID 2, value length 2, value.
        private byte[] Get2(byte[] i_request)
        {
            int handleCount = (int)Read(i_request, HEADER_SIZE, 2);
            uint[] handles = Enumerable.Range(0, handleCount).Select(i => Read(i_request, HEADER_SIZE + 2 + i * 4, 4)).ToArray();
            int idStart = HEADER_SIZE + 2 + handleCount * 4;
            ushort[] ids = Enumerable.Range(0, (int)Read(i_request, idStart, 2)).Select(i => (ushort)Read(i_request, idStart + 2 + i * 2, 2)).ToArray();
            var data = new List<byte>(BigEndian((uint)handles.Length, 2));
            bool all = true;
            foreach (uint handle in handles)
            {
                var found = ids.Select(id => Tuple.Create(id, GetValue(handle, id))).Where(v => v.Item2 != null).ToList();
                all &= found.Count == ids.Length;
                data.AddRange(BigEndian(handle, 4).Concat(BigEndian((uint)found.Count, 2)));
                found.ForEach(v => data.AddRange(BigEndian(v.Item1, 2).Concat(BigEndian((uint)v.Item2.Length, 2)).Concat(v.Item2)));
            }
            return Reply(i_request, all ? OK : IMPERFECT, data.ToArray(), false);
        }

        // Request data: handle 4, attribute ID 2, value length 2, value.
        private byte[] Set2(byte[] i_request)
        {
            int length = (int)Read(i_request, HEADER_SIZE + 6, 2);
            SetValue(Read(i_request, HEADER_SIZE, 4), (ushort)Read(i_request, HEADER_SIZE + 4, 2), i_request.Skip(HEADER_SIZE + 8).Take(length).ToArray());
            return Reply(i_request, OK, new byte[0], false);
        }

        // Request data: handle 4. Replies of up to CHUNK_SIZE bytes of the content, all but the
        // last flagged as continued.
        private IEnumerable<byte[]> AcquireResource(byte[] i_request)
        {
            byte[] content;
            lock (m_resources) m_resources.TryGetValue(Read(i_request, HEADER_SIZE, 4), out content);
            if (content == null)
            {
                return new[] { Reply(i_request, NO_OBJECT, new byte[0], false) };
            }
            int chunks = Math.Max(1, (content.Length + CHUNK_SIZE - 1) / CHUNK_SIZE);
            return Enumerable.Range(0, chunks).Select(i =>
                Reply(i_request, OK, content.Skip(i * CHUNK_SIZE).Take(CHUNK_SIZE).ToArray(), i < chunks - 1)).ToArray();
        }

        // Header: operation ID 2, flags 1 (0x80 reply, 0x02 more replies follow), sequence 2,
        // status 2, data length 4.
        private static byte[] Reply(byte[] i_request, ushort i_status, byte[] i_data, bool i_continued)
        {
            return i_request.Take(2).Concat(new byte[] { (byte)(i_continued ? 0x82 : 0x80) }).Concat(i_request.Skip(3).Take(2))
                .Concat(BigEndian(i_status, 2)).Concat(BigEndian((uint)i_data.Length, 4)).Concat(i_data).ToArray();
        }

        public void Dispose()
        {
            m_udp.Close();
            m_tcp.Stop();
        }
    }
}
