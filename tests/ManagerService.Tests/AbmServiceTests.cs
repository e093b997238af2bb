using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Tuple = System.Tuple;
using SetType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.SetType;
using Stubs.AbmDevice;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The Manager and the Agent of ManagerAgentFixture; the stand-in printer's snmpd lists the address-book services
	/// (canWebServiceInfo rows), which stubs/AbmDevice answers on 127.0.0.1:80 (Selnevel.BRIDEMEX.Protocol.Config.Swa's client sends plain HTTP to port 80).
	/// Discovery from the Manager finds the printer, and the Manager has the Agent check its address-book ability.
	/// </summary>
	public sealed class AbmServiceFixture : IDisposable
	{
		const string Table = ".1.3.6.1.4.1.1602.1.3.3.1.20.3.1";
		public readonly AbmDeviceService Device = new AbmDeviceService(80);
		public readonly ManagerAgentFixture E2e;
		public readonly string DeviceId;
		/// <summary>The ability check the Manager started on the Agent after the discovery (a direct subtask).</summary>
		public readonly SubtaskInstanceDTO Ability;

		public AbmServiceFixture()
		{
			try
			{
				E2e = new ManagerAgentFixture((e2e, file, text) => file != "snmpd" ? text : text + $"\noverride {Table}.2.1.1 integer 1\noverride {Table}.3.1.1 octet_str \"ImportAddressBook\"\noverride {Table}.4.1.1 octet_str \"{Device.Url}active/ImportAddressBook\"\n"
					+ $"override {Table}.2.1.2 integer 1\noverride {Table}.3.1.2 octet_str \"ExportAddressBook\"\noverride {Table}.4.1.2 octet_str \"{Device.Url}active/ExportAddressBook\"\n");
				var manager = E2e.Manager;
				// The running Manager's database (its DefaultConnection is |DataDirectory|app_data/manager.db), for the Manager's providers in this process.
				AppDomain.CurrentDomain.SetData("DataDirectory", manager.Dir + "/");
				var me = manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				for (int i = 0; i < 60 && DeviceId == null; i++, Thread.Sleep(1000))
					DeviceId = (string)JArray.Parse(manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: E2e.Sign).Content.ReadAsStringAsync().Result).FirstOrDefault()?["deviceId"];
				Assert.NotNull(DeviceId);

				var log = Path.Combine(E2e.AgentDir, "Log/mcagent.log");
				Assert.True(ManagerAgentFixture.WaitFor(log, "name=AbmAbilityAcquire", 60), "no ability check on the agent");
				var id = Regex.Match(ManagerAgentFixture.Read(log), "Try to start task: taskId=([-0-9a-f]+), name=AbmAbilityAcquire").Groups[1].Value;
				for (int i = 0; i < 60 && !(Ability?.IsTerminated() ?? false); i++, Thread.Sleep(1000))
					Ability = manager.Json(HttpMethod.Get, "api/v1/tasks/directsubtask/" + id).ToObject<SubtaskInstanceDTO>();

				// The printer's department-ID credential, stored by the user's device credential route.
				var credential = new DeviceAuthInfoDto { Protocol = "deptid", Privilege = DeviceAuthInfoDto.AccessPrivilege.ReadWrite,
					AuthData = JsonConvert.SerializeObject(new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.DeptID, Username = "7654321", Password = "7654321" }) };
				manager.Json(HttpMethod.Post, $"api/v1/devices/{DeviceId}/credentials", credential);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			E2e?.Dispose();
			Device.Dispose();
		}
	}

	public class AbmServiceTests : IClassFixture<AbmServiceFixture>
	{
		readonly AbmServiceFixture m_abm;
		ManagerFixture Manager => m_abm.E2e.Manager;

		public AbmServiceTests(AbmServiceFixture i_abm)
		{
			m_abm = i_abm;
		}

		[Fact]
		public void AbilityCheckAfterDiscoveryMarksThePrinterSupportingAddressBooks()
		{
			Assert.True(m_abm.Ability.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED, m_abm.Ability.Result);
			var detail = JsonConvert.DeserializeObject<SubtaskResultDTO>(m_abm.Ability.Result).Detail;
			var ability = JsonConvert.DeserializeObject<AbilityAcquireResultDto>(detail);
			Assert.True(ability.IsSupport);
			Assert.Equal(DevicePlatform.NADA_XPT, ability.DevicePlatform);
		}

		object NowTask(string i_ownerClass, string i_contents) => new
		{
			ownerClass = i_ownerClass, name = i_ownerClass + " now", target = "Device", useTargetTZ = false, anyRegion = true, contents = i_contents,
			schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" }
		};

		/// <summary>
		/// Addresses imported from a CSV whose second row the importer can't read, put in a book and the book in a set for the printer,
		/// all through the Manager's routes, and delivered by a task from the Manager: the Agent sends the book to the stand-in's
		/// address-book service (SwA), which holds the addresses of the rows before and after the bad one.
		/// </summary>
		[Fact]
		public void ImportedAddressesAreDeliveredInTheirSetsBookToThePrinter()
		{
			Guid erin = Guid.NewGuid(), finn = Guid.NewGuid();
			var csv = $"AddressId,AddressType,Name,Furigana,AccessCode,Protocol,MailAddress,EnablePartial\n{erin},Email,Erin,,,smtp,erin@example.com,false\n"
				+ $",Bogus,Bad,,,smtp,bad@example.com,false\n{finn},Email,Finn,,,smtp,finn@example.com,false\n";
			var upload = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(csv)), "addresses.csv", "addresses.csv" } };
			var imported = JToken.Parse(Manager.Send(HttpMethod.Post, "api/v1/plugin/abm/addresses/import/Email", null, Manager.Cookie, r => r.Content = upload).Content.ReadAsStringAsync().Result);
			Assert.Equal(new[] { 3, 1 }, new[] { (int)imported["total"], (int)imported["errorCount"] });
			Assert.Single(imported["importErrors"]);

			var book = Manager.Json(HttpMethod.Post, "api/v1/plugin/abm/addressbooks", new { name = "book", type = "Normal",
				addresses = new[] { new { addressId = erin, btnName = "erin", dstNumber = 1 } } });
			Manager.Json(HttpMethod.Post, $"api/v1/plugin/abm/addressbooks/{book["bookId"]}/addresses", new { addressId = finn, btnName = "finn", dstNumber = 2 });
			var set = Manager.Json(HttpMethod.Post, "api/v1/plugin/abm/addressbooksets", new { name = "delivered",
				addressBookSetBooks = new[] { new { addressBookId = book["bookId"], type = "AddressBook01" } }, deviceIds = new[] { m_abm.DeviceId } });
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled", NowTask("AbmAddressBookDelivery",
				JsonConvert.SerializeObject(new AddressBookDeliverySettingsDto { TargetSelection = false, AddressBookSetIds = new[] { (Guid)set["addressBookSetId"] } })));

			Tuple<string, byte[]> book01 = null;
			for (int i = 0; i < 90 && book01 == null; i++, Thread.Sleep(1000))
				m_abm.Device.Books.TryGetValue("AddressBook01", out book01);
			Assert.NotNull(book01);
			var delivered = Encoding.UTF8.GetString(book01.Item2);
			Assert.Contains("erin@example.com", delivered);
			Assert.Contains("finn@example.com", delivered);
		}

		/// <summary>
		/// An XLSX upload whose Email sheet's second row the importer can't read: the first is stored, the second named by its row number.
		/// </summary>
		[Fact]
		public void XlsxImportStoresTheReadableRowAndNamesTheUnreadableOneByItsNumber()
		{
			var xlsx = new MemoryStream();
			using (var doc = SpreadsheetDocument.Create(xlsx, SpreadsheetDocumentType.Workbook))
			{
				var rows = new[] { "AddressType,Name,Furigana,AccessCode,Protocol,MailAddress,EnablePartial", "Email,Gus,,,smtp,gus@example.com,false", "Bogus,Bad,,,smtp,bad@example.com,false" };
				var workbook = doc.AddWorkbookPart();
				workbook.Workbook = new Workbook();
				var sheet = workbook.AddNewPart<WorksheetPart>();
				sheet.Worksheet = new Worksheet(new SheetData(rows.Select(r => new Row(r.Split(',').Select(v => new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(v)) })))));
				workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Email" }));
			}
			var upload = new MultipartFormDataContent { { new ByteArrayContent(xlsx.ToArray()), "addresses.xlsx", "addresses.xlsx" } };
			var imported = JToken.Parse(Manager.Send(HttpMethod.Post, "api/v1/plugin/abm/addresses/import/Email", null, Manager.Cookie, r => r.Content = upload).Content.ReadAsStringAsync().Result);
			Assert.Equal(new[] { 2, 1 }, new[] { (int)imported["total"], (int)imported["errorCount"] });
			Assert.Equal("2 The row could not be read.", imported["importErrors"].Select(e => e["name"] + " " + e["errorMessage"]).Single());
		}

		/// <summary>
		/// A backup task started from the Manager for the printer: the Agent exports the book from the stand-in (SwA) and the
		/// Manager keeps it among the printer's backups, where its export gives the book back.
		/// </summary>
		[Fact]
		public void BackupTaskFromTheManagerKeepsThePrintersAddressBookAmongItsBackups()
		{
			m_abm.Device.Books["AddressBook02"] = Tuple.Create("ASCII", Encoding.ASCII.GetBytes("alice@example.com"));
			var task = NowTask("AbmAddressBookBackup", JsonConvert.SerializeObject(new AddressBookBackupDto { AddressBookNames = new[] { SetType.AddressBook02 } }));
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets",
				new { scheduledTaskAndTargets = new { scheduledTask = task, targets = new { D = new[] { m_abm.DeviceId } } }, regionIds = new[] { Guid.Empty } });

			BackupStorageFile backup = null;
			for (int i = 0; i < 90 && backup == null; i++, Thread.Sleep(1000))
				using (var storage = new BackupStorageProvider())
					backup = storage.GetLatestBackupFile(Guid.Parse(m_abm.DeviceId), "abm");
			Assert.NotNull(backup);
			var export = Manager.Send(HttpMethod.Get, "api/v1/backups/export/abm/" + backup.LogicalPath, i_cookie: Manager.Cookie).Content.ReadAsByteArrayAsync().Result;
			using (var zip = new ZipArchive(new MemoryStream(export)))
			using (var book = new StreamReader(zip.GetEntry("AddressBook02").Open()))
				Assert.Equal("alice@example.com", book.ReadToEnd());
		}
	}
}
