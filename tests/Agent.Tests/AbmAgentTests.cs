using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AbilityAcquire;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Stubs.AbmDevice;
using Stubs.CpcaPrinter;
using Xunit;

namespace Agent.Tests
{
	/// <summary>
	/// 032's address-book ability check as the task engine runs it, against snmpd (whose web-service
	/// table lists the address-book services of the AbmDevice stand-in) and an SDS without DCM.
	/// </summary>
	public sealed class AbmAgentTests : IDisposable
	{
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "abmagent-" + Guid.NewGuid().ToString("N"));
		readonly Process m_snmpd;
		readonly DcmAgentTests.DeviceApiOfTheManager m_manager = new DcmAgentTests.DeviceApiOfTheManager();
		readonly AbmDeviceService m_abm = new AbmDeviceService();
		readonly int m_cpcaPort = CpcaPacket.UdpPort;

		public AbmAgentTests()
		{
			Directory.CreateDirectory(m_dir);
			int port;
			using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			var root = Path.GetFullPath(Path.Combine(AgentFixture.OutputDir(), "../../../../.."));
			// canWebServiceInfo (state, name, location) rows for the two address-book services
			const string table = ".1.3.6.1.4.1.1602.1.3.3.1.20.3.1";
			File.WriteAllText(Path.Combine(m_dir, "snmpd.conf"), File.ReadAllText(Path.Combine(root, "stubs/snmpd/printer-snmpd.conf"))
				+ $"\noverride {table}.2.1.1 integer 1\noverride {table}.3.1.1 octet_str \"ImportAddressBook\"\noverride {table}.4.1.1 octet_str \"{m_abm.Url}active/ImportAddressBook\"\n"
				+ $"override {table}.2.1.2 integer 1\noverride {table}.3.1.2 octet_str \"ExportAddressBook\"\noverride {table}.4.1.2 octet_str \"{m_abm.Url}active/ExportAddressBook\"\n");
			m_snmpd = AgentFixture.Start(m_dir, "snmpd", $"-f -Lo -C -c {m_dir}/snmpd.conf udp:127.0.0.1:{port}", "NET-SNMP version", ("SNMP_PERSISTENT_DIR", m_dir));
			Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT = port;

			Routing.Instance.AddController("DeviceAPI", m_manager);
			RouterAPIFacade.Routing = Routing.Instance;
		}

		public void Dispose()
		{
			CpcaPacket.UdpPort = m_cpcaPort;
			m_abm.Dispose();
			m_snmpd.Kill();
			m_snmpd.WaitForExit();
			Directory.Delete(m_dir, true);
		}

		// A device without DCM whose SNMP web-service table lists the address-book services is an
		// NADA_XPT device that supports address books.
		[Fact]
		public void AbilityCheckMarksADeviceWithTheAddressBookServicesSupported()
		{
			using (var printer = new CpcaPrinter())
			using (new SdsDeviceService(new Dictionary<string, string>(), 80))
			{
				CpcaPacket.UdpPort = printer.UdpPort;
				var subtask = new Subtask(Guid.NewGuid().ToString(), m_manager.Device.DeviceId.ToString(), typeof(AbmAbilityAcquireSubTask).FullName,
					m_manager.Device.DeviceId.ToString(), null, SubtaskResult.StatusCode.None);
				var runner = SubtaskFactory.Create(subtask.Name);
				runner.TaskBase = new AbmAbilityAcquireTask { CommSettings = new CommSettingsDTO { Timeout = 2000, Retries = 1 } };
				var result = runner.Go(subtask);

				Assert.Equal(SubtaskResult.StatusCode.Success, result.Status);
				var ability = JsonConvert.DeserializeObject<AbilityAcquireResultDto>(((SubtaskResultDTO)result.Result).Detail);
				Assert.True(ability.IsSupport);
				Assert.Equal(DevicePlatform.NADA_XPT, ability.DevicePlatform);
			}
		}
	}
}
