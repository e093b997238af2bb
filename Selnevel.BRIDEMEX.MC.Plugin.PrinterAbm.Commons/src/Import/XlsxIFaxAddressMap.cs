/*
 * Builds an IFaxAddress from one spreadsheet row, reading each field from the column named after
 * it. The fields form three groups: shared address data, mode flags, and separate black-and-white
 * and colour scan settings. Some of these pass through CheckEmptyString, CheckBool or
 * GetValueList, each with its own literal arguments. A bad AddressId is ignored, but any other
 * exception returns null for the whole row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    public class XlsxIFaxAddressMap : XlsxClassMap<IFaxAddress>
    {
        public override IFaxAddress ConvertFromString(IList<string> header, IList<string> row)
        {
            // Because each cell is found at its header's index, a row whose length differs from
            // the header's is refused before any parsing.
            if (header == null || row == null || header.Count() != row.Count())
            {
                return null;
            }
            var convertedObj = new IFaxAddress();

            try
            {
                try
                {
                    // Missing or malformed AddressId values are swallowed, so the row still
                    // imports with AddressId at the value the new object was created with.
                    convertedObj.AddressId = Guid.Parse(row[header.IndexOf("AddressId")]);
                }
                catch
                {

                }

                // Enum.Parse requires an exact, case-sensitive member name or a number; anything
                // else throws and drops the row.
                convertedObj.AddressType = (AddrType)Enum.Parse(typeof(AddrType), row[header.IndexOf("AddressType")]);
                convertedObj.Name = row[header.IndexOf("Name")];
                convertedObj.Furigana = row[header.IndexOf("Furigana")];
                convertedObj.AccessCode = row[header.IndexOf("AccessCode")];
                convertedObj.Protocol = row[header.IndexOf("Protocol")];
                convertedObj.EnablePartial = DataChecker.CheckBool(row[header.IndexOf("EnablePartial")], false);
                convertedObj.MailAddress = row[header.IndexOf("MailAddress")];
                // ToLower runs before CheckEmptyString and uses the current culture. A null cell
                // throws here, and the outer catch turns the row into null.
                convertedObj.IFaxMode = CsvFileTransform.CheckEmptyString(row[header.IndexOf("IFaxMode")].ToLower(), "simple");
                convertedObj.IsDirectMode = DataChecker.CheckBool(row[header.IndexOf("IsDirectMode")], true);
                // GetValueList takes one or more literals after the cell. BwResolution is the only
                // call here that passes two, "200x100" and "200x200".
                convertedObj.BwPaperSize = CsvFileTransform.GetValueList(row[header.IndexOf("BwPaperSize")], "a4");
                convertedObj.BwCompressionType = CsvFileTransform.GetValueList(row[header.IndexOf("BwCompressionType")], "mh");
                convertedObj.BwResolution = CsvFileTransform.GetValueList(row[header.IndexOf("BwResolution")], "200x100", "200x200");
                convertedObj.BwPixelType = row[header.IndexOf("BwPixelType")];
                convertedObj.BwBitsPerPixel = row[header.IndexOf("BwBitsPerPixel")];
                // BW_CL is filled between the two scan-setting groups, Bw fields above and Cl
                // fields below, each group built from its own columns.
                convertedObj.BW_CL = CsvFileTransform.CheckEmptyString(row[header.IndexOf("BW_CL")], "bw");

                convertedObj.ClPaperSize = CsvFileTransform.GetValueList(row[header.IndexOf("ClPaperSize")], "a4");
                // ClCompressionType is copied as it is, while its black-and-white counterpart goes
                // through GetValueList with "mh".
                convertedObj.ClCompressionType = row[header.IndexOf("ClCompressionType")];
                convertedObj.ClResolution = CsvFileTransform.GetValueList(row[header.IndexOf("ClResolution")], "200x200");
                convertedObj.ClPixelType = row[header.IndexOf("ClPixelType")];
                convertedObj.ClBitsPerPixel = row[header.IndexOf("ClBitsPerPixel")];
                convertedObj.TransSvcStr1 = row[header.IndexOf("TransSvcStr1")];
                convertedObj.TransSvcStr2 = row[header.IndexOf("TransSvcStr2")];
            }
            catch (Exception)
            {
                // Any other failure, such as a missing TransSvcStr2 column, discards every field
                // already read and returns null for this row.
                return null;
            }

            return convertedObj;
        }
    }
}
