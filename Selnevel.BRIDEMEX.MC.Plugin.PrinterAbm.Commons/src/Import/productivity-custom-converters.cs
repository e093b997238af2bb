/*
 * Contains CsvHelper converters and class maps that bind CSV columns by header name onto the four
 * address models. The Email, Fax, File and IFax maps each map AddressId through the Guid converter
 * and flag columns through the bool converter. Defaults set with .Default are used when a field is
 * empty. For bool members the converter also returns that default for unreadable text.
 */
using System;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    /// <summary>
    /// Convert.ToBoolean accepts only "true" or "false", in any case. Any other text, such as "1",
    /// "yes" or empty, returns the member map's configured Default.
    /// </summary>
    public class CustomCsvBoolConverter : DefaultTypeConverter
    {
        public override object ConvertFromString(string text, CsvHelper.IReaderRow row, MemberMapData memberMapData)
        {
            try
            {
                return Convert.ToBoolean(text);
            }
            catch
            {
                return memberMapData.Default;
            }
        }
    }

    /// <summary>
    /// Empty or malformed text gets a new random Guid instead of failing. No AddressId map sets a
    /// Default, so each such row gets its own distinct id.
    /// </summary>
    public class CustomCsvGuidConverter : DefaultTypeConverter
    {
        public override object ConvertFromString(string text, CsvHelper.IReaderRow row, MemberMapData memberMapData)
        {
            try
            {
                return new Guid(text);
            }
            catch
            {
                return Guid.NewGuid();
            }
        }
    }

    /// <summary>
    /// Each column name equals the member name. The eight mapped members match the eight fields of
    /// the email CSV header, which GetDelimiter counts.
    /// </summary>
    public class CsvEmailAddressMap : ClassMap<EmailAddress>
    {
        public CsvEmailAddressMap()
        {
            Map(m => m.AddressId)
                .Name("AddressId")
                .TypeConverter<CustomCsvGuidConverter>();

            Map(m => m.AddressType)
                .Name("AddressType");

            Map(m => m.Name)
                .Name("Name");

            Map(m => m.Furigana)
                .Name("Furigana");

            Map(m => m.AccessCode)
                .Name("AccessCode");

            Map(m => m.Protocol)
                .Name("Protocol");

            // With false as the Default, both an empty field and unreadable text give false.
            Map(m => m.EnablePartial)
                .Name("EnablePartial")
                .TypeConverter<CustomCsvBoolConverter>()
                .Default(false);

            Map(m => m.MailAddress)
                .Name("MailAddress");
        }
    }

    /// <summary>
    /// This map has seventeen members, the field count GetDelimiter compares for fax headers.
    /// </summary>
    public class CsvFaxAddressMap : ClassMap<FaxAddress>
    {
        public CsvFaxAddressMap()
        {
            Map(m => m.AddressId)
                .Name("AddressId")
                .TypeConverter<CustomCsvGuidConverter>();

            Map(m => m.AddressType)
                .Name("AddressType");

            Map(m => m.Name)
                .Name("Name");

            Map(m => m.Furigana)
                .Name("Furigana");

            Map(m => m.AccessCode)
                .Name("AccessCode");

            Map(m => m.Protocol)
                .Name("Protocol");

            Map(m => m.Password)
                .Name("Password");

            Map(m => m.DialData)
                .Name("DialData");

            Map(m => m.SubAddress)
                .Name("SubAddress");

            Map(m => m.FaxProtocol)
                .Name("FaxProtocol");

            // The string members get text defaults, so an empty cell becomes these fixed values
            // rather than an empty string.
            Map(m => m.ComMode)
                .Name("ComMode")
                .Default("domestic");

            // EnableECM is the only fax flag that defaults to true. UriFlag below defaults to
            // false.
            Map(m => m.EnableECM)
                .Name("EnableECM")
                .TypeConverter<CustomCsvBoolConverter>()
                .Default(true);

            Map(m => m.TxStartSpeed)
                .Name("TxStartSpeed")
                .Default("33600");

            Map(m => m.LineSelect)
                .Name("LineSelect")
                .Default("auto");

            Map(m => m.Uri)
                .Name("Uri");

            Map(m => m.UriComMode)
                .Name("UriComMode")
                .Default("ip_auto");

            Map(m => m.UriFlag)
                .Name("UriFlag")
                .TypeConverter<CustomCsvBoolConverter>()
                .Default(false);
        }
    }

    public class CsvFileAddressMap : ClassMap<FileAddress>
    {
        public CsvFileAddressMap()
        {
            Map(m => m.AddressId)
                .Name("AddressId")
                .TypeConverter<CustomCsvGuidConverter>();

            Map(m => m.AddressType)
                .Name("AddressType");

            Map(m => m.Name)
                .Name("Name");

            Map(m => m.Furigana)
                .Name("Furigana");

            Map(m => m.AccessCode)
                .Name("AccessCode");

            // Of the four maps, only the file map gives Protocol a default.
            Map(m => m.Protocol)
                .Name("Protocol")
                .Default("ftp");

            Map(m => m.HostName)
                .Name("HostName");

            Map(m => m.Password)
                .Name("Password");

            Map(m => m.UserName)
                .Name("UserName");

            Map(m => m.Path)
                .Name("Path");

            // RememberMe falls back to false for empty or unreadable text.
            Map(m => m.RememberMe)
                .Name("RememberMe")
                .TypeConverter<CustomCsvBoolConverter>()
                .Default(false);
        }
    }

    /// <summary>
    /// This map has twenty-three members, matching the IFax CSV header count used by GetDelimiter.
    /// </summary>
    public class CsvIFaxAddressMap : ClassMap<IFaxAddress>
    {
        public CsvIFaxAddressMap()
        {
            Map(m => m.AddressId)
                .Name("AddressId")
                .TypeConverter<CustomCsvGuidConverter>();

            Map(m => m.AddressType)
                .Name("AddressType");

            Map(m => m.Name)
                .Name("Name");

            Map(m => m.Furigana)
                .Name("Furigana");

            Map(m => m.AccessCode)
                .Name("AccessCode");

            Map(m => m.Protocol)
                .Name("Protocol");

            Map(m => m.EnablePartial)
                .Name("EnablePartial")
                .TypeConverter<CustomCsvBoolConverter>()
                .Default(false);

            Map(m => m.MailAddress)
                .Name("MailAddress");

            Map(m => m.IFaxMode)
                .Name("IFaxMode")
                .Default("simple");

            // IsDirectMode defaults to true, unlike EnablePartial above.
            Map(m => m.IsDirectMode)
                .Name("IsDirectMode")
                .TypeConverter<CustomCsvBoolConverter>()
                .Default(true);

            // Array members take array defaults. BwResolution below defaults to two entries and
            // ClResolution to one.
            Map(m => m.BwPaperSize)
                .Name("BwPaperSize")
                .Default(new string[] { "a4" });

            Map(m => m.BwCompressionType)
                .Name("BwCompressionType")
                .Default(new string[] { "mh" });

            Map(m => m.BwResolution)
                .Name("BwResolution")
                .Default(new string[] { "200x100", "200x200" });

            // BwPixelType, BwBitsPerPixel, ClCompressionType, ClPixelType, ClBitsPerPixel and both
            // TransSvcStr members have no Default set.
            Map(m => m.BwPixelType)
                .Name("BwPixelType");

            Map(m => m.BwBitsPerPixel)
                .Name("BwBitsPerPixel");

            Map(m => m.BW_CL)
                .Name("BW_CL")
                .Default("bw");

            Map(m => m.ClPaperSize)
                .Name("ClPaperSize")
                .Default(new string[] { "a4" });

            Map(m => m.ClCompressionType)
                .Name("ClCompressionType");

            Map(m => m.ClResolution)
                .Name("ClResolution")
                .Default(new string[] { "200x200" });

            Map(m => m.ClPixelType)
                .Name("ClPixelType");

            Map(m => m.ClBitsPerPixel)
                .Name("ClBitsPerPixel");

            Map(m => m.TransSvcStr1)
                .Name("TransSvcStr1");

            Map(m => m.TransSvcStr2)
                .Name("TransSvcStr2");
        }
    }
}
