using Selnevel.BRIDEMEX.MC.Commons;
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
		[Fact]
		public void DevicesAreListedUpdatedRemovedRestoredAndDeleted()
		{
			var id = PrinterPluginTests.AddPrinter("front desk", "127.0.0.21");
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

		/// <summary>A region's devices follow its addresses when it changes, and have none once it is deleted.</summary>
		[Fact]
		public void RegionsTakeTheDevicesOfTheirChangedAddressesAndLeaveThemWhenDeleted()
		{
			var inside = PrinterPluginTests.AddPrinter("in range", "127.0.1.10");
			var outside = PrinterPluginTests.AddPrinter("out of range", "127.0.2.10");
			using (var node = new NodeProvider())
			{
				var range = new AddressRange { From = NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.1.0")), To = NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.1.255")) };
				var region = node.AddRegion("Floor 1", new List<long>(), new List<AddressRange> { range }, new List<string>());
				region.IPv4AddressRanges = new List<AddressRange>();
				region.IPv4Addresses = new List<long> { NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.2.10")) };
				node.UpdateRegion(region);
				Assert.Equal(new[] { outside }, node.GetDevicesAssignedToRegion(region.RegionId).Select(d => d.DeviceId).Where(d => d == inside || d == outside));

				node.DeleteRegion(region.RegionId);
			}
			// Regions are reassigned through a provider (context) of their own.
			using (var node = new NodeProvider())
			{
				Assert.Equal(Guid.Empty, node.GetDevice(outside).RegionId);
			}
		}

		/// <summary>A static group holds only its members (the rule a notification's group condition asks).</summary>
		[Fact]
		public void StaticGroupsHoldOnlyTheirMembers()
		{
			var a = PrinterPluginTests.AddPrinter("group a", "127.0.3.1");
			var b = PrinterPluginTests.AddPrinter("group b", "127.0.3.2");
			using (var node = new NodeProvider())
			{
				var group = (StaticDeviceGroup)node.AddDeviceGroup(new StaticDeviceGroup { Name = "Sales", Comment = "2nd floor" });
				node.SetGroupMembers(group, new HashSet<Guid> { a });
				Assert.True(node.IsDeviceInGroups(a, group.GroupId));
				Assert.False(node.IsDeviceInGroups(b, group.GroupId));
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
