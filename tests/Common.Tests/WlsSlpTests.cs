using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IdentityModel.Tokens;
using Selnevel.PelneNex.Protocol.Slp.Message;
using Selnevel.PelneNex.Protocol.Slp.Utility;
using Selnevel.PelneNex.Protocol.SlpSAA;
using Selnevel.PelneNex.Protocol.SlpUa;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;
using Stubs.WlsDevice;
using Xunit;

namespace Common.Tests
{
    public class WlsSlpTests
    {
        // WLS: SDL token request of WLSClient (RST, challenge RSTR, RSTR answer) against the STS stand-in,
        // and the SAML assertion read from its final RSTR.
        [Fact]
        public void WlsClientAuthenticateReadsSamlToken()
        {
            using (var sts = new WlsStsStandIn("admin", "secret"))
            {
                var client = new WLSClient("127.0.0.1", sts.Port.ToString());
                var token = (SamlSecurityToken)client.Authenticate(new WLSCredentialSDL("admin", "secret"));

                Assert.Equal(sts.LastAssertionId, token.Assertion.AssertionId);
                Assert.Equal("admin", ((SamlAuthenticationStatement)token.Assertion.Statements[0]).SamlSubject.Name);
            }
        }

        // SLP: an attribute request of SlpUa, sent unicast to a responder on 127.0.0.1:427 that answers
        // with an AttrRply built from Selnevel.PelneNex.Protocol's own header and helper classes.
        [Fact]
        public async Task SlpUaAttrRqstReadsAttributeReply()
        {
            using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 427)))
            {
                Task answer = Task.Factory.StartNew(() =>
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = responder.Receive(ref from);
                    SlpHeader rq = new SlpHeader(request);
                    if (rq.FunctionID != 6) return;
                    byte[] attrs = Encoding.UTF8.GetBytes("(printer-name=lbp1),(x-status=idle)");
                    var body = new MemoryStream();
                    body.Write(SLPHelper.CreateNumberData(0, 2), 0, 2);
                    body.Write(SLPHelper.CreateNumberData((uint)attrs.Length, 2), 0, 2);
                    body.Write(attrs, 0, attrs.Length);
                    body.WriteByte(0);
                    byte[] head = new SlpHeader(rq.LanguageTag, (byte)AttributeReply.FUNCTIONID_ATTRRPLY, false).EncodeHeader((uint)body.Length);
                    byte[] reply = new byte[head.Length + body.Length];
                    head.CopyTo(reply, 0);
                    body.ToArray().CopyTo(reply, head.Length);
                    responder.Send(reply, reply.Length, from);
                }, TaskCreationOptions.LongRunning);

                var ua = new SlpUa("en") { Destination = IPAddress.Loopback, Timeout = 3000, TTL = 64 };
                Dictionary<IPAddress, Dictionary<string, string>> result =
                    ua.AttrRqst("service:printer:lpr://127.0.0.1/queue", new List<string> { "DEFAULT" }, new List<string>());

                await answer;
                Assert.Equal("lbp1", result[IPAddress.Loopback]["printer-name"]);
                Assert.Equal("idle", result[IPAddress.Loopback]["x-status"]);
            }
        }

        // SLP: the NotifyListener of the Agent's PrinterPowerMonitorTask (IPv4, group 239.255.255.253), disposed
        // without a Stop while an SA advertisement is still being handed to its observer: the processing thread
        // (the one observers are called on) ends, and is not left looping on the disposed wait handle.
        [Fact]
        public void NotifyListenerDisposeEndsProcessingThread()
        {
            int port;
            using (var free = new UdpClient(0)) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            var observer = new BlockingObserver();
            var listener = new NotifyListener(AddressFamily.InterNetwork, port, "239.255.255.253");
            listener.Subscribe(observer);
            listener.Start();

            var body = new MemoryStream();
            foreach (string field in new[] { "service:printer:lpr://127.0.0.1/queue", "DEFAULT", "(x-power=on)" })
            {
                byte[] bytes = Encoding.UTF8.GetBytes(field);
                body.Write(SLPHelper.CreateNumberData((uint)bytes.Length, 2), 0, 2);
                body.Write(bytes, 0, bytes.Length);
            }
            byte[] head = new SlpHeader("en", SAAdvertisement.FUNCITONID_SAADVERTISEMENT, true).EncodeHeader((uint)body.Length);
            byte[] packet = head.Concat(body.ToArray()).ToArray();
            using (var sender = new UdpClient())
                sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
            Assert.True(observer.Called.WaitOne(3000), "advertisement not delivered");

            listener.Dispose();
            observer.Release.Set();
            Assert.True(observer.CallingThread.Join(2000), "processing thread still running after Dispose");
        }

        private class BlockingObserver : INotifyObserver
        {
            public readonly ManualResetEvent Called = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public Thread CallingThread;

            public void Received(IPEndPoint i_source, string i_url, DateTime i_rcvTime, Dictionary<string, string> i_attr)
            {
                CallingThread = Thread.CurrentThread;
                Called.Set();
                Release.WaitOne();
            }
        }
    }
}
