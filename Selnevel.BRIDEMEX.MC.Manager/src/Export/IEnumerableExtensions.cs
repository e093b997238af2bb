/*
 * Extension methods that export a sequence in one call: the settings overloads build an
 * XlsxExporter or CsvExporter and run it, another overload hands off to a given IExporter, and a
 * sequence of XlsxExportConfig becomes a workbook with several sheets.
 */
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public static class IEnumerableExtensions
    {
        public static MemoryStream Export<T>(this IEnumerable<T> source, XlsxExporterSettings<T> settings) where T : class
        {
            return new XlsxExporter<T>(settings).Export(source);
        }

        public static MemoryStream Export<T>(this IEnumerable<T> source, CsvExporterSettings<T> settings) where T : class
        {
            return new CsvExporter<T>(settings).Export(source);
        }

        public static MemoryStream Export<T>(this IEnumerable<T> source, IExporter<T> exporter) where T : class
        {
            // A null exporter returns null instead of a stream, so callers must check the result.
            if (exporter == null)
                return null;
            return exporter.Export(source);
        }

        public static MemoryStream Export<T>(this IEnumerable<XlsxExportConfig<T>> source) where T : class
        {
            return new XlsxMultiSheetsExporter<T>().ExportMulti(source);
        }
    }
}
