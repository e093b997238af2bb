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
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.AbilityAcquire;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.SecurityPolicyChangePassword;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Stubs.AbmDevice;
using Stubs.CpcaPrinter;
using Xunit;

namespace Agent.Tests
{
	/// <summary>
	/// Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent's DCM subtasks run as the task engine runs them (SubtaskFactory by name, the owning task as
	/// TaskBase, the router answering the Manager's device API) against snmpd and the SDS stand-in.
	/// </summary>
	public sealed class DcmAgentTests : IDisposable
	{
		/// <summary>The Manager's side of the router: one device at 127.0.0.1 with an SNMP v1 credential.</summary>
		public class DeviceApiOfTheManager : AgentController
		{
			public readonly DeviceDTO Device = new DeviceDTO { DeviceId = Guid.NewGuid(), IPv4Address = IPAddress.Loopback };

			[Routable]
			public DeviceDTO GetDevice(Guid i_deviceId) => i_deviceId == Device.DeviceId ? Device : null;

			[Routable]
			public DeviceAuthInfoDto GetDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
			{
				return i_protocol != "snmpv1" ? null : new DeviceAuthInfoDto { DeviceId = i_deviceId, Protocol = i_protocol, Privilege = i_privilege,
					AuthData = JsonConvert.SerializeObject(new SnmpV1CredentialDto { Community = "public" }) };
			}

			[Routable]
			public string GetDefaultCredentials(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege) => "[]";
		}

		readonly string m_dir = Path.Combine(Path.GetTempPath(), "dcmagent-" + Guid.NewGuid().ToString("N"));
		readonly Process m_snmpd;
		readonly DeviceApiOfTheManager m_manager = new DeviceApiOfTheManager();
		readonly int m_cpcaPort = CpcaPacket.UdpPort;

		public DcmAgentTests()
		{
			Directory.CreateDirectory(m_dir);
			int port;
			using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			var root = Path.GetFullPath(Path.Combine(AgentFixture.OutputDir(), "../../../../.."));
			File.Copy(Path.Combine(root, "stubs/snmpd/printer-snmpd.conf"), Path.Combine(m_dir, "snmpd.conf"));
			m_snmpd = AgentFixture.Start(m_dir, "snmpd", $"-f -Lo -C -c {m_dir}/snmpd.conf udp:127.0.0.1:{port}", "NET-SNMP version", ("SNMP_PERSISTENT_DIR", m_dir));
			Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT = port;

			Routing.Instance.AddController("DeviceAPI", m_manager);
			RouterAPIFacade.Routing = Routing.Instance;
		}

		public void Dispose()
		{
			CpcaPacket.UdpPort = m_cpcaPort;
			m_snmpd.Kill();
			m_snmpd.WaitForExit();
			Directory.Delete(m_dir, true);
		}

		SubtaskResult Run(TaskBase i_task, Type i_subtask, object i_contents)
		{
			var subtask = new Subtask(Guid.NewGuid().ToString(), m_manager.Device.DeviceId.ToString(), i_subtask.FullName,
				m_manager.Device.DeviceId.ToString(), i_contents, SubtaskResult.StatusCode.None);
			var runner = SubtaskFactory.Create(subtask.Name);
			runner.TaskBase = i_task;
			return runner.Go(subtask);
		}

		// A DCM device (its SDS lists DCM) for which the Manager holds no WLS credential: the ability
		// check stops unauthorized before any DCM call.
		[Fact]
		public void AbilityCheckOfADcmDeviceWithoutAWlsCredentialIsUnauthorized()
		{
			using (var printer = new CpcaPrinter())
			using (new SdsDeviceService(new Dictionary<string, string> { { "DCM", "http://127.0.0.1:80/active/DCM" } }, 80))
			{
				CpcaPacket.UdpPort = printer.UdpPort;
				var task = new DcmAbilityAcquireTask { CommSettings = new CommSettingsDTO { Timeout = 2000, Retries = 1 } };
				var result = Run(task, typeof(DcmAbilityAcquireSubTask), null);

				Assert.Equal(SubtaskResult.StatusCode.Failed, result.Status);
				var error = Assert.Single(((SubtaskResultDTO)result.Result).Errors);
				Assert.Equal(SubtaskErrorStr.WlsAuthErrorStr, error.Description);
			}
		}

		// The device's service directory (SDS, port 80) lists no SecurityPolicy service: the change
		// stops before any sign-in, reported as not supported.
		[Fact]
		public void SecurityPolicyPasswordChangeOfADeviceWithoutTheServiceIsNotSupported()
		{
			using (new SdsDeviceService(new Dictionary<string, string> { { "DCM", "http://127.0.0.1:80/active/DCM" } }, 80))
			{
				var task = new SecurityPolicyChangePasswordTask { CommSettings = new CommSettingsDTO { Timeout = 2000, Retries = 1 } };
				var result = Run(task, typeof(SecurityPolicyChangePasswordSubTask),
					new SecurityPolicyChangePasswordDto { Platform = DevicePlatform.NCA, _CurrentPassword = "old", _NewPassword = "new", IsSupport = true });

				Assert.Equal(SubtaskResult.StatusCode.Failed, result.Status);
				var error = Assert.Single(((SubtaskResultDTO)result.Result).Errors);
				Assert.Equal(SubtaskErrorStr.DeviceNotSupportErrorStr, error.Description);
			}
		}
	}

	public class DcmMasterTests
	{
		/// <summary>The DSC monitor's master: the device's encrypted export, read with its password.</summary>
		[Fact]
		public void DscMonitorMasterIsReadFromAnEncryptedExport()
		{
			byte[] data = DcmTestData.EncryptedDcm("s3cret", "device_settings", "<device_settings><name type=\"string\" size=\"8\">lobby</name></device_settings>");

			var master = Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DscMonitor.DscMaster.Create(Guid.NewGuid(), "s3cret", 0, data);
			Assert.Contains(master.XmlElements, e => e.Path == "device_settings.name" && e.Value == "lobby");
			Assert.Null(Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DscMonitor.DscMaster.Create(Guid.NewGuid(), "wrong", 0, data));
		}
	}
}
