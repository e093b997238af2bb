/*
 * Configures the table that lists email address book entries, built on the shared TableSettings
 * base with "abm" as its second argument. The one-argument constructor calls DataFrom with a
 * source limited to AddrType.Email and declares four columns. Each column links an EmailAddress
 * property to the matching AddressEntity field. The two-argument constructor first runs the
 * one-argument constructor through this(language). When bookId is not empty, it then calls
 * DataFrom a second time with a lambda that also carries the book id.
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
		 * This class is used to create table for email address book
		 */
    public class EmailAddressTableSettings : TableSettings<EmailAddress, AddressEntity>
    {
        /**
         * Initializes a new instance of the EmailAddressTableSettings class.
         * @param language
         * @param bookId is the selected book id which is displayed in the table
         */
        public EmailAddressTableSettings(string language, Guid bookId) : this(language)
        {
            // With Guid.Empty the call below is skipped, so the only DataFrom call made is the
            // type-only one from the chained constructor.
            if (bookId != Guid.Empty)
            {
                // This runs after the chained constructor has already called DataFrom and built
                // the columns, so the book-scoped call always comes second. The lambda captures
                // bookId and hands it, together with AddrType.Email, to SqliteQueryHelper.DataFrom
                // whenever the lambda is invoked.
                DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<EmailAddress>(query, provider, bookId, AddrType.Email), "");
            }
        }

        /**
         * Initializes a new instance of the EmailAddressTableSettings class.
         * @param language is the present language code
         */
        public EmailAddressTableSettings(string language) : base(language, "abm")
        {
            // Passing only AddrType.Email selects addresses of that type without naming a book.
            // The two-argument constructor relies on this call having run before its own.
            DataFrom<PrinterAbmProvider>((query, provider) => SqliteQueryHelper.DataFrom<EmailAddress>(query, provider, AddrType.Email), "");
            // Each Column pairs a selector on EmailAddress with a Query selector on AddressEntity
            // and a key string such as "mailAddress". The lambda parameters are simply named after
            // the types they receive. Only the furigana column varies: language.StartsWith("ja")
            // sets both its fourth argument and whether it gets a string filter. For example,
            // "ja-JP" gives true and a filter, while "en-US" gives false and null. Because
            // StartsWith is called on language, a null language throws a NullReferenceException
            // here.
            Table(//Columns
                Column(
                    EmailAddress => EmailAddress.Name,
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
                    EmailAddress => EmailAddress.Furigana,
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
                    EmailAddress => EmailAddress.MailAddress,
                    X("address.email.mailAddress"),
                    false,
                    true,
                    null,
                    "mailAddress",
                    Query(
                        AddressEntity => AddressEntity.MailAddress,
                        true,
                        Filter(FilterSettings.FilterType.String)),
                    null,
                    true),
                Column(
                    EmailAddress => EmailAddress.AccessCode,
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
