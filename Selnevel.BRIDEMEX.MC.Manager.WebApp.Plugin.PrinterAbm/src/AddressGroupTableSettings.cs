/*
 * Builds the localized table of the addresses in one address book. Its data callback asks
 * PrinterAbmProvider for the book's addresses. A query holding LIKE-style filters takes a second
 * path: entities are loaded, filtered in memory by those filters, and then filtered again by the
 * full query. The book type decides whether the button-name column gets a filter.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    public class AddressGroupTableSettings : TableSettings<AddressInAddressBook, AddressBookAddressEntity>
    {
        public AddressGroupTableSettings(string language, AddrBookType bookType, Guid bookId) : base(language, "abm")
        {
            DataFrom<PrinterAbmProvider>((query, provider) =>
            {
                // A query with no LIKE-style filter goes straight to the provider, and a null
                // result becomes an empty sequence.
                if (!SqliteQueryHelper.IsLikeQuery(query))
                {
                    return provider.GetExistAddressesInAddressBook(bookId, query) ?? Array.Empty<AddressInAddressBook>();
                }
                var newQuery = SqliteQueryHelper.SeparateQuery(query);
                // Each entity is wrapped with its address name and furigana so that the LIKE
                // filters can be matched against those two strings in memory.
                var tmp = provider.GetExistAddressEntitiesInAddressBook(bookId, newQuery)?.Select(a => new SearchItem<string, string, AddressBookAddressEntity>(a.Address.Name, a.Address.Furigana, a))?.ToList();
                if (tmp == null || !tmp.Any())
                {
                    return Array.Empty<AddressInAddressBook>();
                }
                // Only the LIKE filters are kept, and every "Address." is removed from their
                // names; for example, Address.Name becomes Name so it refers to the wrapper's
                // field.
                newQuery = new Query(query.Filters.Where(f => SqliteQueryHelper.IsLikeFilter(f)).Select(f =>
                        new Filter()
                        {
                            Name = f.Name.Replace("Address.", ""),
                            Operation =  f.Operation,
                            Values = f.Values
                        }).ToArray());
                // This changes the caller's query object; its selectors are cleared before the
                // query is run again on the unwrapped entities.
                query.Selectors = null;
                return tmp.AsQueryable().ExecuteQuery(newQuery).Select(a => a.Instance).ExecuteQuery(query).Select(a => new AddressInAddressBook(a)).AsEnumerable();
            }, "");
            // The button-name flags and its string filter are enabled only for OneTouch books. The
            // address-type filter offers four fixed choices, each passing the enum name as its
            // value.
            Table(
                Column<string>(AddressesInAddressBook => AddressesInAddressBook.ButtonName, X("address.commom.buttonName"), true, bookType == AddrBookType.OneTouch, null, "buttonName", Query<string>(AddressBookAddressEntity => AddressBookAddressEntity.ButtonName, true, bookType == AddrBookType.OneTouch ? Filter(FilterSettings.FilterType.String) : null)),
                Column<string>(AddressesInAddressBook => AddressesInAddressBook.Address.Name, X("address.common.addressName"), false, true, null, "addressName", Query<string>(AddressBookAddressEntity => AddressBookAddressEntity.Address.Name, true, Filter(FilterSettings.FilterType.String))),
                Column<AddrType>(AddressesInAddressBook => AddressesInAddressBook.Address.AddressType, X("address.common.addressType"), false, true, null, "addressType", Query<string>(AddressBookAddressEntity => AddressBookAddressEntity.Address.AddressType, true, Filter(FilterSettings.FilterType.String,Param(X("address.common.addressType.email"),AddrType.Email.ToString()),Param(X("address.common.addressType.fax"),AddrType.Fax.ToString()),Param(X("address.common.addressType.file"),AddrType.File.ToString()),Param(X("address.common.addressType.ifax"),AddrType.IFax.ToString()))))
            );
        }
    }
}
