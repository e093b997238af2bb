using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// Starts Debian's snmpd on a free loopback port with stubs/snmpd/printer-snmpd.conf (the
    /// stand-in printer) and stops it by its PID.
    /// </summary>
    public sealed class SnmpdFixture : IDisposable
    {
        readonly Process m_snmpd;
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "snmpd-" + Guid.NewGuid().ToString("N"));
        readonly ManualResetEventSlim m_ready = new ManualResetEventSlim();

        public SnmpdFixture()
        {
            var stub = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(stub, "stubs/snmpd/printer-snmpd.conf")))
                stub = Path.GetDirectoryName(stub.TrimEnd('/'));
            Directory.CreateDirectory(m_dir);
            var conf = Path.Combine(m_dir, "snmpd.conf");
            File.Copy(Path.Combine(stub, "stubs/snmpd/printer-snmpd.conf"), conf);
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            var psi = new ProcessStartInfo("snmpd", $"-f -Lo -C -c {conf} udp:127.0.0.1:{port}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = m_dir;
            m_snmpd = Process.Start(psi);
            m_snmpd.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("NET-SNMP version")) m_ready.Set(); };
            m_snmpd.ErrorDataReceived += (s, e) => { };
            m_snmpd.BeginOutputReadLine();
            m_snmpd.BeginErrorReadLine();
            Assert.True(m_ready.Wait(15000), "snmpd did not start");
            Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT = port;
        }

        public void Dispose()
        {
            if (!m_snmpd.HasExited)
                m_snmpd.Kill();
            m_snmpd.WaitForExit(5000);
            Directory.Delete(m_dir, true);
        }
    }

    public class SnmpTests : IClassFixture<SnmpdFixture>
    {
        public SnmpTests(SnmpdFixture i_snmpd) { }

        [Fact]
        public void V1WalkReadsSupplyTable()
        {
            var parameters = new SnmpV1Parameters { Timeout = 1000, Retries = 1 };
            parameters.AddCommunityNames("public");
            var walk = new RequestWalk("supplies");
            walk.Oids.Add(new RequestOid("description", "1.3.6.1.2.1.43.11.1.1.6"));
            walk.Oids.Add(new RequestOid("level", "1.3.6.1.2.1.43.11.1.1.9"));
            var request = new SmopRequest();
            request.Walks.Add(walk);

            var rows = request.GetResponse(IPAddress.Loopback, parameters).GetWalk("supplies").Walk;

            Assert.Equal(2, rows.Length);
            Assert.Equal("Black Toner", ResponseWalk.Find(rows[0], "description").GetValue());
            Assert.Equal(80, ResponseWalk.Find(rows[0], "level").GetValue());
            Assert.Equal("Cyan Toner", ResponseWalk.Find(rows[1], "description").GetValue());
            Assert.Equal(45, ResponseWalk.Find(rows[1], "level").GetValue());
        }
    }
}
