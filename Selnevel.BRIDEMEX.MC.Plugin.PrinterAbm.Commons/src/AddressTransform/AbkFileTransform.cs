/*
 * Reads and writes address-book text files made of a header block of "# name: value" lines,
 * followed by records of "key: value" lines separated by blank lines. On import, the header is
 * read first to get the charset and encryption level. The same reader then continues into
 * Transform, which turns each record into a key-to-values dictionary, and the Generate methods
 * build typed addresses from it, filling defaults and decrypting passwords.
 * GetAddressBookAddressInfo and GetAddressBook build a lighter index of dn, uuid and group data.
 * On export, ConvertToRUIFormat copies the header, drops or re-encrypts pwd lines and
 * base64-encodes values with non-printable characters. Most entry points copy the caller's stream
 * into memory and then rewind it to position 0, so the stream must be seekable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.commons;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    /// <summary>
    /// AbkAddressBook transform
    /// </summary>
    public static class AbkFileTransform
    {
        /// <summary>
        /// Name given to the book built by GetAddressBook when the header has no "#
        /// SubAddressBookName" entry, which is the one-touch case.
        /// </summary>
        public const string IMPORT_ONE_TOUCH_NAME = "OneTouch";
        /// <summary>
        /// Both password prefixes are recognised by StartsWith(PWD_LINE_START), because "pwd::"
        /// also begins with "pwd:".
        /// </summary>
        private const string PWD_LINE_START = "pwd:";
        private const string PWD_LINE_START2 = "pwd::";
        /// <summary>
        /// Written in place of the "# SubAddressBookName" header line when a one-touch book is
        /// exported; CHARSET_UTF8 replaces the charset line on CSV export, whose writer is UTF-8.
        /// </summary>
        private const string DN_FIXED = "# dn: fixed";
        private const string CHARSET_UTF8 = "# CharSet: UTF-8";

        /// <summary>
        /// Attribute keys as they appear before the first colon of a record line; the record
        /// dictionary uses the default string comparer, so lookups are exact and case-sensitive.
        /// </summary>
        public const string OBJECTCLASS = "objectclass";
        public const string UUID = "uuid";
        public const string CN = "cn";
        /// <summary>
        /// Produces an encoded output line, e.g. key "cn" and text "QUJD" give "cn:: QUJD"; the
        /// double colon is what GetKeyValue looks for to decode the value again.
        /// </summary>
        private const string URI_BASE64 = "{0}:: {1}";
        private const string SPACE = " ";
        public const string DN = "dn";
        public const string CNREAD = "cnread";
        public const string CNREADLANG = "cnreadlang";
        public const string CNSHORT = "cnshort";
        public const string ACCESSCODE = "accesscode";
        public const string PROTOCOL = "protocol";
        //email
        public const string MAILADDRESS = "mailaddress";
        public const string ENABLEPARTIAL = "enablepartial";
        public const string ENABLESFP = "enablesfp";
        //g3fax, ipfax
        public const string PASSWORD = "pwd";
        public const string DIALDATA = "dialdata";
        public const string SUB = "sub";
        public const string FAXPROTOCOL = "faxprotocol";
        public const string COMMODE = "commode";
        public const string ECM = "ecm";
        public const string INDXID = "indxid";
        public const string TXSTARTSPEED = "txstartspeed";
        public const string LINESELECT = "lineselect";
        public const string URIFLAG = "uriflag";
        public const string URICOMMODE = "uricommode";
        public const string URI = "uri";
        //ifax
        public const string IFAXMODE = "ifaxmode";
        public const string TRANSSVCSTR1 = "transsvcstr1";
        public const string TRANSSVCSTR2 = "transsvcstr2";
        public const string IFAXDIRECTMODE = "ifaxdirectmode";
        public const string BWPAPERSIZE = "bwpapersize";
        public const string BWCOMPRESSIONTYPE = "bwcompressiontype";
        public const string BWRESOLUTION = "bwresolution";
        public const string BWPIXELTYPE = "bwpixeltype";
        public const string BWBITSPERPIXEL = "bwbitsperpixel";
        //ifax-CL
        public const string CLPAPERSIZE = "clpapersize";
        public const string CLCOMPRESSIONTYPE = "clcompressiontype";
        public const string CLPIXELTYPE = "clpixeltype";
        public const string CLBITSPERPIXEL = "clbitsperpixel";
        public const string CLRESOLUTION = "clresolution";
        /// <summary>
        /// The colour-or-monochrome choice is stored under the "documenttype" key and falls back to
        /// IFAX_BW_CL in GenerateIfaxAddress.
        /// </summary>
        public const string BWCL = "documenttype";
        //file
        public const string URL = "url";
        public const string PATH = "path";
        public const string USERNAME = "username";
        public const string PWDINPUTFLAG = "pwdinputflag";
        public const string SUBDBID = "subdbid";

        public const string MEMBER = "member";
        public const string MEMBEROBJECTUUID = "memberobjectuuid";
        public const string LOGINUSERNAME = "loginusername";
        public const string LOGINDOMAINNAME = "logindomainname";
        public const string USERGROUPNAME = "usergroupname";
        public const string PERSONALID = "personalid";

        public const string PROTOCOL_DEVICE_WEBDAV = "addonprotocol0225";
        public const string PROTOCOL_RENRILIO_WEBDAV = "webdav";

        //Fax defaults
        public const string FAX_URICOMMODE = "ip_auto";
        public const string FAX_STARTSPEED = "33600";
        public const string FAX_COMMODE = "domestic";
        public const string FAX_LINESELECT = "auto";
        //IFAX defaults
        public const string IFAX_BW_CL = "bw";
        public const string IFAX_MODE = "simple";
        public const string FILE_PROTOCOL = "ftp";

        /// <summary>
        /// Matches one or more characters outside the printable ASCII range from space to tilde,
        /// such as a tab or any non-ASCII letter; one match is enough for NeedBase64Encode to
        /// return true.
        /// </summary>
        private static readonly Regex caseIgnorePrintableStringRegex = new Regex(@"[^ -~]+");

        /// <summary>
        /// Reads every record in the file and turns it into an address. The key is passed on to
        /// GetPWD to decrypt passwords at the level named in the header. The header charset only
        /// drives base64 decoding inside GetKeyValue; the StreamReader itself uses its default
        /// UTF-8 decoding.
        /// </summary>
        public static List<AddressBase> GetAddresses(Stream stream, string key)
        {
            using (var copiedStream = new MemoryStream())
            {
                // The original is rewound right after copying, so the caller's next read starts at
                // the beginning rather than at its previous position.
                stream.CopyTo(copiedStream);
                stream.Position = 0;
                copiedStream.Position = 0;
                var addressBooks = new List<AddressBase>();
                using (var sr = new StreamReader(copiedStream))
                {
                    var header = AnalyzeHeader(sr);
                    var level = header.GetEncryptLevel();
                    var encode = header.GetEncoding();
                    // A record with no objectclass or an unrecognised one gives null from
                    // GenerateAddress, and that null is still added. Consecutive or trailing blank
                    // lines give an empty record and so also add a null.
                    while (sr.Peek() >= 0)
                    {
                        var dic = Transform(sr, encode);
                        var addr = GenerateAddress(dic, level, key);
                        addressBooks.Add(addr);
                    }
                    return addressBooks;
                }
            }
        }

        /// <summary>
        /// Builds a book holding only the addresses whose uuid is in addressIds, together with
        /// their groups. The stream is read three times: by GetAddressBookAddressInfo, by the copy
        /// here and by GetEncoding. This works because each of them rewinds the source to position
        /// 0 after copying it.
        /// </summary>
        public static AddressBook GetAddressBook(Stream stream, List<Guid> addressIds)
        {
            var infor = GetAddressBookAddressInfo(stream);
            var addressBook = new AddressBook();
            using (var copiedStream = new MemoryStream())
            {
                stream.CopyTo(copiedStream);
                stream.Position = 0;
                copiedStream.Position = 0;
                var encoding = GetEncoding(stream);
                using (var sr = new StreamReader(copiedStream, encoding))
                {
                    // Unlike AnalyzeHeader, this reads the header with the encoding the header
                    // itself declares.
                    var dic = GetHeaderInfo(sr); 
                    string headerSubAddressBookName;
                    // A named sub book is Normal and does not use destination numbers; without a
                    // name the book is OneTouch, is named IMPORT_ONE_TOUCH_NAME, and each
                    // address's DstNumber is taken from its dn value.
                    if (dic.TryGetValue("# SubAddressBookName", out headerSubAddressBookName))
                    {
                        addressBook.Type = AddrBookType.Normal;
                        addressBook.Name = headerSubAddressBookName;
                        addressBook.UseDstNumber = false;
                    }
                    else
                    {
                        addressBook.Type = AddrBookType.OneTouch;
                        addressBook.Name = AbkFileTransform.IMPORT_ONE_TOUCH_NAME;
                        addressBook.UseDstNumber = true;
                    }
                }
            }

            // The filter is lazy, so it runs again each time infos is enumerated; Contains on a
            // list is a linear scan per address.
            var infos = infor.AddressInfoList.Where(a => addressIds.Contains(a.UUid));
            addressBook.Addresses = infos.Select(info => new AddressBookAddress()
                                                             {
                                                                 AddressId = info.UUid, 
                                                                 BookId = addressBook.BookId,
                                                                 ButtonName = info.CnShort, 
                                                                 DstNumber = info.Dn
                                                             }).ToList();
            // Every call creates new group ids with Guid.NewGuid, so importing the same file twice
            // gives different GroupIds; the other fields are copied from what GetAddressGroups
            // returns.
            addressBook.Groups = infor.GetAddressGroups(infos).Select(g => new AddressGroup()
                                                             {
                                                                 GroupId = Guid.NewGuid(), 
                                                                 BookId = addressBook.BookId, 
                                                                 ButtonName = g.ButtonName, 
                                                                 Name = g.Name,
                                                                 Furigana = g.Furigana,
                                                                 AddressIds = g.AddressIds, 
                                                                 AccessCode = g.AccessCode,
                                                                 DstNumber = g.DstNumber
                                                             }).ToList();
            return addressBook;
        }

        /// <summary>
        /// Builds the dn and uuid index without decrypting passwords. Records whose objectclass
        /// includes groupofids go to AddAddressGroup and all others to AddressInfoList. Records
        /// lacking a usable dn or uuid come back null and are skipped, not added.
        /// </summary>
        public static AddressBookAddressInfo GetAddressBookAddressInfo(Stream stream)
        {
            using (var copiedStream = new MemoryStream())
            {
                stream.CopyTo(copiedStream);
                stream.Position = 0;
                copiedStream.Position = 0;
                var book = new AddressBookAddressInfo();
                using (var sr = new StreamReader(copiedStream))
                {
                    var encode = AnalyzeHeader(sr).GetEncoding();
                    while (sr.Peek() >= 0)
                    {
                        var addressInfoDic = Transform(sr, encode);
                        if (IsAddressGroup(addressInfoDic))
                        {
                            var groupInfo = GenerateGroupInfo(addressInfoDic);
                            if (groupInfo != null)
                            {
                                book.AddAddressGroup(groupInfo);
                            }
                        }
                        else
                        {
                            var adressInfo = GenerateAddressInfo(addressInfoDic);
                            if (adressInfo != null)
                            {
                                book.AddressInfoList.Add(adressInfo);
                            }
                        }
                    }
                }
                return book;
            }
        }

        /// <summary>
        /// Rewrites a stored address-book stream into the export form. Lines go into a private
        /// buffer, which is then copied into a new MemoryStream returned at position 0, so the
        /// result outlives the writer's disposal. isURIFormat is always true here, so every value
        /// with non-printable characters is base64-encoded.
        /// </summary>
        public static Stream ConvertToRUIFormat(Stream stream, ExportAddressBook exportAddressBook, bool isOneTouch)
        {
            // The source is rewound first because an earlier caller may have read it to the end.
            stream.Position = 0;
            var returnStream = new MemoryStream();
            var level = Exporter.GetPWDLevel(exportAddressBook);
            // ABK output uses the charset declared in the source header; every other format uses
            // UTF-8 without a byte order mark.
            var encoding = GetEncoding(stream, exportAddressBook.Format);
            using (var writer = new StreamWriter(new MemoryStream(), encoding))
            {
                // Passwords are encrypted only when a level is set and a password is given;
                // otherwise every pwd line is left out. The export password is itself the
                // encryption key passed to WriteWithEncryptedPwd.
                if (level == PWDLevel.NoEncryption || string.IsNullOrEmpty(exportAddressBook.Password))
                {
                    WriteWithoutPwd(stream, writer, exportAddressBook.Format, isOneTouch, true);
                }
                else
                {
                    WriteWithEncryptedPwd(stream, writer, exportAddressBook.Format, level, exportAddressBook.Password, isOneTouch, true);
                }
                writer.Flush();
                writer.BaseStream.Position = 0;
                writer.BaseStream.CopyTo(returnStream);
                returnStream.Position = 0;
                return returnStream;
            }
        }

        /// <summary>
        /// Consumes the header block from sr and leaves the reader at the first record, which is
        /// why Transform can be called next on the same reader. Every comma is removed from the
        /// values, e.g. a CSV value "UTF-8,," becomes "UTF-8"; missing entries stay null.
        /// </summary>
        public static FileHeader AnalyzeHeader(StreamReader sr)
        {
            var dic = GetHeaderInfo(sr);
            string headerVersion;
            string headerCharSet;
            string headerSubAddressBookName;
            string headerDbVersion;
            string headerCryptoVersion;
            string headerCryptoAttr;
            dic.TryGetValue("# Selnevel AddressBook version", out headerVersion);
            dic.TryGetValue("# CharSet", out headerCharSet);
            dic.TryGetValue("# SubAddressBookName", out headerSubAddressBookName);
            dic.TryGetValue("# DB Version", out headerDbVersion);
            dic.TryGetValue("# Crypto Version", out headerCryptoVersion);
            dic.TryGetValue("# Crypto Attribute", out headerCryptoAttr);

            return new FileHeader()
                       {
                           AddressBookVersion = string.IsNullOrEmpty(headerVersion) ? headerVersion : headerVersion.Replace(",", string.Empty),
                           CharSet = string.IsNullOrEmpty(headerCharSet) ? headerCharSet : headerCharSet.Replace(",", string.Empty),
                           SubAddressBookName = string.IsNullOrEmpty(headerSubAddressBookName) ? headerSubAddressBookName : headerSubAddressBookName.Replace(",", string.Empty),
                           DbVersion = string.IsNullOrEmpty(headerDbVersion) ? headerDbVersion : headerDbVersion.Replace(",", string.Empty),
                           CryptoVersion = string.IsNullOrEmpty(headerCryptoVersion) ? headerCryptoVersion : headerCryptoVersion.Replace(",", string.Empty),
                           CryptoAttr = string.IsNullOrEmpty(headerCryptoAttr) ? headerCryptoAttr : headerCryptoAttr.Replace(",", string.Empty)
                       };
        }

        /// <summary>
        /// Looks only at the first, trimmed line. It must contain the ABK version marker or, when
        /// isAbkFileFormat is false, the CSV version marker. An empty stream or a missing marker
        /// throws InvalidDataException. IndexOf finds the marker anywhere in the line and compares
        /// with the current culture.
        /// </summary>
        public static void CheckFileFormat(Stream stream, bool isAbkFileFormat)
        {
            using (var copiedStream = new MemoryStream())
            {
                stream.CopyTo(copiedStream);
                stream.Position = 0;
                copiedStream.Position = 0;
                using (var sr = new StreamReader(copiedStream))
                {
                    if (sr.Peek() >= 0)
                    {
                        var line = sr.ReadLine().Trim();
                        if (isAbkFileFormat)
                        {
                            if (line.IndexOf("# Selnevel AddressBook version") == -1)
                            {
                                throw new InvalidDataException();
                            }
                        }
                        else
                        {
                            if (line.IndexOf("# Selnevel AddressBook CSV version") == -1)
                            {
                                throw new InvalidDataException();
                            }
                        }
                    }
                    else
                    {
                        throw new InvalidDataException();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one record, from the current position up to the next blank line or the end of the
        /// stream. Lines are trimmed first, so a whitespace-only line also ends the record. The
        /// blank line is consumed, leaving the reader at the next record; repeated keys collect all
        /// their values in file order.
        /// </summary>
        public static Dictionary<string, string[]> Transform(StreamReader sr, Encoding encoding)
        {
            var addressInfoDic = new Dictionary<string, string[]>();
            while (sr.Peek() >= 0)
            {
                var line = sr.ReadLine().Trim();
                if (string.IsNullOrEmpty(line))
                {
                    break;
                }
                FillAddressInfo(GetKeyValue(line, encoding),addressInfoDic);
            }
            return addressInfoDic;
        }

        /// <summary>
        /// Same record loop as Transform but split with GetNormalKeyValue, so base64 values are not
        /// decoded; "cn:: QUJD" yields the value ": QUJD".
        /// </summary>
        public static Dictionary<string, string[]> TransformDidfFile(StreamReader sr)
        {
            var addressInfoDic = new Dictionary<string, string[]>();
            while (sr.Peek() >= 0)
            {
                var line = sr.ReadLine().Trim();
                if (string.IsNullOrEmpty(line))
                {
                    break;
                }
                FillAddressInfo(GetNormalKeyValue(line), addressInfoDic);
            }
            return addressInfoDic;
        }

        /// <summary>
        /// Reads header lines until a blank line or a line made only of commas, which is how a CSV
        /// header row ends. Each line is split at its first colon. Add throws on a repeated key,
        /// and every line without a colon goes under the empty key, so two such lines also throw.
        /// </summary>
        public static Dictionary<string, string> GetHeaderInfo(StreamReader sr)
        {
            var infoDic = new Dictionary<string, string>();
            while (sr.Peek() >= 0)
            {
                var line = sr.ReadLine().Trim();
                if (string.IsNullOrEmpty(line) || string.IsNullOrEmpty(line.Replace(",", string.Empty)))
                {
                    break;
                }
                var lineInfo = GetNormalKeyValue(line);
                infoDic.Add(lineInfo.Key, lineInfo.Value);
            }
            return infoDic;
        }

        /// <summary>
        /// Lines with an empty key, meaning no colon, are ignored. A repeated key replaces the
        /// stored array with a copy one element longer, e.g. "member: 3" then "member: 5" give
        /// ["3", "5"].
        /// </summary>
        private static void FillAddressInfo(KeyValuePair<string, string> lineInfo, Dictionary<string, string[]> addressInfoDic)
        {
            if (!string.IsNullOrEmpty(lineInfo.Key))
            {
                if (addressInfoDic.ContainsKey(lineInfo.Key))
                {
                    string[] values;
                    addressInfoDic.TryGetValue(lineInfo.Key, out values);
                    addressInfoDic.Remove(lineInfo.Key);
                    var list = values.ToList();
                    list.Add(lineInfo.Value);
                    addressInfoDic.Add(lineInfo.Key, list.ToArray());
                }
                else
                {
                    addressInfoDic.Add(lineInfo.Key, new []{ lineInfo.Value });
                }
            }
        }

        /// <summary>
        /// A leading "pwd::" is first turned into "pwd:", so a password value is kept as written
        /// and never decoded here. For other keys, "key:: data" marks base64 text decoded with the
        /// header encoding, e.g. "cn:: QUJD" gives ("cn", "ABC"). Text that is not valid base64
        /// makes Convert.FromBase64String throw a FormatException, which is not caught here.
        /// </summary>
        private static KeyValuePair<string, string> GetKeyValue(string lineInfo, Encoding encoding)
        {
            if (lineInfo.StartsWith(PWD_LINE_START2))
            {
                lineInfo = lineInfo.Replace(PWD_LINE_START2, PWD_LINE_START);
            }
            if (lineInfo.IndexOf(':') !=-1)
            {
                string key = lineInfo.Substring(0, lineInfo.IndexOf(':')).Trim();
                string value = lineInfo.Substring(lineInfo.IndexOf(':') + 1);
                // After splitting at the first colon, a value that starts with another colon means
                // the line used the double-colon form.
                if (value.StartsWith(":"))
                {
                    var base64Str = value.Substring(1).Trim();
                    value = encoding.GetString(Convert.FromBase64String(base64Str));
                }
                return new KeyValuePair<string, string>(key, value.Trim());
            }
            return new KeyValuePair<string, string>(string.Empty, string.Empty);
        }

        private static KeyValuePair<string, string> GetNormalKeyValue(string lineInfo)
        {
            if (string.IsNullOrEmpty(lineInfo))
            {
                return new KeyValuePair<string, string>(string.Empty, string.Empty);
            }
            if (lineInfo.IndexOf(':') != -1)
            {
                string key = lineInfo.Substring(0, lineInfo.IndexOf(':')).Trim();
                string value = lineInfo.Substring(lineInfo.IndexOf(':') + 1).Trim();
                return new KeyValuePair<string, string>(key, value);
            }
            return new KeyValuePair<string, string>(string.Empty, string.Empty);
        }

        /// <summary>
        /// True when any objectclass value exactly equals the name of AbkAddrType.groupofids; the
        /// comparison is case-sensitive.
        /// </summary>
        private static bool IsAddressGroup(Dictionary<string, string[]> addressInfoDic)
        {
            if (addressInfoDic.Keys.Contains(OBJECTCLASS))
            {
                string[] value;
                addressInfoDic.TryGetValue(OBJECTCLASS, out value);
                if (Array.IndexOf(value, AbkAddrType.groupofids.ToString()) != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads only the header of an in-memory copy. The caller's stream is left at position 0
        /// rather than at its earlier position, so it must support seeking.
        /// </summary>
        public static Encoding GetEncoding(Stream stream)
        {
            using (var copiedStream = new MemoryStream())
            {
                stream.CopyTo(copiedStream);
                stream.Position = 0;
                copiedStream.Position = 0;
                using (var sr = new StreamReader(copiedStream))
                {
                    return AnalyzeHeader(sr).GetEncoding();
                }
            }
        }

        /// <summary>
        /// Used only by ConvertToRUIFormat to pick the writer encoding.
        /// </summary>
        private static Encoding GetEncoding(Stream stream, ExportAddressBook.ExportFileFormat format)
        {
            if (format == ExportAddressBook.ExportFileFormat.ABK)
            {
                return GetEncoding(stream);
            }
            return new UTF8Encoding(false);
        }

        /// <summary>
        /// The checks run in a fixed order, so a record whose objectclass lists several types takes
        /// the first match: email, then g3fax or ipfax, then ifax, then remotefilesystem. Both
        /// g3fax and ipfax become a FaxAddress, and anything else gives null.
        /// </summary>
        private static AddressBase GenerateAddress(Dictionary<string, string[]> addressInfoDic, PWDLevel pwdLevel, string key)
        {
            if (addressInfoDic.Keys.Contains(OBJECTCLASS))
            {
                string[] value;
                addressInfoDic.TryGetValue(OBJECTCLASS, out value);
                if (Array.IndexOf(value, AbkAddrType.email.ToString()) != -1)
                {
                    return GenerateEmailAddress(AddrType.Email, addressInfoDic); 
                }
                if (Array.IndexOf(value, AbkAddrType.g3fax.ToString()) != -1 || Array.IndexOf(value, AbkAddrType.ipfax.ToString()) != -1)
                {
                    return GenerateG3faxAddress(AddrType.Fax, addressInfoDic, pwdLevel, key);
                }
                if (Array.IndexOf(value, AbkAddrType.ifax.ToString()) != -1)
                {
                    return GenerateIfaxAddress(AddrType.IFax, addressInfoDic);
                }
                if (Array.IndexOf(value, AbkAddrType.remotefilesystem.ToString()) != -1)
                {
                    return GenerateFileAddress(AddrType.File, addressInfoDic, pwdLevel, key);
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// EnablePartial defaults to false when it is missing or cannot be parsed, and only the
        /// first mailaddress value is used.
        /// </summary>
        private static AddressBase GenerateEmailAddress(AddrType type, Dictionary<string, string[]> addressInfoDic)
        {
            var addressBase = new EmailAddress(); 
            GetAddressBaseInfo(addressBase, type, addressInfoDic);
            string[] value;
            addressInfoDic.TryGetValue(ENABLEPARTIAL, out value);
            string[] value2;
            addressInfoDic.TryGetValue(MAILADDRESS, out value2);

            addressBase.EnablePartial = IsEnabel(value, false);
            addressBase.MailAddress = value2 != null ? value2[0] : string.Empty;
            return addressBase;
        }

        /// <summary>
        /// The password is decrypted by GetPWD at the file's level with the caller's key. Missing
        /// or empty commode, txstartspeed, lineselect and uricommode fall back to the FAX_
        /// defaults. ECM defaults to enabled and uriflag to disabled. Only the first value of each
        /// attribute is read.
        /// </summary>
        private static AddressBase GenerateG3faxAddress(AddrType type, Dictionary<string, string[]> addressInfoDic, PWDLevel pWDLevel, string key)
        {
            var addressBase = new FaxAddress();
            GetAddressBaseInfo(addressBase, type, addressInfoDic);
            string[] value;
            addressInfoDic.TryGetValue(PASSWORD, out value);
            string[] value2;
            addressInfoDic.TryGetValue(DIALDATA, out value2);
            string[] value3;
            addressInfoDic.TryGetValue(SUB, out value3);
            string[] value4;
            addressInfoDic.TryGetValue(FAXPROTOCOL, out value4);
            string[] value5;
            addressInfoDic.TryGetValue(COMMODE, out value5);
            string[] value6;
            addressInfoDic.TryGetValue(ECM, out value6);
            string[] value7;
            addressInfoDic.TryGetValue(TXSTARTSPEED, out value7);
            string[] value8;
            addressInfoDic.TryGetValue(LINESELECT, out value8);
            string[] value9;
            addressInfoDic.TryGetValue(URI, out value9);
            string[] value10;
            addressInfoDic.TryGetValue(URICOMMODE, out value10);
            string[] value11;
            addressInfoDic.TryGetValue(URIFLAG, out value11);

            addressBase.Password = value != null ? GetPWD(pWDLevel, value[0], key) : string.Empty;
            addressBase.DialData = value2 != null ? value2[0] : string.Empty;
            addressBase.SubAddress = value3 != null ? value3[0] : string.Empty;
            addressBase.FaxProtocol = value4 != null ? value4[0] : string.Empty;
            addressBase.ComMode = CheckEmptyString(value5, FAX_COMMODE);
            addressBase.EnableECM = IsEnabel(value6);
            addressBase.TxStartSpeed = CheckEmptyString(value7, FAX_STARTSPEED);
            addressBase.LineSelect = CheckEmptyString(value8, FAX_LINESELECT);
            addressBase.Uri = value9 != null ? value9[0] : string.Empty;
            addressBase.UriComMode = CheckEmptyString(value10, FAX_URICOMMODE);
            addressBase.UriFlag = IsEnabel(value11, false);
            return addressBase;
        }

        /// <summary>
        /// Paper size, compression and resolution keep every value of a repeated attribute, e.g. no
        /// bwresolution gives ["200x100", "200x200"]. Direct mode defaults to enabled and partial
        /// to disabled. ifaxmode and documenttype fall back to IFAX_MODE and IFAX_BW_CL. Colour
        /// compression type, pixel types and bit depths have no default and become empty. Default
        /// arrays are built anew on each call, so addresses never share them.
        /// </summary>
        private static AddressBase GenerateIfaxAddress(AddrType type, Dictionary<string, string[]> addressInfoDic)
        {
            var addressBase = new IFaxAddress();
            GetAddressBaseInfo(addressBase, type, addressInfoDic);
            string[] value;
            addressInfoDic.TryGetValue(ENABLEPARTIAL, out value);
            string[] value2;
            addressInfoDic.TryGetValue(MAILADDRESS, out value2);
            string[] value3;
            addressInfoDic.TryGetValue(IFAXMODE, out value3);
            string[] value4;
            addressInfoDic.TryGetValue(TRANSSVCSTR1, out value4);
            string[] value5;
            addressInfoDic.TryGetValue(TRANSSVCSTR2, out value5);
            string[] value6;
            addressInfoDic.TryGetValue(IFAXDIRECTMODE, out value6);
            string[] value7;
            addressInfoDic.TryGetValue(BWPAPERSIZE, out value7);
            string[] value8;
            addressInfoDic.TryGetValue(BWCOMPRESSIONTYPE, out value8);
            string[] value9;
            addressInfoDic.TryGetValue(BWRESOLUTION, out value9);
            string[] value10;
            addressInfoDic.TryGetValue(BWPIXELTYPE, out value10);
            string[] value11;
            addressInfoDic.TryGetValue(BWBITSPERPIXEL, out value11);
            string[] value12;
            addressInfoDic.TryGetValue(BWCL, out value12);
            string[] value13;
            addressInfoDic.TryGetValue(CLPAPERSIZE, out value13);
            string[] value14;
            addressInfoDic.TryGetValue(CLCOMPRESSIONTYPE, out value14);
            string[] value15;
            addressInfoDic.TryGetValue(CLRESOLUTION, out value15);
            string[] value16;
            addressInfoDic.TryGetValue(CLPIXELTYPE, out value16);
            string[] value17;
            addressInfoDic.TryGetValue(CLBITSPERPIXEL, out value17);

            addressBase.EnablePartial = IsEnabel(value, false);
            addressBase.MailAddress = value2 != null ? value2[0] : string.Empty;
            addressBase.IFaxMode = CheckEmptyString(value3, IFAX_MODE);
            addressBase.IsDirectMode = IsEnabel(value6);
            addressBase.BwPaperSize = CheckEmptyList(value7, new []{ "a4" });
            addressBase.BwCompressionType = CheckEmptyList(value8, new [] { "mh" });
            addressBase.BwResolution = CheckEmptyList(value9, new [] { "200x100", "200x200" });
            addressBase.BwPixelType = value10 != null ? value10[0] : string.Empty;
            addressBase.BwBitsPerPixel = value11 != null ? value11[0] : string.Empty;
            addressBase.TransSvcStr1 = value4 != null ? value4[0] : string.Empty;
            addressBase.TransSvcStr2 = value5 != null ? value5[0] : string.Empty;
            addressBase.BW_CL = CheckEmptyString(value12, IFAX_BW_CL);
            addressBase.ClPaperSize = CheckEmptyList(value13, new[] { "a4" });
            addressBase.ClCompressionType = value14 != null ? value14[0] : string.Empty;
            addressBase.ClResolution = CheckEmptyList(value15, new[] { "200x200" });
            addressBase.ClPixelType = value16 != null ? value16[0] : string.Empty;
            addressBase.ClBitsPerPixel = value17 != null ? value17[0] : string.Empty;
            return addressBase;
        }

        /// <summary>
        /// The host name comes from the url attribute, and RememberMe comes from pwdinputflag,
        /// defaulting to false. The password is decrypted the same way as for fax addresses.
        /// </summary>
        private static AddressBase GenerateFileAddress(AddrType type, Dictionary<string, string[]> addressInfoDic, PWDLevel pWDLevel, string key)
        {
            var addressBase = new FileAddress();
            GetAddressBaseInfo(addressBase, type, addressInfoDic);
            string[] value1;
            addressInfoDic.TryGetValue(URL, out value1);
            string[] value2;
            addressInfoDic.TryGetValue(PASSWORD, out value2);
            string[] value3;
            addressInfoDic.TryGetValue(USERNAME, out value3);
            string[] value4;
            addressInfoDic.TryGetValue(PATH, out value4);
            string[] value5;
            addressInfoDic.TryGetValue(PWDINPUTFLAG, out value5);

            addressBase.HostName = value1 != null ? value1[0] : string.Empty;
            addressBase.Password = value2 != null ? GetPWD(pWDLevel, value2[0], key) : string.Empty;
            addressBase.UserName = value3 != null ? value3[0] : string.Empty;
            addressBase.Path = value4 != null ? value4[0] : string.Empty;
            addressBase.RememberMe = IsEnabel(value5, false);
            // Protocol was already filled from the protocol attribute by GetAddressBaseInfo; only
            // when that left it empty does it become FILE_PROTOCOL.
            addressBase.Protocol = string.IsNullOrEmpty(addressBase.Protocol) ? FILE_PROTOCOL : addressBase.Protocol;
            return addressBase;
        }

        /// <summary>
        /// Fills the fields shared by every address type, each from the first value of its
        /// attribute, or empty when the attribute is absent.
        /// </summary>
        private static void GetAddressBaseInfo(AddressBase addressBase, AddrType type, Dictionary<string, string[]> addressInfoDic)
        {
            string[] value0;
            addressInfoDic.TryGetValue(UUID, out value0);
            string[] value1;
            addressInfoDic.TryGetValue(CN, out value1);
            string[] value2;
            addressInfoDic.TryGetValue(CNREAD, out value2);
            string[] value3;
            addressInfoDic.TryGetValue(ACCESSCODE, out value3);
            string[] value4;
            addressInfoDic.TryGetValue(PROTOCOL, out value4);
            // A uuid that is not a valid Guid is swallowed by the empty catch, so AddressId keeps
            // whatever value the address constructor gave it.
            try
            {
                if (value0 != null && value0.Any())
                {
                    addressBase.AddressId = Guid.Parse(value0[0]);
                }
            }
            catch { }
            addressBase.AddressType = type;
            addressBase.Name = value1 != null ? value1[0] : string.Empty;
            addressBase.Furigana = value2 != null ? value2[0] : string.Empty;
            addressBase.AccessCode = value3 != null ? value3[0] : string.Empty;
            addressBase.Protocol = value4 != null ? value4[0] : string.Empty;
        }

        /// <summary>
        /// NoEncryption returns the stored text unchanged and level1 uses the level-1 key and
        /// cipher. Every other level goes through level-2 decryption, whereas EncryptPWD returns an
        /// empty string for levels other than level1 and level2.
        /// </summary>
        public static String GetPWD(PWDLevel level, String password, String key)
        {
            string result;

            if (level == PWDLevel.NoEncryption)
            {
                return password;
            }
            if (level == PWDLevel.level1)
            {
                result = AddressCrypt.DecryptLevel1(AddressCrypt.GetKeyLevel1(key), password);
            }
            else
            {
                result = AddressCrypt.DecryptLevel2(AddressCrypt.GetKeyLevel2(key), password);
            }
            return result;
        }

        /// <summary>
        /// Copies the header and then the body. Lines are trimmed and every line starting with
        /// "pwd:", "pwd::" included, is dropped. Blank record separators pass through as empty
        /// lines. The StreamReader wraps the caller's stream directly, so disposing it closes that
        /// stream.
        /// </summary>
        public static void WriteWithoutPwd(Stream stream, StreamWriter writer, ExportAddressBook.ExportFileFormat fileFormat, bool isOneTouch, bool isURIFormat = false)
        {
            Encoding encoding = Encoding.UTF8;
            if (fileFormat != ExportAddressBook.ExportFileFormat.Csv)
            {
                // For non-CSV formats GetEncoding reads the header from a copy and rewinds the
                // stream, so the reader below still starts at the top.
                encoding = GetEncoding(stream);
            }
            using (StreamReader sr = new StreamReader(stream))
            {
                AddHeaderInfoWithoutPwd(sr, writer, fileFormat, isOneTouch);
                while (sr.Peek() >= 0)
                {
                    var lineStr = sr.ReadLine().Trim();
                    if (!lineStr.StartsWith(PWD_LINE_START))
                    {
                        WriteLineInfo(writer, isURIFormat, lineStr, encoding);
                    }
                }
            }
        }

        /// <summary>
        /// Same pass as WriteWithoutPwd, except that each pwd value is re-encrypted with key at the
        /// given level and the header gains two crypto lines. The stored value is encrypted as
        /// written, with no base64 decoding.
        /// </summary>
        public static void WriteWithEncryptedPwd(Stream stream, StreamWriter writer, ExportAddressBook.ExportFileFormat fileFormat, PWDLevel level, string key, bool isOneTouch, bool isURIFormat = false)
        {
            Encoding encoding = Encoding.UTF8;
            if (fileFormat != ExportAddressBook.ExportFileFormat.Csv)
            {
                encoding = GetEncoding(stream);
            }
            using (StreamReader sr = new StreamReader(stream))
            {
                AddHeaderInfoWithPwd(sr, writer, fileFormat, level, isOneTouch);
                while (sr.Peek() >= 0)
                {
                    var lineStr = sr.ReadLine().Trim();
                    // "pwd::" lines also match here, and their value is taken after the double
                    // colon.
                    if (lineStr.StartsWith(PWD_LINE_START))
                    {
                        // For "pwd:: abc" the five-character prefix is skipped, and for "pwd: abc"
                        // four characters are skipped; after Trim both give "abc".
                        var passwordStart = lineStr.Substring(lineStr.StartsWith(PWD_LINE_START2) ? PWD_LINE_START2.Length : PWD_LINE_START.Length).Trim();
                        var encryptPwd = EncryptPWD(level, passwordStart, key);
                        // LDIF output uses the single-colon form "pwd: x", while every other
                        // format uses "pwd:: x".
                        if (fileFormat == ExportAddressBook.ExportFileFormat.LDIF)
                        {
                            writer.WriteLine(PWD_LINE_START + SPACE + encryptPwd);
                        }
                        else
                        {
                            writer.WriteLine(PWD_LINE_START2 + SPACE + encryptPwd);
                        }
                    }
                    else
                    {
                        WriteLineInfo(writer, isURIFormat, lineStr, encoding);
                    }
                }
            }
        }

        /// <summary>
        /// When isURIFormat is false the trimmed line is written unchanged; otherwise GetRUILineStr
        /// may re-encode its value.
        /// </summary>
        private static void WriteLineInfo(StreamWriter writer, bool isURIFormat, string lineStr, Encoding encoding)
        {
            if (isURIFormat)
            {
                writer.WriteLine(GetRUILineStr(lineStr, encoding));
            }
            else
            {
                writer.WriteLine(lineStr);
            }
        }

        /// <summary>
        /// Copies trimmed header lines up to, but not including, the first blank line; the callers
        /// write that separator themselves. Unlike GetHeaderInfo, a line of only commas does not
        /// end the copy here. For one-touch export the sub address book name line becomes "# dn:
        /// fixed"; for CSV the charset line becomes "# CharSet: UTF-8" to match the UTF-8 writer.
        /// </summary>
        private static void AddHeaderInfo(StreamReader sr, StreamWriter writer, ExportAddressBook.ExportFileFormat fileFormat, bool isOneTouch)
        {
            while (sr.Peek() >= 0)
            {
                var line = sr.ReadLine().Trim();
                if (string.IsNullOrEmpty(line))
                {
                    break;
                }
                else if ((line.StartsWith("# SubAddressBookName")) & isOneTouch)
                {
                    writer.WriteLine(DN_FIXED);
                    continue;
                }
                else if (fileFormat == ExportAddressBook.ExportFileFormat.Csv && line.StartsWith("# CharSet"))
                {
                    writer.WriteLine(CHARSET_UTF8);
                    continue;
                }
                writer.WriteLine(line);
            }
        }

        private static void AddHeaderInfoWithoutPwd(StreamReader sr, StreamWriter writer, ExportAddressBook.ExportFileFormat fileFormat, bool isOneTouch)
        {
            AddHeaderInfo(sr, writer, fileFormat, isOneTouch);
            writer.WriteLine(string.Empty);
        }

        /// <summary>
        /// The crypto lines follow the copied header lines, with the level written as its integer
        /// enum value; crypto lines already present in the source header are copied as well.
        /// </summary>
        private static void AddHeaderInfoWithPwd(StreamReader sr, StreamWriter writer, ExportAddressBook.ExportFileFormat fileFormat, PWDLevel level, bool isOneTouch)
        {
            AddHeaderInfo(sr, writer, fileFormat, isOneTouch);
            writer.WriteLine("# Crypto Version: " + (int)level);
            writer.WriteLine("# Crypto Attribute: pwd");
            writer.WriteLine(string.Empty);
        }

        /// <summary>
        /// Any level other than level1 or level2, NoEncryption included, yields an empty string.
        /// </summary>
        private static String EncryptPWD(PWDLevel level, String password, String key)
        {
            string result;

            switch (level)
            {
                case PWDLevel.level1:
                    result = AddressCrypt.EncryptLevel1(AddressCrypt.GetKeyLevel1(key), password);
                    break;
                case PWDLevel.level2:
                    result = AddressCrypt.EncryptLevel2(AddressCrypt.GetKeyLevel2(key), password);
                    break;
                default:
                    result = String.Empty;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Empty lines and lines without a colon are returned unchanged. Otherwise the trimmed
        /// value after the first colon is checked, and if it needs encoding the line becomes "key::
        /// base64" of the value's bytes in the given encoding. "cn: ABC" stays as it is. An already
        /// encoded "cn:: QUJD" has the printable value ": QUJD", so it is not encoded twice. Any
        /// exception returns the original line.
        /// </summary>
        private static string GetRUILineStr(string lineStr, Encoding encoding)
        {
            if (string.IsNullOrEmpty(lineStr))
            {
                return lineStr;
            }
            var strPos = lineStr.IndexOf(":");
            if (strPos == -1)
            {
                return lineStr;
            }
            try
            {
                string key = lineStr.Substring(0, strPos).Trim();
                string value = lineStr.Substring(strPos + 1).Trim();
                if (NeedBase64Encode(value))
                {
                    value = Convert.ToBase64String(encoding.GetBytes(value));
                    return string.Format(URI_BASE64, key, value);
                }
                return lineStr;
            }
            catch
            {
                return lineStr;
            }
        }

        /// <summary>
        /// True when the value contains any character outside printable ASCII or begins with a
        /// space; empty or null values never need encoding.
        /// </summary>
        private static bool NeedBase64Encode(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (CheckCaseIgnorePrintableString(value))
                {
                    return true;
                }
                if (value.Substring(0, 1) == SPACE)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CheckCaseIgnorePrintableString(string value)
        {
            return caseIgnorePrintableStringRegex.Match(value).Success;
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any case, with surrounding whitespace. Anything
        /// else, such as "1", falls back to defaultValue, and so does a missing attribute.
        /// </summary>
        private static bool IsEnabel(string[] value, bool defaultValue = true)
        {
            if (value == null || value.Length == 0)
            {
                return defaultValue;
            }
            try
            {
                return bool.Parse(value[0]);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Only the first value is checked and returned; later values of a repeated attribute are
        /// ignored.
        /// </summary>
        private static string CheckEmptyString(string[] value, string defaultValue)
        {
            if (value == null || value.Length == 0 || string.IsNullOrEmpty(value[0]))
            {
                return defaultValue;
            }
            return value[0];
        }

        /// <summary>
        /// The default is used only when every entry is null or empty; otherwise the array is
        /// returned as it is, empty entries included, e.g. ["", "a3"] stays ["", "a3"].
        /// </summary>
        private static string[] CheckEmptyList(string[] value, string[] defaultValue)
        {
            if (value == null || value.Length == 0)
            {
                return defaultValue;
            }
            if (value.FirstOrDefault(v => !string.IsNullOrEmpty(v)) == null)
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Needs both dn and uuid, and their first values must parse as an int and a Guid;
        /// otherwise it returns null and GetAddressBookAddressInfo skips the record. For "dn: 12"
        /// with a valid uuid it returns an AddressInfo for dn 12, with CnShort filled only when
        /// cnshort is present.
        /// </summary>
        private static AddressInfo GenerateAddressInfo(Dictionary<string, string[]> addressInfoDic)
        {
            string[] addressDns;
            string[] uuids;
            if (addressInfoDic.TryGetValue(DN, out addressDns) && addressInfoDic.TryGetValue(UUID, out uuids))
            {
                Guid guid;
                int dn;
                if (Guid.TryParse(uuids[0], out guid) && int.TryParse(addressDns[0], out dn))
                {
                    AddressInfo ersult = new AddressInfo(dn, guid);
                    string[] value;
                    if (addressInfoDic.TryGetValue(CNSHORT, out value))
                    {
                        ersult.CnShort = value[0];
                    }
                    return ersult;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// The uuid must be present but is never parsed; only dn must be an integer. Name,
        /// Furigana, AccessCode and ButtonName are set only when their attributes exist.
        /// </summary>
        private static GroupInfo GenerateGroupInfo(Dictionary<string, string[]> addressInfoDic)
        {
            string[] addressDns;
            string[] uuids;
            if (addressInfoDic.TryGetValue(DN, out addressDns) && addressInfoDic.TryGetValue(UUID, out uuids))
            {
                int dn;
                if (int.TryParse(addressDns[0], out dn))
                {
                    GroupInfo ersult = new GroupInfo(dn);
                    string[] value;
                    if (addressInfoDic.TryGetValue(CN, out value))
                    {
                        ersult.Name = value[0];
                    }
                    if (addressInfoDic.TryGetValue(CNREAD, out value))
                    {
                        ersult.Furigana = value[0];
                    }
                    if (addressInfoDic.TryGetValue(ACCESSCODE, out value))
                    {
                        ersult.AccessCode = value[0];
                    }
                    if (addressInfoDic.TryGetValue(CNSHORT, out value))
                    {
                        ersult.ButtonName = value[0];
                    }
                    string[] members;
                    if (addressInfoDic.TryGetValue(MEMBER, out members))
                    {
                        // Member values that are not integers are dropped, e.g. ["3", "x", "7"]
                        // gives [3, 7].
                        ersult.Member = members?.Where(m =>
                        {
                            int v;
                            return int.TryParse(m, out v);
                        }).Select(m => int.Parse(m)).ToList();
                    }
                    return ersult;
                }
                return null;
            }
            return null;
        }
    }
}
