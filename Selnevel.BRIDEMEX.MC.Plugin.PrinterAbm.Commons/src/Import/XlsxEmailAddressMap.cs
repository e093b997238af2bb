/*
 * Builds an EmailAddress from one spreadsheet row by finding each field's column through its
 * header name, so the order of columns in the sheet does not matter. A bad AddressId is ignored,
 * but any other exception in the mapping discards the whole row and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    public class XlsxEmailAddressMap : XlsxClassMap<EmailAddress>
    {
        public override EmailAddress ConvertFromString(IList<string> header, IList<string> row)
        {
            // Cells are matched to headers by position, so a row whose length differs from the
            // header's cannot be read and is rejected.
            if (header == null || row == null || header.Count() != row.Count())
            {
                return null;
            }
            var convertedObj = new EmailAddress();

            try
            {
                try
                {
                    // IndexOf returns the first matching header, or -1 if the column is absent.
                    // Any exception here, whether from that lookup or from Guid.Parse, is
                    // swallowed, and AddressId keeps the value the new object started with.
                    convertedObj.AddressId = Guid.Parse(row[header.IndexOf("AddressId")]);
                }
                catch
                {

                }

                // Enum.Parse is case-sensitive and also accepts numeric text, so "7" parses even
                // when no member has that value. Empty or unknown names throw.
                convertedObj.AddressType = (AddrType)Enum.Parse(typeof(AddrType), row[header.IndexOf("AddressType")]);
                convertedObj.Name = row[header.IndexOf("Name")];
                convertedObj.Furigana = row[header.IndexOf("Furigana")];
                convertedObj.AccessCode = row[header.IndexOf("AccessCode")];
                convertedObj.Protocol = row[header.IndexOf("Protocol")];
                convertedObj.EnablePartial = DataChecker.CheckBool((row[header.IndexOf("EnablePartial")]), false);
                convertedObj.MailAddress = row[header.IndexOf("MailAddress")];
            }
            catch (Exception)
            {
                return null;
            }

            return convertedObj;
        }
    }
}
