using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Commons.Packages;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.PkgUpdater;
using Selnevel.BRIDEMEX.MC.ManagerCore.Init;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using Privilege = Selnevel.BRIDEMEX.MC.DTO.MA.DeviceAuthInfoDto.AccessPrivilege;

namespace Manager.Tests
{
	/// <summary>The test's own package updater, found as the program finds the plugins' updaters.</summary>
	public class TestPkgUpdater : IPkgUpdater
	{
		public static readonly List<string> Steps = new List<string>();
		public string PkgName => "TestPkg";
		public UpdateDef[] Updates => new[] { new UpdateDef("1.0", "1.1", () => Steps.Add("1.1")), new UpdateDef("1.1", "1.2", () => Steps.Add("1.2")) };
		public Action Init => () => Steps.Add("init");
	}

	public class ManagerCoreTests
	{
		private static string Community(Privilege privilege)
		{
			using (var node = new NodeProvider())
			{
				var credential = node.GetDeviceDefaultCredentials().Single(c => c.Protocol == "snmpv1" && c.Privilege == privilege);
				return JsonConvert.DeserializeObject<SnmpV1CredentialDto[]>(credential.AuthData).Single().Community;
			}
		}

		[Fact]
		public void InitializerSeedsSnmpV1DefaultsOnceAndKeepsEditedOnes()
		{
			new Initializer().Initialize();
			Assert.Equal("public", Community(Privilege.ReadOnly));
			Assert.Equal("selnevel_admin", Community(Privilege.ReadWrite));
			using (var node = new NodeProvider())
			{
				var readOnly = node.GetDeviceDefaultCredentials().Single(c => c.Protocol == "snmpv1" && c.Privilege == Privilege.ReadOnly);
				readOnly.AuthData = JsonConvert.SerializeObject(new[] { new SnmpV1CredentialDto { Community = "edited" } });
				node.SetDeviceDefaultCredential(readOnly);
			}
			new Initializer().Initialize();
			Assert.Equal("edited", Community(Privilege.ReadOnly));
		}

		[Fact]
		public void PackageUpdaterInitsANewPackageThenUpdatesFromTheStoredVersion()
		{
			// TestPkg (resource/plugins/testpkg.json, version 1.2) is copied to the output with the tests.
			new ManagerPkgUpdater().Update();
			using (var config = new LocalConfigProvider())
			{
				Assert.Equal("1.2", config.GetConfig("base", "plugin-version:TestPkg"));
				config.SetConfig("base", "plugin-version:TestPkg", "1.0");
			}
			new ManagerPkgUpdater().Update();
			Assert.Equal(new[] { "init", "1.1", "1.2" }, TestPkgUpdater.Steps);
			using (var config = new LocalConfigProvider())
			{
				Assert.Equal("1.2", config.GetConfig("base", "plugin-version:TestPkg"));
			}
		}

		/// <summary>A device is placed only on a map of its region, and leaves the map when it leaves the region.</summary>
		[Fact]
		public void DevicesSitOnlyOnMapsOfTheirRegionAndLeaveThemWithIt()
		{
			var inside = PrinterPluginTests.AddPrinter("map-in", "127.0.8.1");
			var outside = PrinterPluginTests.AddPrinter("map-out", "127.0.7.1");
			var region = Seed.RegionAndUser("Map floor", "127.0.8", "map-viewer");
			var mapId = Guid.NewGuid();
			// A 1x1 PNG, uploaded to the map's storage path.
			new StorageManager().Save("maps/" + mapId, "floor.png", new MemoryStream(Convert.FromBase64String(
				"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==")));

			using (var maps = new ManagerProvider())
			{
				maps.AddMap(mapId, "Floor plan", region.RegionId);
				maps.AssignMapToDevice(inside, mapId, 5, 6);
				Assert.Null(maps.AssignMapToDevice(outside, mapId, 1, 1));
				Assert.Equal(new[] { inside }, maps.GetDevices(mapId).Select(d => d.Device.DeviceId));
			}

			// The region moves to other addresses: the device leaves it, and so its map.
			using (var node = new NodeProvider())
			{
				region.IPv4AddressRanges = new List<AddressRange>();
				region.IPv4Addresses = new List<long> { NetUtils.IPv4AddressToLong(IPAddress.Parse("127.0.8.200")) };
				node.UpdateRegion(region);
			}
			using (var maps = new ManagerProvider())
			{
				Assert.False(maps.DoesDeviceHaveMap(inside));
				Assert.Empty(maps.GetDevices(mapId));
			}
		}
	}
}
