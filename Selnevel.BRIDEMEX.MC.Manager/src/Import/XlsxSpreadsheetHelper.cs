/*
 * Lines up a row's cells with column positions, using the letter part of each cell reference to
 * insert empty cells where the sheet skips columns.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Manager.Import
{
    public static class XlsxSpreadsheetHelper
    {
        /// <summary>
        /// Example: a row holding only B2 and D2 gives [empty, B2, empty, D2]. Cells without a
        /// reference are appended where they occur; a cell whose column lies before the current
        /// count is appended without padding, so the list only grows.
        /// </summary>
        public static IList<Cell> GetRowCells(Row row, int numberOfHeaderColumns = -1)
        {
            var rowCells = new List<Cell>();
            foreach (Cell c in row.Descendants<Cell>())
            {
                if (c.CellReference == null)
                {
                    rowCells.Add(c);
                    continue;
                }

                // The column number is zero-based, so padding up to it leaves exactly that many
                // cells before this one.
                int cellColumnNumber = ConvertColumnNameToNumber(GetColumnName(c.CellReference));

                while (rowCells.Count < cellColumnNumber)
                {
                    rowCells.Add(new Cell());
                }

                rowCells.Add(c);
            }

            // Pads to the header width but never trims a row that is longer.
            while(rowCells.Count < numberOfHeaderColumns)
            {
                rowCells.Add(new Cell());
            }

            return rowCells;
        }

        /// <summary>
        /// Takes the leading letters, so "AB12" gives "AB"; a reference starting with a digit gives
        /// an empty string.
        /// </summary>
        public static string GetColumnName(string cellReference)
        {
            Regex regex = new Regex("^[A-Za-z]+");
            return regex.Match(cellReference).Value;
        }

        /// <summary>
        /// Zero-based: the rightmost letter counts 0 to 25 and each letter to its left counts 1 to
        /// 26 times a power of 26, so "A" is 0, "Z" is 25, "AA" is 0 + 1*26 = 26 and "AB" is 1 + 26
        /// = 27. Only uppercase letters are accepted; lowercase or empty input throws
        /// ArgumentException.
        /// </summary>
        public static int ConvertColumnNameToNumber(string columnName)
        {
            Regex regex = new Regex("^[A-Z]+$");
            if (!regex.IsMatch(columnName))
            {
                throw new ArgumentException("Column name error.", "columnName");
            }

            char[] characters = columnName.ToCharArray();
            Array.Reverse(characters);

            int sum = 0;
            for (int i = 0; i < characters.Length; i++)
            {
                char current = characters[i];
                int value = i == 0 ? current - 'A' : current - 'A' + 1;
                sum += value * (int)Math.Pow(26, i);
            }

            return sum;
        }
    }
}
