/*
 * Reads CSV address rows into a list of T using CsvHelper and the TMAP class map. The delimiter
 * overload buffers the stream and reads its first line. From that line it picks the delimiter
 * whose field count equals the map's member count and checks the header against the expected
 * header for T. It then rewinds the original stream and passes it, with that delimiter, to the
 * string overload. The caller's stream must be seekable, because its Position is set back to 0
 * twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using CsvHelper;
using CsvHelper.Configuration;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    public class EmailCsvImporter<T, TMAP> where T : class
                                           where TMAP : ClassMap<T>, new()
    {
        /// <summary>
        /// The trailing counts equal the member counts of CsvEmailAddressMap, CsvFaxAddressMap,
        /// CsvFileAddressMap and CsvIFaxAddressMap. GetDelimiter relies on a header having exactly
        /// that many fields.
        /// </summary>
        private const string CSV_EMAIL_HEADER = "AddressId,AddressType,Name,Furigana,AccessCode,Protocol,MailAddress,EnablePartial"; // 8
        private const string CSV_FAX_HEADER = "AddressId,AddressType,Name,Furigana,AccessCode,Protocol,UriFlag,DialData,Uri,SubAddress,Password,UriComMode,EnableECM,TxStartSpeed,ComMode,LineSelect,FaxProtocol"; // 17
        private const string CSV_FILE_HEADER = "AddressId,AddressType,Name,Furigana,AccessCode,Protocol,HostName,Path,UserName,RememberMe,Password"; //  11
        private const string CSV_IFAX_HEADER = "AddressId,AddressType,Name,Furigana,AccessCode,Protocol,MailAddress,IFaxMode,TransSvcStr1,TransSvcStr2,IsDirectMode,BwPaperSize,BwCompressionType,BwResolution,EnablePartial,BW_CL,ClPaperSize,ClResolution,BwPixelType,BwBitsPerPixel,ClCompressionType,ClPixelType,ClBitsPerPixel"; // 23

        public IList<T> Import(Stream stream, IList<string> delimiters)
        {
            // The header is read from a copy. Disposing the StreamReader closes memStream, while
            // the caller's stream stays open for the real read.
            MemoryStream memStream = new MemoryStream();
            stream.CopyTo(memStream);
            // CopyTo leaves the source at its end, so it is rewound here. It is rewound again
            // before the final read.
            stream.Position = 0;
            memStream.Position = 0;

            string header = "";
            using (StreamReader reader = new StreamReader(memStream))
            {
                header = reader.ReadLine();
            }

            // The delimiter is found first, and the header is checked with it replaced by commas,
            // because CheckCsvFileFormat strips only commas.
            string delimiter = GetDelimiter(header, delimiters);
            this.CheckCsvFileFormat(string.IsNullOrEmpty(delimiter) ? header : header.Replace(delimiter[0], ','));
            stream.Position = 0;

            return this.Import(stream, delimiter);
        }

        private void CheckCsvFileFormat(string header)
        {
            var type = typeof(T);
            // With commas removed, the header only has to appear as a substring of the expected
            // header. For example, "AddressId,AddressType,Name" passes for EmailAddress. A T other
            // than the four address types gets no check.
            header = header.Replace(",", "");

            if (type == typeof(EmailAddress))
            {
                if (CSV_EMAIL_HEADER.Replace(",", "").IndexOf(header) == -1)
                {
                    throw new InvalidDataException();
                }
            }
            else if (type == typeof(FaxAddress))
            {
                if (CSV_FAX_HEADER.Replace(",", "").IndexOf(header) == -1)
                {
                    throw new InvalidDataException();
                }
            }
            else if (type == typeof(FileAddress))
            {
                if (CSV_FILE_HEADER.Replace(",", "").IndexOf(header) == -1)
                {
                    throw new InvalidDataException();
                }
            }
            else if (type == typeof(IFaxAddress))
            {
                if (CSV_IFAX_HEADER.Replace(",", "").IndexOf(header) == -1)
                {
                    throw new InvalidDataException();
                }
            }
        }

        public IList<T> Import(Stream stream, string delimiter)
        {
            using (var csv = new CsvReader(new StreamReader(stream)))
            {
                var list = new List<T>();

                if (!string.IsNullOrEmpty(delimiter))
                {
                    csv.Configuration.Delimiter = delimiter;
                }
                // The header is read explicitly before the loop so that the map binds columns by
                // name.
                csv.Configuration.HasHeaderRecord = true;
                csv.Configuration.RegisterClassMap<TMAP>();

                // get schema
                csv.Read();
                csv.ReadHeader();

                // get data
                while (csv.Read())
                {
                    T row = null;
                    try
                    {
                        // A row that fails conversion is added as null. The list length therefore
                        // equals the number of data rows, and callers must expect null entries.
                        row = csv.GetRecord<T>();
                    }
                    catch { }
                    list.Add(row);
                }

                return list;
            }
        }

        private static string GetDelimiter(string header, IList<string> delimiters)
        {
            var map = new TMAP();
            foreach (string s in delimiters)
            {
                // Only the first character of each delimiter is used. Example: header "A;B;C" with
                // delimiters {",", ";"} and a 3-member map gives 1 field for ',' and 3 for ';', so
                // ";" is returned. If nothing matches, "" is returned and CsvHelper's default
                // delimiter is kept.
                if (header.Split(s[0]).Length == map.MemberMaps.Count)
                {
                    return s;
                }
            }

            return "";
        }
    }
}
