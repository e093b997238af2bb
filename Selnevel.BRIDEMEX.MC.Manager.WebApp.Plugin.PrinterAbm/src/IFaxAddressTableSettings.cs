/*
 * Builds the table configuration for IFax addresses and supplies its rows from a
 * PrinterAbmProvider. The table settings hand data loading to SqliteQueryHelper, which passes a
 * query straight to the provider unless the database is SQLite and some filter uses a like
 * operation. In that case the provider gets only the non-like filters, the entities are loaded
 * into memory and the full query runs there. The constructor taking a book id chains to the
 * language constructor, so the columns are always defined, and then registers a source of
 * addresses not yet in that book.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static Selnevel.BRIDEMEX.MC.Commons.DbUtils.Filter;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    internal static class SqliteQueryHelper
    {
        /// <summary>
        /// A static readonly field is evaluated once, when the class is first used, so it reflects
        /// the configuration at that moment.
        /// </summary>
        internal static readonly bool IsSQLite = Config.Env.MigratorConf["databaseType"] == "sqlite";
        /// <summary>
        /// A filter using any of these four operations counts as a like filter.
        /// </summary>
        static Op[] LikeOps = { Op.like, Op.iLike, Op.not_like, Op.not_iLike };

        public static bool IsLikeFilter(Filter filter) => LikeOps.Contains(filter.Operation);

        public static bool IsLikeFilter(ICollection<Filter> filters) => filters.Any(f => IsLikeFilter(f));

        /// <summary>
        /// False for non-SQLite databases, a null query or null filters; true only when at least
        /// one filter uses a like operation.
        /// </summary>
        public static bool IsLikeQuery(Query query) => IsSQLite && query != null &&
            query.Filters != null && IsLikeFilter(query.Filters);

        /// <summary>
        /// Keeps the remaining filters in their order and copies the Selectors reference, so the
        /// provider query carries no like filter but keeps the selectors.
        /// </summary>
        public static Query SeparateQuery(Query query) => new Query(query.Filters.Where(f => !IsLikeFilter(f)).ToArray())
        {
            Selectors = query.Selectors
        };

        public static IEnumerable<T> DataFrom<T>(Query query, PrinterAbmProvider provider, AddrType addrType) 
            where T : AddressBase
        {
            // Without like filters the provider runs the whole query and already returns address
            // models, which are only cast to T.
            if (!IsLikeQuery(query)) return provider.GetAddresses(addrType, query).Select(a => (T)a);

            var q = SeparateQuery(query);
            // Cleared on the caller's query after q took its own reference, so the selectors apply
            // in the provider query and are not applied again in memory; the caller's query object
            // is changed by this.
            query.Selectors = null;
            // ToList runs the provider query first, then ExecuteQuery applies all filters in
            // memory, like and non-like alike, before each entity is mapped to an AddressBase and
            // cast to T. Example: with a like filter on the name and an equality filter on
            // accessCode, only the equality reaches the provider.
            return provider.GetAddressEntities(addrType, q).ToList().AsQueryable()
                .ExecuteQuery(query).Select(e => (T)e.MapToAddressBase());
        }

        public static IEnumerable<T> DataFrom<T>(Query query, PrinterAbmProvider provider, 
            Guid bookId, AddrType addrType) 
            where T : AddressBase
        {
            // Same two paths as the overload above, but the provider restricts results to
            // addresses not already in the given book.
            if (!IsLikeQuery(query)) return provider.GetNotExistAddressesInAddressBook(addrType, bookId, query).Select(a => (T)a);

            var q = SeparateQuery(query);
            query.Selectors = null;
            return provider.GetNotExistAddressEntitiesInAddressBook(addrType, bookId, q).ToList().AsQueryable()
                .ExecuteQuery(query).Select(e => (T)e.MapToAddressBase());
        }
    }

    public class IFaxAddressTableSettings : TableSettings<IFaxAddress, AddressEntity>
    {
        public IFaxAddressTableSettings(string Language, Guid bookId) : this(Language)
        {
            // An empty id leaves only the general source set by the chained constructor.
            if (bookId == Guid.Empty) return;

            // Runs after the chained constructor, so the columns and the general source are
            // already in place.
            DataFrom<PrinterAbmProvider>((query, provider) =>
            {
                return SqliteQueryHelper.DataFrom<IFaxAddress>(query, provider, bookId, AddrType.IFax);
            });
        }

        public IFaxAddressTableSettings(string language) : base(language, "abm")
        {
            DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<IFaxAddress>(query, provider, AddrType.IFax));

            // Four columns, none exportable, and only addressName is clickable. Furigana is shown
            // and gets a string filter only when the language starts with "ja", as in "ja-JP";
            // otherwise it is hidden and its filter is null.
            Table(
                Column(
                    IFaxAddress => IFaxAddress.Name,
                    X("address.common.addressName"),
                    Clickable: true,
                    Show: true,
                    Order: null,
                    Id: "addressName",
                    Query: Query(
                        AddressEntity => AddressEntity.Name,
                        true,
                        Filter(FilterSettings.FilterType.String)
                    ),
                    Exportable: false
                ),
                Column(
                    IFaxAddress => IFaxAddress.Furigana,
                    X("address.common.furigana"),
                    Clickable: false,
                    Show: language.StartsWith("ja"),
                    Order: null,
                    Id: "furigana",
                    Query: Query(
                        AddressEntity => AddressEntity.Furigana,
                        true,
                        language.StartsWith("ja") ? Filter(FilterSettings.FilterType.String) : null
                    ),
                    Exportable: false
                ),
                Column(
                    IFaxAddress => IFaxAddress.MailAddress,
                    X("address.ifax.mailAddr"),
                    Clickable: false,
                    Show: true,
                    Order: null,
                    Id: "mailAddress",
                    Query: Query(
                        AddressEntity => AddressEntity.MailAddress,
                        true,
                        Filter(FilterSettings.FilterType.String)
                    ),
                    Exportable: false
                ),
                Column(
                    IFaxAddress => IFaxAddress.AccessCode,
                    X("address.common.accessCode"),
                    Clickable: false,
                    Show: true,
                    Order: null,
                    Id: "accessCode",
                    Query: Query(
                        AddressEntity => AddressEntity.AccessCode,
                        true,
                        Filter(FilterSettings.FilterType.String)
                    ),
                    Exportable: false
                )
            );
        }
    }
}
