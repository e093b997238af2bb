/*
 * Builds, for each of four address kinds (email, fax, i-fax and file), an XlsxExporterSettings
 * object that pairs a name string with a selector reading one value from an address. Every builder
 * starts with the same six entries: AddressId, AddressType, Name, Furigana, AccessCode and
 * Protocol. Each then adds the entries specific to its kind. Nothing is shared between calls,
 * since each method constructs and returns its own settings instance. For i-fax, array-valued
 * properties go through the private helper ConvetArrayListToStr, which turns them into one
 * comma-joined string so that those selectors return a string.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Export
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
    using Selnevel.BRIDEMEX.MC.Manager.Export;

    /// <summary>
    /// The Excel address settings.
    /// </summary>
    public static class ExcelAddressSettings
    {
        /// <summary>
        /// Get excel setting for email
        /// </summary>
        /// <returns>return setting of email</returns>
        public static XlsxExporterSettings<EmailAddress> GetExcelEmailSettings()
        {
            // A new settings object is constructed on every call, so callers can change the
            // returned instance without affecting what later calls return.
            var xRSettings = new XlsxExporterSettings<EmailAddress>();
            // Each Add pairs a name with a lambda that reads the value from the address. The type
            // argument matches the value the lambda returns, and each name string is spelled
            // exactly like the property it reads.
            xRSettings.Add<System.Guid>("AddressId", address => address.AddressId);
            xRSettings.Add<AddrType>("AddressType", address => address.AddressType);
            xRSettings.Add<string>("Name", address => address.Name);
            xRSettings.Add<string>("Furigana", address => address.Furigana);
            xRSettings.Add<string>("AccessCode", address => address.AccessCode);
            xRSettings.Add<string>("Protocol", address => address.Protocol);
            xRSettings.Add<string>("MailAddress", address => address.MailAddress);
            // EnablePartial is registered for email and i-fax, but not for fax or file.
            xRSettings.Add<bool>("EnablePartial", address => address.EnablePartial);
            return xRSettings;
        }

        /// <summary>
        /// Get excel setting for fax
        /// </summary>
        /// <returns>return setting of fax</returns>
        public static XlsxExporterSettings<FaxAddress> GetExcelFaxSettings()
        {
            // Fax settings repeat the six common entries and then add dial, URI, line and mode
            // entries. No MailAddress entry is registered here.
            var excelSettings = new XlsxExporterSettings<FaxAddress>();
            excelSettings.Add<System.Guid>("AddressId", address => address.AddressId);
            excelSettings.Add<AddrType>("AddressType", address => address.AddressType);
            excelSettings.Add<string>("Name", address => address.Name);
            excelSettings.Add<string>("Furigana", address => address.Furigana);
            excelSettings.Add<string>("AccessCode", address => address.AccessCode);
            excelSettings.Add<string>("Protocol", address => address.Protocol);
            // UriFlag, DialData and Uri are all registered unconditionally, so each exported fax
            // address carries all three whatever the flag holds.
            excelSettings.Add<bool>("UriFlag", address => address.UriFlag);
            excelSettings.Add<string>("DialData", address => address.DialData);
            excelSettings.Add<string>("Uri", address => address.Uri);
            excelSettings.Add<string>("SubAddress", address => address.SubAddress);
            excelSettings.Add<string>("Password", address => address.Password);
            excelSettings.Add<string>("UriComMode", address => address.UriComMode);
            excelSettings.Add<bool>("EnableECM", address => address.EnableECM);
            excelSettings.Add<string>("TxStartSpeed", address => address.TxStartSpeed);
            excelSettings.Add<string>("ComMode", address => address.ComMode);
            excelSettings.Add<string>("LineSelect", address => address.LineSelect);
            excelSettings.Add<string>("FaxProtocol", address => address.FaxProtocol);
            return excelSettings;
        }

        /// <summary>
        /// Get excel setting for i-fax
        /// </summary>
        /// <returns>return setting of i-fax</returns>
        public static XlsxExporterSettings<IFaxAddress> GetExcelIFaxSettings()
        {
            // The i-fax list is the longest of the four, with twenty-three entries, and mixes
            // plain string properties with array properties that are flattened.
            var excelSettings = new XlsxExporterSettings<IFaxAddress>();
            excelSettings.Add<System.Guid>("AddressId", address => address.AddressId);
            excelSettings.Add<AddrType>("AddressType", address => address.AddressType);
            excelSettings.Add<string>("Name", address => address.Name);
            excelSettings.Add<string>("Furigana", address => address.Furigana);
            excelSettings.Add<string>("AccessCode", address => address.AccessCode);
            excelSettings.Add<string>("Protocol", address => address.Protocol);
            excelSettings.Add<string>("MailAddress", address => address.MailAddress);
            excelSettings.Add<string>("IFaxMode", address => address.IFaxMode);
            excelSettings.Add<string>("TransSvcStr1", address => address.TransSvcStr1);
            excelSettings.Add<string>("TransSvcStr2", address => address.TransSvcStr2);
            excelSettings.Add<bool>("IsDirectMode", address => address.IsDirectMode);
            // BwPaperSize, BwCompressionType, BwResolution, ClPaperSize and ClResolution are
            // passed to ConvetArrayListToStr as string arrays and registered as string. For
            // example, {"A4","B4"} becomes "A4,B4".
            excelSettings.Add<string>("BwPaperSize", address => ConvetArrayListToStr(address.BwPaperSize));
            excelSettings.Add<string>("BwCompressionType", address => ConvetArrayListToStr(address.BwCompressionType));
            excelSettings.Add<string>("BwResolution", address => ConvetArrayListToStr(address.BwResolution));
            excelSettings.Add<bool>("EnablePartial", address => address.EnablePartial);
            excelSettings.Add<string>("BW_CL", address => address.BW_CL);
            excelSettings.Add<string>("ClPaperSize", address => ConvetArrayListToStr(address.ClPaperSize));
            excelSettings.Add<string>("ClResolution", address => ConvetArrayListToStr(address.ClResolution));
            excelSettings.Add<string>("BwPixelType", address => address.BwPixelType);
            excelSettings.Add<string>("BwBitsPerPixel", address => address.BwBitsPerPixel);
            // Unlike BwCompressionType, ClCompressionType is read directly as a string with no
            // joining step.
            excelSettings.Add<string>("ClCompressionType", address => address.ClCompressionType);
            excelSettings.Add<string>("ClPixelType", address => address.ClPixelType);
            excelSettings.Add<string>("ClBitsPerPixel", address => address.ClBitsPerPixel);
            return excelSettings;
        }

        /// <summary>
        /// Get excel setting for file
        /// </summary>
        /// <returns>return setting of file</returns>
        public static XlsxExporterSettings<FileAddress> GetExcelFileSettings()
        {
            // File settings use the six common entries followed by host, path, user name, the
            // RememberMe flag and the password.
            var excelSettings = new XlsxExporterSettings<FileAddress>();
            excelSettings.Add<System.Guid>("AddressId", address => address.AddressId);
            excelSettings.Add<AddrType>("AddressType", address => address.AddressType);
            excelSettings.Add<string>("Name", address => address.Name);
            excelSettings.Add<string>("Furigana", address => address.Furigana);
            excelSettings.Add<string>("AccessCode", address => address.AccessCode);
            excelSettings.Add<string>("Protocol", address => address.Protocol);
            excelSettings.Add<string>("HostName", address => address.HostName);
            excelSettings.Add<string>("Path", address => address.Path);
            excelSettings.Add<string>("UserName", address => address.UserName);
            excelSettings.Add<bool>("RememberMe", address => address.RememberMe);
            excelSettings.Add<string>("Password", address => address.Password);
            return excelSettings;
        }

        /// <summary>
        /// Convert array list to string.
        /// </summary>
        /// <param name="values">array value</param>
        /// <returns>string value.</returns>
        private static string ConvetArrayListToStr(string[] values)
        {
            {
                // Null and empty arrays both yield an empty string, so a missing list and a list
                // with no items look the same in the export.
                if (values == null || values.Length == 0)
                {
                    return string.Empty;
                }

                // Items are joined with a bare comma and no spaces. A null item inside a non-null
                // array becomes an empty segment, so {"A4", null, "B5"} gives "A4,,B5".
                return string.Join(",", values);
            }
        }
    }
}
