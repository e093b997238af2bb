/*
 * Holds the values of an address book file's "#" header entries and turns two of them into usable
 * settings. The crypto version becomes a PWDLevel and the character set becomes an Encoding. Each
 * instance method passes its property to a static overload that takes the raw string.
 */
using System;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    public class FileHeader
    {
        public const string ADDRESSBOOK_VERSION = "# Selnevel AddressBook version";
        public const string ADDRESSBOOK_CSV_VERSION = "# Selnevel AddressBook CSV version";
        public const string CHARTSET = "# CharSet";
        public const string SUB_ADDRESSBOOK_NAME = "# SubAddressBookName";
        public const string DB_VERSION = "# DB Version";
        public const string CRYPTO_VERSION = "# Crypto Version";
        public const string CRYPTO_ATTRIBUTE = "# Crypto Attribute";

        public const string ENCRYPT_Level1 = "1";
        public const string ENCRYPT_Level2 = "2";

        public string AddressBookVersion { get; set; }
        public string CharSet { get; set; }
        public string SubAddressBookName { get; set; }
        public string DbVersion { get; set; }
        public string CryptoVersion { get; set; }
        public string CryptoAttr { get; set; }

        private const string ADDRESSBOOK_CHARSET_WINDOWS = "WCP";
        private const string WINDOWS_CHARSET = "Windows-";
        public PWDLevel GetEncryptLevel() => GetEncryptLevel(CryptoVersion);
        /// <summary>
        /// Only the exact strings "1" and "2" select a level. Anything else, including null, empty
        /// or " 1", means NoEncryption.
        /// </summary>
        public static PWDLevel GetEncryptLevel(string cryptoVersion)
        {
            if (cryptoVersion == ENCRYPT_Level1)
                return PWDLevel.level1;
            else if (cryptoVersion == ENCRYPT_Level2)
                return PWDLevel.level2;
            return PWDLevel.NoEncryption;
        }
        
        public Encoding GetEncoding() => GetEncoding(CharSet);
        /// <summary>
        /// A null or empty name gives UTF-8, as does any name Encoding.GetEncoding rejects, so an
        /// unknown charset falls back instead of throwing.
        /// </summary>
        public static Encoding GetEncoding(string charSet)
        {
            if (string.IsNullOrEmpty(charSet))
                return Encoding.GetEncoding("utf-8");
            var scharset = ConvertCharSet(charSet);
            try
            {
                return Encoding.GetEncoding(scharset);
            }
            catch
            {
                // Treat an invalid character set value as UTF-8
                return Encoding.GetEncoding("utf-8");
            }
        }

        private static string ConvertCharSet(string charset)
        {
            if (string.IsNullOrEmpty(charset))
                return charset;
            // Only the leading "WCP" prefix and its dash are rewritten,
            // so "WCP-1252" becomes "Windows-1252" before the encoding lookup.
            if (charset.StartsWith(ADDRESSBOOK_CHARSET_WINDOWS))
                // WCP-XXX to Windows-XXX
                return WINDOWS_CHARSET + charset.Substring(ADDRESSBOOK_CHARSET_WINDOWS.Length).TrimStart('-');
            return charset;
        }
    }
}
