/*
 * Packages an exported table for download as an in-memory stream, a file name and a MIME content
 * type, with the name's extension and the content type both looked up from the ExportAs format.
 * Two static helpers map a format string to an ExportAs value or to a file suffix, and both fall
 * back to CSV. Disposing the result disposes the stream it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    public class TableExportResult : IDisposable
    {
        public static ExportAs ConvertFileFormatToExportAs(string fileFormat)
        {
            // Matching is exact and case-sensitive, so "tsv", null or any unrecognised string all
            // give CSV.
            switch (fileFormat)
            {
                case "Tsv":
                    return ExportAs.TSV;
                case "Xlsx":
                    return ExportAs.XLSX;
                default:
                    return ExportAs.CSV;
            }
        }

        /// <summary>
        /// These suffixes match the FileExts table, so TSV output is given ".txt".
        /// </summary>
        public static string ConvertFileFormatToFileSuffix(string fileFormat)
        {
            switch (fileFormat)
            {
                case "Tsv":
                    return ".txt";
                case "Xlsx":
                    return ".xlsx";
                default:
                    return ".csv";
            }
        }

        /// <summary>
        /// Only the first call does any work; a call with disposing false only sets the flag and
        /// leaves the stream alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Stream can be null, because DataFrom passes a null stream when its source
                    // returns no data.
                    Stream?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #region IDisposable Support
        private bool disposedValue = false; // 偵測多餘的呼叫


        #endregion

        public TableExportResult(string FileName, MemoryStream Stream, ExportAs ExportAs)
        {
            this.Stream = Stream;
            // Both dictionary indexers throw KeyNotFoundException for an ExportAs value that is
            // not in the tables.
            ContentType = ContentTypes[ExportAs];
            // The extension is appended as is: FileName "Orders" with ExportAs.TSV becomes
            // "Orders.txt".
            this.FileName = FileName + FileExts[ExportAs];
        }

        public MemoryStream Stream { get; set; }

        public string ContentType { get; set; }

        public string FileName { get; set; }

        private static readonly IDictionary
            <ExportAs, string> ContentTypes = new Dictionary<ExportAs, string>
            {
                [ExportAs.CSV] = "text/csv",
                [ExportAs.TSV] = "text/plain",
                [ExportAs.XLSX] = @"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            };

        private static readonly IDictionary
            <ExportAs, string> FileExts = new Dictionary<ExportAs, string>
            {
                [ExportAs.CSV] = ".csv",
                [ExportAs.TSV] = ".txt",
                [ExportAs.XLSX] = ".xlsx",
            };
    }
}
