/*
 * Writes a sequence of T into a one-sheet XLSX workbook held in memory. ExportUsing builds the
 * package, workbook, worksheet and sheet entry, passes the empty SheetData to a caller action,
 * then saves. Export supplies an action that writes a header row from Settings.Headers and then
 * one row per item from Settings.Fields. Every cell is stored as a string after
 * XlsxExporterSettings.Sanitize, and the returned stream is rewound to position 0 for the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office2010.Excel;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public class XlsxExporter<T> : Exporter<T, XlsxExporterSettings<T>, SheetData> where T : class
    {
        public XlsxExporter(XlsxExporterSettings<T> settings) : base(settings)
        {
        }

        public override MemoryStream Export(IEnumerable<T> source)
        {
            return ExportUsing(sheetData =>
                    {
                        Action<List<string>> AddRow = (List<string> fields) =>
                            {
                                // A null field list is skipped instead of being written as an
                                // empty row.
                                if (fields == null)
                                    return;
                                sheetData.AppendChild(new Row(
                                    fields.Select(f => new Cell()
                                    {
                                        DataType = CellValues.String,
                                        CellValue = new CellValue(XlsxExporterSettings.Sanitize(f))
                                    }))
                                );
                            };
                        AddRow(Settings.Headers);
                        // A null source gives a workbook with only the header row; ToList reads
                        // the sequence once before any rows are written.
                        source?.ToList().ForEach(t => AddRow.Invoke(Settings.Fields(t)));
                    });
        }

        public override MemoryStream ExportUsing(Action<SheetData> strategy)
        {
            MemoryStream mStream = new MemoryStream();
            // The package writes its zip content into mStream when it is disposed, so the stream
            // is only complete after this block ends.
            using (SpreadsheetDocument package = SpreadsheetDocument.Create(mStream, SpreadsheetDocumentType.Workbook))
            {
                // Create the part
                WorkbookPart wbp = package.AddWorkbookPart();
                wbp.Workbook = new Workbook();

                // Create worksheet part, and add it to the sheets collection in workbook
                WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
                wsp.Worksheet = new Worksheet(new SheetData());
                Sheets sheets = package.WorkbookPart.Workbook.AppendChild(new Sheets());

                // Add new worksheet and associate it with the workbook
                Sheet sheet = new Sheet()
                {
                    Id = package.WorkbookPart.GetIdOfPart(wsp),
                    SheetId = 1,
                    Name = string.IsNullOrWhiteSpace(Settings.SheetName) ? typeof(T).Name : Settings.SheetName
                };
                // The sheet name is Settings.SheetName, or the simple type name of T when that is
                // blank, e.g. a sheet called Order when T is Order.
                sheets.Append(sheet);

                // Save changes
                SheetData sheetData = wsp.Worksheet.GetFirstChild<SheetData>();
                // A null strategy leaves the sheet empty but still yields a valid workbook.
                strategy?.Invoke(sheetData);
                wbp.Workbook.Save();
            }
            // Rewinding lets the caller read the workbook from the start without seeking.
            mStream.Position = 0;
            return mStream;
        }
    }
}
