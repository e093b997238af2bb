// Stands in for a printer's CPCA service: answers CPCA requests on 127.0.0.1 (or the loopback
// address given) from attribute values, resources and users that the test (or stubs/Printer) sets
// and the requests change. UDP: GetListElement
// (103), Get2 (102), Set2 (105), Delete (11), ListObjects2 (114), Enable/Disable (38/39),
// ReserveService/UnReserveService (42/43), CheckUserPassword2 (90); TCP: AcquireResource (49),
// ResourceStart (45), SendResourceData (47), ResourceEnd (46).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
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
        private const ushort READ_ONLY = 6;
        private const ushort NOT_ENABLED = 14;

        // Mono sets SO_REUSEADDR on UDP sockets; without ExclusiveAddressUse the stand-ins of test runs
        // at once (other worktrees) share the fixed port, and a request reaches any of them.
        private readonly UdpClient m_udp = new UdpClient { ExclusiveAddressUse = true };
        private readonly TcpListener m_tcp;
        private readonly Dictionary<Tuple<uint, ushort>, byte[][]> m_lists = new Dictionary<Tuple<uint, ushort>, byte[][]>();
        private readonly Dictionary<Tuple<uint, ushort>, byte[]> m_values = new Dictionary<Tuple<uint, ushort>, byte[]>();
        private readonly Dictionary<uint, byte[]> m_resources = new Dictionary<uint, byte[]>();
        private readonly Dictionary<Tuple<uint, ushort>, int> m_countSizes = new Dictionary<Tuple<uint, ushort>, int>();
        // Resources: handle -> (container, class); the defaults a new resource of a class gets.
        private readonly Dictionary<uint, Tuple<uint, ushort>> m_objects = new Dictionary<uint, Tuple<uint, ushort>>();
        private readonly Dictionary<ushort, IDictionary<ushort, byte[]>> m_classDefaults = new Dictionary<ushort, IDictionary<ushort, byte[]>>();
        private readonly HashSet<uint> m_enabled = new HashSet<uint>();
        private readonly Dictionary<int, uint> m_reserved = new Dictionary<int, uint>();
        private readonly Dictionary<string, string> m_users = new Dictionary<string, string>();
        private readonly HashSet<string> m_tokens = new HashSet<string>();
        private uint m_nextHandle = 0x10000;
        private uint m_open;
        private List<byte> m_openData;

        public CpcaPrinter() : this(0) { }

        /// <summary>
        /// Listens for UDP on the given port of 127.0.0.1 or the address given (0 for any free one);
        /// while another stand-in holds the port, waits up to a minute for it.
        /// </summary>
        public CpcaPrinter(int i_udpPort, string i_host = "127.0.0.1")
        {
            IPAddress address = IPAddress.Parse(i_host);
            m_tcp = new TcpListener(address, 0);
            for (int waited = 0; ; waited += 50)
            {
                try
                {
                    m_udp.Client.Bind(new IPEndPoint(address, i_udpPort));
                    break;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse && waited < 60000)
                {
                    Thread.Sleep(50);
                }
            }
            m_tcp.Start();
            new Thread(ServeUdp) { IsBackground = true }.Start();
            new Thread(ServeTcp) { IsBackground = true }.Start();
        }

        public int UdpPort { get { return ((IPEndPoint)m_udp.Client.LocalEndPoint).Port; } }

        public int TcpPort { get { return ((IPEndPoint)m_tcp.LocalEndpoint).Port; } }

        /// <summary>
        /// Sets a list attribute of an object, each element already in its wire form.
        /// </summary>
        public void SetList(uint i_handle, ushort i_attributeId, IEnumerable<byte[]> i_elements, int i_countSize = 2)
        {
            lock (m_lists) m_lists[Tuple.Create(i_handle, i_attributeId)] = i_elements.ToArray();
            lock (m_lists) m_countSizes[Tuple.Create(i_handle, i_attributeId)] = i_countSize;
        }

        /// <summary>
        /// A user who may log in (CheckUserPassword2); a user ID logs in under its decimal form.
        /// </summary>
        public void SetUser(string i_user, string i_password)
        {
            lock (m_users) m_users[i_user] = i_password;
        }

        /// <summary>
        /// The attributes (wire form) that the printer gives each new resource of the class.
        /// </summary>
        public void SetClassDefaults(ushort i_classId, IDictionary<ushort, byte[]> i_values)
        {
            lock (m_objects) m_classDefaults[i_classId] = i_values;
        }

        /// <summary>
        /// Adds a resource of the class to the container, with the class defaults; its handle.
        /// </summary>
        public uint AddResource(uint i_container, ushort i_classId, byte[] i_content)
        {
            uint handle;
            lock (m_objects)
            {
                handle = m_nextHandle++;
                m_objects[handle] = Tuple.Create(i_container, i_classId);
            }
            SetResource(handle, i_content);
            IDictionary<ushort, byte[]> defaults;
            lock (m_objects) m_classDefaults.TryGetValue(i_classId, out defaults);
            foreach (var value in defaults ?? new Dictionary<ushort, byte[]>())
            {
                SetValue(handle, value.Key, value.Value);
            }
            return handle;
        }

        /// <summary>
        /// Handles of the resources of a class in a container.
        /// </summary>
        public IList<uint> Resources(uint i_container, ushort i_classId)
        {
            lock (m_objects) return m_objects.Where(o => o.Value.Equals(Tuple.Create(i_container, i_classId))).Select(o => o.Key).ToList();
        }

        public byte[] GetResource(uint i_handle)
        {
            byte[] content;
            lock (m_resources) m_resources.TryGetValue(i_handle, out content);
            return content;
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
                        // Requests one after another until the client closes the connection.
                        NetworkStream stream = client.GetStream();
                        var reader = new BinaryReader(stream);
                        byte[] header;
                        while ((header = reader.ReadBytes(HEADER_SIZE)).Length == HEADER_SIZE)
                        {
                            byte[] request = header.Concat(reader.ReadBytes((int)Read(header, 7, 4))).ToArray();
                            foreach (byte[] reply in Answer(request))
                            {
                                stream.Write(reply, 0, reply.Length);
                            }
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
            if ((i_request[2] & 0x04) != 0)
            {
                // A login token (one-byte count) comes before the data; only tokens given out count.
                string token = Convert.ToBase64String(i_request, HEADER_SIZE + 1, i_request[HEADER_SIZE]);
                i_request = i_request.Take(HEADER_SIZE).Concat(i_request.Skip(HEADER_SIZE + 1 + i_request[HEADER_SIZE])).ToArray();
                lock (m_tokens) if (!m_tokens.Contains(token)) return new[] { Reply(i_request, NO_OBJECT, new byte[0], false) };
            }
            switch (Read(i_request, 0, 2))
            {
                case 103: return new[] { GetListElement(i_request) };
                case 102: return new[] { Get2(i_request) };
                case 105: return new[] { Set2(i_request) };
                case 49: return Usable(Read(i_request, HEADER_SIZE, 4)) ? AcquireResource(i_request) : new[] { Reply(i_request, NOT_ENABLED, new byte[0], false) };
                case 11: return new[] { Delete(i_request) };
                case 114: return new[] { ListObjects2(i_request) };
                case 38: return new[] { Enable(i_request, true) };
                case 39: return new[] { Enable(i_request, false) };
                case 42: return new[] { ReserveService(i_request) };
                case 43: return new[] { UnReserveService(i_request) };
                case 45: return new[] { ResourceStart(i_request) };
                case 47: return new[] { SendResourceData(i_request) };
                case 46: return new[] { ResourceEnd(i_request) };
                case 90: return new[] { CheckUserPassword2(i_request) };
                default: return new byte[0][];
            }
        }

        // A resource can be used while the service of its container is enabled.
        private bool Usable(uint i_handle)
        {
            Tuple<uint, ushort> owner;
            lock (m_objects) return !m_objects.TryGetValue(i_handle, out owner) || m_enabled.Contains(owner.Item1);
        }

        // Request data: handle 4. A resident resource (attribute 178 = 2) is read-only.
        private byte[] Delete(byte[] i_request)
        {
            uint handle = Read(i_request, HEADER_SIZE, 4);
            byte[] characteristic = GetValue(handle, 178);
            lock (m_objects)
            {
                if (!m_objects.ContainsKey(handle)) return Reply(i_request, NO_OBJECT, new byte[0], false);
                if (!Usable(handle)) return Reply(i_request, NOT_ENABLED, new byte[0], false);
                if (characteristic != null && characteristic[0] == 2) return Reply(i_request, READ_ONLY, new byte[0], false);
                m_objects.Remove(handle);
            }
            lock (m_values) foreach (var key in m_values.Keys.Where(k => k.Item1 == handle).ToList()) m_values.Remove(key);
            lock (m_resources) m_resources.Remove(handle);
            return Reply(i_request, OK, new byte[0], false);
        }

        // Request data: container handle 4, class ID 2. Reply data: list16 of handles.
        private byte[] ListObjects2(byte[] i_request)
        {
            IList<uint> handles = Resources(Read(i_request, HEADER_SIZE, 4), (ushort)Read(i_request, HEADER_SIZE + 4, 2));
            return Reply(i_request, OK, BigEndian((uint)handles.Count, 2).Concat(handles.SelectMany(h => BigEndian(h, 4))).ToArray(), false);
        }

        // Request data: service handle 4.
        private byte[] Enable(byte[] i_request, bool i_enable)
        {
            uint handle = Read(i_request, HEADER_SIZE, 4);
            lock (m_objects) if (i_enable) m_enabled.Add(handle); else m_enabled.Remove(handle);
            return Reply(i_request, OK, new byte[0], false);
        }

        // Request data: service handle 4. Reply data: the TCP port 2, while the service is enabled.
        private byte[] ReserveService(byte[] i_request)
        {
            lock (m_objects)
            {
                uint service = Read(i_request, HEADER_SIZE, 4);
                if (!m_enabled.Contains(service)) return Reply(i_request, NOT_ENABLED, new byte[0], false);
                m_reserved[TcpPort] = service;
            }
            return Reply(i_request, OK, BigEndian((uint)TcpPort, 2), false);
        }

        // Request data: port 2.
        private byte[] UnReserveService(byte[] i_request)
        {
            lock (m_objects) return Reply(i_request, m_reserved.Remove((int)Read(i_request, HEADER_SIZE, 2)) ? OK : NO_OBJECT, new byte[0], false);
        }

        // Request data: container 4 (0: the reserved service), class 2, user ID 4, password 4. Reply
        // data: the new handle 4.
        private byte[] ResourceStart(byte[] i_request)
        {
            uint container = Read(i_request, HEADER_SIZE, 4);
            lock (m_objects)
            {
                uint reserved;
                if (!m_reserved.TryGetValue(TcpPort, out reserved)) return Reply(i_request, NOT_ENABLED, new byte[0], false);
                container = container == 0 ? reserved : container;
                if (!m_enabled.Contains(container)) return Reply(i_request, NOT_ENABLED, new byte[0], false);
                m_open = m_nextHandle++;
                m_objects[m_open] = Tuple.Create(container, (ushort)Read(i_request, HEADER_SIZE + 4, 2));
                m_openData = new List<byte>();
                return Reply(i_request, OK, BigEndian(m_open, 4), false);
            }
        }

        // Request data: user ID 4, password 4, content.
        private byte[] SendResourceData(byte[] i_request)
        {
            lock (m_objects)
            {
                if (m_openData == null) return Reply(i_request, NO_OBJECT, new byte[0], false);
                m_openData.AddRange(i_request.Skip(HEADER_SIZE + 8));
            }
            return Reply(i_request, OK, new byte[0], false);
        }

        // Request data: user ID 4, password 4. The open resource gets its content and the class defaults.
        private byte[] ResourceEnd(byte[] i_request)
        {
            uint handle;
            byte[] content;
            IDictionary<ushort, byte[]> defaults;
            lock (m_objects)
            {
                if (m_openData == null) return Reply(i_request, NO_OBJECT, new byte[0], false);
                handle = m_open;
                content = m_openData.ToArray();
                m_openData = null;
                m_classDefaults.TryGetValue(m_objects[handle].Item2, out defaults);
            }
            SetResource(handle, content);
            foreach (var value in defaults ?? new Dictionary<ushort, byte[]>()) SetValue(handle, value.Key, value.Value);
            return Reply(i_request, OK, new byte[0], false);
        }

        // Request data: authentication type 1, user ID 4, user name (count 1, UTF-8), salt (count 1),
        // hash (count 1): SHA-256 of salt and password. Reply data: authentication type 1, user ID 4,
        // user name (count 1), user type 1, result 1 (1 right, 2 wrong), token (count 1; type 3 only).
        private byte[] CheckUserPassword2(byte[] i_request)
        {
            int pos = HEADER_SIZE;
            byte type = i_request[pos];
            uint userId = Read(i_request, pos + 1, 4);
            pos += 5;
            string name = Encoding.UTF8.GetString(i_request, pos + 1, i_request[pos]);
            pos += 1 + i_request[pos];
            byte[] salt = i_request.Skip(pos + 1).Take(i_request[pos]).ToArray();
            pos += 1 + i_request[pos];
            byte[] hash = i_request.Skip(pos + 1).Take(i_request[pos]).ToArray();
            string password;
            lock (m_users) m_users.TryGetValue(type == 1 ? userId.ToString() : name, out password);
            bool right = false;
            if (password != null)
            {
                using (var sha = SHA256.Create())
                {
                    right = sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(password)).ToArray()).SequenceEqual(hash);
                }
            }
            byte[] token = new byte[0];
            if (right && type == 3)
            {
                token = Guid.NewGuid().ToByteArray();
                lock (m_tokens) m_tokens.Add(Convert.ToBase64String(token));
            }
            byte[] nameBytes = Encoding.ASCII.GetBytes(name);
            byte[] data = new[] { type }.Concat(BigEndian(userId, 4)).Concat(new[] { (byte)nameBytes.Length }).Concat(nameBytes)
                .Concat(new byte[] { 1, (byte)(right ? 1 : 2), (byte)token.Length }).Concat(token).ToArray();
            return Reply(i_request, OK, data, false);
        }

        // Request data: handle 4, attribute ID 2, start index 2, separation size 2. Reply data:
        // attribute ID 2, next index 2, element count (2 bytes, or as SetList says), elements.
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
            // A separation size of 0 sets no limit.
            for (int i = start; i < elements.Length && (sent.Count == 0 || separation == 0 || sent.Sum(e => e.Length) + elements[i].Length <= separation); i++)
            {
                sent.Add(elements[i]);
            }
            int next = start + sent.Count;
            int countSize;
            lock (m_lists) countSize = m_countSizes[Tuple.Create(handle, attributeId)];
            byte[] data = BigEndian(attributeId, 2).Concat(BigEndian((uint)next, 2)).Concat(BigEndian((uint)sent.Count, countSize))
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
