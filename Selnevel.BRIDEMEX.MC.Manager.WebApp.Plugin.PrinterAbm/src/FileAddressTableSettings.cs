/*
 * Configures the table that lists file-destination address book entries, built on TableSettings
 * with "abm" as its second argument. The one-argument constructor calls DataFrom with a source
 * limited to AddrType.File and declares six columns: name, furigana, protocol, host name, path and
 * access code. Most columns get a free-text string filter. The protocol column instead gets a
 * selection filter with fixed choices. The two-argument constructor first runs the one-argument
 * constructor through this(Language). For a non-empty bookId, it then calls DataFrom again with a
 * lambda that includes the book id. Apart from these columns and the File type, this class follows
 * the same construction order as the email and fax settings.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    /**
		 * This class is used to create table for file address book
		 */
    public class FileAddressTableSettings : TableSettings<FileAddress, AddressEntity>
    {
        /**
         * Initializes a new instance of the FileAddressTableSettings class.
         * @param Language
         * @param bookId is the selected book id which is displayed in the table
         */
        public FileAddressTableSettings(string Language, Guid bookId) : this(Language)
        {
            // A bookId of Guid.Empty skips the call below. The only DataFrom call made is then the
            // one from the chained constructor, filtered by AddrType.File alone.
            if (bookId != Guid.Empty)
            {
                // This second DataFrom call runs only after the chained constructor has finished
                // setting the type-only source and all six columns. It captures bookId and passes
                // it with AddrType.File to SqliteQueryHelper.DataFrom whenever the lambda is
                // invoked.
                DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<FileAddress>(query, provider, bookId, AddrType.File), "");
            }
        }

        /**
         * Initializes a new instance of the FileAddressTableSettings class.
         * @param language is the present language code
         */
        public FileAddressTableSettings(string language) : base(language, "abm")
        {
            // This call limits the source to AddrType.File without a book. The two-argument
            // constructor always calls DataFrom after it.
            DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<FileAddress>(query, provider, AddrType.File), "");
            // Columns bind FileAddress selectors to AddressEntity selectors under keys such as
            // "hostname" and "path". The furigana column follows language.StartsWith("ja"):
            // "ja-JP" gives true and a string filter, while "de-DE" gives false and null. A null
            // language throws a NullReferenceException here. The protocol column uses
            // FilterType.Selection with four Param entries. Each entry pairs a label key passed
            // through X with the string stored for that choice. Three of those strings repeat the
            // last part of their key ("ftp", "smb", "ipx"). The fourth stores "addonprotocol0225"
            // rather than the "webdav" in its key, so editing a label key does not change what the
            // filter matches.
            Table(//Columns
                Column(
                    FileAddress => FileAddress.Name,
                    X("address.common.addressName"),
                    true,
                    true,
                    null,
                    "addressName",
                    Query(
                        AddressEntity => AddressEntity.Name,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true),
                Column(
                    FileAddress => FileAddress.Furigana,
                    X("address.common.furigana"),
                    false,
                    language.StartsWith("ja"),
                    null,
                    "furigana",
                    Query(
                        AddressEntity => AddressEntity.Furigana,
                        true,
                        language.StartsWith("ja") ? Filter(FilterSettings.FilterType.String) : null),
                    null,
                    true),
                Column(
                    FileAddress => FileAddress.Protocol,
                    X("address.common.protocol"),
                    false,
                    true,
                    null,
                    "protocol",
                    Query(
                        AddressEntity => AddressEntity.Protocol,
                        true,
                        Filter(FilterSettings.FilterType.Selection, Param(X("select.address.file.protocol.ftp"), "ftp"),
                                                                 Param(X("select.address.file.protocol.smb"), "smb"),
                                                                 Param(X("select.address.file.protocol.ipx"), "ipx"),
                                                                 Param(X("select.address.file.protocol.webdav"), "addonprotocol0225"))),
                    null,
                    true),
                Column(
                    FileAddress => FileAddress.HostName,
                    X("address.file.hostname"),
                    false,
                    true,
                    null,
                    "hostname",
                    Query(
                        AddressEntity => AddressEntity.HostName,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true),
                Column(
                    FileAddress => FileAddress.Path,
                    X("address.file.path"),
                    false,
                    true,
                    null,
                    "path",
                    Query(
                        AddressEntity => AddressEntity.Path,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true),
                Column(
                    FileAddress => FileAddress.AccessCode,
                    X("address.common.accessCode"),
                    false,
                    true,
                    null,
                    "accessCode",
                    Query(
                        AddressEntity => AddressEntity.AccessCode,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true)
            );
        }
    }
}
