/*
 * Reads one named worksheet of an xlsx stream into a list of T. The first row is taken as the
 * header and checked for the columns its sheet name requires. Every later row becomes one T
 * through the TMAP map. Each row's cells are turned into strings, with shared-string indexes
 * looked up, and then passed to map.ConvertFromString together with the header. The header row is
 * read with a column count of -1, and data rows are read with the header's column count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    /// <summary>
    /// T is the record type and TMAP is the XlsxClassMap&lt;T&gt; that builds it. A fresh TMAP is
    /// created for each Import call, so no map state carries over between calls.
    /// </summary>
    public class AbmXlsxImporter<T, TMAP> where T : class
                                      where TMAP : XlsxClassMap<T>, new()
    {
        /// <summary>
        /// read xlsx file
        /// </summary>
        /// <param name="stream">xlsx stream</param>
        /// <param name="sheetName">sheet name</param>
        /// <returns>list of datas</returns>
        public IList<T> Import(Stream stream, string sheetName)
        {
            // The package is opened read-only (false), so nothing in the stream is changed.
            using (var doc = SpreadsheetDocument.Open(stream, false))
            {
                WorkbookPart wbPart = doc.WorkbookPart;
                // The sheet name must match exactly. If no sheet has that name, sheet is null and
                // InvalidDataException is thrown at the next check.
                var sheet = wbPart.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetName).FirstOrDefault();

                if (sheet == null) throw new InvalidDataException();

                // A workbook with no shared string table gives null here. ReadLine then keeps the
                // raw cell text of shared-string cells, which is the index and not the string.
                var sstPart = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                var readSheet = ((WorksheetPart)wbPart.GetPartById(sheet.Id)).Worksheet;
                var results = new List<T>();
                List<string> schema = null;
                var map = new TMAP();

                foreach (var row in readSheet.Descendants<Row>())
                {
                    // The header row gets -1. Data rows get the header's column count, so each
                    // data row is read against the header's width.
                    var cells = XlsxSpreadsheetHelper.GetRowCells(row, schema == null ? -1 : schema.Count);
                    var values = this.ReadLine(cells, sstPart);

                    if (schema == null)
                    {
                        schema = values.ToList();
                        // The header is checked before any data row is converted, so a wrong
                        // header throws before any result is built.
                        this.CheckFileFormat(schema, sheetName);
                    }
                    else
                    {
                        // Every row after the header adds one item, and no row is skipped or
                        // filtered here.
                        var result = map.ConvertFromString(schema, values);
                        results.Add(result);
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Only "Email", "Fax", "File" and "IFax" are checked, and the match is case-sensitive. Any
        /// other sheet name passes with no header check.
        /// </summary>
        private void CheckFileFormat(List<string> header, string sheetName)
        {
            switch (sheetName)
            {
                case "Email":
                    this.CheckEmailHeader(header);
                    break;

                case "Fax":
                    this.CheckFaxHeader(header);
                    break;

                case "File":
                    this.CheckFileHeader(header);
                    break;

                case "IFax":
                    this.CheckIFaxHeader(header);
                    break;
            }
        }

        /// <summary>
        /// True only when all five names are present. Column order and extra columns do not matter,
        /// and IndexOf compares whole strings exactly.
        /// </summary>
        private bool CheckCommonHeader(List<string> header)
        {
            if (header.IndexOf("AddressType") != -1
                && header.IndexOf("Name") != -1
                && header.IndexOf("Furigana") != -1
                && header.IndexOf("AccessCode") != -1
                && header.IndexOf("Protocol") != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each Check*Header method adds its own required columns to the common five. Any one
        /// missing column throws InvalidDataException.
        /// </summary>
        private void CheckEmailHeader(List<string> header)
        {
            if (!this.CheckCommonHeader(header)
                || header.IndexOf("EnablePartial") == -1
                || header.IndexOf("MailAddress") == -1)
            {
                throw new InvalidDataException();
            }
        }

        private void CheckFaxHeader(List<string> header)
        {
            if (!this.CheckCommonHeader(header)
                || header.IndexOf("Password") == -1
                || header.IndexOf("DialData") == -1
                || header.IndexOf("SubAddress") == -1
                || header.IndexOf("FaxProtocol") == -1
                || header.IndexOf("ComMode") == -1
                || header.IndexOf("EnableECM") == -1
                || header.IndexOf("TxStartSpeed") == -1
                || header.IndexOf("LineSelect") == -1
                || header.IndexOf("Uri") == -1
                || header.IndexOf("UriComMode") == -1
                || header.IndexOf("UriFlag") == -1)
            {
                throw new InvalidDataException();
            }
        }

        private void CheckFileHeader(List<string> header)
        {
            if (!this.CheckCommonHeader(header)
                || header.IndexOf("HostName") == -1
                || header.IndexOf("Password") == -1
                || header.IndexOf("UserName") == -1
                || header.IndexOf("Path") == -1
                || header.IndexOf("RememberMe") == -1)
            {
                throw new InvalidDataException();
            }
        }

        private void CheckIFaxHeader(List<string> header)
        {
            if (!this.CheckCommonHeader(header)
                || header.IndexOf("EnablePartial") == -1
                || header.IndexOf("MailAddress") == -1
                || header.IndexOf("IFaxMode") == -1
                || header.IndexOf("IsDirectMode") == -1
                || header.IndexOf("BwPaperSize") == -1
                || header.IndexOf("BwCompressionType") == -1
                || header.IndexOf("BwResolution") == -1
                || header.IndexOf("BwPixelType") == -1
                || header.IndexOf("BwBitsPerPixel") == -1
                || header.IndexOf("BW_CL") == -1
                || header.IndexOf("ClPaperSize") == -1
                || header.IndexOf("ClCompressionType") == -1
                || header.IndexOf("ClResolution") == -1
                || header.IndexOf("ClPixelType") == -1
                || header.IndexOf("ClBitsPerPixel") == -1
                || header.IndexOf("TransSvcStr1") == -1
                || header.IndexOf("TransSvcStr2") == -1)
            {
                throw new InvalidDataException();
            }
        }

        /// <summary>
        /// Returns one string per cell, in cell order. A cell with no DataType keeps its InnerText
        /// as it is.
        /// </summary>
        private IList<string> ReadLine(IList<Cell> cells, SharedStringTablePart sstPart)
        {
            var templatelist = new List<string>();
            foreach (var cell in cells)
            {
                var valuestring = cell.InnerText;
                if (cell.DataType != null)
                {
                    switch (cell.DataType.Value)
                    {
                        case CellValues.SharedString:
                            if (sstPart != null)
                            {
                                // A shared-string cell holds an index into the table; for example,
                                // text "3" yields the InnerText of the fourth item. Text that is
                                // not a number makes int.Parse throw.
                                valuestring = sstPart.SharedStringTable.ElementAt(int.Parse(valuestring)).InnerText;
                            }
                            break;

                        // For these types the value stays the cell's own text, which is the same
                        // value set before the switch.
                        case CellValues.Boolean:
                        case CellValues.Number:
                        case CellValues.String:
                        case CellValues.InlineString:
                        case CellValues.Date:
                        case CellValues.Error:
                            valuestring = cell.InnerText;
                            break;
                    }
                }

                templatelist.Add(valuestring);
            }

            return templatelist;
        }
    }
}
