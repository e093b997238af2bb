/*
 * Configures the tables for the address-book screens. Each settings class passes the caller's
 * language and "abm" to its base, then declares its columns with a value selector, a header text
 * from X, positional flags and the key string the client uses. Three classes register a
 * PrinterAbmProvider data source through DataFrom. In the entity-backed tables, Query maps a
 * display column onto an AddressBookEntity or AddressBookSetEntity property, so search and
 * filtering act on entity fields. AddressBookForTable is the row shape built from each
 * AddressBookEntity and serialized as JSON.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using AddrBookType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrBookType;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    #region AddressBookBackupTableSettings

    /// <summary>
    /// An untyped table with one column, marked filterable and sortable. It registers no data
    /// source here, and the client addresses the column by the key string exactly as spelled.
    /// </summary>
    public class AddressBookBackupTableSettings : TableSettings
    {
        public AddressBookBackupTableSettings(string Language) : base(Language, "abm")
        {
            Table(Column("adressbookName", X("addressbookset.common.device-addressBook"),
                filterable: true, sortable: true));
        }
    }

    #endregion

    #region AddressBookDeliveryTaskLogTableSettings

    /// <summary>
    /// Describes result rows of an address-book delivery task, with columns keyed "type" and
    /// "result". No DataFrom call is made in this constructor.
    /// </summary>
    public class
        AddressBookDeliveryTaskLogTableSettings : TableSettings<AddressBookDeliveryResultDto>
    {
        public AddressBookDeliveryTaskLogTableSettings(string language) : base(language,
            "abm")
        {
            Table(
                Column(book => book.Settype, X("addrbook.type"), false, true, null, "type"),
                Column(book => book.AddrBookResult, X("addrbook.result"), false, true, null, "result")
            );
        }
    }

    #endregion

    #region AddressBookDistributeTableSettings

    /// <summary>
    /// Uses the same data source and columns as AddressBookSetSummaryTableSettings. The only
    /// difference is the third argument of the name column: false here, true there.
    /// </summary>
    public class AddressBookDistributeTableSettings :
        TableSettings<AddressBookSetSummary, AddressBookSetEntity>
    {
        public AddressBookDistributeTableSettings(string language) :
            base(language, "abm")
        {
            // The callback captures the constructor's language, so summaries are fetched for the
            // caller's language. ToList runs the provider query inside the callback instead of
            // returning a deferred sequence.
            DataFrom<PrinterAbmProvider>((query, provider) =>
            {
                return provider.GetAddressBookSummaries(language, query).ToList();
            });

            Table(
                Column(addressBookSet => addressBookSet.Name,
                    X("addressbookset.common.linkname"),
                    false, true, null, "linkName",
                    Query<string>(
                        AddressBookSetEntity => AddressBookSetEntity.Name,
                        searchable: true)),
                Column(addressBookSet => addressBookSet.AddressBookCount,
                    X("addressbookset.common.addressbooksTotalnum"), false,
                    true, null, "addressBookCount"),
                Column(addressBookSet => addressBookSet.AddressCount,
                    X("addressbook-sets.component.address-num"), false,
                    true, null, "addressCount"),
                Column(addressBookSet => addressBookSet.RelatedDevice,
                    X("addressbook-sets.component.device-relation"), false,
                    true, null, "deviceRelation")
            );
        }
    }

    #endregion

    #region AddressBookSetSummaryTableSettings

    public class AddressBookSetSummaryTableSettings :
        TableSettings<AddressBookSetSummary, AddressBookSetEntity>
    {
        public AddressBookSetSummaryTableSettings(string language) : base(language,
            "abm")
        {
            DataFrom<PrinterAbmProvider>((query, provider) =>
            {
                return provider.GetAddressBookSummaries(language, query).ToList();
            });

            Table(
                Column(addressBookSet => addressBookSet.Name,
                    X("addressbookset.common.linkname"),
                    true, true, null, "linkName",
                    Query<string>(
                        AddressBookSetEntity => AddressBookSetEntity.Name,
                        searchable: true)),
                Column(addressBookSet => addressBookSet.AddressBookCount,
                    X("addressbookset.common.addressbooksTotalnum"), false,
                    true, null, "addressBookCount"),
                Column(addressBookSet => addressBookSet.AddressCount,
                    X("addressbook-sets.component.address-num"), false,
                    true, null, "addressCount"),
                Column(addressBookSet => addressBookSet.RelatedDevice,
                    X("addressbook-sets.component.device-relation"), false,
                    true, null, "deviceRelation")
            );
        }
    }

    #endregion

    #region AddressBookTableSettings

    public class
        AddressBookTableSettings : TableSettings<AddressBookForTable, AddressBookEntity>
    {
        public AddressBookTableSettings(string language) : base(language, "abm")
        {
            DataFrom<PrinterAbmProvider>((query, provider) =>
            {
                // Splits the work when IsLikeQuery holds. The provider receives the query returned
                // by SeparateQuery, and the original query is then applied in memory to the
                // materialized list.
                if (SqliteQueryHelper.IsLikeQuery(query))
                {
                    var newQuery = SqliteQueryHelper.SeparateQuery(query);
                    // Selectors is cleared on the original query before the in-memory ExecuteQuery
                    // pass. The projection to AddressBookForTable is built afterwards.
                    query.Selectors = null;

                    var uncompleteData = provider.GetAddressBooksForTable(newQuery);

                    var entities = uncompleteData.ToList().AsQueryable().ExecuteQuery(query);

                    // Builds the expression entity => new AddressBookForTable(entity) by
                    // reflection, so the projection runs as an IQueryable Select. If the
                    // single-argument constructor is changed, GetConstructor returns null and
                    // Expression.New throws.
                    var parameter = Expression.Parameter(typeof(AddressBookEntity), "entity");
                    return entities.Select(Expression.Lambda<Func<AddressBookEntity, AddressBookForTable>>(
                        Expression.New(typeof(AddressBookForTable).GetConstructor(new[] { typeof(AddressBookEntity) }), parameter),
                        parameter
                        )
                    );
                }

                // For other queries, the provider runs the whole query and each entity is wrapped
                // directly.
                return provider.GetAddressBooksForTable(query).Select((AddressBookEntity entity) => new AddressBookForTable(entity));
            });

            // The name column gets a default Filter(). The type column exposes the entity's int
            // Type as a selection filter with the two values AddrBookType.Normal and
            // AddrBookType.OneTouch.
            Table(
                Column(AddressBook => AddressBook.Name, X("addressbook.common.addressBookName.normal"),
                    true, true, null, "addressBookName",
                    Query<string>(
                        AddressBookEntity => AddressBookEntity.Name,
                        searchable: true,
                        Filter: Filter()
                    )),
                Column(AddressBook => AddressBook.Type, X("addressbook.common.addressBookType"), false,
                    true, null, "addressBookType",
                    Query<int>(
                        AddressBookEntity => AddressBookEntity.Type,
                        searchable: true,
                        Filter: Filter(FilterSettings.FilterType.Selection,
                            Param(X("select.addressbook.type.Normal"), AddrBookType.Normal),
                            Param(X("select.addressbook.type.OneTouch"), AddrBookType.OneTouch)
                        )
                    )),
                Column(AddressBook => AddressBook.AddressCounts, X("addressbook.common.addressBookCount"), false,
                    true, null, "addressCount")
            );
        }
    }

    /// <summary>
    /// A row for the address-book table, copied from an AddressBookEntity when it is constructed.
    /// </summary>
    public class AddressBookForTable
    {
        public AddressBookForTable(AddressBookEntity i_entity)
        {
            BookId = i_entity.BookId;
            Name = i_entity.Name;
            // Enum.ToObject converts the stored int without a range check. A number not defined in
            // AddrBookType still yields an enum value, and StringEnumConverter writes such a value
            // as a number instead of a name.
            Type = (AddrBookType)Enum.ToObject(typeof(AddrBookType), i_entity.Type);
            // Adds the group count to the address count, treating a null collection as 0. For
            // example, 2 groups and 5 addresses give 7, and null groups with 5 addresses give 5.
            AddressCounts = (i_entity.Groups == null ? 0 : i_entity.Groups.ToList().Count) + (i_entity.Addresses == null ? 0 : i_entity.Addresses.ToList().Count);
            UseDstNumber = i_entity.UseDstNumber;
        }

        /// <summary>
        /// The JsonProperty names fix the camel-case keys the client reads, whatever the C#
        /// property names are.
        /// </summary>
        [JsonProperty("bookId")]
        public Guid BookId { get; set; }

        /**
         *    display name
         */
        [JsonProperty("name")]
        public string Name { get; set; }

        /**
         *    Address book type
         */
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AddrBookType Type { get; set; }

        /**
         *    AddressCounts
         */
        [JsonProperty("addressCounts")]
        public int AddressCounts { get; set; }

        /**
         *    set all address list used coordinating number 
         */
        [JsonProperty("useDstNumber")]
        public bool UseDstNumber { get; set; }
    }

    #endregion
}
