using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Selnevel.PelneNex.Protocol.Cpca.Packet
{
    /// <summary>
    /// One CPCA operation packet: an 11-byte header (operation ID 2, flags 1, sequence 2,
    /// status 2, data length 4; big-endian) followed by the operation's data. A reply carries the
    /// operation ID and sequence of its request.
    /// </summary>
    public abstract class CpcaPacket
    {
        public const int HEADER_SIZE = 11;

        private const byte FLAG_REQUEST_REPLY = 0x01;
        private const byte FLAG_CONTINUE = 0x02;
        private const byte FLAG_TOKEN = 0x04;
        private const byte FLAG_RESPONSE = 0x80;

        private static int s_sequence;

        /// <summary>
        /// UDP port of the printer's CPCA service (appSettings "CpcaUdpPort").
        /// </summary>
        public static int UdpPort = int.Parse(ConfigurationManager.AppSettings["CpcaUdpPort"] ?? "0");

        /// <summary>
        /// Milliseconds to wait for a reply.
        /// </summary>
        public static int Timeout = 3000;

        public ushort OperationId { get; protected set; }

        public bool FlagRequestReply { get; set; }

        /// <summary>
        /// Set on a reply that is followed by more replies to the same request.
        /// </summary>
        public bool FlagContinue { get; protected set; }

        public ushort StatusCode { get; protected set; }

        private ushort Sequence { get; set; }

        /// <summary>
        /// The operation's data; what a request sends and, unless DecodeData is overridden, what
        /// a reply decodes into.
        /// </summary>
        public CpcaObject Data { get; protected set; }

        /// <summary>
        /// Login token the request carries (flag 0x04, a one-byte count and the token before the
        /// data); null for none.
        /// </summary>
        public byte[] Token { get; set; }

        /// <summary>
        /// Prepares Data for encoding the request.
        /// </summary>
        protected abstract void SetPacketMode();

        /// <summary>
        /// Called on a new reply with its request, before the reply's data is decoded.
        /// </summary>
        protected virtual void TakeOver(CpcaPacket i_request) { }

        protected virtual void DecodeData(byte[] i_buffer, int i_start) { Data.Decode(i_buffer, i_start); }

        internal byte[] Encode()
        {
            SetPacketMode();
            byte[] data = Data == null ? new byte[0] : Data.ToBytes();
            if (Token != null)
            {
                data = new[] { (byte)Token.Length }.Concat(Token).Concat(data).ToArray();
            }
            var buffer = new List<byte>();
            CpcaObject.PutUInt(buffer, OperationId, 2);
            buffer.Add((byte)((FlagRequestReply ? FLAG_REQUEST_REPLY : 0) | (Token != null ? FLAG_TOKEN : 0)));
            CpcaObject.PutUInt(buffer, Sequence, 2);
            CpcaObject.PutUInt(buffer, StatusCode, 2);
            CpcaObject.PutUInt(buffer, (uint)data.Length, 4);
            buffer.AddRange(data);
            return buffer.ToArray();
        }

        /// <summary>
        /// Decodes a reply to this request into a new packet of the type the map gives for its
        /// operation ID.
        /// </summary>
        internal CpcaPacket DecodeResponse(IDictionary<ushort, Type> i_operationMap, byte[] i_buffer)
        {
            var response = CpcaPacketFactory.Create(i_operationMap, (ushort)CpcaObject.GetUInt(i_buffer, 0, 2));
            response.FlagContinue = (i_buffer[2] & FLAG_CONTINUE) != 0;
            response.Sequence = (ushort)CpcaObject.GetUInt(i_buffer, 3, 2);
            response.StatusCode = (ushort)CpcaObject.GetUInt(i_buffer, 5, 2);
            response.TakeOver(this);
            if (CpcaObject.GetUInt(i_buffer, 7, 4) > 0)
            {
                response.DecodeData(i_buffer, HEADER_SIZE);
            }
            return response;
        }

        /// <summary>
        /// Sends this request over UDP and returns the reply, or null when none comes in time.
        /// </summary>
        public CpcaPacket GetUdpResponse(IDictionary<ushort, Type> i_operationMap, IPAddress i_address)
        {
            Sequence = (ushort)Interlocked.Increment(ref s_sequence);
            byte[] request = Encode();
            using (var client = new UdpClient(i_address.AddressFamily))
            {
                client.Client.ReceiveTimeout = Timeout;
                client.Send(request, request.Length, new IPEndPoint(i_address, UdpPort));
                while (true)
                {
                    byte[] reply;
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        reply = client.Receive(ref from);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        return null;
                    }
                    if (reply.Length >= HEADER_SIZE && CpcaObject.GetUInt(reply, 3, 2) == Sequence)
                    {
                        return DecodeResponse(i_operationMap, reply);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a request that carries credentials. Mono has no DTLS, so the request goes over
        /// UDP as GetUdpResponse sends it; a password travels only as a salted hash.
        /// </summary>
        public CpcaPacket GetUdpSslResponse(IDictionary<ushort, Type> i_operationMap, IPAddress i_address)
        {
            return GetUdpResponse(i_operationMap, i_address);
        }

        /// <summary>
        /// Connects to a TCP endpoint of the printer.
        /// </summary>
        public static TcpClient BindByTcp(IPAddress i_address, int i_port)
        {
            var client = new TcpClient(i_address.AddressFamily);
            client.Connect(i_address, i_port);
            client.ReceiveTimeout = Timeout;
            return client;
        }

        /// <summary>
        /// Sends this request over the connection and returns its replies, up to the first one
        /// not flagged as continued.
        /// </summary>
        public IEnumerable<CpcaPacket> GetTcpResponse(IDictionary<ushort, Type> i_operationMap, TcpClient i_client)
        {
            Sequence = (ushort)Interlocked.Increment(ref s_sequence);
            byte[] request = Encode();
            NetworkStream stream = i_client.GetStream();
            stream.Write(request, 0, request.Length);
            var responses = new List<CpcaPacket>();
            do
            {
                byte[] header = ReadFully(stream, HEADER_SIZE);
                byte[] reply = header.Concat(ReadFully(stream, (int)CpcaObject.GetUInt(header, 7, 4))).ToArray();
                responses.Add(DecodeResponse(i_operationMap, reply));
            }
            while (responses.Last().FlagContinue);
            return responses;
        }

        private static byte[] ReadFully(Stream i_stream, int i_count)
        {
            byte[] buffer = new byte[i_count];
            for (int read = 0; read < i_count;)
            {
                int n = i_stream.Read(buffer, read, i_count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }

    /// <summary>
    /// Creates packets from their operation IDs.
    /// </summary>
    public static class CpcaPacketFactory
    {
        /// <summary>
        /// Pairs each ID with the type at the same position.
        /// </summary>
        public static IDictionary<ushort, Type> CreatePacketFactoryDictionary(ushort[] i_ids, Type[] i_types)
        {
            return i_ids.Zip(i_types, (id, type) => new { id, type }).ToDictionary(p => p.id, p => p.type);
        }

        public static CpcaPacket Create(IDictionary<ushort, Type> i_map, ushort i_id)
        {
            Type type;
            if (!i_map.TryGetValue(i_id, out type))
            {
                throw new NotSupportedException("CPCA operation " + i_id + " is not mapped.");
            }
            return (CpcaPacket)Activator.CreateInstance(type);
        }
    }
}
