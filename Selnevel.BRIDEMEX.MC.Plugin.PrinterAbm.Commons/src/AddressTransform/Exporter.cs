/*
 * Turns stored address records into in-memory export files in three ways: a CSV for a single
 * address type, an Excel workbook with one sheet per type, or a zip of address books re-encoded as
 * CSV or abk. For the book path, the uploaded zip is saved under a work folder and extracted. Each
 * requested book is then converted into a separate output folder, that folder is zipped, and the
 * archive is copied into a MemoryStream. GetPWDLevel turns the format and encrypt flag into the
 * password level used by the conversions. On the Excel path, FillExcelData splits the source by
 * type and each Fill*Sheet method adds a worksheet with a header row plus one row per address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using Selnevel.BRIDEMEX.MC.Manager.Export;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Export;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    /// <summary>
    /// Provides mechanism to export a collection of addresses to a CSV file format.
    /// </summary>
    public static class Exporter
    {

        /// <summary>
        ///     Exports the Addresses to CSV.
        /// </summary>
        /// <param name="type">The address type.</param>
        /// <param name="source">The collection of addresses.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        /// The created stream.
        /// </returns>
        public static MemoryStream ExportAddressesWithCsv(AddrType type, IEnumerable<AddressEntity> source, string password = "")
        {
            // Any type outside the four cases returns null rather than a stream, so callers must
            // check for it. Only the Fax and File wrappers receive the password. The Select is
            // lazy, so the wrappers are built while Export enumerates them.
            switch (type)
            {
                case AddrType.Email:
                    var emailSrc = source.Select(s => new EmailAddress(s));
                    return emailSrc.Export(CsvAddressSettings.GetCsvEmailSettings());
                case AddrType.Fax:
                    var faxSrc = source.Select(s => new FaxAddress(s, password));
                    return faxSrc.Export(CsvAddressSettings.GetCsvFaxSettings());
                case AddrType.IFax:
                    var iFaxSrc = source.Select(s => new IFaxAddress(s));
                    return iFaxSrc.Export(CsvAddressSettings.GetCsvIFaxSettings());
                case AddrType.File:
                    var filesrc = source.Select(s => new FileAddress(s, password));
                    return filesrc.Export(CsvAddressSettings.GetCsvFileSettings());
                default:
                    return null;
            }
        }

        /// <summary>
        /// Export Addresses to Excel file.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="password">The password.</param>
        /// <returns>A <see cref="MemoryStream"/> written with Excel workbook.</returns>
        public static MemoryStream ExportAddresses(IEnumerable<AddressEntity> source, string password = "")
        {
            // The stream is not disposed here; it is handed to the caller.
            var mem = new MemoryStream();

            // The package is flushed into mem when doc is disposed, which is why the rewind comes
            // after this block.
            using (var doc = SpreadsheetDocument.Create(mem, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = doc.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // The Sheets element must exist before the Fill methods append to it. Their call
                // order gives the tab order Email, Fax, File, IFax.
                var sheets = doc.WorkbookPart.Workbook.AppendChild(new Sheets());
                FillExcelData(doc, sheets, source, password);
                workbookPart.Workbook.Save();
            }

            mem.Position = 0;
            return mem;
        }

        /// <summary>
        ///     Exports the specified stream.
        /// </summary>
        /// <param name="file">The file containing the Book(s).</param>
        /// <param name="path">The path where the files to be processed are located</param>
        /// <param name="exportInfo">which book to be export and it's password.</param>
        /// <returns>
        ///     The created stream.
        /// </returns>
        public static MemoryStream ExportAddresses(Stream file, string path, ExportAddressBook exportInfo)
        {
            var mem = new MemoryStream();
            // A null or empty path yields a zero-length stream and touches no files.
            if (string.IsNullOrEmpty(path))
            {
                return mem;
            }

            GenerateDataFolder(path);

            //generate zip file according to the input file
            string zipFilePath = Path.Combine(path, Guid.NewGuid().ToString());
            // The upload is written under a random GUID name with no extension. SaveFile seeks the
            // stream to 0, so the input must be seekable.
            SaveFile(file, zipFilePath);
            string tmpDir = Path.Combine(path, Guid.NewGuid().ToString());
            ZipFile.ExtractToDirectory(zipFilePath, tmpDir);

            //process 
            string outputDir = Path.Combine(path, Guid.NewGuid().ToString());
            // A separate output folder ensures that only converted books end up in the returned
            // zip.
            GenerateDataFolder(outputDir);
            HandleExportFiles(tmpDir, outputDir, exportInfo);
            string outputZipFile = Path.Combine(path, Guid.NewGuid().ToString());
            // The archive holds the contents of outputDir, that is, one converted file per book
            // that succeeded.
            ZipFile.CreateFromDirectory(outputDir, outputZipFile);
            //copy  
            using (var fileStream = new FileInfo(outputZipFile).OpenRead())
            {
                fileStream.CopyTo(mem);
            }
            // Rewound so the caller reads the zip from its first byte.
            mem.Position = 0;

            return mem;
        }
        private static void HandleExportFiles(string sourceDir, string outputDir, ExportAddressBook exportInfo)
        {
            // Each name maps to name + ".abk" in the extracted folder. The output gets its
            // extension later in HandleFile, so "Book1" becomes outputDir/Book1.csv or Book1.abk.
            foreach (var name in exportInfo.Names)
            {
                // Any exception is swallowed per book, so one failing book produces no output file
                // but does not stop the others.
                try
                {
                    var file = Path.Combine(sourceDir, name + ".abk");
                    var outputFile = Path.Combine(outputDir, name);
                    // Names containing ".." or rooted paths would resolve outside the folders, so
                    // both paths are checked. Missing books are skipped silently.
                    if (IsWithinFolder(sourceDir, file) && IsWithinFolder(outputDir, outputFile) && File.Exists(file))
                    {
                        HandleFile(file, outputFile, exportInfo);
                    }
                }
                catch
                {
                }
            }
        }
        private static bool IsWithinFolder(string folder, string filePath)
        {
            // The trailing separator makes "C:\work2\a" fail against base "C:\work", which a bare
            // prefix test would accept. The comparison ignores case.
            var baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(filePath);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        private static void HandleFile(string fileFullPath, string outputFilePath, ExportAddressBook exportInfo)
        {
            var isSetBooks = false;
            // A book whose name ends in "Set" (for example "GroupSet") is treated as a set book by
            // both converters.
            if (outputFilePath.EndsWith(AddressBookSetBook.SetType.Set.ToString()))
            {
                isSetBooks = true;
            }
            using (var fileStream = new FileInfo(fileFullPath).OpenRead())
            {

                //Step2. trans file according to requested type
                var level = GetPWDLevel(exportInfo);
                Stream outputFileStream;
                if (exportInfo.Format == ExportAddressBook.ExportFileFormat.Csv)
                {
                    // Csv maps to level2 whenever Encrypt is true, so in practice this is true
                    // exactly when encryption was requested.
                    var needEncryption = !(level == PWDLevel.NoEncryption);
                    outputFilePath += ".csv";
                    outputFileStream = CsvFileTransform.GetCsvStream(fileStream, needEncryption, exportInfo.Password, isSetBooks);
                }
                else
                {
                    // Every non-CSV format goes through the abk conversion, which receives the
                    // whole exportInfo including format and password.
                    outputFilePath += ".abk";
                    outputFileStream = AbkFileTransform.ConvertToRUIFormat(fileStream, exportInfo, isSetBooks);
                }
                // The converted stream is disposed only after it has been written to disk.
                using (outputFileStream)
                {
                    //Step3. Save to ouput directory
                    SaveFile(outputFileStream, outputFilePath);
                }
            }
        }
        private static void SaveFile(Stream content, string fullPath)
        {
            FileStream outputFileStream = File.Create(fullPath);
            // Rewinding lets a stream that was already read or written to its end be copied in
            // full. File.Create replaces any existing file at fullPath.
            content.Seek(0, SeekOrigin.Begin);
            content.CopyTo(outputFileStream);
            outputFileStream.Close();
        }

        public static PWDLevel GetPWDLevel(ExportAddressBook exportInfo)
        {
            // Encrypt false wins over any format. For example, Abk1 with Encrypt true gives
            // level1, while Abk2 or Csv with Encrypt true give level2.
            if (exportInfo.Encrypt == false)
            {
                return PWDLevel.NoEncryption;
            }
            switch (exportInfo.Format)
            {
                case ExportAddressBook.ExportFileFormat.Abk1:
                    return PWDLevel.level1;
                case ExportAddressBook.ExportFileFormat.Csv:
                case ExportAddressBook.ExportFileFormat.Abk2:
                    return PWDLevel.level2;
                // Any other format falls back to no encryption even when Encrypt is true.
                default:
                    return PWDLevel.NoEncryption;
            }
        }

        private static void GenerateDataFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Fill excel data.
        /// </summary>
        /// <param name="doc">The spreadsheet document.</param>
        /// <param name="sheets">The book sheets.</param>
        /// <param name="source">The set of addressed to export.</param>
        /// <param name="password">The password.</param>
        private static void FillExcelData(SpreadsheetDocument doc, Sheets sheets, IEnumerable<AddressEntity> source, string password)
        {
            // AddressType must equal the enum name exactly, including case, or the record appears
            // on no sheet. Every sheet is created even when its filter matches nothing, leaving it
            // with just a header row.
            FillEmailSheet(doc, sheets, source.Where(s => s.AddressType == AddrType.Email.ToString()).Select(s => new EmailAddress(s)));
            FillFaxSheet(doc, sheets, source.Where(s => s.AddressType == AddrType.Fax.ToString()).Select(s => new FaxAddress(s, password)));
            FillFileSheet(doc, sheets, source.Where(s => s.AddressType == AddrType.File.ToString()).Select(s => new FileAddress(s, password)));
            FillIFaxSheet(doc, sheets, source.Where(s => s.AddressType == AddrType.IFax.ToString()).Select(s => new IFaxAddress(s)));
        }

        /// <summary>
        /// Fill email sheet.
        /// </summary>
        /// <param name="doc">The spreadsheet document.</param>
        /// <param name="sheets">The book sheets.</param>
        /// <param name="emailAddresses">The emails.</param>
        private static void FillEmailSheet(SpreadsheetDocument doc, Sheets sheets, IEnumerable<EmailAddress> emailAddresses)
        {
            var settings = ExcelAddressSettings.GetExcelEmailSettings();

            var emailSheet = doc.WorkbookPart.AddNewPart<WorksheetPart>();
            emailSheet.Worksheet = new Worksheet(new SheetData());

            // SheetId must be unique within the workbook; the fixed values 1–4 hold only because
            // each Fill method runs once per document. Id ties the sheet entry to its worksheet
            // part.
            Sheet email = new Sheet()
            {
                Id = doc.WorkbookPart.GetIdOfPart(emailSheet),
                SheetId = (UInt32Value)1U,
                Name = AddrType.Email.ToString()
            };

            sheets.Append(email);


            var sheetData = emailSheet.Worksheet.GetFirstChild<SheetData>();
            // The header row goes first; if settings.Headers is null, AddRow writes nothing and
            // data starts on the first row.
            AddRow(sheetData, settings.Headers);
            if (emailAddresses != null)
            {
                // ToList runs the lazy filter and wrapper query here. A null result from Fields
                // skips that address's row.
                emailAddresses.ToList().ForEach(t => AddRow(sheetData, settings.Fields(t)));
            }
        }

        /// <summary>
        /// Fills the fax sheet.
        /// </summary>
        /// <param name="doc">The spreadsheet document.</param>
        /// <param name="sheets">The book sheets.</param>
        /// <param name="faxAddresses">The fax addresses.</param>
        private static void FillFaxSheet(SpreadsheetDocument doc, Sheets sheets, IEnumerable<FaxAddress> faxAddresses)
        {
            var settings = ExcelAddressSettings.GetExcelFaxSettings();

            var faxSheet = doc.WorkbookPart.AddNewPart<WorksheetPart>();
            faxSheet.Worksheet = new Worksheet(new SheetData());

            // SheetId 2 keeps the fax tab distinct from the email tab created just before.
            Sheet fax = new Sheet()
            {
                Id = doc.WorkbookPart.GetIdOfPart(faxSheet),
                SheetId = (UInt32Value)2U,
                Name = AddrType.Fax.ToString()
            };

            sheets.Append(fax);


            var sheetData = faxSheet.Worksheet.GetFirstChild<SheetData>();
            AddRow(sheetData, settings.Headers);
            if (faxAddresses != null)
            {
                // The fax wrappers were built with the password in FillExcelData, so Fields works
                // on already prepared values.
                faxAddresses.ToList().ForEach(t => AddRow(sheetData, settings.Fields(t)));
            }
        }

        /// <summary>
        /// Fills the file sheet.
        /// </summary>
        /// <param name="doc">The spreadsheet document.</param>
        /// <param name="sheets">The book sheets.</param>
        /// <param name="fileAddresses">The file addresses.</param>
        private static void FillFileSheet(SpreadsheetDocument doc, Sheets sheets, IEnumerable<FileAddress> fileAddresses)
        {
            var settings = ExcelAddressSettings.GetExcelFileSettings();

            var fileSheet = doc.WorkbookPart.AddNewPart<WorksheetPart>();
            fileSheet.Worksheet = new Worksheet(new SheetData());

            // SheetId 3 for the file tab.
            Sheet file = new Sheet()
            {
                Id = doc.WorkbookPart.GetIdOfPart(fileSheet),
                SheetId = (UInt32Value)3U,
                Name = AddrType.File.ToString()
            };

            sheets.Append(file);


            var sheetData = fileSheet.Worksheet.GetFirstChild<SheetData>();
            AddRow(sheetData, settings.Headers);
            if (fileAddresses != null)
            {
                // Like the fax sheet, file wrappers carry the password given to ExportAddresses.
                fileAddresses.ToList().ForEach(t => AddRow(sheetData, settings.Fields(t)));
            }
        }

        /// <summary>
        /// Fills the i fax sheet.
        /// </summary>
        /// <param name="doc">The spreadsheet document.</param>
        /// <param name="sheets">The book sheets.</param>
        /// <param name="ifaxAddresses">The i fax addresses.</param>
        private static void FillIFaxSheet(SpreadsheetDocument doc, Sheets sheets, IEnumerable<IFaxAddress> ifaxAddresses)
        {
            var settings = ExcelAddressSettings.GetExcelIFaxSettings();

            var ifaxSheet = doc.WorkbookPart.AddNewPart<WorksheetPart>();
            ifaxSheet.Worksheet = new Worksheet(new SheetData());

            // SheetId 4 for the IFax tab, which is appended last.
            Sheet ifax = new Sheet()
            {
                Id = doc.WorkbookPart.GetIdOfPart(ifaxSheet),
                SheetId = (UInt32Value)4U,
                Name = AddrType.IFax.ToString()
            };

            sheets.Append(ifax);


            var sheetData = ifaxSheet.Worksheet.GetFirstChild<SheetData>();
            AddRow(sheetData, settings.Headers);
            if (ifaxAddresses != null)
            {
                // Same row pattern as the other sheets, using the IFax column settings.
                ifaxAddresses.ToList().ForEach(t => AddRow(sheetData, settings.Fields(t)));
            }
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        /// <param name="sheetData">The sheet data.</param>
        /// <param name="fields">The fields.</param>
        private static void AddRow(SheetData sheetData, List<string> fields)
        {
            if (fields != null)
            {
                // Every value is written as a string cell after passing through Sanitize. No cell
                // or row references are set, so cells are placed by position in append order.
                sheetData.AppendChild(new Row(fields.Select(f => new Cell { DataType = CellValues.String, CellValue = new CellValue(XlsxExporterSettings.Sanitize(f)) })));
            }
        }
    }
}
