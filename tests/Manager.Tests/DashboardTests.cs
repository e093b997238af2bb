using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Manager.Tests
{
	/// <summary>Agents, regions and users as the tests need them.</summary>
	internal static class Seed
	{
		/// <summary>An active agent whose address scope holds the addresses: the devices there are assigned to it.</summary>
		public static Agent ActiveAgent(string name, params string[] ipv4s)
		{
			var agent = new Agent { AgentId = Guid.NewGuid(), Name = name, State = AgentDTO.AgentState.ACTIVE, IPAddress = IPAddress.Loopback, HttpPort = 1, HttpsPort = 1,
				Timezone = TimeZoneInfo.Utc, CreationDate = DateTime.UtcNow, IPv4Addresses = ipv4s.Select(a => NetUtils.IPv4AddressToLong(IPAddress.Parse(a))).ToList() };
			using (var node = new NodeProvider())
			{
				agent = node.AddAgent(agent);
				agent.State = AgentDTO.AgentState.ACTIVE;
				node.UpdateAgent(agent);
			}
			return agent;
		}

		/// <summary>A region over a.b.c.0-255 and a user who sees only that region.</summary>
		public static Region RegionAndUser(string name, string subnet, string user)
		{
			using (var node = new NodeProvider())
			using (var account = new AccountProvider())
			{
				var range = new AddressRange { From = NetUtils.IPv4AddressToLong(IPAddress.Parse(subnet + ".0")), To = NetUtils.IPv4AddressToLong(IPAddress.Parse(subnet + ".255")) };
				var region = node.AddRegion(name, new List<long>(), new List<AddressRange> { range }, new List<string>());
				var id = account.AddUser(new NewUser { UserName = user, Password = "Dash-View1", Roles = new[] { "User" } }).UserId;
				node.SetUserRegions(id, new List<Guid> { region.RegionId });
				return region;
			}
		}

		private static readonly NamedInstanceFactory<DashboardDataSource> s_sources = new NamedInstanceFactory<DashboardDataSource>("DashboardDataSource");

		/// <summary>A panel's data as the web app's dashboard/data route gets it.</summary>
		public static string PanelData(string prefix, string user, string settings = null)
		{
			return s_sources.Create(prefix, "en", user).GetData(new DataSourceRequest { DataClassNamePrefix = prefix, Settings = settings });
		}
	}

	public class DashboardTests
	{
		[Fact]
		public void PanelsAreAddedMovedAndDeletedInOrder()
		{
			var owner = Guid.NewGuid();
			using (var dash = new DashboardProvider())
			{
				var ids = new[] { "a", "b", "c" }.Select(n => dash.AddUserPanel(new UserPanel { UserId = owner, PanelName = n, Title = n, Settings = "{}", DataClassNamePrefix = "DeviceInfoPanel" }).PanelId).ToList();
				Assert.True(dash.MoveUserPanel(ids[2], DashboardProvider.MoveDistance.ToTop));
				Assert.True(dash.MoveUserPanel(ids[0], DashboardProvider.MoveDistance.Delete));
				Assert.False(dash.MoveUserPanel(ids[0], DashboardProvider.MoveDistance.Up));
				Assert.Equal(new[] { "c:1", "b:2" }, dash.GetUserPanels(owner).Select(p => p.PanelName + ":" + p.DisplayOrder));
			}
		}

		[Fact]
		public void DataSourcesCountOnlyTheDevicesOfTheUsersRegions()
		{
			// Each printer's status as its status monitor reports it: up with no alert, up with an error (2) or a critical (3) alert, asleep.
			foreach (var (ip, maker, status, severity) in new[] { ("127.0.9.1", "Selnevel", DevStatus.Up, -1), ("127.0.9.2", "Selnevel", DevStatus.Up, 2),
				("127.0.9.3", "Other", DevStatus.Up, 3), ("127.0.9.4", "Other", DevStatus.Sleep, -1), ("127.0.10.1", "Selnevel", DevStatus.Up, 2) })
			{
				var report = new PrinterStatusDto { Status = status };
				if (severity >= 0)
					report.Alerts.Add(new AlertDto { PrtAlertCode = 8, PrtAlertSeverityLevel = severity, PrtAlertTrainingLevel = 3, PrtAlertGroup = 13 });
				TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO { DeviceId = PrinterPluginTests.AddPrinter("dash-" + ip, ip, maker), Hooker = "Status",
					Result = JsonConvert.SerializeObject(new DeviceStatusDTO { Mixer = PrinterStatusDto.MixerName, ReceivedDate = DateTime.UtcNow, StatusJson = JsonConvert.SerializeObject(report) }) });
			}
			Seed.RegionAndUser("Dashboard floor", "127.0.9", "dash-viewer");

			var levels = JsonConvert.DeserializeObject<Dictionary<DeviceStatusDTO.ErrorLevel, int>>(Seed.PanelData("DeviceStatusCountPanel", "dash-viewer"));
			Assert.Equal(new[] { 2, 1, 1 }, new[] { DeviceStatusDTO.ErrorLevel.None, DeviceStatusDTO.ErrorLevel.Error, DeviceStatusDTO.ErrorLevel.Critical }.Select(l => levels[l]));
			Assert.Equal(new Dictionary<string, int> { { "Up", 3 }, { "Sleep", 1 } },
				JsonConvert.DeserializeObject<Dictionary<string, int>>(Seed.PanelData("DevicePowerStatusPanel", "dash-viewer")));

			var tree = JArray.Parse(Seed.PanelData("DeviceInfoPanel", "dash-viewer"));
			Assert.Equal("Printer:4", tree[0]["name"] + ":" + tree[0]["value"]);
			Assert.Equal(new[] { "Other:2", "Selnevel:2" }, tree[0]["children"].Select(m => m["name"] + ":" + m["value"]).OrderBy(m => m));

			var byRegion = JArray.Parse(Seed.PanelData("DeviceCountByRegionPanel", "dash-viewer")).Single();
			Assert.Equal("Dashboard floor:4", byRegion["name"] + ":" + byRegion["count"]);

			// A user given no region sees no counts at all.
			using (var account = new AccountProvider())
			{
				account.AddUser(new NewUser { UserName = "dash-nobody", Password = "Dash-View1", Roles = new[] { "User" } });
			}
			Assert.Equal("", Seed.PanelData("DeviceStatusCountPanel", "dash-nobody"));
			Assert.Equal("[]", Seed.PanelData("DeviceInfoPanel", "dash-nobody"));
		}
	}
}
