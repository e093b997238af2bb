/*
 * Builds a FileAddress from one spreadsheet row by looking up each column through its header text.
 * AddressId failures are tolerated, and every other exception makes the method return null for
 * that row. Protocol and RememberMe get fixed second arguments, "ftp" and false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    public class XlsxFileAddressMap : XlsxClassMap<FileAddress>
    {
        public override FileAddress ConvertFromString(IList<string> header, IList<string> row)
        {
            // Rows shorter or longer than the header row are refused, because values are fetched
            // by the header's index.
            if (header == null || row == null || header.Count() != row.Count())
            {
                return null;
            }
            var convertedObj = new FileAddress();

            try
            {
                try
                {
                    // Parse failures and lookup failures for AddressId are caught and ignored, so
                    // such a row still imports with AddressId at its initial value.
                    convertedObj.AddressId = Guid.Parse(row[header.IndexOf("AddressId")]);
                }
                catch
                {

                }

                // A wrongly cased or unknown type name throws here, and the outer catch then
                // rejects the row.
                convertedObj.AddressType = (AddrType)Enum.Parse(typeof(AddrType), row[header.IndexOf("AddressType")]);
                convertedObj.Name = row[header.IndexOf("Name")];
                convertedObj.Furigana = row[header.IndexOf("Furigana")];
                convertedObj.AccessCode = row[header.IndexOf("AccessCode")];
                // In this map Protocol passes through CheckEmptyString with "ftp"; the other maps
                // copy Protocol unchanged.
                convertedObj.Protocol = CsvFileTransform.CheckEmptyString(row[header.IndexOf("Protocol")], "ftp");
                convertedObj.HostName = row[header.IndexOf("HostName")];
                convertedObj.Password = row[header.IndexOf("Password")];
                convertedObj.UserName = row[header.IndexOf("UserName")];
                convertedObj.Path = row[header.IndexOf("Path")];
                convertedObj.RememberMe = DataChecker.CheckBool(row[header.IndexOf("RememberMe")], false);
            }
            catch (Exception)
            {
                // Returns null rather than a partly filled FileAddress, so callers never get an
                // object with some fields missing.
                return null;
            }

            return convertedObj;
        }
    }
}
