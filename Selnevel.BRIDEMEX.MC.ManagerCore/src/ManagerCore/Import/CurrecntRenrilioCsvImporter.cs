/*
 * Parses a UTF-16 CSV stream into records of type T with the class map TMAP, after discarding the
 * line that precedes the header. Every parsed row has its device type, time zone and state
 * overwritten before it is kept. A row whose parsing throws is added as null, so the list holds
 * one entry per data row. A null or empty delimiter leaves CsvHelper's default in place.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Import
{
    /// <summary>
    /// Reads CurRENRILIO exports, which are UTF-16 with one extra line before the header.
    /// </summary>
    public class CurrecntRenrilioCsvImporter<T, TMAP>
        where T : DeviceBase
        where TMAP : ClassMap<T>, new()
    {
        
        public IList<T> Import(Stream stream, string delimiter)
        {
            // Disposing this reader at the end also closes the caller's stream.
            using (var reader = new StreamReader(stream, Encoding.GetEncoding("utf-16")))
            {
                // 跳過客戶帶出的CurEMC文件的首個內容
                reader.ReadLine();
                using (var csvReader = new CsvReader(reader))
                {
                    var records = new List<T>();

                    if (!string.IsNullOrEmpty(delimiter))
                        csvReader.Configuration.Delimiter = delimiter;
                    csvReader.Configuration.HasHeaderRecord = true;
                    // Setting MissingFieldFound to null lets rows with absent columns parse
                    // instead of throwing.
                    csvReader.Configuration.MissingFieldFound = null;
                    csvReader.Configuration.RegisterClassMap<TMAP>();
                    // The CsvReader starts after the skipped line, so this Read and ReadHeader
                    // take the real header row.
                    csvReader.Read();
                    csvReader.ReadHeader();

                    while (csvReader.Read())
                    {
                        var record = default(T);
                        try
                        {
                            record = csvReader.GetRecord<T>();
                            // Every row is forced to be a Printer in the local time zone and the
                            // Managed state, whatever the file says.
                            record.DeviceType = "Printer";
                            record.Timezone = TimeZoneInfo.Local;
                            record.State = DeviceBase.DeviceState.Managed;
                        }
                        catch (System.Exception)
                        {
                            // ignore exception
                        }
                        // record is still null if GetRecord threw, and it is added anyway.
                        records.Add(record);
                    }

                    return records;
                }
            }
        }
    }
}
