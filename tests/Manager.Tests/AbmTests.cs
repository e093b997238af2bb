using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookDelivery;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using AddrBookType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrBookType;
using AddressBase = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddressBase;
using EmailAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.EmailAddress;
using AddressGroup = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddressGroup;
using Filter = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Filter;
using Query = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Query;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using Xunit;

namespace Manager.Tests
{
	public class AbmTests
	{
		/// <summary>
		/// E-mail addresses imported from CSV, put in an address book, the book in a set for a device:
		/// the provider gives the set back with the device and the book's addresses.
		/// </summary>
		[Fact]
		public void AddressBookSetBuiltFromCsvImport()
		{
			var deviceId = PrinterPluginTests.AddPrinter("abm-1", "127.0.0.1");
			var bookId = BuildSet("set", deviceId, ImportCsv());
			using (var provider = new PrinterAbmProvider())
			{
				var set = provider.GetAddressBookSets().Single(s => s.Name == "set" && s.DeviceAddressBookSets.Any(d => d.DeviceId == deviceId));
				Assert.Equal(bookId, set.AddressBookSetBooks.Single().AddressBookId);
				var mails = provider.GetExistAddressesInAddressBook(bookId).Select(a => ((EmailAddress)a.Address).MailAddress).OrderBy(m => m);
				Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, mails);
				Assert.Equal("set", provider.GetDevicesAddressBookSets(new[] { deviceId }).Single().SetName);
			}
		}

		static IList<EmailAddress> ImportCsv()
		{
			var csv = "AddressId,AddressType,Name,Furigana,AccessCode,Protocol,MailAddress,EnablePartial\n"
				+ ",Email,Alice,,,smtp,alice@example.com,false\n,Email,Bob,,,smtp,bob@example.com,false\n";
			return new EmailCsvImporter<EmailAddress, CsvEmailAddressMap>().Import(new MemoryStream(Encoding.UTF8.GetBytes(csv)), new List<string> { "," });
		}

