using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Xunit;

namespace Agent.Tests
{
    public class CpcaTests
    {
        private class AttByte : CpcaAbsAttByte { public override ushort AttributeId => 1; }
        private class AttUByte : CpcaAbsAttUnsignedByte { public override ushort AttributeId => 2; }
        private class AttShort : CpcaAbsAttShort { public override ushort AttributeId => 3; }
        private class AttUShort : CpcaAbsAttUnsignedShort { public override ushort AttributeId => 4; }
        private class AttLong : CpcaAbsAttLong { public override ushort AttributeId => 5; }
        private class AttULong : CpcaAbsAttUnsignedLong { public override ushort AttributeId => 6; }
        private class AttLongList8 : CpcaAbsAttLongList8 { public override ushort AttributeId => 7; }

        // Encodes the attribute, checks the bytes, decodes them into a fresh one and returns it.
        private static T RoundTrip<T>(T i_written, string i_hex) where T : CpcaAttribute, new()
        {
            Assert.Equal(i_hex, BitConverter.ToString(i_written.ToBytes()));
            byte[] wire = i_hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
            var read = new T();
            Assert.Equal(wire.Length, read.Decode(wire, 0));
            return read;
        }

        [Fact]
        public void NumbersAreBigEndian()
        {
            Assert.Equal(-2, RoundTrip(new AttByte { Value = -2 }, "FE").Value);
            Assert.Equal(200, RoundTrip(new AttUByte { Value = 200 }, "C8").Value);
            Assert.False(RoundTrip(new AttUByte { IsTrue = false }, "02").IsTrue);
            Assert.Equal(-300, RoundTrip(new AttShort { Value = -300 }, "FE-D4").Value);
            Assert.Equal(0xABCD, RoundTrip(new AttUShort { Value = 0xABCD }, "AB-CD").Value);
            Assert.Equal(-2, RoundTrip(new AttLong { Value = -2 }, "FF-FF-FF-FE").Value);
            Assert.Equal(0x89ABCDEFu, RoundTrip(new AttULong { Value = 0x89ABCDEF }, "89-AB-CD-EF").Value);
        }

        [Fact]
        public void String8CarriesItsByteCount()
        {
            Assert.Equal("AB1", RoundTrip(new CpcaAtt01071_DeviceNumber { Value = "AB1" }, "03-41-42-31").Value);
        }

        [Fact]
        public void ListsCarryTheirCountAndElements()
        {
            var longs = new AttLongList8();
            longs.Add(1);
            longs.Add(-1);
            var readLongs = RoundTrip(longs, "02-00-00-00-01-FF-FF-FF-FF");
            Assert.Equal(new[] { 1, -1 }, new[] { readLongs[0], readLongs[1] });

            var operations = new CpcaAtt01001_SupervisorOperationsSupported();
            operations.Add(0x0102, true);
            operations.Add(0x0304, false);
            var readOperations = RoundTrip(operations, "00-02-01-02-01-03-04-02");
            Assert.Equal(new Dictionary<ushort, bool> { { 0x0102, true }, { 0x0304, false } }, readOperations.ToDictionary());
        }

        private static readonly IDictionary<ushort, Type> s_operations = CpcaPacketFactory.CreatePacketFactoryDictionary(
            new ushort[] { 102, 105, 49 }, new[] { typeof(CpcaGet2), typeof(CpcaSet2), typeof(CpcaAcquireResource) });

        // Selnevel.BRIDEMEX.ColorManager's ResourceArea.Delete takes a missing reply as null.
        [Fact]
        public void SilentPrinterGivesNoResponse()
        {
            using (var silent = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                CpcaPacket.UdpPort = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
                int timeout = CpcaPacket.Timeout;
                CpcaPacket.Timeout = 300;
                try
                {
                    Assert.Null(new CpcaDelete { ObjectHandle = 1u }.GetUdpResponse(s_operations, IPAddress.Loopback));
                }
                finally
                {
                    CpcaPacket.Timeout = timeout;
                }
            }
        }
    }
}
