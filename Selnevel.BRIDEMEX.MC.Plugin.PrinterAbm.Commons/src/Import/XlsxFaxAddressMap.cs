/*
 * Builds a FaxAddress from one spreadsheet row, reading each field from the column whose header
 * carries its name. Plain text fields are copied as they are. Several dial and line settings go
 * through CheckEmptyString or CheckBool, each with its own fixed second argument. Only a failure
 * on AddressId is tolerated; any other exception turns the row into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    public class XlsxFaxAddressMap : XlsxClassMap<FaxAddress>
    {
        public override FaxAddress ConvertFromString(IList<string> header, IList<string> row)
        {
            // Headers and cells are paired by index, so unequal counts make every lookup
            // unreliable and the row is dropped.
            if (header == null || row == null || header.Count() != row.Count())
            {
                return null;
            }
            var convertedObj = new FaxAddress();
            try
            {
                try
                {
                    // A missing column or a value Guid.Parse rejects ends up here and is ignored,
                    // so the row still imports with AddressId left as the constructor set it.
                    convertedObj.AddressId = Guid.Parse(row[header.IndexOf("AddressId")]);
                }
                catch
                {

                }

                // The type name must match an AddrType member exactly, including case; otherwise
                // Enum.Parse throws and the whole row is lost.
                convertedObj.AddressType = (AddrType)Enum.Parse(typeof(AddrType), row[header.IndexOf("AddressType")]);
                convertedObj.Name = row[header.IndexOf("Name")];
                convertedObj.Furigana = row[header.IndexOf("Furigana")];
                convertedObj.AccessCode = row[header.IndexOf("AccessCode")];
                convertedObj.Protocol = row[header.IndexOf("Protocol")];
                convertedObj.Password = row[header.IndexOf("Password")];
                convertedObj.DialData = row[header.IndexOf("DialData")];
                convertedObj.SubAddress = row[header.IndexOf("SubAddress")];
                convertedObj.FaxProtocol = row[header.IndexOf("FaxProtocol")];
                // Each field gets its own literal, for example "domestic" for ComMode and "33600"
                // for TxStartSpeed. The two CheckBool calls differ as well: EnableECM passes true
                // and UriFlag passes false.
                convertedObj.ComMode = CsvFileTransform.CheckEmptyString(row[header.IndexOf("ComMode")], "domestic");
                convertedObj.EnableECM = DataChecker.CheckBool(row[header.IndexOf("EnableECM")], true);
                convertedObj.TxStartSpeed = CsvFileTransform.CheckEmptyString(row[header.IndexOf("TxStartSpeed")], "33600");
                convertedObj.LineSelect = CsvFileTransform.CheckEmptyString(row[header.IndexOf("LineSelect")], "auto");
                convertedObj.Uri = row[header.IndexOf("Uri")];
                convertedObj.UriComMode = CsvFileTransform.CheckEmptyString(row[header.IndexOf("UriComMode")], "ip_auto");
                convertedObj.UriFlag = DataChecker.CheckBool(row[header.IndexOf("UriFlag")], false);
            }
            catch (Exception)
            {
                // Unlike the inner catch, this one discards every value already assigned. A single
                // missing column, such as UriFlag, therefore rejects an otherwise complete fax
                // row.
                return null;
            }

            return convertedObj;
        }
    }
}
