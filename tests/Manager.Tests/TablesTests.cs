using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Agent;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.Certificates;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models.ReportTask.FirmwareUpdate;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.GetCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyMonitor;
using Selnevel.BRIDEMEX.MC.TaskControl;
using AddrBookType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrBookType;
using DamApplication = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using Xunit;

namespace Manager.Tests
{
	public class TablesTests
	{
		/// <summary>
		/// The audit log table as api/v1/tables/AuditLogReport serves it: the filter key comes from the
		/// table's own column settings; the rows come filtered and sorted.
		/// </summary>
		[Fact]
		public void AuditLogTableIsFilteredAndSorted()
		{
			var user = "tables-" + Guid.NewGuid().ToString("N");
			using (var node = new NodeProvider())
			{
				node.AddAudit("127.0.0.1", Guid.NewGuid(), user, "Device", "Delete", "first", new List<string>());
				node.AddAudit("127.0.0.1", Guid.NewGuid(), user, "Device", "Delete", "second", new List<string>());
				node.AddAudit("127.0.0.1", Guid.NewGuid(), "someone else", "Device", "Delete", "other", new List<string>());
			}
			var controller = new TablesController { Request = new HttpRequestMessage(), User = new GenericPrincipal(new GenericIdentity("admin"), new[] { "Admin" }) };
			var all = Guid.Empty.ToString();
			var columns = controller.GetTableSettings("AuditLogReport", TablesController.Preference.Default, all).ColumnSettings;
			var userKey = columns.Single(c => c.Key == "userName").QuerySettings.Key;
			var query = new Query(new[] { new Filter { Name = userKey, Operation = Filter.Op.Equal, Values = new[] { user } } },
				new Sort(columns.Single(c => c.Id == "at").QuerySettings.Key, false));

			var rows = controller.GetTableQueryResult("AuditLogReport", query, all).Data.Cast<Audit>().ToList();
			Assert.Equal(new[] { "second", "first" }, rows.Select(a => a.Description));
		}

		static TablesController Controller(string user)
		{
			return new TablesController { Request = new HttpRequestMessage(), User = new GenericPrincipal(new GenericIdentity(user), new[] { "Admin" }) };
		}