		/// <summary>
		/// The Email sheet of an address list workbook, read by the XLSX importer.
		/// </summary>
		static IList<EmailAddress> ImportXlsx()
		{
			var rows = new[] { new[] { "AddressId", "AddressType", "Name", "Furigana", "AccessCode", "Protocol", "MailAddress", "EnablePartial" },
				new[] { "", "Email", "Alice", "", "", "smtp", "alice@example.com", "false" }, new[] { "", "Email", "Bob", "", "", "smtp", "bob@example.com", "false" } };
			var stream = new MemoryStream();
			using (var doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
			{
				var workbook = doc.AddWorkbookPart();
				workbook.Workbook = new Workbook();
				var sheet = workbook.AddNewPart<WorksheetPart>();
				sheet.Worksheet = new Worksheet(new SheetData(rows.Select((r, i) => new Row(r.Select((v, j) => new Cell { CellReference = (char)('A' + j) + (i + 1).ToString(),
					DataType = CellValues.InlineString, InlineString = new InlineString(new Text(v)) })) { RowIndex = (uint)(i + 1) })));
				workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Email" }));
			}
			stream.Position = 0;
			return new AbmXlsxImporter<EmailAddress, XlsxEmailAddressMap>().Import(stream, "Email");
		}

		/// <summary>
		/// The imported addresses put in an address book, the book in a set for the device; returns the book's id.
		/// </summary>
		static Guid BuildSet(string name, Guid deviceId, IList<EmailAddress> imported)
		{
			Assert.Equal(2, imported.Count(x => x != null));
			using (var provider = new PrinterAbmProvider())
			{
				AddressImportResult result = null;
				var ids = provider.AddOrUpdateAbkAddresses(imported.Cast<AddressBase>().ToList(), r => result = r);
				Assert.Equal(0, result.ErrorCount);
				var book = provider.SaveAddressBook(new AddressBook { BookId = Guid.NewGuid(), Name = "book", Type = AddrBookType.Normal,
					Addresses = ids.Select((id, i) => new AddressBookAddress { AddressId = id, ButtonName = "b" + i }).ToList() });
				var set = new AddressBookSet { Name = name };
				set.AddressBookSetBooks.Add(new AddressBookSetBook { AddressBookId = book.BookId, Type = AddressBookSetBook.SetType.AddressBook01 });
				set.DeviceAddressBookSets.Add(new DeviceAddressBookSet { DeviceId = deviceId });
				provider.AddOrUpdateAddressBookSet(set);
				return book.BookId;
			}
		}

		/// <summary>A tab-delimited CSV file (the delimiter found from its header) imports its addresses.</summary>
		[Fact]
		public void AddressesAreImportedFromATabDelimitedCsv()
		{
			var csv = "AddressId\tAddressType\tName\tFurigana\tAccessCode\tProtocol\tMailAddress\tEnablePartial\n"
				+ "\tEmail\tAlice\t\t\tsmtp\talice@example.com\tfalse\n\tEmail\tBob\t\t\tsmtp\tbob@example.com\tfalse\n";
			var imported = new EmailCsvImporter<EmailAddress, CsvEmailAddressMap>().Import(new MemoryStream(Encoding.UTF8.GetBytes(csv)), new List<string> { ",", "\t" });
			Assert.Equal(new[] { "Alice alice@example.com", "Bob bob@example.com" }, imported.Select(a => a.Name + " " + a.MailAddress));
		}

		/// <summary>The addresses of the Email sheet of an address list workbook.</summary>
		[Fact]
		public void AddressesAreImportedFromAnXlsxWorkbook()
		{
			Assert.Equal(new[] { "Alice alice@example.com", "Bob bob@example.com" }, ImportXlsx().Select(a => a.Name + " " + a.MailAddress));
		}

		/// <summary>
		/// The address tables as api/v1/tables serves them: the e-mail, fax and file tables list only their type's addresses,
		/// filtered on the name column's key; a book's groups table (extras: book, type, numbers used) filtered on the group name,
		/// and the book's addresses tables (extras: type, book; and book, type, numbers used) on the address name (text filters, as the button name's).
		/// </summary>
		[Fact]
		public void AddressTablesListEachTypeAndFilterOnTheNameColumn()
		{
			var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			AddressBook book;
			using (var provider = new PrinterAbmProvider())
			{
				var ids = provider.AddOrUpdateAbkAddresses(new List<AddressBase> { new EmailAddress { Name = tag + "mail", MailAddress = "carol@example.com" },
					new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FaxAddress { Name = tag + "fax", DialData = "0123" },
					new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FileAddress { Name = tag + "file", HostName = "127.0.0.1", Path = "/scans", Protocol = "smb" },
					new EmailAddress { Name = "other", MailAddress = "dave@example.com" } }, r => { });
				book = provider.SaveAddressBook(new AddressBook { BookId = Guid.NewGuid(), Name = "tables", Type = AddrBookType.Normal,
					Addresses = ids.Select(id => new AddressBookAddress { AddressId = id }).ToList() });
				provider.AddOrUpdateGroup(new AddressGroup { BookId = book.BookId, Name = tag + "group", AddressIds = ids });
				provider.AddOrUpdateGroup(new AddressGroup { BookId = book.BookId, Name = "other group", AddressIds = ids });
			}
			var controller = new TablesController { Request = new HttpRequestMessage(), User = new GenericPrincipal(new GenericIdentity("admin"), new[] { "Admin" }) };
			Func<string, string, string, IEnumerable<object>> rows = (table, column, extras) =>
			{
				var key = controller.GetTableSettings(table, TablesController.Preference.Default, extras).ColumnSettings.Single(c => c.Id == column).QuerySettings.Key;
				return controller.GetTableQueryResult(table, new Query(new[] { new Filter { Name = key, Operation = Filter.Op.like, Values = new[] { tag } } }), extras).Data.Cast<object>();
			};

			Assert.Equal(tag + "mail", ((EmailAddress)rows("EmailAddress", "addressName", null).Single()).Name);
			Assert.Equal(tag + "fax", ((AddressBase)rows("FaxAddress", "addressName", null).Single()).Name);
			Assert.Equal(tag + "file", ((AddressBase)rows("FileAddress", "addressName", null).Single()).Name);
			var group = (AddressGroup)rows("AddressGroups", "groupName", $"{book.BookId}/Normal/false").Single();
			Assert.Equal(tag + "group", group.Name);
			Assert.Equal(4, group.AddressCounts);
			Assert.Equal(new[] { tag + "fax", tag + "file", tag + "mail" },
				rows("AddressGroup", "addressName", $"Normal/{book.BookId}").Cast<AddressInAddressBook>().Select(a => a.Address.Name).OrderBy(n => n));
			var oneTouchColumns = controller.GetTableSettings("AddressBookAddress", TablesController.Preference.Default, $"{book.BookId}/OneTouch/false").ColumnSettings;
			Assert.All(new[] { "addressName", "buttonName" }, id => Assert.Equal("String", oneTouchColumns.Single(c => c.Id == id).QuerySettings.FilterSettings.Type));
			Assert.Equal(new[] { tag + "fax", tag + "file", tag + "mail" },
				rows("AddressBookAddress", "addressName", $"{book.BookId}/Normal/false").Cast<AddressInAddressBook>().Select(a => a.Address.Name).OrderBy(n => n));
		}

		/// <summary>The set check of a book holding an e-mail address with no mail address, or a file address with no host, reports a value not filled.</summary>
		[Fact]
		public void SetCheckReportsAnAddressWithoutItsMailAddressOrHostAsNotFilled()
		{
			Func<AddressBase, bool> valueNotNull = address =>
			{
				using (var provider = new PrinterAbmProvider())
				{
					var ids = provider.AddOrUpdateAbkAddresses(new List<AddressBase> { address }, r => { });
					var book = provider.SaveAddressBook(new AddressBook { BookId = Guid.NewGuid(), Name = "unfilled", Type = AddrBookType.Normal,
						Addresses = ids.Select(id => new AddressBookAddress { AddressId = id }).ToList() });
					return new AbmAddressBookSetChecker().GetCheckResult(Guid.NewGuid(), new List<AddressBookSetBook> {
						new AddressBookSetBook { AddressBookId = book.BookId, Type = AddressBookSetBook.SetType.AddressBook01 } }).ValueNotNull;
				}
			};
			Assert.False(valueNotNull(new EmailAddress { Name = "no mail" }));
			Assert.False(valueNotNull(new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FileAddress { Name = "no host", Path = "/scans", Protocol = "ftp", UserName = "scan" }));
		}

		/// <summary>The ability filter of an unsupporting ability selects a printer whose address books are not supported.</summary>
		[Fact]
		public void AbilityFilterOfAnUnsupportingAbilitySelectsAnUnsupportingPrinter()
		{
			var deviceId = PrinterPluginTests.AddPrinter("abm-unsupported", "127.0.0.1");
			DeviceBase device;
			using (var node = new NodeProvider())
			{
				node.SetResources(new List<AbmAbility> { new AbmAbility { DeviceId = deviceId, IsSupport = false, DevicePlatform = "NCA" } });
				device = node.GetDevices().Single(d => d.DeviceId == deviceId);
			}
			Assert.Equal(deviceId, new[] { device }.FilterByAbility<AbmAbility>(new AbmAbility { IsSupport = false }.GetAbmAbilityFilter()).Single().DeviceBase.DeviceId);
		}
	}
}
