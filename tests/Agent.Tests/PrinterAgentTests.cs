using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Stubs.CpcaPrinter;
using Xunit;

// The SNMP port of Selnevel.PelneNex.Protocol.Snmp is one static setting, and each fixture starts its own snmpd.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agent.Tests
{
	/// <summary>
	/// What the Agent's routing reaches of the Manager (its DeviceAPI and TaskAPI): one printer at
	/// 127.0.0.1 with SNMPv1 credentials (public to read, private to write), the task and subtask
	/// instances the test sets, and the results the tasks post.
	/// </summary>
	public class ManagerStandIn : AgentController
	{
		public DeviceDTO Printer = new DeviceDTO
		{
			DeviceId = Guid.NewGuid(), DeviceType = "Printer", IPv4Address = IPAddress.Loopback, Manufacturer = "Stand-in", ProductName = "Printer",
			PhysicalAddress = PhysicalAddress.Parse("02-00-00-7F-00-01"), Timezone = TimeZoneInfo.Utc
		};
		public SubtaskInstanceDTO Instance;
		public readonly BlockingCollection<(string Hooker, SubtaskInstanceDTO.TaskStatus Status, string Result)> Posts = new BlockingCollection<(string, SubtaskInstanceDTO.TaskStatus, string)>();

		static string Community(DeviceAuthInfoDto.AccessPrivilege i_privilege) => i_privilege == DeviceAuthInfoDto.AccessPrivilege.ReadOnly ? "public" : "private";

		[Routable] public DeviceDTO GetDevice(Guid i_id) => i_id == Printer.DeviceId ? Printer : null;
		/// <summary>The Manager down: the device list is not fetched, as the Agent's client fails when no one answers.</summary>
		public bool Unreachable;
		[Routable] public ICollection<DeviceDTO> GetDevices() => Unreachable ? throw new System.Net.Http.HttpRequestException("the Manager can't be reached") : new[] { Printer };
		[Routable] public CommSettingsDTO GetCommSettings() => new CommSettingsDTO { Timeout = 2, Retries = 1 };
		[Routable] public bool IsInServicePeriods(DateTime i_local) => true;
		[Routable] public bool SetDevicePowerState(Guid i_id, DevStatus i_state) => true;
		[Routable] public string GetTaskConfig(string i_class, Guid i_id, string i_name, string[] i_args) => null;
		[Routable] public TaskInstanceDTO GetTaskInstance(Guid i_id) => new TaskInstanceDTO();
		[Routable] public SubtaskInstanceDTO GetSubtaskInstance(Guid i_id) => Instance;
		[Routable] public ICollection<SubtaskInstanceDTO> GetSubtaskInstances(Guid i_id) => new[] { Instance };

		[Routable]
		public DeviceAuthInfoDto GetDeviceCredential(Guid i_id, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege) => i_protocol != "snmpv1" ? null
			: new DeviceAuthInfoDto { DeviceId = i_id, Protocol = i_protocol, Privilege = i_privilege, AuthData = JsonConvert.SerializeObject(new SnmpV1CredentialDto { Community = Community(i_privilege) }) };

		[Routable]
		public string GetDefaultCredentials(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege) =>
			JsonConvert.SerializeObject(i_protocol == "snmpv1" ? new[] { new SnmpV1CredentialDto { Community = "public" } } : new SnmpV1CredentialDto[0]);

		[Routable]
		public void PostSubtaskResult(string i_hooker, Guid i_instanceId, Guid i_deviceId, string i_contents, SubtaskInstanceDTO.TaskStatus i_status, string i_result, bool i_isDirect) =>
			Posts.Add((i_hooker, i_status, i_result));

		[Routable]
		public void SendSubtaskResult(string i_hooker, Guid i_instanceId, Guid i_deviceId, string i_contents, SubtaskInstanceDTO.TaskStatus i_status, string i_result, bool i_isDirect) =>
			Posts.Add((i_hooker, i_status, i_result));

		public (string Hooker, SubtaskInstanceDTO.TaskStatus Status, string Result) Next(string i_hooker, int i_seconds = 60)
		{
			while (Posts.TryTake(out var post, i_seconds * 1000))
				if (post.Hooker == i_hooker)
					return post;
			throw new TimeoutException("no post to " + i_hooker);
		}
	}

	/// <summary>
	/// The stand-in printer (snmpd with stubs/snmpd/printer-snmpd.conf on a loopback port) and the
	/// Agent's task engine in this process, its routing pointed at the Manager stand-in.
	/// </summary>
	public sealed class PrinterAgentFixture : IDisposable
	{
		public readonly ManagerStandIn Manager = new ManagerStandIn();
		public readonly TaskController Tasks;
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "printer-" + Guid.NewGuid().ToString("N"));
		readonly string m_conf;
		readonly int m_port;
		Process m_snmpd;

		public PrinterAgentFixture()
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "stubs/snmpd/printer-snmpd.conf")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			Directory.CreateDirectory(m_dir);
			m_conf = Path.Combine(root, "stubs/snmpd/printer-snmpd.conf");
			File.Copy(m_conf, Path.Combine(m_dir, "printer.conf"));
			using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				m_port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			m_snmpd = StartPrinter();
			Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT = m_port;

			Routing.Instance.AddController("DeviceAPI", Manager);
			Routing.Instance.AddController("TaskAPI", Manager);
			RouterAPIFacade.Routing = Routing.Instance;
			Tasks = new TaskController(new TaskControllerConfig(Routing.Instance));
		}

		Process StartPrinter()
		{
			return AgentFixture.Start(m_dir, "snmpd", $"-f -Lo -C -c {m_dir}/printer.conf udp:127.0.0.1:{m_port}", "NET-SNMP version", ("SNMP_PERSISTENT_DIR", m_dir));
		}

		/// <summary>The stand-in printer going down and up again, as a restart does, with i_conf's lines added to its conf.</summary>
		public void RestartPrinter(params string[] i_conf)
		{
			m_snmpd.Kill();
			m_snmpd.WaitForExit(5000);
			File.WriteAllLines(Path.Combine(m_dir, "printer.conf"), File.ReadAllLines(m_conf).Concat(i_conf));
			m_snmpd = StartPrinter();
		}

		public void Dispose()
		{
			Tasks.StopController();
			if (!m_snmpd.HasExited)
				m_snmpd.Kill();
			m_snmpd.WaitForExit(5000);
			Directory.Delete(m_dir, true);
		}
	}

	public class PrinterAgentTests : IClassFixture<PrinterAgentFixture>
	{
		readonly PrinterAgentFixture m_agent;
		ManagerStandIn Manager => m_agent.Manager;

		public PrinterAgentTests(PrinterAgentFixture i_agent)
		{
			m_agent = i_agent;
			while (Manager.Posts.TryTake(out _)) { }
		}

		string NewInstance(object i_contents)
		{
			Manager.Instance = new SubtaskInstanceDTO { InstanceId = Guid.NewGuid(), DeviceId = Manager.Printer.DeviceId, Contents = i_contents as string ?? JsonConvert.SerializeObject(i_contents) };
			return Manager.Instance.InstanceId.ToString();
		}

		/// <summary>
		/// The counter reader of a maker's printer reads its service-mode counters over CPCA in as many replies as they take
		/// (700 counters of 8 bytes are more than one 0x1000-byte reply holds) and posts the counters they make, the others as extras.
		/// </summary>
		[Fact]
		public void CounterReaderReadsAMakersServiceModeCountersOverCpca()
		{
			using (var printer = new CpcaPrinter())
			{
				// Counters 101 to 800, all 0 but 101 and 102 (the life count and its bound), 800, and 201, 203, 229 and 232
				// (none of the counters made of them falls below 0; with 230 at 0, C26 falls back to 232 minus 229).
				var values = new Dictionary<int, uint> { [101] = 101000, [102] = 102000, [201] = 10000, [203] = 4000, [229] = 2000, [232] = 5000, [800] = 800000 };
				printer.SetList(101u, 1088, Enumerable.Range(101, 700).Select(i => CpcaPrinter.BigEndian((uint)i, 4).Concat(CpcaPrinter.BigEndian(values.TryGetValue(i, out var value) ? value : 0, 4)).ToArray()));
				int port = CpcaPacket.UdpPort;
				CpcaPacket.UdpPort = printer.UdpPort;
				Manager.Printer.Manufacturer = "Selnevel";
				try
				{
					m_agent.Tasks.Start("PrinterCounterReader", Guid.NewGuid().ToString());

					var counter = JsonConvert.DeserializeObject<DeviceCounterDto>(Manager.Next("Counter", 90).Result);
					Assert.Equal(101000L, counter.Counts["C00"]);
					Assert.Equal(3000L, counter.Counts["C26"]);
					var extra = JsonConvert.DeserializeObject<Dictionary<uint, uint>>(counter.ExtraJson);
					// All but the 25 the counters are made of, up to the last reply's.
					Assert.Equal(675, extra.Count);
					Assert.Equal(800000u, extra[800]);
				}
				finally
				{
					Manager.Printer.Manufacturer = "Stand-in";
					CpcaPacket.UdpPort = port;
				}
			}
		}

		/// <summary>An interval change that reaches the counter reader before its first round (5 to 15 s after its start) leaves that round to come.</summary>
		[Fact]
		public void CounterReaderIntervalChangedBeforeItsFirstRoundStillReads()
		{
			var taskId = Guid.NewGuid().ToString();
			m_agent.Tasks.Start("PrinterCounterReader", taskId);
			try
			{
				m_agent.Tasks.Update(taskId, "interval");
				Assert.Equal(SubtaskInstanceDTO.TaskStatus.COMPLETED, Manager.Next("Counter").Status);
			}
			finally
			{
				m_agent.Tasks.Cancel(taskId);
			}
		}

		/// <summary>A scheduled printer scan whose device list can't be fetched from the Manager ends and leaves the task list.</summary>
		[Fact]
		public void ScannerWhoseDeviceListFailsLeavesTheTaskList()
		{
			var taskId = Guid.NewGuid().ToString();
			Manager.Unreachable = true;
			try
			{
				m_agent.Tasks.Start("PrinterScanner", taskId);
				for (int i = 0; i < 40 && m_agent.Tasks.ListTasks().Any(t => t.Task.TaskId == taskId); i++)
					Thread.Sleep(250);
				Assert.DoesNotContain(m_agent.Tasks.ListTasks(), t => t.Task.TaskId == taskId);
			}
			finally
			{
				Manager.Unreachable = false;
			}
		}

		[Fact]
		public void PowerRestartResetsThePrinterOverSnmpAndSeesItComeBack()
		{
			m_agent.Tasks.Start("PrinterPower", NewInstance(new RestartContentsDto { Action = RestartContentsDto.RestartAction.Restart }));

			var reset = new Selnevel.PelneNex.Protocol.Snmp.Smop.SmopRequest();
			reset.Gets.Add(new Selnevel.PelneNex.Protocol.Snmp.Smop.RequestOid("reset", "1.3.6.1.2.1.43.5.1.1.3.1"));
			var read = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.SnmpParams.CreateSnmpParameters("", JsonConvert.SerializeObject(new SnmpV1CredentialDto { Community = "public" }), 1, 0).Single();
			for (int i = 0; i < 60 && reset.GetResponse(IPAddress.Loopback, read).GetOid("reset").GetValueAsString() != "4"; i++)
				Thread.Sleep(500);
			Thread.Sleep(6000);
			m_agent.RestartPrinter();

			var post = Manager.Next("PrinterPower", 120);
			while (post.Status == SubtaskInstanceDTO.TaskStatus.RUNNING)
				post = Manager.Next("PrinterPower", 120);
			Assert.Equal(SubtaskInstanceDTO.TaskStatus.COMPLETED, post.Status);
		}

		/// <summary>
		/// The restart confirmation of the jobs that restart a printer (DeviceRebootConfirmer) on a printer up more than about
		/// 248 days, its sysUpTime past the signed int range of hundredths: that reading is the baseline, and the uptime falling
		/// back as the printer restarts is seen within the first polls (before a stuck uptime would count as a restart).
		/// </summary>
		[Fact]
		public void RebootConfirmerSeesAPrinterUpMoreThan248DaysRestart()
		{
			var read = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.SnmpParams.CreateSnmpParameters("", JsonConvert.SerializeObject(new SnmpV1CredentialDto { Community = "public" }), 1, 0).Single();
			m_agent.RestartPrinter("override .1.3.6.1.2.1.1.3.0 timeticks 2500000000");
			using (var confirmer = new Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.DeviceRebootConfirmer(IPAddress.Loopback, read))
			{
				m_agent.RestartPrinter();
				Assert.True(confirmer.Confirm(500, 4000));
			}
		}

		[Fact]
		public void AttributeUpdateWritesDeviceNameAndLocationOverSnmp()
		{
			Manager.Printer.DeviceName = "front-desk";
			Manager.Printer.Location = "Room 101";
			m_agent.Tasks.StartDirect("DeviceAttributeUpdate", NewInstance(null));

			var post = Manager.Next("PrinterAttributeUpdate");
			Assert.Equal(SubtaskInstanceDTO.TaskStatus.COMPLETED, post.Status);
			var results = JsonConvert.DeserializeObject<List<PrinterAttributeUpdateResult>>(JsonConvert.DeserializeObject<SubtaskResultDTO>(post.Result).Detail);
			Assert.Equal(new[] { "NoError", "NoError" }, results.Select(r => r.SnmpStatus));
			var read = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.SnmpParams.CreateSnmpParameters("", JsonConvert.SerializeObject(new SnmpV1CredentialDto { Community = "public" }), 1, 0).Single();
			Assert.Equal("front-desk", Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetDeviceName(IPAddress.Loopback, read));
			Assert.Equal("Room 101", Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetLocation(IPAddress.Loopback, read));
		}
	}
}