		/// <summary>
		/// api/v1/tables/CounterByDeviceAndFrequency/Printer/Daily/C00/{all}: the user's printers (in his region) with the day's pages,
		/// one of them with no MAC address.
		/// </summary>
		[Fact]
		public void CounterByDeviceTableListsThePrintersDailyCounterInTheUsersRegion()
		{
			var user = "counters-" + Guid.NewGuid().ToString("N");
			var id = PrinterPluginTests.AddPrinter("SNT046", "127.0.46.10");
			var noMac = PrinterPluginTests.NewPrinter("SNT046-2", "127.0.46.11");
			noMac.PhysicalAddress = null;
			NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new[] { noMac }));
			Guid noMacId;
			using (var node = new NodeProvider())
				noMacId = node.GetDevices().Single(d => d.SerialNumber == noMac.SerialNumber).DeviceId;
			Seed.RegionAndUser("counter floor", "127.0.46", user);
			var today = DateTime.Now.Date;
			foreach (var (device, at, total) in new[] { (id, today.AddMinutes(1), 500L), (id, today.AddMinutes(2), 560L),
				(noMacId, today.AddMinutes(1), 100L), (noMacId, today.AddMinutes(2), 110L) })
				TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO { DeviceId = device, Hooker = "Counter", Result = JsonConvert.SerializeObject(
					new DeviceCounterDto { Reducer = "Printer", AtUtc = at.ToUniversalTime(), AtLocal = at, Counts = new Dictionary<string, long> { { "C00", total } } }) });

			var rows = Controller(user).GetTableQueryResult("CounterByDeviceAndFrequency", new Query(), "Printer/Daily/C00/" + Guid.Empty).Data.Cast<CounterByDeviceAndFrequency>().ToList();
			Assert.Equal(2, rows.Count);
			Assert.Equal(60L, rows.Single(r => r.MacAddress != null).Counters.First());
			Assert.Equal(10L, rows.Single(r => r.MacAddress == null).Counters.First());
		}

		/// <summary>
		/// api/v1/tables/MeterCapture/download/CSV/Printer/[]/false/false: with no counter list the meter table's extra columns are the
		/// config's (app_data/mc.json) counters, exported with the printer's reading of each.
		/// </summary>
		[Fact]
		public void MeterCaptureTableWithNoCounterListExportsTheConfigsExtraCounter()
		{
			var id = PrinterPluginTests.AddPrinter("SNT051", "127.0.51.10");
			var at = DateTime.Now;
			TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO { DeviceId = id, Hooker = "Counter", Result = JsonConvert.SerializeObject(new DeviceCounterDto {
				Reducer = "Printer", AtUtc = at.ToUniversalTime(), AtLocal = at, Counts = new Dictionary<string, long> { { "C00", 500 } }, ExtraJson = "{\"127\":42}" }) });
			var config = Path.Combine(Directory.GetCurrentDirectory(), "app_data", "mc.json");
			var kept = File.Exists(config) ? File.ReadAllText(config) : null;
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			File.WriteAllText(config, "{\"counters\":[\"127\"]}");
			try
			{
				var csv = Controller("admin").DownloadTableQueryResult("MeterCapture", ExportAs.CSV, new Query(), "Printer/[]/false/false").Content.ReadAsStringAsync().Result;
				var lines = csv.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				Assert.EndsWith(",127", lines[0]);
				Assert.EndsWith(",42", lines.Single(l => l.Contains("SNT051")));
			}
			finally
			{
				if (kept == null)
					File.Delete(config);
				else
					File.WriteAllText(config, kept);
			}
		}

		/// <summary>
		/// api/v1/tables/SecurityPolicyDeviceLogs/{deviceId}: the device's stored security-policy log with its audit's status.
		/// </summary>
		[Fact]
		public void SecurityPolicyDeviceLogsTableListsTheStoredAuditLog()
		{
			var device = PrinterPluginTests.AddPrinter("sp-table", "127.0.0.47");
			var audit = new SecurityPolicyAuditResultDto { Status = SecurityPolicyAuditLogStatus.DifferedAndReviseError, Master = new SecurityPolicyBase { Version = "1.0" },
				Log = new SecurityPolicyLogDto { ChangedCount = 7, LoggedAt = DateTime.UtcNow, Version = "1.0" } };
			new SecurityPolicyMonitorSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(audit) }) });

			var rows = Controller("admin").GetTableQueryResult("SecurityPolicyDeviceLogs", new Query(), device.ToString()).Data.Cast<SecurityPolicyLogWithStatus>();
			var log = Assert.Single(rows);
			Assert.Equal(7, log.ChangedCount);
			Assert.Equal("dcm-sp.component.status.differedandreviseerror", log.SecurityPolicyStatus);
		}

		/// <summary>
		/// api/v1/tables/SecurityPolicy/{all}: one row per device of the user's region, its latest security-policy log with its audit's status.
		/// </summary>
		[Fact]
		public void SecurityPolicyTableListsEachDevicesLatestLog()
		{
			var device = PrinterPluginTests.AddPrinter("sp-floor", "127.0.48.1");
			Seed.RegionAndUser("SP floor", "127.0.48", "sp-viewer");
			var at = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			foreach (var (count, when) in new[] { (3, at.AddHours(-2)), (5, at) })
			{
				var audit = new SecurityPolicyAuditResultDto { Status = SecurityPolicyAuditLogStatus.DifferedAndReviseError, Master = new SecurityPolicyBase { Version = "1.0" },
					Log = new SecurityPolicyLogDto { ChangedCount = count, LoggedAt = when, Version = "1.0" } };
				new SecurityPolicyMonitorSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
					Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(audit) }) });
			}

			var rows = Controller("sp-viewer").GetTableQueryResult("SecurityPolicy", new Query(), Guid.Empty.ToString()).Data.Cast<DeviceWithSecurityPolicyStatus>();
			var row = Assert.Single(rows);
			Assert.Equal(device, row.DeviceId);
			Assert.Equal(at, row.LastUpdate);
			Assert.Equal("dcm-sp.component.status.differedandreviseerror", row.SecurityPolicyStatus);
		}

		/// <summary>
		/// The plugin table's columns (api/v1/tables/Plugin/settings) read the rows api/v1/plugins returns.
		/// </summary>
		[Fact]
		public void PluginTableColumnsReadThePluginsList()
		{
			var columns = Controller("admin").GetTableSettings("Plugin", TablesController.Preference.Default, null).ColumnSettings;
			var plugins = new PluginsController { Request = new HttpRequestMessage() }.GetPlugins();
			var row = JArray.FromObject(plugins).Cast<JObject>().Single(p => (string)p["name"] == "TestPkg");
			Assert.Equal("1.2", (string)row[columns[1].Key]);
			Assert.All(columns, c => Assert.NotNull(row[c.Key]));
			Assert.True(columns[0].QuerySettings.Filterable);
		}

		/// <summary>
		/// api/v1/tables/AddressBook: address books listed and searched by name (the column's text filter).
		/// </summary>
		[Fact]
		public void AddressBookTableIsSearchedByName()
		{
			var name = "tbl-" + Guid.NewGuid().ToString("N");
			using (var provider = new PrinterAbmProvider())
			{
				provider.SaveAddressBook(new AddressBook { BookId = Guid.NewGuid(), Name = name, Type = AddrBookType.OneTouch, Addresses = new List<AddressBookAddress>() });
				provider.SaveAddressBook(new AddressBook { BookId = Guid.NewGuid(), Name = "other-" + name.Substring(4, 8), Type = AddrBookType.Normal, Addresses = new List<AddressBookAddress>() });
			}
			var controller = Controller("admin");
			var nameColumn = controller.GetTableSettings("AddressBook", TablesController.Preference.Default, null).ColumnSettings.Single(c => c.Id == "addressBookName");
			Assert.Equal("String", nameColumn.QuerySettings.FilterSettings.Type);

			var query = new Query(new[] { new Filter { Name = nameColumn.QuerySettings.Key, Operation = Filter.Op.like, Values = new[] { name.Substring(0, 12) } } });
			var book = Assert.Single(controller.GetTableQueryResult("AddressBook", query, null).Data.Cast<AddressBookForTable>());
			Assert.Equal(name, book.Name);
			Assert.Equal(AddrBookType.OneTouch, book.Type);
		}

		/// <summary>
		/// api/v1/tables/Application sorted by its caution column (computed, not stored): the name filter and the page still apply,
		/// and the count is that of the filtered applications.
		/// </summary>
		[Fact]
		public void ApplicationTableSortedByCautionIsFilteredAndPaged()
		{
			var name = "app-" + Guid.NewGuid().ToString("N");
			using (var provider = new PrinterDamProvider())
				foreach (var app in new[] { name, name, name, "other-" + name })
					provider.AddOrUpdateApplication(new DamApplication { Id = Guid.NewGuid(), Name = app, Version = "1.0", FileName = "app.jar", LastModified = DateTime.UtcNow });
			var controller = Controller("admin");
			var columns = controller.GetTableSettings("Application", TablesController.Preference.Default, null).ColumnSettings;
			var query = new Query(new List<Filter> { new Filter { Name = columns.Single(c => c.Id == "applicationName").QuerySettings.Key, Operation = Filter.Op.Equal, Values = new[] { name } } },
				new Sort(columns.Single(c => c.Id == "caution").QuerySettings.Key), 1, 2);

			var result = controller.GetTableQueryResult("Application", query, null);
			Assert.Equal(new[] { name, name }, result.Data.Cast<ApplicationWithCaution>().Select(a => a.Application.Name));
			Assert.Equal(3, result.Count);
		}

		/// <summary>
		/// api/v1/tables/DcmData sorted by its file-name column (the default sort, applied after loading): the name filter still
		/// applies to the uploaded DCM data.
		/// </summary>
		[Fact]
		public void DcmDataTableSortedByFileNameIsFilteredByName()
		{
			var name = "dcm-" + Guid.NewGuid().ToString("N");
			var upload = new NamedInstanceFactory<StorageActionC>(StorageActionC.Postfix).Create("DcmData");
			foreach (var dcm in new[] { name, "other-" + name })
				upload.Process((path, file, stream) => new StorageManager().Save(path, file, stream), dcm + "/s3cret", dcm + ".dcm",
					new MemoryStream(DcmTestData.EncryptedDcm("s3cret", "address_book_settings")), new GenericPrincipal(new GenericIdentity("admin"), new[] { "Admin" }), "127.0.0.1");
			var controller = Controller("admin");
			var columns = controller.GetTableSettings("DcmData", TablesController.Preference.Default, null).ColumnSettings;
			var query = new Query(new[] { new Filter { Name = columns.Single(c => c.Id == "name").QuerySettings.Key, Operation = Filter.Op.Equal, Values = new[] { name } } },
				new Sort(columns.Single(c => c.Id == "downloadDcmData").QuerySettings.Key));

			var row = Assert.Single(controller.GetTableQueryResult("DcmData", query, null).Data.Cast<DcmDataWithoutPwd>());
			Assert.Equal(name + ".dcm", row.StorageFile.FileName);
		}

		/// <summary>
		/// api/v1/tables/AgentWithDeviceCount: an agent found by its name column's filter, with the number of its devices.
		/// </summary>
		[Fact]
		public void AgentTableListsTheAgentWithItsDeviceCount()
		{
			var agent = Seed.ActiveAgent("agent-table", "127.0.0.48");
			PrinterPluginTests.AddPrinter("agent-table", "127.0.0.48");
			var controller = Controller("admin");
			var nameKey = controller.GetTableSettings("AgentWithDeviceCount", TablesController.Preference.Default, null).ColumnSettings.Single(c => c.Id == "name").QuerySettings.Key;

			var query = new Query(new[] { new Filter { Name = nameKey, Operation = Filter.Op.Equal, Values = new[] { agent.Name } } });
			var row = Assert.Single(controller.GetTableQueryResult("AgentWithDeviceCount", query, null).Data.Cast<AgentWithDeviceCount>());
			Assert.Equal(1, row.Count);
		}

		/// <summary>
		/// api/v1/tables/CertificatesWithCount: a certificate read from a device, found by its subject, with the devices holding it.
		/// </summary>
		[Fact]
		public void CertificateTableListsTheDevicesCertificateBySubject()
		{
			var device = PrinterPluginTests.AddPrinter("cert-table", "127.0.0.49");
			DcmManagerTests.ReadCertificates(device, DcmTestData.Der);
			var controller = Controller("admin");
			var subject = controller.GetTableSettings("CertificatesWithCount", TablesController.Preference.Default, null).ColumnSettings[0].QuerySettings.Key;

			var query = new Query(new List<Filter> { new Filter { Name = subject, Operation = Filter.Op.Equal, Values = new[] { "CN=dcm-test" } } });
			var row = Assert.Single(controller.GetTableQueryResult("CertificatesWithCount", query, null).Data.Cast<CertificateWithDeviceCount>());
			Assert.Equal(1, row.Count);
		}

		/// <summary>
		/// The firmware update report with its MAC option: the MAC column reads and exports the log's MAC address.
		/// </summary>
		[Fact]
		public void FirmwareUpdateReportMacColumnShowsTheMacAddress()
		{
			var settings = new PrinterFirmwareUpdateReportTaskTableSettings("en", Guid.Empty.ToString(), "[]", "{\"includeMac\":true}");
			var mac = settings.ColumnSettings.Single(c => c.Id == "macAddress");
			Assert.Equal("macAddress", mac.Key);
			var log = new FirmUpdateLog { IPv4Address = IPAddress.Parse("127.0.0.50"), MacAddress = "001A2B3C4D5E" };
			Assert.Equal("001A2B3C4D5E", ((ExportSettings<FirmUpdateLog>)mac.ExportSettings).FormattedSelector(log));
		}
	}
}
