/*
 * Builds the localized table of addresses that belong to one address book, supplying both the row
 * source and the columns. Queries without LIKE filters go straight to the provider. For queries
 * with LIKE filters, the provider gets a separated query first; the LIKE filters and then the
 * original query are applied in memory to what it returns. Which columns are flagged, and which
 * have filters, depends on the book type and on whether destination numbers are used.
 */
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    public class AddressBookAddressTableSettings : TableSettings<AddressInAddressBook, AddressBookAddressEntity>
    {
        public AddressBookAddressTableSettings(string language, Guid addrBookId, AddrBookType bookType, bool useDstNumber)
            : base(language, "abm")
        {
            // The callback receives each table query together with the provider, and every branch
            // returns a non-null sequence.
            this.DataFrom<PrinterAbmProvider>((query, provider) =>
            {
                if (!SqliteQueryHelper.IsLikeQuery(query))
                {
                    // The provider gets the query unchanged here, and a null result becomes an
                    // empty array.
                    return provider.GetExistAddressesInAddressBook(addrBookId, query) ?? Array.Empty<AddressInAddressBook>();
                }

                // For LIKE queries the provider is asked with the query as rewritten by
                // SeparateQuery, not with the original.
                var newAddressEntityQuery = SqliteQueryHelper.SeparateQuery(query);

                // Each entity is wrapped with its address Name and Furigana lifted to top-level
                // members, so that name-based LIKE filters can be matched against the wrapper.
                var addressEntities = provider.GetExistAddressEntitiesInAddressBook(addrBookId, newAddressEntityQuery)
                    ?.Select(a => new
                    {
                        Name = a.Address.Name,
                        Furigana = a.Address.Furigana,
                        Instance = a
                    })?.ToList();

                if (addressEntities == null || !addressEntities.Any())
                {
                    return Array.Empty<AddressInAddressBook>();
                }

                // Only the LIKE filters are kept, each renamed to fit the wrapper, for example
                // "Address.Name" becomes "Name".
                newAddressEntityQuery = new Query(query.Filters
                    .Where(f => SqliteQueryHelper.IsLikeFilter(f))
                    .Select(f => new Filter
                    {
                        Name = f.Name.Replace("Address.", ""),
                        Operation = f.Operation,
                        Values = f.Values
                    }).ToArray());
                // Selectors are cleared on the caller's query object before the query is applied a
                // second time below.
                query.Selectors = null;

                // The LIKE filters run against the wrappers first, then the unwrapped entities go
                // through the full original query.
                var filteredEntities = addressEntities.AsQueryable().ExecuteQuery(newAddressEntityQuery)
                    .Select(a => a.Instance).ExecuteQuery(query);

                return filteredEntities.Select(a => new AddressInAddressBook(a));
            });

            // The dstNumber column's boolean is true for one-touch books, or for normal books that
            // use destination numbers. The buttonName column gets a string filter only for
            // one-touch books.
            this.Table(
                Column(a => a.DstNumber, X("addressbook.common.dstNumber"), false, AddrBookType.OneTouch == bookType ||
                                                                    (AddrBookType.Normal == bookType && useDstNumber),
                    null, "dstNumber",
                    Query(w => w.DstNumber, Filter: Filter(FilterSettings.FilterType.String))),
                Column(a => a.ButtonName, X("address.commom.buttonName"), true, AddrBookType.OneTouch == bookType,
                    null, "buttonName",
                    Query(w => w.ButtonName,
                        Filter: bookType == AddrBookType.OneTouch ? Filter(FilterSettings.FilterType.String) : null)),
                Column(a => a.Address.Name, X("address.common.addressName"), AddrBookType.Normal == bookType && useDstNumber, true,
                    null, "addressName",
                    Query(w => w.Address.Name, Filter: Filter(FilterSettings.FilterType.String))),
                Column(a => a.Address.AddressType, X("address.common.addressType"), false, true,
                    null, "addressType",
                    Query(
                        w => w.Address.AddressType,
                        Filter: Filter(FilterSettings.FilterType.Selection,
                            Param(X("address.common.addressType.email"), AddrType.Email.ToString()),
                            Param(X("address.common.addressType.fax"), AddrType.Fax.ToString()),
                            Param(X("address.common.addressType.file"), AddrType.File.ToString()),
                            Param(X("address.common.addressType.ifax"), AddrType.IFax.ToString())
                        ))));
        }
    }
}
