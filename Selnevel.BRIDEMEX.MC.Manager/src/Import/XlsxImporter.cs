/*
 * Reads one worksheet of an OpenXML spreadsheet into a list of objects. Import picks the sheet,
 * walks its rows in document order, pads each row's cells to column positions through
 * XlsxSpreadsheetHelper.GetRowCells, turns them into strings with ReadLine, and hands each later
 * row to a TMAP map together with the first row as the header. A row whose reading or conversion
 * throws adds null to the result in its place, so callers must expect null entries.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.Import
{
    public class XlsxImporter<T, TMAP> where T: class where TMAP: XlsxClassMap<T>, new()
    {
        public IList<T> Import(Stream stream, string sheetName = "")
        {
            using (SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(stream, false))
            {
                var workbook = spreadSheetDocument.WorkbookPart;
                // An empty or null sheetName takes the first sheet in workbook order; otherwise
                // the first sheet whose name matches exactly, case included.
                var sheet = string.IsNullOrEmpty(sheetName) ? 
                    workbook.Workbook.Descendants<Sheet>().FirstOrDefault() :
                    workbook.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetName)?.FirstOrDefault();

                // No matching sheet yields an empty list, not null.
                if (sheet == null) return Enumerable.Empty<T>().ToList();

                // A workbook can lack a shared string table; ReadLine then keeps the raw cell
                // text.
                var stringTablePart = workbook.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                var worksheetPart = (WorksheetPart)workbook.GetPartById(sheet.Id);
                Worksheet rawSheet = worksheetPart.Worksheet;

                List<T> rt = new List<T>();
                List<string> header = null;
                T tmp;
                // A single map instance converts every row, so any state it keeps carries from row
                // to row.
                var p = new TMAP();

                //读每一行
                foreach (Row r in rawSheet.Descendants<Row>())
                {
                    //读指定的Cell
                    try
                    { 
                    // Until the header is known, -1 turns off trailing padding; afterwards each
                    // row is padded to the header width, so a row holding only columns A and B
                    // under a five-column header gives five cells, the last three empty.
                    var rowCells = XlsxSpreadsheetHelper.GetRowCells(r, header?.Count ?? -1);
                    var currRow = ReadLine(rowCells, stringTablePart);

                    // The first row read becomes the header and is never converted.
                    if (header == null)
                    {
                        header = currRow.ToList();
                        continue;
                    }

                    tmp = p.ConvertFromString(header, currRow);
                    rt.Add(tmp);
                        }
                    catch (Exception ex)
                    {
                        // The exception is dropped. If the header row itself throws, header stays
                        // null and the next row is taken as the header.
                        rt.Add(null);
                    }
                }

                return rt;
            }
        }

        /// <summary>
        /// Turns cells into strings; padding cells created by GetRowCells have no content and give
        /// an empty string.
        /// </summary>
        private IList<string> ReadLine(IList<Cell> cells, SharedStringTablePart sstPart)
        {
            List<string> currRow = new List<string>();

            foreach (Cell c in cells)
            {
                string value = c.InnerText;
                if (c.DataType != null)
                {
                    switch (c.DataType.Value)
                    {
                        case CellValues.SharedString:
                            value = c.InnerText;
                            // For a shared-string cell the text is an index: "3" is replaced by
                            // the fourth entry of the table. Non-numeric text makes int.Parse
                            // throw, which Import turns into a null row.
                            if(sstPart != null)
                                value = sstPart.SharedStringTable.ElementAt(int.Parse(value)).InnerText;
                            break;

                        default:
                            value = c.InnerText;
                            break;
                    }
                }

                currRow.Add(value);
            }

            return currRow;
        }
    }
}
