using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Manager.Tests
{
	public class NodeTests
	{
		/// <summary>
		/// Devices come in through the plugins' device accessors (the Printer plugin); here a row of
		/// SYS_Devices is written as the accessor would leave it.
		/// </summary>
		internal static Guid SeedDevice(string name, string ipv4)
		{
			var id = Guid.NewGuid();
			using (var conn = SqlHelper.Instance.OpenConnection())
			using (var cmd = conn.CreateCommand())
			{
				conn.Open();
				cmd.CommandText = "INSERT INTO [SYS_Devices] ([RegionId],[AgentId],[CreationDate],[DeviceName],[DeviceType],[DeviceId],[Latitude],[Longitude],[IPv4Address],[SubnetMask],[GatewayAddress],[Manufacturer],[PhysicalAddress],[ProductName],[State],[Timezone],[Severity],[ReceivedDate],[Status],[Training]) "
					+ "VALUES (@empty,@empty,@now,@name,'Printer',@id,101.0,0.0,@ip,0,0,'Selnevel','0000853A0B0C','PR-1',0,'UTC',0,@now,3,0)";
				foreach (var p in new Dictionary<string, object> { { "@empty", Guid.Empty }, { "@now", DateTime.UtcNow }, { "@name", name }, { "@id", id }, { "@ip", NetUtils.IPv4AddressToLong(IPAddress.Parse(ipv4)) } })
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

		/// <summary>An active agent that the device is assigned to (tasks go only to devices with one).</summary>
		internal static void SeedActiveAgent(Guid deviceId)
		{
			var agent = new Agent { AgentId = Guid.NewGuid(), Name = "agent-" + deviceId, State = Selnevel.BRIDEMEX.MC.DTO.MA.AgentDTO.AgentState.ACTIVE, IPAddress = IPAddress.Loopback,
				HttpPort = 1, HttpsPort = 1, Timezone = TimeZoneInfo.Utc, CreationDate = DateTime.UtcNow };
			using (var node = new NodeProvider())
			{
				agent = node.AddAgent(agent);
				agent.State = Selnevel.BRIDEMEX.MC.DTO.MA.AgentDTO.AgentState.ACTIVE;
				node.UpdateAgent(agent);
			}
			using (var conn = SqlHelper.Instance.OpenConnection())
			using (var cmd = conn.CreateCommand())
			{
				conn.Open();
				cmd.CommandText = "UPDATE [SYS_Devices] SET [AgentId] = @agent WHERE [DeviceId] = @id";
				foreach (var p in new Dictionary<string, object> { { "@agent", agent.AgentId }, { "@id", deviceId } })
				{
					var param = cmd.CreateParameter();
					param.ParameterName = p.Key;
					param.Value = p.Value;
					cmd.Parameters.Add(param);
				}
				cmd.ExecuteNonQuery();
			}
		}

		[Fact]
		public void DevicesAreListedUpdatedRemovedRestoredAndDeleted()
		{
			var id = SeedDevice("front desk", "127.0.0.21");
			using (var node = new NodeProvider())
			{
				var device = node.GetDevice(id);
				Assert.Equal(IPAddress.Parse("127.0.0.21"), device.IPv4Address);
				Assert.Contains(node.GetDevices(), d => d.DeviceId == id);

				device.DeviceName = "back office";
				node.UpdateDevice(device);
				Assert.Equal("back office", node.GetDevice(id).DeviceName);

				// A managed device is not deleted; it must be removed first.
				Assert.Empty(node.DeleteDevices(new[] { id }));
				node.RemoveDevice(id);
				Assert.DoesNotContain(node.GetDevices(), d => d.DeviceId == id);
				Assert.Contains(node.GetRemovedDevices(), d => d.DeviceId == id);
				node.RestoreDevices(new[] { id });
				Assert.Contains(node.GetDevices(), d => d.DeviceId == id);

				node.RemoveDevices(new[] { id });
				Assert.Equal(new[] { id }, node.DeleteDevices(new[] { id }));
				Assert.Null(node.GetDevice(id));
			}
		}

		[Fact]
		public void RegionsTakeTheDevicesInTheirAddressRanges()
		{
			var inside = SeedDevice("in range", "127.0.1.10");
			var outside = SeedDevice("out of range", "127.0.2.10");
			using (var node = new NodeProvider())
			{
				var range = new AddressRange { From = NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.1.0")), To = NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.1.255")) };
				var region = node.AddRegion("Floor 1", new List<long>(), new List<AddressRange> { range }, new List<string>());
				Assert.Equal("Floor 1", node.GetRegions().Single(r => r.RegionId == region.RegionId).Name);

				var members = node.GetDevicesAssignedToRegion(region.RegionId).Select(d => d.DeviceId).ToList();
				Assert.Contains(inside, members);
				Assert.DoesNotContain(outside, members);
				Assert.Equal(region.RegionId, node.GetDevice(inside).RegionId);

				region.IPv4AddressRanges = new List<AddressRange>();
				region.IPv4Addresses = new List<long> { NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.2.10")) };
				node.UpdateRegion(region);
				Assert.Equal(new[] { outside }, node.GetDevicesAssignedToRegion(region.RegionId).Select(d => d.DeviceId).Where(d => d == inside || d == outside));

				node.DeleteRegion(region.RegionId);
				Assert.Null(node.GetRegion(region.RegionId));
			}
			// Regions are reassigned through a provider (context) of their own.
			using (var node = new NodeProvider())
			{
				Assert.Equal(Guid.Empty, node.GetDevice(outside).RegionId);
			}
		}

		[Fact]
		public void StaticGroupsHoldTheirMembers()
		{
			var a = SeedDevice("group a", "127.0.3.1");
			var b = SeedDevice("group b", "127.0.3.2");
			using (var node = new NodeProvider())
			{
				var group = (StaticDeviceGroup)node.AddDeviceGroup(new StaticDeviceGroup { Name = "Sales", Comment = "2nd floor" });
				node.SetGroupMembers(group, new HashSet<Guid> { a });
				Assert.Equal(new[] { a }, node.GetGroupMembers(group.GroupId).Select(d => d.DeviceId));
				Assert.True(node.IsDeviceInGroups(a, group.GroupId));
				Assert.False(node.IsDeviceInGroups(b, group.GroupId));

				group.Name = "Sales East";
				node.UpdateDeviceGroup(group);
				Assert.Equal("Sales East", node.GetDeviceGroups().Single(g => g.GroupId == group.GroupId).Name);

				node.DeleteDeviceGroup(group.GroupId);
				Assert.Null(node.GetDeviceGroup(group.GroupId));
			}
		}

		[Fact]
		public void AuditEntriesAreStoredWithTheirTargets()
		{
			var userId = Guid.NewGuid();
			using (var node = new NodeProvider())
			{
				var added = node.AddAudit("127.0.0.1", userId, "auditor", "Device", "Delete", "deleted two devices", new List<string> { "front desk", "back office" });
				var stored = node.GetAudits("Device").Single(x => x.Id == added.Id);
				Assert.Equal("auditor", stored.UserName);
				Assert.Equal(2, stored.Count);
				Assert.Equal("127.0.0.1", stored.Client);
				Assert.Contains("back office", stored.Targets);
				Assert.Single(node.GetAudits(userId));
			}
		}
	}
}
