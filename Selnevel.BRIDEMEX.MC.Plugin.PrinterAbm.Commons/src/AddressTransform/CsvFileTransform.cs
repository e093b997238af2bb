/*
 * Converts between a printer address-book CSV and the plugin's address models; the CSV has comment
 * header lines and then a table that CsvHelper can read. On reading, the caller's stream is copied
 * into memory and then rewound to position 0, and the encoding is detected. AbkFileTransform then
 * consumes the header, and the rows are mapped through DeviceCsvAddressMap into AddressCsvInfo
 * records. Those records are either decrypted and converted by object class, or assembled into an
 * AddressBook whose groups are resolved by index number. On writing, AbkFileTransform first
 * re-encodes the source with passwords stripped or encrypted, then a fresh header is written and
 * each decoded record is exported as a CSV row after it. All members are static and share no
 * mutable state.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Selnevel.BRIDEMEX.MC.Manager.Export;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Export;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExportAddressBookManager = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.ExportAddressBook;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    public static class CsvFileTransform
    {
        /// <summary>
        /// Flag words that IsEnabel compares against after trimming and lowercasing, before it
        /// falls back to bool.Parse.
        /// </summary>
        private const string Enable = "on";
        private const string NotEnable = "off";
        /// <summary>
        /// Column separator given to CsvReader in both read paths.
        /// </summary>
        private const string Delimiter = ",";
        /// <summary>
        /// Bracket pair that RemoveBrackets strips from any field it is given, not only
        /// sub-addresses, e.g. "[0312]" becomes "0312".
        /// </summary>
        private const string SubAddressStart = "[";

        private const string SubAddressEnd = "]";
        #region csv format strings
        /// <summary>
        /// Prefixes of the comment lines WriteHeader emits before the column row;
        /// SUB_ADDRESSBOOK_NAME without its colon and space is the key GetAddressBook looks up to
        /// tell a named book from a one-touch one.
        /// </summary>
        private const string ADDRESSBOOK_VERSION_VALUE = "0x0002";
        private const string ADDRESSBOOK_VERSION = "# Selnevel AddressBook CSV version: ";
        private const string CHARTSET = "# CharSet: ";
        private const string CSV_CHARSET_UTF8 = "UTF-8";
        private const string SUB_ADDRESSBOOK_NAME = "# SubAddressBookName: ";
        private const string DB_VERSION = "# DB Version: ";
        private const string CRYPTO_VERSION = "# Crypto Version: ";
        private const string CRYPTO_ATTRIBUTE = "# Crypto Attribute: ";
        private const string DN_FIXED = "# dn: fixed";
        #endregion



        /// <summary>
        /// Returns one AddressBase per non-group row. The caller's stream must be seekable, since
        /// it is copied from its current position and then rewound to 0. The key matters only for
        /// rows with a non-empty Pwd.
        /// </summary>
        public static List<AddressBase> GetAddresses(Stream stream, string key)
        {


            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            // Rewinding lets the same stream be handed to another reader afterwards.
            stream.Position = 0;
            memoryStream.Position = 0;
            var encoding = AbkFileTransform.GetEncoding(memoryStream);
            using (StreamReader sr = new StreamReader(memoryStream, encoding))
            {
                // AnalyzeHeader reads through the comment header on this same reader, so CsvReader
                // below starts at the column header row; the encryption level it reports drives
                // password decryption.
                var encryptLevel = AbkFileTransform.AnalyzeHeader(sr).GetEncryptLevel();

                using (var csv = new CsvReader(sr))
                {
                    // Configure reading
                    csv.Configuration.Delimiter = Delimiter;
                    csv.Configuration.HasHeaderRecord = true;
                    csv.Configuration.RegisterClassMap<DeviceCsvAddressMap>();
                    csv.Configuration.IgnoreBlankLines = true;
                    // Null turns header validation off, so a column the map expects but the file
                    // lacks does not fail the read.
                    csv.Configuration.HeaderValidated = null;

                    // Group rows (groupofids) are left out because they carry member lists rather
                    // than destinations; GetAddressBook is where they are used.
                    return GetAddresses(csv.GetRecords<AddressCsvInfo>().Where(addr => addr.Objectclass != AbkAddrType.groupofids.ToString())?.ToList(), encryptLevel, key);
                }
            }
        }

        /// <summary>
        /// Builds a book holding only the rows whose UUid is in addressIds, plus every group row
        /// with its members narrowed to those imported rows. Every row, groups included, needs a
        /// UUid that new Guid accepts, and every imported row an integer Indxid; otherwise the
        /// parse throws to the caller.
        /// </summary>
        public static AddressBook GetAddressBook(Stream stream, List<Guid> addressIds)
        {
            // get all address infomation include group address
            var addressInfoList = GetAddrCsvInfo(stream);


            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            stream.Position = 0;
            memoryStream.Position = 0;

            var addressBook = new AddressBook();
            var encoding = AbkFileTransform.GetEncoding(stream);
            using (StreamReader sr = new StreamReader(memoryStream, encoding))
            {

                // The header alone decides the book type; a one-touch export written by
                // WriteHeader has no SubAddressBookName line.
                var headerInfo = AbkFileTransform.GetHeaderInfo(sr);
                // set address book info
                if (headerInfo.TryGetValue("# SubAddressBookName", out var res))
                {
                    addressBook.Type = AddrBookType.Normal;
                    addressBook.Name = res;
                    addressBook.UseDstNumber = false;
                }
                else
                {
                    addressBook.Type = AddrBookType.OneTouch;
                    addressBook.Name = "OneTouch";
                    addressBook.UseDstNumber = true;
                }
            }
            // set addresss info
            var importedInfo = addressInfoList.Where(addr => addressIds.Contains(new Guid(addr.UUid)));

            // importedInfo is a deferred query, so it is re-filtered every time it is enumerated,
            // here and once per group in SetAddressIds. DstNumber comes from the row's Indxid,
            // e.g. "12" gives 12.
            addressBook.Addresses = importedInfo.Select(info =>
                new AddressBookAddress
                {
                    AddressId = new Guid(info.UUid),
                    BookId = addressBook.BookId,
                    ButtonName = info.Cnshort,
                    DstNumber = int.Parse(info.Indxid)
                }
            ).ToList();

            // set group info
            addressBook.Groups = addressInfoList.Where(addr => addr.Objectclass == AbkAddrType.groupofids.ToString())
                ?.Select(addr => SetAddressIds(addr, importedInfo))
                ?.Where(g => g != null)
                ?.Select(
                 g =>
                 new AddressGroup
                 {
                     GroupId = Guid.NewGuid(),
                     BookId = addressBook.BookId,
                     ButtonName = g.ButtonName,
                     Name = g.Name,
                     Furigana = g.Furigana,
                     AddressIds = g.AddressIds,
                     AccessCode = g.AccessCode,
                     DstNumber = g.DstNumber
                 })
              ?.ToList() as ICollection<AddressGroup>;

            // In the returned book, a group row is kept whenever its Indxid parses, gets a new
            // GroupId on each call, and lists only imported members; a group with none of them
            // keeps an empty AddressIds list.
            return addressBook;
        }

        /// <summary>
        /// Produces a UTF-8 CSV with BOM: header lines built from the re-encoded source's header,
        /// then one row per record. The returned MemoryStream is at position 0 and belongs to the
        /// caller. Passwords are encrypted at level 2 only when isEncrypted is true and key is
        /// non-empty; otherwise they are dropped.
        /// </summary>
        public static Stream GetCsvStream(Stream stream, bool isEncrypted, string key, bool isOneTouch)
        {
            var decodedStream = EncryptPwd(stream, isEncrypted, key, isOneTouch);
            var ms = new MemoryStream();
            var addrInfoList = new List<AddressCsvInfo>();
            using (var abkDecodedReader = new StreamReader(decodedStream))
            {
                // UTF8Encoding(true) makes this writer emit the BOM before the first header line,
                // so the output begins with a single preamble.
                using (var stmWriter = new StreamWriter(new MemoryStream(), new UTF8Encoding(true)))
                {
                    // isOneTouch selects the "# dn: fixed" line instead of the sub-address-book
                    // name; isEncrypted adds the two crypto lines.
                    WriteHeader(AbkFileTransform.AnalyzeHeader(abkDecodedReader), stmWriter, isEncrypted, isOneTouch);
                    stmWriter.Flush();
                    stmWriter.BaseStream.Position = 0;
                    // The buffer size is the full header length, which is never zero because
                    // WriteHeader always writes lines.
                    stmWriter.BaseStream.CopyTo(ms, (int)stmWriter.BaseStream.Length);
                    // Each TransformDidfFile call consumes input from the reader until Peek
                    // reports the end; a null result is skipped rather than written as an empty
                    // row.
                    while (abkDecodedReader.Peek() >= 0)
                    {
                        var addrInfo = GenerateCsvAddress(AbkFileTransform.TransformDidfFile(abkDecodedReader));
                        if (addrInfo != null)
                        {
                            addrInfoList.Add(addrInfo);
                        }
                    }

                    // Write address infomation

                    var outPutExportFileConfig = CsvAddressSettings.GetAddressCsvInfoSettings();

                    // Export applies the column settings from CsvAddressSettings, and its output
                    // is appended after the header.
                    var csvStream = addrInfoList.Export(outPutExportFileConfig);
                    // Skipping as many bytes as the UTF-8 preamble has (3) keeps a BOM at the
                    // start of the exported rows from landing in the middle of the file.
                    csvStream.Position = Encoding.UTF8.GetPreamble().Length;
                    csvStream.CopyTo(ms);
                    ms.Position = 0;
                    return ms;


                }
            }
        }

        /// <summary>
        /// Reads every row, group rows included, with no decryption or conversion; like
        /// GetAddresses it rewinds the caller's stream to 0 and leaves the header to AnalyzeHeader.
        /// </summary>
        public static List<AddressCsvInfo> GetAddrCsvInfo(Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            stream.Position = 0;
            memoryStream.Position = 0;
            var encoding = AbkFileTransform.GetEncoding(memoryStream);
            using (StreamReader sr = new StreamReader(memoryStream, encoding))
            {
                AbkFileTransform.AnalyzeHeader(sr);

                using (var csv = new CsvReader(sr))
                {
                    // Configure reading
                    csv.Configuration.Delimiter = Delimiter;
                    csv.Configuration.HasHeaderRecord = true;
                    csv.Configuration.RegisterClassMap<DeviceCsvAddressMap>();
                    csv.Configuration.IgnoreBlankLines = true;
                    csv.Configuration.HeaderValidated = null;
                    return csv.GetRecords<AddressCsvInfo>().ToList();

                }
            }
        }



        /// <summary>
        /// Re-encodes the whole source from position 0 into a new MemoryStream without a BOM.
        /// Passwords are removed when the data is unencrypted or no key is given; otherwise they
        /// are encrypted at level 2 with key.
        /// </summary>
        private static Stream EncryptPwd(Stream stream, bool isEncrypted, string key, bool isOneTouch)
        {

            stream.Position = 0;
            var result = new MemoryStream();
            using (var stmWriter = new StreamWriter(new MemoryStream(), new UTF8Encoding(false)))
            {
                if (!isEncrypted || string.IsNullOrEmpty(key))
                {
                    AbkFileTransform.WriteWithoutPwd(stream, stmWriter, ExportAddressBookManager.ExportFileFormat.Address, isOneTouch, false);
                }
                else
                {
                    AbkFileTransform.WriteWithEncryptedPwd(stream, stmWriter, ExportAddressBookManager.ExportFileFormat.Address,
                    PWDLevel.level2, key, isOneTouch, false);
                }

                stmWriter.Flush();
                // The writer's own stream is disposed together with the writer, so its bytes are
                // copied into result, which outlives the using block.
                stmWriter.BaseStream.Position = 0;
                stmWriter.BaseStream.CopyTo(result);
                result.Position = 0;
                return result;
            }
        }

        /// <summary>
        /// Returns null for null input so that GetCsvStream can skip it.
        /// </summary>
        private static AddressCsvInfo GenerateCsvAddress(Dictionary<string, string[]> addressInfoDic)
        {
            if (addressInfoDic == null)
            {
                return null;
            }

            return new AddressCsvInfo(addressInfoDic);
        }

        /// <summary>
        /// Example for a normal unencrypted book: the version line, "# CharSet: UTF-8", "#
        /// SubAddressBookName: " plus name, "# DB Version: " plus version, then a blank line that
        /// closes the header before the CSV rows.
        /// </summary>
        private static void WriteHeader(FileHeader header, StreamWriter stmWriter, bool isEncrypted, bool isOneTouch)
        {
            stmWriter.WriteLine(ADDRESSBOOK_VERSION + ADDRESSBOOK_VERSION_VALUE);
            stmWriter.WriteLine(CHARTSET + CSV_CHARSET_UTF8);
            if (isOneTouch)
            {
                stmWriter.WriteLine(DN_FIXED);
            }
            else
            {
                stmWriter.WriteLine(SUB_ADDRESSBOOK_NAME + header.SubAddressBookName);
            }
            stmWriter.WriteLine(DB_VERSION + header.DbVersion);
            if (isEncrypted)
            {
                stmWriter.WriteLine(CRYPTO_VERSION + header.CryptoVersion);
                stmWriter.WriteLine(CRYPTO_ATTRIBUTE + header.CryptoAttr);
            }
            stmWriter.WriteLine(string.Empty);
        }

        /// <summary>
        /// A null or empty list gives an empty list. Passwords are decrypted in place first, so the
        /// converters copy the decrypted Pwd; rows of an unknown object class, or whose conversion
        /// throws, stay as null entries in the result.
        /// </summary>
        private static List<AddressBase> GetAddresses(List<AddressCsvInfo> addressInfoList, PWDLevel encryptLevel, string key)
        {
            if (addressInfoList == null || addressInfoList.Count == 0)
            {
                return new List<AddressBase>();
            }

            addressInfoList.ForEach(addr =>
            {
                Decrypt(addr, encryptLevel, key);
            });

            return addressInfoList.Select(addr => ConvertAddr(addr)).ToList();
        }


        /// <summary>
        /// A null or empty Pwd is left alone; otherwise it is replaced with GetPWD's result for the
        /// header's level and the key.
        /// </summary>
        private static void Decrypt(AddressCsvInfo csvInfo, PWDLevel encryptLevel, string key)
        {
            if (string.IsNullOrEmpty(csvInfo.Pwd))
            {
                return;
            }

            csvInfo.Pwd = AbkFileTransform.GetPWD(encryptLevel, csvInfo.Pwd, key);
        }

        /// <summary>
        /// Dispatches on Objectclass compared case-sensitively with AbkAddrType names; g3fax and
        /// ipfax both become FaxAddress. An exception in any converter yields null for that row
        /// instead of stopping the whole import.
        /// </summary>
        private static AddressBase ConvertAddr(AddressCsvInfo csvInfo)
        {
            try
            {
                if (csvInfo.Objectclass == AbkAddrType.email.ToString())
                {
                    return ConvertEmailAddress(csvInfo);
                }
                else if (csvInfo.Objectclass == AbkAddrType.g3fax.ToString() || csvInfo.Objectclass == AbkAddrType.ipfax.ToString())
                {
                    return ConvertG3FaxAddress(csvInfo);
                }
                else if (csvInfo.Objectclass == AbkAddrType.ifax.ToString())
                {
                    return ConvertIFaxAddress(csvInfo);
                }
                else if (csvInfo.Objectclass == AbkAddrType.remotefilesystem.ToString())
                {
                    return ConvertFileAddress(csvInfo);
                }

            }
            catch
            {
                return null;
            }

            return null;
        }

        private static EmailAddress ConvertEmailAddress(AddressCsvInfo csvInfo)
        {
            var res = new EmailAddress();
            GetBaseAddressInfo(res, csvInfo, AddrType.Email);
            // Partial sending stays off unless the column says on or true.
            res.EnablePartial = IsEnabel(csvInfo.Enablepartial, false);
            res.MailAddress = RemoveBrackets(csvInfo.Mailaddress);
            return res;
        }

        private static FaxAddress ConvertG3FaxAddress(AddressCsvInfo csvInfo)
        {
            var res = new FaxAddress();
            GetBaseAddressInfo(res, csvInfo, AddrType.Fax);
            // Pwd has already been through Decrypt at this point.
            res.Password = csvInfo.Pwd;
            res.DialData = RemoveBrackets(csvInfo.Dialdata);
            res.SubAddress = RemoveBrackets(csvInfo.Sub);
            res.FaxProtocol = csvInfo.Faxprotocol;
            // Empty columns fall back to fixed defaults: domestic mode, ECM on (IsEnabel's default
            // true), speed 33600, auto line, ip_auto URI mode, URI flag off.
            res.ComMode = CheckEmptyString(csvInfo.Commode, "domestic");
            res.EnableECM = IsEnabel(csvInfo.Ecm);
            res.TxStartSpeed = CheckEmptyString(csvInfo.Txstartspeed, "33600");
            res.LineSelect = CheckEmptyString(csvInfo.Lineselect, "auto");
            res.Uri = RemoveBrackets(csvInfo.Uri);
            res.UriComMode = CheckEmptyString(csvInfo.Uricommode, "ip_auto");
            res.UriFlag = IsEnabel(csvInfo.Uriflag, false);
            return res;
        }

        private static IFaxAddress ConvertIFaxAddress(AddressCsvInfo csvInfo)
        {
            var res = new IFaxAddress();
            GetBaseAddressInfo(res, csvInfo, AddrType.IFax);

            res.EnablePartial = IsEnabel(csvInfo.Enablepartial, false);
            res.MailAddress = RemoveBrackets(csvInfo.Mailaddress);
            // ToLower runs before the empty check, so a null Ifaxmode throws and ConvertAddr
            // returns null for the row; an empty one becomes simple.
            res.IFaxMode = CheckEmptyString(csvInfo.Ifaxmode.ToLower(), "simple");
            res.IsDirectMode = IsEnabel(csvInfo.Ifaxdirectmode);

            // BW
            res.BwPaperSize = GetValueList(csvInfo.Bwpapersize, new string[] { "a4" });
            // Multi-valued columns are comma lists, e.g. "200x200,400x400" gives two entries; an
            // empty column takes the defaults, which for BwResolution are two resolutions.
            res.BwCompressionType = GetValueList(csvInfo.Bwcompressiontype, new string[] { "mh" });
            res.BwResolution = GetValueList(csvInfo.Bwresolution, new string[] { "200x100", "200x200" });
            res.BwPixelType = csvInfo.Bwpixeltype;
            res.BwBitsPerPixel = csvInfo.Bwbitsperpixel;
            res.TransSvcStr1 = RemoveBrackets(csvInfo.Transsvcstr1);
            res.TransSvcStr2 = RemoveBrackets(csvInfo.Transsvcstr2);

            // CL
            res.ClPaperSize = GetValueList(csvInfo.Clpapersize, new string[] { "a4" });
            res.ClCompressionType = csvInfo.Clcompressiontype;
            res.ClResolution = GetValueList(csvInfo.Clresolution, new string[] { "200x200" });
            res.ClPixelType = csvInfo.Clpixeltype;
            res.ClBitsPerPixel = csvInfo.Clbitsperpixel;

            // BW and CL part
            res.BW_CL = CheckEmptyString(csvInfo.Documenttype, "bw");

            return res;
        }

        private static FileAddress ConvertFileAddress(AddressCsvInfo csvInfo)
        {
            var res = new FileAddress();
            GetBaseAddressInfo(res, csvInfo, AddrType.File);
            // The host name comes from the Url column, with only the brackets removed.
            res.HostName = RemoveBrackets(csvInfo.Url);
            res.Password = csvInfo.Pwd;
            res.UserName = RemoveBrackets(csvInfo.Username);
            res.Path = RemoveBrackets(csvInfo.Path);
            res.RememberMe = IsEnabel(csvInfo.Pwdinputflag, false);
            // Protocol was already copied from the row by GetBaseAddressInfo, so this only fills
            // in ftp when that column was empty.
            res.Protocol = CheckEmptyString(res.Protocol, "ftp");
            return res;
        }

        /// <summary>
        /// Get base address info
        /// </summary>
        /// <param name="addressBase"></param>
        /// <param name="csvInfo"></param>
        /// <param name="addrType"></param>
        private static void GetBaseAddressInfo(AddressBase addressBase, AddressCsvInfo csvInfo, AddrType addrType)
        {
            try
            {
                // A missing or malformed UUid is ignored, and AddressId keeps whatever value the
                // new object already had.
                addressBase.AddressId = Guid.Parse(csvInfo.UUid);
            }
            catch
            {
            }
            addressBase.AddressType = addrType;
            addressBase.Name = RemoveBrackets(csvInfo.Cn);
            addressBase.Furigana = RemoveBrackets(csvInfo.Cnread);
            addressBase.AccessCode = csvInfo.Accesscode;
            addressBase.Protocol = csvInfo.Protocol;
        }

        /// <summary>
        /// Examples: " On " gives true, "False" gives false through bool.Parse, and "yes" or null
        /// give defaultValue.
        /// </summary>
        private static bool IsEnabel(string value, bool defaultValue = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (value.Trim().ToLower() == Enable)
            {
                return true;
            }

            if (value.Trim().ToLower() == NotEnable)
            {
                return false;
            }

            try
            {
                return bool.Parse(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Only null or "" count as empty; whitespace is returned unchanged.
        /// </summary>
        public static string CheckEmptyString(string value, string defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Splits on commas and drops empty pieces, e.g. "a4,,b5" gives [a4, b5]; a value made only
        /// of commas gives an empty array, not the defaults.
        /// </summary>
        public static string[] GetValueList(string value, params string[] defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return value.Split(',').Where(s => !string.IsNullOrEmpty(s)).ToArray();

        }

        /// <summary>
        /// remove breackets
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string RemoveBrackets(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // The length check leaves "[]" unchanged, and only one outer pair is removed, e.g.
            // "[[x]]" gives "[x]".
            if (value.StartsWith(SubAddressStart) && value.EndsWith(SubAddressEnd) && value.Length > 2)
            {
                value = value.Substring(1, value.Length - 2);
            }
            return value;
        }

        /// <summary>
        /// Resolves a group's member index numbers to the UUids of imported rows. Example: members
        /// 3,5,9 with imported Indxids "3" and "9" give [uuid3, uuid9] in member order, and 5 is
        /// dropped. Returns null only when the group's own Indxid is not an integer.
        /// </summary>
        private static GroupInfo SetAddressIds(AddressCsvInfo addressCsvInfo, IEnumerable<AddressCsvInfo> addressInfoList)
        {
            // Every imported Indxid must parse as an integer, or enumerating this throws.
            var numbers = addressInfoList.Select(addr => int.Parse(addr.Indxid));
            var groupInfo = GenerateGroupInfo(addressCsvInfo);
            if (groupInfo == null)
            {
                return null;
            }
            // The match back uses string equality on Indxid, so a row with Indxid "07" counts in
            // numbers as 7 but is not found by "7", and the null filter drops it.
            var addres = groupInfo.Member.Where(m => numbers.Contains(m)).Select(m => addressInfoList.FirstOrDefault(addr => addr.Indxid == m.ToString()))?.Where(addr => addr != null);
            var addressIds = addres?.Select(a => new Guid(a.UUid))?.ToList();
            groupInfo.AddressIds = addressIds;
            return groupInfo;
        }

        private static GroupInfo GenerateGroupInfo(AddressCsvInfo addressCsvInfo)
        {
            // A group without an integer Indxid gets null here, and the caller skips it.
            if (!int.TryParse(addressCsvInfo.Indxid, out var indxids))
            {
                return null;
            }
            var groupInfo = new GroupInfo(indxids)
            {
                Name = addressCsvInfo.Cn,
                Furigana = addressCsvInfo.Cnread,
                AccessCode = addressCsvInfo.Accesscode,
                ButtonName = addressCsvInfo.Cnshort
            };
            // Non-numeric tokens are discarded, e.g. "1,2,x,4" gives [1,2,4]; int.TryParse also
            // accepts surrounding spaces such as " 5".
            groupInfo.Member = addressCsvInfo.Member.Split(',')?.Where(m => int.TryParse(m, out var a))?.Select(m => int.Parse(m))?.ToList();
            return groupInfo;

        }
    }
}
