/*
 * Builds CSV column layouts for the plugin's address types: email, fax, iFax, file, and a flat
 * all-fields record type. Each getter creates a new settings object through a collection
 * initializer, adding one entry per column. An entry pairs a header name with a lambda that reads
 * the value from one address, plus a null third argument. Each layout for a single address type
 * starts with the same six identity columns (AddressId through Protocol) and then adds the fields
 * for its kind. The iFax layout passes its string-array properties through ConvetArrayListToStr so
 * each of those columns holds one joined string.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Export
{
    /// <summary>
    /// Holds no fields, so calls share no state, and every getter returns a new instance each time;
    /// a caller that changes one returned layout leaves later calls unaffected.
    /// </summary>
    public static class CsvAddressSettings
    {
        /// <summary>
        /// Email layout with eight columns: the six shared identity columns, then MailAddress and
        /// EnablePartial.
        /// </summary>
        public static Manager.Export.CsvExporterSettings<EmailAddress> GetCsvEmailSettings()
        {
            // The braces compile to a three-argument Add call per entry on CsvExporterSettings, in
            // the order written; an Add call that rejects an entry would throw here, before
            // anything is returned.
            Manager.Export.CsvExporterSettings<EmailAddress> emailSettings = new Manager.Export.CsvExporterSettings<EmailAddress>
            {
                { "AddressId", address => address.AddressId, null },
                { "AddressType", address => address.AddressType, null },
                { "Name", address => address.Name, null },
                { "Furigana", address => address.Furigana, null },
                { "AccessCode", address => address.AccessCode, null },
                { "Protocol", address => address.Protocol, null },
                { "MailAddress", address => address.MailAddress, null },
                { "EnablePartial", address => address.EnablePartial, null },
            };
            return emailSettings;
        }

        /// <summary>
        /// Fax layout with seventeen columns: the six shared ones followed by eleven dialling and
        /// transmission fields, from UriFlag through FaxProtocol.
        /// </summary>
        public static Manager.Export.CsvExporterSettings<FaxAddress> GetCsvFaxSettings()
        {
            // Password is read straight from the address with no masking, so whatever the
            // FaxAddress holds goes into that column.
            Manager.Export.CsvExporterSettings<FaxAddress> faxSettings = new Manager.Export.CsvExporterSettings<FaxAddress>
            {
                { "AddressId", address => address.AddressId, null },
                { "AddressType", address => address.AddressType, null },
                { "Name", address => address.Name, null },
                { "Furigana", address => address.Furigana, null },
                { "AccessCode", address => address.AccessCode, null },
                { "Protocol", address => address.Protocol, null },
                { "UriFlag", address => address.UriFlag, null },
                { "DialData", address => address.DialData, null },
                { "Uri", address => address.Uri, null },
                { "SubAddress", address => address.SubAddress, null },
                { "Password", address => address.Password, null },
                { "UriComMode", address => address.UriComMode, null },
                { "EnableECM", address => address.EnableECM, null },
                { "TxStartSpeed", address => address.TxStartSpeed, null },
                { "ComMode", address => address.ComMode, null },
                { "LineSelect", address => address.LineSelect, null },
                { "FaxProtocol", address => address.FaxProtocol, null },
            };
            // A new collection is returned on every call, so two fax exports never share one
            // settings object.
            return faxSettings;
        }

        /// <summary>
        /// iFax layout with twenty-three columns, the widest of the four single-type layouts.
        /// </summary>
        public static Manager.Export.CsvExporterSettings<IFaxAddress> GetCsvIFaxSettings()
        {
            // The paper size, compression and resolution columns (the Bw ones, plus ClPaperSize
            // and ClResolution) are string arrays passed through ConvetArrayListToStr; the pixel
            // type, bits per pixel and ClCompressionType columns are read as they are.
            Manager.Export.CsvExporterSettings<IFaxAddress> ifaxSettings = new Manager.Export.CsvExporterSettings<IFaxAddress>
            {
                { "AddressId", address => address.AddressId, null },
                { "AddressType", address => address.AddressType, null },
                { "Name", address => address.Name, null },
                { "Furigana", address => address.Furigana, null },
                { "AccessCode", address => address.AccessCode, null },
                { "Protocol", address => address.Protocol, null },
                { "MailAddress", address => address.MailAddress, null },
                { "IFaxMode", address => address.IFaxMode, null },
                { "TransSvcStr1", address => address.TransSvcStr1, null },
                { "TransSvcStr2", address => address.TransSvcStr2, null },
                { "IsDirectMode", address => address.IsDirectMode, null },
                { "BwPaperSize", address => ConvetArrayListToStr(address.BwPaperSize), null },
                { "BwCompressionType", address => ConvetArrayListToStr(address.BwCompressionType), null },
                { "BwResolution", address => ConvetArrayListToStr(address.BwResolution), null },
                { "EnablePartial", address => address.EnablePartial, null },
                { "BW_CL", address => address.BW_CL, null },
                { "ClPaperSize", address => ConvetArrayListToStr(address.ClPaperSize), null },
                { "ClResolution", address => ConvetArrayListToStr(address.ClResolution), null },
                { "BwPixelType", address => address.BwPixelType, null },
                { "BwBitsPerPixel", address => address.BwBitsPerPixel, null },
                { "ClCompressionType", address => address.ClCompressionType, null },
                { "ClPixelType", address => address.ClPixelType, null },
                { "ClBitsPerPixel", address => address.ClBitsPerPixel, null },
            };
            // The joined array columns contain commas, the same character as a CSV field
            // separator.
            return ifaxSettings;
        }

        /// <summary>
        /// File layout with eleven columns: the six shared ones, then HostName, Path, UserName,
        /// RememberMe and Password.
        /// </summary>
        public static Manager.Export.CsvExporterSettings<FileAddress> GetCsvFileSettings()
        {
            // UserName and Password are copied as they are, so the CSV shows whatever the
            // FileAddress holds.
            Manager.Export.CsvExporterSettings<FileAddress> fileSettings = new Manager.Export.CsvExporterSettings<FileAddress>
            {
                { "AddressId", address => address.AddressId, null },
                { "AddressType", address => address.AddressType, null },
                { "Name", address => address.Name, null },
                { "Furigana", address => address.Furigana, null },
                { "AccessCode", address => address.AccessCode, null },
                { "Protocol", address => address.Protocol, null },
                { "HostName", address => address.HostName, null },
                { "Path", address => address.Path, null },
                { "UserName", address => address.UserName, null },
                { "RememberMe", address => address.RememberMe, null },
                { "Password", address => address.Password, null },
            };
            return fileSettings;
        }

        /// <summary>
        /// Flat layout with forty-nine lowercase columns read from AddressCsvInfo, with one column
        /// for each field the other layouts use across all address kinds, plus fields such as
        /// member, uuid and the login and group names.
        /// </summary>
        public static Manager.Export.CsvExporterSettings<AddressCsvInfo> GetAddressCsvInfoSettings()
        {
            // These lowercase headers (objectclass, cn, cnread, and so on) differ from the
            // PascalCase headers above, so this layout's output differs from the single-type
            // layouts' output.
            Manager.Export.CsvExporterSettings<AddressCsvInfo> addressCsvInfoSettings = new Manager.Export.CsvExporterSettings<AddressCsvInfo>
            {
                { "objectclass", address => address.Objectclass, null },
                { "cn", address => address.Cn, null },
                { "cnread", address => address.Cnread, null },
                { "cnshort", address => address.Cnshort, null },
                { "subdbid", address => address.Subdbid, null },
                { "mailaddress", address => address.Mailaddress, null },
                { "dialdata", address => address.Dialdata, null },
                { "uri", address => address.Uri, null },
                { "url", address => address.Url, null },
                { "path", address => address.Path, null },
                { "protocol", address => address.Protocol, null },
                { "username", address => address.Username, null },
                { "pwd", address => address.Pwd, null },
                { "member", address => address.Member, null },
                { "indxid", address => address.Indxid, null },
                { "enablepartial", address => address.Enablepartial, null },
                { "sub", address => address.Sub, null },
                { "faxprotocol", address => address.Faxprotocol, null },
                { "ecm", address => address.Ecm, null },
                { "txstartspeed", address => address.Txstartspeed, null },
                { "commode", address => address.Commode, null },
                { "lineselect", address => address.Lineselect, null },
                { "uricommode", address => address.Uricommode, null },
                { "uriflag", address => address.Uriflag, null },
                { "pwdinputflag", address => address.Pwdinputflag, null },
                { "ifaxmode", address => address.Ifaxmode, null },
                { "transsvcstr1", address => address.Transsvcstr1, null },
                { "transsvcstr2", address => address.Transsvcstr2, null },
                { "ifaxdirectmode", address => address.Ifaxdirectmode, null },
                { "documenttype", address => address.Documenttype, null },
                { "bwpapersize", address => address.Bwpapersize, null },
                { "bwcompressiontype", address => address.Bwcompressiontype, null },
                { "bwpixeltype", address => address.Bwpixeltype, null },
                { "bwbitsperpixel", address => address.Bwbitsperpixel, null },
                { "bwresolution", address => address.Bwresolution, null },
                { "clpapersize", address => address.Clpapersize, null },
                { "clcompressiontype", address => address.Clcompressiontype, null },
                { "clpixeltype", address => address.Clpixeltype, null },
                { "clbitsperpixel", address => address.Clbitsperpixel, null },
                { "clresolution", address => address.Clresolution, null },
                { "accesscode", address => address.Accesscode, null },
                { "uuid", address => address.UUid, null },
                { "cnreadlang", address => address.Cnreadlang, null },
                { "enablesfp", address => address.Enablesfp, null },
                { "memberobjectuuid", address => address.Memberobjectuuid, null },
                { "loginusername", address => address.Loginusername, null },
                { "logindomainname", address => address.Logindomainname, null },
                { "usergroupname", address => address.Usergroupname, null },
                { "personalid", address => address.Personalid, null },
            };
            // Like the other getters, this builds a new collection for each call.
            return addressCsvInfoSettings;
        }

        /// <summary>
        /// Flattens a string array into one CSV cell; the public callers here are the iFax array
        /// columns, for example a BwPaperSize of {"A4", "B5"} becomes "A4,B5".
        /// </summary>
        public static string ConvetArrayListToStr(string[] values)
        {
            // A null array and an empty array both give the same empty string, so the exported
            // cell cannot show which of the two the address held.
            if (values == null || values.Length == 0)
            {
                return string.Empty;
            }

            // string.Join writes null elements as empty text, so {"A4", null} becomes "A4,", and a
            // one-element array comes back as that element with no comma.
            return string.Join(",", values);
        }
    }
}
