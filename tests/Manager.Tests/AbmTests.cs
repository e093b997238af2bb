using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookBackup;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using AddrBookType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrBookType;
using AddressBase = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddressBase;
using EmailAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.EmailAddress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
			var csv = "AddressId,AddressType,Name,Furigana,AccessCode,Protocol,MailAddress,EnablePartial\n"
				+ ",Email,Alice,,,smtp,alice@example.com,false\n,Email,Bob,,,smtp,bob@example.com,false\n";
			var imported = new EmailCsvImporter<EmailAddress, CsvEmailAddressMap>().Import(new MemoryStream(Encoding.UTF8.GetBytes(csv)), new List<string> { "," });
			Assert.Equal(2, imported.Count(x => x != null));
			var deviceId = NodeTests.SeedDevice("abm-1", "127.0.0.1");
			using (var provider = new PrinterAbmProvider())
			{
				AddressImportResult result = null;
				var ids = provider.AddOrUpdateAbkAddresses(imported.Cast<AddressBase>().ToList(), r => result = r);
				Assert.Equal(0, result.ErrorCount);
				var book = provider.SaveAddressBook(new AddressBook { BookId = Guid.NewGuid(), Name = "book", Type = AddrBookType.Normal,
					Addresses = ids.Select((id, i) => new AddressBookAddress { AddressId = id, ButtonName = "b" + i }).ToList() });
				var set = new AddressBookSet { Name = "set" };
				set.AddressBookSetBooks.Add(new AddressBookSetBook { AddressBookId = book.BookId, Type = AddressBookSetBook.SetType.AddressBook01 });
				set.DeviceAddressBookSets.Add(new DeviceAddressBookSet { DeviceId = deviceId });
				provider.AddOrUpdateAddressBookSet(set);
			}
			using (var provider = new PrinterAbmProvider())
			{
				var set = provider.GetAddressBookSets().Single(s => s.Name == "set" && s.DeviceAddressBookSets.Any(d => d.DeviceId == deviceId));
				var bookId = set.AddressBookSetBooks.Single().AddressBookId;
				var mails = provider.GetExistAddressesInAddressBook(bookId).Select(a => ((EmailAddress)a.Address).MailAddress).OrderBy(m => m);
				Assert.Equal(new[] { "alice@example.com", "bob@example.com" }, mails);
				Assert.Equal("set", provider.GetDevicesAddressBookSets(new[] { deviceId }).Single().SetName);
			}
		}

		/// <summary>
		/// A device's address books as the agent's backup subtask reports them are kept among the device's backups.
		/// </summary>
		[Fact]
		public void AddressBookBackupIsStoredInTheDevicesBackups()
		{
			var deviceId = NodeTests.SeedDevice("abm-2", "127.0.0.1");
			var content = new byte[] { 0x50, 0x4B, 5, 6 };
			var detail = new AddressBookBackupResultDto { Content = content, AddressBookNames = new[] { "AddressBook01" }, Source = DataFrom.ABM };
			var instance = new SubtaskInstanceDTO { DeviceId = deviceId, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(detail) }) };

			new AbmAddressBookBackupSubtaskHooker().Hook(instance);

			using (var storage = new BackupStorageProvider())
			{
				var file = storage.GetLatestBackupFile(deviceId, "abm");
				Assert.NotNull(file);
				var saved = new System.IO.MemoryStream();
				storage.Load(file).CopyTo(saved);
				Assert.Equal(content, saved.ToArray());
			}
		}
	}
}
