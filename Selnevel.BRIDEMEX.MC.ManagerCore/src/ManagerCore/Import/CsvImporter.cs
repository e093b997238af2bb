/*
 * Reads device records of type T from a CSV stream using the class map TMAP. The delimiter-list
 * overload copies the stream to memory to read its header line. It then picks the delimiter whose
 * split count matches the number of member maps in TMAP, rewinds the stream and hands it to the
 * single-delimiter overload, which parses every data row. The result has one entry per data row,
 * null where a row fails to parse or its device type is rejected.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Import
{
    public class CsvImporter<T, TMAP>
        where T : DeviceBase
        where TMAP : ClassMap<T>, new()
    {
        public IList<T> Import(Stream stream, IList<string> delimiters)
        {
            string header;
            // The header is read from an in-memory copy, so only that copy's reader is disposed
            // here and the source stream stays open.
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // CopyTo left the source at its end. Rewinding here and again below requires a
                // seekable stream.
                stream.Position = 0;
                ms.Position = 0;
                using (var reader = new StreamReader(ms))
                    header = reader.ReadLine();
            }
            // An empty result means no candidate matched. The next overload then keeps CsvHelper's
            // default delimiter.
            var delimiter = GetDelimiter(header, delimiters);
            stream.Position = 0;
            
            return Import(stream, delimiter);
        }

        public IList<T> Import(Stream stream, string delimiter)
        {
            // Disposing this reader at the end also closes the caller's stream.
            using (var reader = new StreamReader(stream))
            using (var csvReader = new CsvReader(reader))
            {
                var records = new List<T>();

                if (!string.IsNullOrEmpty(delimiter))
                    csvReader.Configuration.Delimiter = delimiter;
                csvReader.Configuration.HasHeaderRecord = true;
                // Setting MissingFieldFound to null lets rows with absent columns parse instead of
                // throwing.
                csvReader.Configuration.MissingFieldFound = null;
                csvReader.Configuration.RegisterClassMap<TMAP>();
                // Read followed by ReadHeader consumes the first row as the header, so the loop
                // below sees only data rows.
                csvReader.Read();
                csvReader.ReadHeader();

                while (csvReader.Read())
                {
                    var record =  default(T);
                    try
                    {
                        record = csvReader.GetRecord<T>();
                        // 目前用那個model做，device type都會記是自己的名子，只有csv本身的值被更改，才會改到model的值。攔截不正確的csv。
                        if (record.DeviceType != record.GetType().Name)
                        {
                            record = null;
                        }

                    }
                    catch (System.Exception)
                    {
                        // ignore exception
                    }
                    // A row that threw or was rejected is still added as null, so the list length
                    // equals the number of data rows.
                    records.Add(record);
                }
                
                return records;
            }
        }

        /// <summary>
        /// Splits the header on only the first character of each candidate and returns the first
        /// one whose field count equals TMAP's member map count, or an empty string if none does.
        /// For example, header "Name;Ip;Type" with three member maps and candidates "," then ";"
        /// gives 1 field for "," and 3 for ";", so ";" is returned.
        /// </summary>
        public string GetDelimiter(string header, IList<string> delimiters)
        {
            var tmap = new TMAP();

            foreach (var delimiter in delimiters)
            {
                var l = header.Split(delimiter[0]);
                if (l.Length == tmap.MemberMaps.Count)
                {
                    return delimiter;
                }
            }
            return "";
        }
    }
}
