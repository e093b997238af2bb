using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Manager.Tests
{
	/// <summary>Devices, regions and users as the dashboard and map tests need them.</summary>
	internal static class Seed
	{
		/// <summary>A row of SYS_Devices as a plugin's device accessor leaves it.</summary>
		public static Guid Device(Guid region, string ipv4, string maker, string product, DevStatus status, DeviceStatusDTO.SeverityLevel severity)
		{
			var id = Guid.NewGuid();
			using (var conn = SqlHelper.Instance.OpenConnection())
			using (var cmd = conn.CreateCommand())
			{
				conn.Open();
				cmd.CommandText = "INSERT INTO [SYS_Devices] ([RegionId],[AgentId],[CreationDate],[DeviceType],[DeviceId],[Latitude],[Longitude],[IPv4Address],[SubnetMask],[GatewayAddress],[Manufacturer],[ProductName],[State],[Timezone],[Severity],[ReceivedDate],[Status],[Training]) "
					+ "VALUES (@region,@agent,@now,'Printer',@id,0,0,@ip,0,0,@maker,@product,0,'UTC',@severity,@now,@status,0)";
				foreach (var p in new Dictionary<string, object> { { "@region", region }, { "@agent", Guid.Empty }, { "@now", DateTime.UtcNow }, { "@id", id }, { "@maker", maker }, { "@product", product },
					{ "@ip", NetUtils.IPv4AddressToLong(IPAddress.Parse(ipv4)) }, { "@severity", (int)severity }, { "@status", (int)status } })
				{
					var param = cmd.CreateParameter();
					param.ParameterName = p.Key;
					param.Value = p.Value;
					cmd.Parameters.Add(param);
				}
				cmd.ExecuteNonQuery();
			}
			return id;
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
			var region = Seed.RegionAndUser("Dashboard floor", "127.0.9", "dash-viewer");
			Seed.Device(region.RegionId, "127.0.9.1", "Selnevel", "PR-1", DevStatus.Up, DeviceStatusDTO.SeverityLevel.None);
			Seed.Device(region.RegionId, "127.0.9.2", "Selnevel", "PR-1", DevStatus.Sleep, DeviceStatusDTO.SeverityLevel.Error);
			Seed.Device(region.RegionId, "127.0.9.3", "Other", "X-9", DevStatus.Unknown, DeviceStatusDTO.SeverityLevel.Critical);
			Seed.Device(Guid.Empty, "127.0.10.1", "Selnevel", "PR-1", DevStatus.Up, DeviceStatusDTO.SeverityLevel.None);

			var levels = JsonConvert.DeserializeObject<Dictionary<DeviceStatusDTO.ErrorLevel, int>>(Seed.PanelData("DeviceStatusCountPanel", "dash-viewer"));
			Assert.Equal(new[] { 1, 1, 1 }, new[] { DeviceStatusDTO.ErrorLevel.None, DeviceStatusDTO.ErrorLevel.Error, DeviceStatusDTO.ErrorLevel.Critical }.Select(l => levels[l]));
			Assert.Equal(new Dictionary<string, int> { { "Up", 1 }, { "Sleep", 1 } },
				JsonConvert.DeserializeObject<Dictionary<string, int>>(Seed.PanelData("DevicePowerStatusPanel", "dash-viewer")));

			var tree = JArray.Parse(Seed.PanelData("DeviceInfoPanel", "dash-viewer"));
			Assert.Equal("Printer:3", tree[0]["name"] + ":" + tree[0]["value"]);
			Assert.Equal(new[] { "Selnevel:2", "Other:1" }, tree[0]["children"].Select(m => m["name"] + ":" + m["value"]));

			var byRegion = JArray.Parse(Seed.PanelData("DeviceCountByRegionPanel", "dash-viewer")).Single();
			Assert.Equal("Dashboard floor:3", byRegion["name"] + ":" + byRegion["count"]);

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
