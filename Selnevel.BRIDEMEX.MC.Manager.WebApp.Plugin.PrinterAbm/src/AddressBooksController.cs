using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using CsvHelper.Configuration;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Controllers
{
    /// <summary>
    /// Addresses imported from a file, address books and address-book sets (PrinterAbmProvider).
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/plugin/abm")]
    public class AddressBooksController : ApiController
    {
        private const string AuditCategory = "AddressBook";
        private static readonly IList<string> CsvDelimiters = new[] { ",", "\t" };

        /// <summary>
        /// Imports the addresses of the XLSX sheet named as the type (a file named .xlsx), else of the
        /// file read as CSV, refused when its header is not the type's columns; a row the importer
        /// can't read is an error of the answer.
        /// </summary>
        [HttpPost]
        [Route("addresses/import/{type}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public async Task<AddressImportResult> ImportAddresses(AddrType type)
        {
            var file = await FileReceiver.ReceiveAsync(Request);
            List<AddressBase> addresses;
            switch (type)
            {
                case AddrType.Email: addresses = Import<EmailAddress, CsvEmailAddressMap, XlsxEmailAddressMap>(file, type); break;
                case AddrType.Fax: addresses = Import<FaxAddress, CsvFaxAddressMap, XlsxFaxAddressMap>(file, type); break;
                case AddrType.File: addresses = Import<FileAddress, CsvFileAddressMap, XlsxFileAddressMap>(file, type); break;
                default: addresses = Import<IFaxAddress, CsvIFaxAddressMap, XlsxIFaxAddressMap>(file, type); break;
            }
            AddressImportResult result = null;
            using (var provider = new PrinterAbmProvider())
            {
                provider.AddOrUpdateAddresses(addresses, r => result = r);
            }
            AddAudit("ImportAddresses", "abm.audit.address.import", file.FileName);
            return result;
        }

        private static List<AddressBase> Import<T, TCsvMap, TXlsxMap>(FileReceiver file, AddrType type) where T : AddressBase
            where TCsvMap : ClassMap<T>, new() where TXlsxMap : XlsxClassMap<T>, new()
        {
            // Mono's packaging refuses the upload's read-only part stream: the file is read from a copy in memory.
            var upload = new MemoryStream();
            file.FileStream.CopyTo(upload);
            upload.Position = 0;
            var rows = file.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)
                ? new AbmXlsxImporter<T, TXlsxMap>().Import(upload, type.ToString())
                : new EmailCsvImporter<T, TCsvMap>().Import(upload, CsvDelimiters);
            return rows.Cast<AddressBase>().ToList();
        }

        [HttpPost]
        [Route("addressbooks")]
        [Authorize(Roles = "Admin, Manager, API")]
        public AddressBook SaveAddressBook([FromBody] AddressBook addressBook)
        {
            using (var provider = new PrinterAbmProvider())
            {
                addressBook = provider.SaveAddressBook(addressBook);
            }
            AddAudit("SaveAddressBook", "abm.audit.addressbook.save", addressBook.BookId.ToString());
            return addressBook;
        }

        /// <summary>
        /// Adds the address to the book, or changes its button name and destination number there.
        /// </summary>
        [HttpPost]
        [Route("addressbooks/{bookId:guid}/addresses")]
        [Authorize(Roles = "Admin, Manager, API")]
        public AddressBookAddress UpdateAddressBookAddress(Guid bookId, [FromBody] AddressBookAddress address)
        {
            address.BookId = bookId;
            using (var provider = new PrinterAbmProvider())
            {
                address = provider.UpdateAddressBookAddress(address);
            }
            AddAudit("SaveAddressBook", "abm.audit.addressbook.save", bookId.ToString());
            return address;
        }

        [HttpDelete]
        [Route("addressbooks/{bookId:guid}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public AddressBook DeleteAddressBook(Guid bookId)
        {
            AddressBook addressBook;
            using (var provider = new PrinterAbmProvider())
            {
                addressBook = provider.DeleteAddressBook(bookId) ?? throw new McWebApiException(HttpStatusCode.NotFound, "specified address book does not exist.");
            }
            AddAudit("DeleteAddressBook", "abm.audit.addressbook.delete", bookId.ToString());
            return addressBook;
        }

        /// <summary>
        /// Saves the set with its books (by slot) and the devices and device groups it is delivered to.
        /// </summary>
        [HttpPost]
        [Route("addressbooksets")]
        [Authorize(Roles = "Admin, Manager, API")]
        public AddressBookSet SaveAddressBookSet([FromBody] AddressBookSetDto addressBookSet)
        {
            AddressBookSet saved;
            using (var provider = new PrinterAbmProvider())
            {
                saved = provider.AddOrUpdateAddressBookSet(addressBookSet.ToAddressBookSet());
            }
            AddAudit("SaveAddressBookSet", "abm.audit.addressbookset.save", saved.AddressBookSetId.ToString());
            return saved;
        }

        [HttpDelete]
        [Route("addressbooksets/{setId:guid}")]
        [Authorize(Roles = "Admin, Manager, API")]
        public AddressBookSet DeleteAddressBookSet(Guid setId)
        {
            AddressBookSet addressBookSet;
            using (var provider = new PrinterAbmProvider())
            {
                addressBookSet = provider.DeleteAddressBookSet(setId) ?? throw new McWebApiException(HttpStatusCode.NotFound, "specified address book set does not exist.");
            }
            AddAudit("DeleteAddressBookSet", "abm.audit.addressbookset.delete", setId.ToString());
            return addressBookSet;
        }

        private void AddAudit(string action, string descKey, string target)
        {
            Helper.AddAudit(Helper.GetClientAddress(Request), User, AuditCategory, action, "abm", descKey, new List<string>() { target });
        }
    }
}
