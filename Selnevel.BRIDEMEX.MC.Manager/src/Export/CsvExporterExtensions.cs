using CsvHelper;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public static class CsvExporterExtensions
    {
        /// <summary>
        /// Writes the header record, then one record per item of the source, with the exporter's columns.
        /// As in the xlsx export, the header is written even for a null or empty source.
        /// </summary>
        public static void ExportRange<T>(this CsvExporter<T> exporter, IEnumerable<T> source, CsvWriter writer) where T : class
        {
            WriteRecord(writer, exporter.Settings.Headers);
            foreach (var t in source ?? Enumerable.Empty<T>())
            {
                WriteRecord(writer, exporter.Settings.Fields(t));
            }
        }

        private static void WriteRecord(CsvWriter writer, IEnumerable<string> fields)
        {
            foreach (var field in fields)
            {
                writer.WriteField(field);
            }
            writer.NextRecord();
        }
    }
}
