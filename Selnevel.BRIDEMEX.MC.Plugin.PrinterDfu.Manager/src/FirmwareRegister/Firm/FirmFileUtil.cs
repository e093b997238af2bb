using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Selnevel.BRIDEMEX.MC.CdsService.Common;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// Util Functions for Firm File
    /// </summary>
    public static class FirmFileUtil
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// const value csv file extension
        /// </summary>
        public const string EXT_CSV_FILE = ".csv";

        /// <summary>
        /// const value delimiter of hyphen
        /// </summary>
        public const string DELIMITER_HYPHEN = "-";

        /// <summary>
        /// Check File Exist
        /// </summary>
        /// <param name="i_strPath">file path</param>
        /// <param name="i_strFileName">file name</param>
        /// <returns>exists : true, not exists : false</returns>
        public static bool CheckFileExists(string i_strPath, string i_strFileName)
        {
            // Combine throws on a null argument or on invalid path characters, and that is
            // reported as a CdsException. A missing file returns false and does not throw.
            try
            {
                return File.Exists(Path.Combine(i_strPath, i_strFileName));
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : check File exists error.");
                throw new CdsException("E", 0x03000000, "check File exists error", ex);
            }
        }

        /// <summary>
        /// Check Ascii
        /// </summary>
        /// <param name="i_strItem">check number</param>
        /// <returns>Ascii : true,  not Ascii</returns>
        public static bool CheckAscii(string i_strItem)
        {
            try
            {
                // This accepts only printable ASCII from space (0x20) to 0x7F. An empty string
                // fails because of the "+", and a null input throws and comes back as a
                // CdsException.
                string strPattern = @"^[\x20-\x7F]+$";
                return Regex.IsMatch(i_strItem, strPattern);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : Ascii Regex error.");
                throw new CdsException("E", 0x03000000, "Ascii Regex error", ex);
            }
        }

        /// <summary>
        /// FileName Regex
        /// </summary>
        /// <param name="i_strItem">item to be checked</param>
        /// <returns>OK : true, NG : false</returns>
        public static bool CheckFileName(string i_strItem)
        {
            try
            {
                // Any text that avoids the listed characters passes. Since "/" and "\" are
                // excluded, a name with a folder part fails here but can pass CheckPath.
                string strPattern = @"^(([0-9a-zA-Z]+)?([^\\/:*?<>\x22|+]+))$";
                return Regex.IsMatch(i_strItem, strPattern);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : FileName regex error.");
                throw new CdsException("E", 0x03000000, "FileName regex error", ex);
            }
        }

        /// <summary>
        /// FilePath Regex
        /// </summary>
        /// <param name="i_strPath">path string</param>
        /// <returns>OK : true, NG : false</returns>
        public static bool CheckPath(string i_strPath)
        {
            try
            {
                // This is the same rule as CheckFileName, except that "/" and "\" are allowed so
                // folders can be given. ":" is still rejected, so a drive-letter path such as
                // "C:\x" fails.
                string strPattern = @"^(([0-9a-zA-Z]+)?([^:*?<>\x22|+]+))$";
                return Regex.IsMatch(i_strPath, strPattern);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : Path regex error.");
                throw new CdsException("E", 0x03000000, "Path regex error", ex);
            }
        }

        /// <summary>
        /// Number Regex(integer/decimal)
        /// </summary>
        /// <param name="i_strItem">item to be checked</param>
        /// <returns>NUmber : true,  not Number</returns>
        public static bool CheckNumeric(string i_strItem)
        {
            try
            {
                // This allows a digit run with an optional fractional part: "1", "01.01" and
                // "12.5" pass, while "-1", ".5", "5." and "1e3" fail. \d also matches non-ASCII
                // Unicode digits.
                string strPattern = @"^\d+(\.\d+)?$";
                return Regex.IsMatch(i_strItem, strPattern);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : Numeric regex error.");
                throw new CdsException("E", 0x03000000, "Numeric regex error", ex);
            }
        }

        /// <summary>
        /// Number Regex(mider version is LIKE FW ver 01.01)
        /// </summary>
        /// <param name="i_strItem">item to be checked</param>
        /// <returns>NUmber : true,  not Number</returns>
        public static bool CheckNumber(string i_strItem)
        {
            try
            {
                // This accepts ASCII digits only, with no sign or point. Leading zeros are kept,
                // so "01" passes.
                string strPattern = @"^[0-9]+$";
                return Regex.IsMatch(i_strItem, strPattern);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : Number regex error.");
                throw new CdsException("E", 0x03000000, "Number regex error", ex);
            }
        }

        /// <summary>
        /// Get List of split data
        /// </summary>
        /// <param name="i_strLineData">a line data</param>
        /// <param name="i_strDelimiter">delimiter string</param>
        /// <returns>array of each item</returns>
        public static string[] GetLineItemList(string i_strLineData, string i_strDelimiter)
        {
            try
            {
                // Empty items are kept, so "a--b" split on "-" gives three items, the middle one
                // empty. Each item is trimmed of surrounding white space.
                return i_strLineData.Split(new[] { i_strDelimiter }, StringSplitOptions.None).Select(i => i.Trim()).ToArray();
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : split error.");
                throw new CdsException("E", 0x03000000, "split error", ex);
            }
        }

        /// <summary>
        /// Get List of split data
        /// </summary>
        /// <param name="i_strLine">a line data</param>
        /// <returns>array of each item</returns>
        public static string[] GetCsvDataList(string i_strLine)
        {
            try
            {
                // A quoted field may hold commas and doubled quotes (""). An unquoted field runs
                // to the next comma. Spaces around each field are matched outside the group, so
                // they are not part of the value.
                var regex = new Regex(@"\s*(""(?:[^""]|"""")*""|[^,]*)\s*,", RegexOptions.None);
                var arr = new List<string>();

                // The trailing comma added here lets the last field match the same "value then
                // comma" pattern as the others. For example, "a, \"b,c\" ,d" gives a, "b,c" and d.
                // Quoted fields keep their quotes, and a doubled quote inside them stays doubled.
                for (var match = regex.Match(i_strLine + ","); match.Success; match = match.NextMatch())
                {
                    var data = match.Groups[1].Value.Trim();
                    arr.Add(data);
                }

                return arr.ToArray();
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred : split error.");
                throw new CdsException("E", 0x03000000, "split error", ex);
            }
        }

        /// <summary>
        /// Get All Lines of file specified by parameter
        /// </summary>
        /// <param name="i_strFilePath">file path</param>
        /// <returns>file data list array</returns>
        public static string[] GetAllLines(string i_strFilePath)
        {
            try
            {
                // The whole file is read into memory. A UTF-8 byte order mark, if present, is not
                // returned as part of the first line.
                return File.ReadAllLines(i_strFilePath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, CommonUtil.FindErrMessage(0x03010001));
                throw new CdsException("E", 0x03010001, ex);
            }
        }

        /// <summary>
        /// Get file name list
        /// </summary>
        /// <param name="i_strPath">file path</param>
        /// <param name="i_strExtention">extention</param>
        /// <returns>specified extention file names</returns>
        public static IEnumerable<string> GetFiles(string i_strPath, string i_strExtention)
        {
            // A missing folder is reported with the same code, 0x03010002, as a listing failure.
            if (!Directory.Exists(i_strPath))
            {
                s_logger.Error("Error occurred Target Path is not Exists.");
                throw new CdsException("E", 0x03010002, "Target Path is not Exists");
            }

            try
            {
                // The extension match ignores case, so ".CSV" matches EXT_CSV_FILE. The expected
                // extension must include the leading dot, because Path.GetExtension returns ".csv"
                // and not "csv".
                return Directory.GetFiles(i_strPath).Where(f => string.Compare(Path.GetExtension(f), i_strExtention, true) == 0);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, CommonUtil.FindErrMessage(0x03010002));
                throw new CdsException("E", 0x03010002, ex);
            }
        }

        /// <summary>
        /// Get Hash Code
        /// </summary>
        /// <param name="i_strPath">compare target file path</param>
        /// <returns>Hash code data</returns>
        public static byte[] GetHashCode(string i_strPath)
        {
            try
            {
                // The file is opened read-only and closed once hashing ends, even if hashing
                // fails. The result is always a 20-byte SHA-1 digest.
                using (FileStream fs = new FileStream(i_strPath, FileMode.Open, FileAccess.Read))
                {
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        return sha1.ComputeHash(fs);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error: HashCode error File : {0}", i_strPath);
                throw new CdsException("E", 0x03000000, "Hash code error", ex);
            }
        }

        /// <summary>
        /// upload file
        /// </summary>
        /// <param name="i_strSavePath">save folder path</param>
        /// <param name="i_filePath">uploaded zip file path</param>
        public static void UploadFile(string i_strSavePath, string i_filePath)
        {
            try
            {
                // if the folder doesn't exist, make it
                if (!Directory.Exists(i_strSavePath))
                {
                    Directory.CreateDirectory(i_strSavePath);
                }

                // unzip file
                s_logger.Info("---- start unzip -----");
                // ExtractToDirectory throws if a file in the archive already exists in the target
                // folder. When it throws, the zip file is not deleted, because the delete below is
                // never reached.
                System.IO.Compression.ZipFile.ExtractToDirectory(i_filePath, i_strSavePath);
                s_logger.Info("---- end unzip -----");

                // delete zip file
                File.Delete(i_filePath);
            }
            catch (CdsException)
            {
                s_logger.Error("Error occurred in uploadFile.");
                throw;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred.");
                throw new CdsException("E", 0x03020002, ex);
            }
        }
    }
}
