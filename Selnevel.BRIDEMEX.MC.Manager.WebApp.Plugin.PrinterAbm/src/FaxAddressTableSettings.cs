/*
 * Configures the table that lists fax address book entries, built on TableSettings with "abm" as
 * its second argument. The one-argument constructor calls DataFrom with a source limited to
 * AddrType.Fax and declares five columns. Each column ties a FaxAddress property to the matching
 * AddressEntity field, including dial data and URI. The two-argument constructor runs the
 * one-argument constructor first through this(Language). For a non-empty bookId, it then calls
 * DataFrom again with a lambda that also passes the book id. The column layout and calling order
 * match the email and file settings; only the type, the filter and the type-specific columns
 * differ.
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
		 * This class is used to create table for Fax address book
		 */
    public class FaxAddressTableSettings : TableSettings<FaxAddress, AddressEntity>
    {
        /**
         * Initializes a new instance of the FaxAddressTableSettings class.
         * @param Language
         * @param bookId is the selected book id which is displayed in the table
         */
        public FaxAddressTableSettings(string Language, Guid bookId) : this(Language)
        {
            // Guid.Empty skips the call below, leaving the type-only DataFrom call from the
            // chained constructor as the only one made.
            if (bookId != Guid.Empty)
            {
                // The chained constructor has already called DataFrom and built all five columns
                // before this line runs, so this book-scoped call always comes last. The captured
                // bookId and AddrType.Fax are passed to SqliteQueryHelper.DataFrom whenever the
                // lambda is invoked.
                DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<FaxAddress>(query, provider, bookId, AddrType.Fax), "");
            }
        }

        /**
         * Initializes a new instance of the FaxAddressTableSettings class.
         * @param language is the present language code
         */
        public FaxAddressTableSettings(string language) : base(language, "abm")
        {
            // Only the address type is passed here, with no book id. This is the call that the
            // two-argument constructor follows with its own DataFrom call.
            DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<FaxAddress>(query, provider, AddrType.Fax), "");
            // The columns run in this order: name, furigana, dial data, URI, access code. Each
            // binds a FaxAddress selector to an AddressEntity selector under a key such as
            // "dialData" or "uri". The furigana column depends on language.StartsWith("ja"), which
            // gives its fourth argument and its string filter for "ja-JP", but false and a null
            // filter for "en-US". A null language throws a NullReferenceException at this call.
            Table(//Columns
                Column(
                    FaxAddress => FaxAddress.Name,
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
                    FaxAddress => FaxAddress.Furigana,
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
                    FaxAddress => FaxAddress.DialData,
                    X("address.fax.dialData"),
                    false,
                    true,
                    null,
                    "dialData",
                    Query(
                        AddressEntity => AddressEntity.DialData,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true),
                Column(
                    FaxAddress => FaxAddress.Uri,
                    X("address.fax.uri"),
                    false,
                    true,
                    null,
                    "uri",
                    Query(
                        AddressEntity => AddressEntity.Uri,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true),
                Column(
                    FaxAddress => FaxAddress.AccessCode,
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
