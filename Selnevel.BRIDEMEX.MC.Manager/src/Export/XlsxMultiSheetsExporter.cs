/*
 * Builds one XLSX workbook in memory with one worksheet per XlsxExportConfig, each config giving a
 * sheet name, column settings and rows. For each config it adds a worksheet part, lists it in the
 * shared Sheets collection with a running SheetId starting at 1, then writes a header row and one
 * row per item, as XlsxExporter does for one sheet. The stream is rewound and returned once the
 * package has been disposed.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office2010.Excel;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public class XlsxMultiSheetsExporter<T> where T : class
    {
        public MemoryStream ExportMulti(IEnumerable<XlsxExportConfig<T>> source)
        {
            MemoryStream mStream = new MemoryStream();
            using (SpreadsheetDocument package = SpreadsheetDocument.Create(mStream, SpreadsheetDocumentType.Workbook))
            {
                // Create the part
                WorkbookPart wbp = package.AddWorkbookPart();
                wbp.Workbook = new Workbook();
                // Sheets is created once, before the loop, so every worksheet is listed in the
                // same collection in source order.
                Sheets sheets = package.WorkbookPart.Workbook.AppendChild(new Sheets());

                // Create worksheet part, and add it to the sheets collection in workbook
                uint idx = 1;
                foreach (XlsxExportConfig<T> xlsxExportConfig in source)
                {
                    WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
                    wsp.Worksheet = new Worksheet(new SheetData());

                    // SheetId follows source order, so the third config gets SheetId 3; the name
                    // is used as given, without the type-name fallback XlsxExporter applies.
                    Sheet sheet = new Sheet()
                    {
                        Id = package.WorkbookPart.GetIdOfPart(wsp),
                        SheetId = idx,
                        Name = xlsxExportConfig.SheetName
                    };
                    sheets.Append(sheet);

                    // Save changes
                    SheetData sheetData = wsp.Worksheet.GetFirstChild<SheetData>();
                    // The config's Settings must not be null; a null Source leaves only this
                    // header row on the sheet.
                    AddRow(sheetData, xlsxExportConfig.Settings.Headers);
                    xlsxExportConfig.Source?.ToList().ForEach(t =>
                        AddRow(sheetData, xlsxExportConfig.Settings.Fields(t)));
                    idx++;
                }
                wbp.Workbook.Save();
            }
            mStream.Position = 0;
            return mStream;
        }

        private void AddRow(SheetData sheetData, List<string> fields)
        {
            // A null field list is skipped instead of being written as an empty row.
            if (fields == null)
                return;
            sheetData.AppendChild(new Row(
                fields.Select(f => new Cell()
                {
                    DataType = CellValues.String,
                    CellValue = new CellValue(XlsxExporterSettings.Sanitize(f))
                }))
            );
        }
    }

    /// <summary>
    /// Bundles one sheet's name, column settings and rows for ExportMulti; the constructor stores
    /// the values as given, nulls included.
    /// </summary>
    public class XlsxExportConfig<T> where T : class
    {
        public XlsxExportConfig(string sheetName, XlsxExporterSettings<T> settings, IEnumerable<T> source)
        {
            SheetName = sheetName;
            Settings = settings;
            Source = source;
        }

        public string SheetName { get; }

        public XlsxExporterSettings<T> Settings { get; }

        public IEnumerable<T> Source { get; }
    }
}
