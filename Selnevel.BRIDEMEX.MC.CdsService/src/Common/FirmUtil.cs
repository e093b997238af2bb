/*
 * Compares firmware and firmware-group version strings and decides whether all of a device's
 * current components can be matched in a full component set. Group versions are first checked to
 * be plain unsigned numbers, then padded so both strings have the same integer and fraction width,
 * then compared as text. Firm versions are compared as raw strings, and component versions are
 * converted to doubles, with malformed input collapsing to 0.0. IsApplicable walks the device's
 * components against the set and collects the other set IDs of language components. Errors are
 * logged through one shared class logger and raised as CdsException.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using System.Globalization;

namespace Selnevel.BRIDEMEX.MC.CdsService.Common
{
    public static class FirmUtil
    {
        #region Logger
        /// <summary>
        /// Shared NLog logger used by every method in the class before an error is wrapped or
        /// rethrown.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region static private members
        /// <summary>
        /// Maximum character length of either group version string; it is checked on the raw input,
        /// before any padding.
        /// </summary>
        const int FIRM_GROUP_VERSION_SIZE_LIMIT = 32;
        #endregion

        #region Method for FirmGroup

        /// <summary>
        /// Compare FirmGroup Versions.
        /// </summary>
        /// <param name="i_strVer1">FirmGroup's version.</param>
        /// <param name="i_strVer2">FirmGroup's version.</param>
        /// <returns>if i_strVer1 > i_strVer2 :1, if i_strVer1 < i_strVer2 :-1, if i_strVer1 == i_strVer2 :0</returns>
        public static int CompareGroupVer(string i_strVer1, string i_strVer2)
        {
            // Only CdsException, which CheckNumFormat raises for malformed input, is caught; it is
            // logged and rethrown with its stack intact, so callers must still handle it. A null
            // version also ends here, because TryParse returns false for null.
            try
            {
                return CompareNum(i_strVer1, i_strVer2, FIRM_GROUP_VERSION_SIZE_LIMIT);
            }
            catch (CdsException ex)
            {
                s_logger.Error(ex, CommonUtil.FindErrMessage(17039361L));
                s_logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// check !double.TryParse, -symbol or over limit exception.
        /// </summary>
        /// <param name="i_strVer1"></param>
        /// <param name="i_strVer2"></param>
        /// <param name="i_nSizeLimit"></param>
        /// <returns></returns>
        public static int CompareNum(string i_strVer1, string i_strVer2, int i_nSizeLimit)
        {
            // Validation must run first: it ensures each string parses as an invariant number with
            // no sign, so splitting on '.' gives at most two parts and the length arithmetic below
            // holds.
            CheckNumFormat(i_strVer1, i_strVer2, i_nSizeLimit);

            string[] strSplitVer1 = i_strVer1.Split('.');
            string[] strSplitVer2 = i_strVer2.Split('.');
            // Left-pad the shorter integer part with zeros so both decimal points line up. For
            // example, "9.5" against "10.25" gives n = -1, and i_strVer1 becomes "09.5".
            int n = strSplitVer1[0].Length - strSplitVer2[0].Length;
            if (n > 0)
            {
                i_strVer2 = i_strVer2.PadLeft(i_strVer2.Length + n, '0');
            }
            else if (n < 0)
            {
                i_strVer1 = i_strVer1.PadLeft(i_strVer1.Length - n, '0');
            }

            // Fraction widths; a version without '.' counts as width 0.
            int nRightLen1 = 0;
            if (strSplitVer1.Length > 1)
            {
                nRightLen1 = strSplitVer1[1].Length;
            }
            int nRightLen2 = 0;
            if (strSplitVer2.Length > 1)
            {
                nRightLen2 = strSplitVer2[1].Length;
            }
            int nRightLenDiff = nRightLen1 - nRightLen2;
            if (nRightLenDiff != 0)
            {
                // A side with no fraction first gets a '.', so the zeros appended next land after
                // a decimal point. For example, "3" against "3.10" turns "3" into "3." and then
                // "3.00".
                if (nRightLen1 == 0)
                {
                    i_strVer1 += ".";
                }
                else if (nRightLen2 == 0)
                {
                    i_strVer2 += ".";
                }

                // Right-pad the shorter fraction with zeros; continuing the earlier example,
                // "09.5" becomes "09.50" against "10.25".
                if (nRightLenDiff > 0)
                {
                    i_strVer2 = i_strVer2.PadRight(i_strVer2.Length + nRightLenDiff, '0');
                }
                else if (nRightLenDiff < 0)
                {
                    i_strVer1 = i_strVer1.PadRight(i_strVer1.Length - nRightLenDiff, '0');
                }
            }

            // Both strings now have the same length with '.' in the same position, so comparing
            // the digits in order follows their numeric order. For example, "09.50" against
            // "10.25" gives a negative result.
            return i_strVer1.CompareTo(i_strVer2);
        }

        /// <summary>
        /// check !double.TryParse, -symbol or over limit exception.
        /// </summary>
        /// <param name="i_strVer1">FirmGroup's version.</param>
        /// <param name="i_strVer2">FirmGroup's version.</param>
        /// <param name="i_nSizeLimit"></param>
        private static void CheckNumFormat(string i_strVer1, string i_strVer2, int i_nSizeLimit)
        {
            // Both strings must parse as invariant-culture numbers, must not begin with '+' or
            // '-', and must be at most i_nSizeLimit characters long. Each failure throws
            // CdsException with the same code but a distinct message.
            double d1, d2;
            if (!double.TryParse(i_strVer1, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out d1) || !double.TryParse(i_strVer2, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out d2))
            {
                throw new CdsException("E", 17039361L, "error. double.TryParse");
            }
            if (i_strVer1.StartsWith("+") || i_strVer1.StartsWith("-") || i_strVer2.StartsWith("+") || i_strVer2.StartsWith("-"))
            {
                throw new CdsException("E", 17039361L, "error. string has symbol.");
            }
            if (i_strVer1.Length > i_nSizeLimit || i_strVer2.Length > i_nSizeLimit)
            {
                throw new CdsException("E", 17039361L, string.Format("error. string size over. value limit size is {0}", i_nSizeLimit));
            }
        }
        
        /// <summary>
        /// Compare Firm Versions.
        /// </summary>
        /// <param name="i_strVer1">Firm's version.</param>
        /// <param name="i_strVer2">Firm's version.</param>
        /// <returns></returns>
        public static int CompareFirmVer(string i_strVer1, string i_strVer2)
        {
            // Plain culture-sensitive string comparison with no numeric interpretation, so "10"
            // sorts before "9".
            return string.Compare(i_strVer1, i_strVer2);
        }
        
        /// <summary>
        /// Compare exist firmComponents and devce's firmComponents.
        /// </summary>
        /// <param name="i_nBaseSetID"></param>
        /// <param name="i_oFullSetInfo"></param>
        /// <param name="i_oDevCompList"></param>
        /// <param name="o_htAddSetIDList"></param>
        /// <returns></returns>
        public static bool IsApplicable(long i_nBaseSetID, IEnumerable<FirmComponent> i_oFullSetInfo, IEnumerable<CurrentFirmComponent> i_oDevCompList, out Hashtable o_htAddSetIDList)
        {
            // Starts as true, so an empty device list yields true and an empty table.
            bool isApplicable = true;
            o_htAddSetIDList = new Hashtable();

            foreach (CurrentFirmComponent devComp in i_oDevCompList)
            {
                // Takes every set component whose FirmType equals the device component's; several
                // may match, from different sets.
                List<FirmComponent> existFcList = i_oFullSetInfo.Where(s => s.FirmType == devComp.FirmType).ToList();
                // One unmatched device component makes the whole set inapplicable and stops the
                // scan, so o_htAddSetIDList then holds only the IDs collected before that point.
                if (!existFcList.Any())
                {
                    isApplicable = false;
                    break;
                }
                // Components from the base set itself are skipped; only other sets can add IDs.
                foreach (FirmComponent existFirmComponent in existFcList.Where(s => s.SetId != i_nBaseSetID))
                {
                    if (CheckAddSetFirmType(existFirmComponent.FirmType))
                    {
                        try
                        {
                            // The set ID is stored as both key and value, and only once per
                            // distinct ID even when several language components share a set.
                            if (!o_htAddSetIDList.ContainsKey(existFirmComponent.SetId))
                            {
                                o_htAddSetIDList.Add(existFirmComponent.SetId, existFirmComponent.SetId);
                            }
                        }
                        catch (Exception ex)
                        {
                            s_logger.Error(ex);
                            throw new CdsException("E", 16777216L, "Hashtable Add error", ex);
                        }
                    }
                }
            }
            return isApplicable;
        }

        /// <summary>
        /// check firmType with starts words.
        /// </summary>
        /// <param name="firmType"></param>
        /// <returns></returns>
        private static bool CheckAddSetFirmType(string firmType)
        {
            try
            {
                // Case-sensitive prefix test against "LANG" and "optlang"; a null firmType throws,
                // and the error is wrapped below as CdsException.
                return firmType.StartsWith(ConstCommon.FRM_TYPE_LANG_PREFIX) || firmType.StartsWith(ConstCommon.FRM_TYPE_OPTLANG_PREFIX);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex);
                throw new CdsException("E", 16777216L, "Check FirmType starts with \"LANG\" or \"optlang\" error", ex);
            }
        }
        #endregion

        #region Method for Firmware

        /// <summary>
        /// Compare the version of the firm component.
        /// </summary>
        /// <param name="i_strCurrentFCVersion"></param>
        /// <param name="i_strUpdateFCVersion"></param>
        /// <returns></returns>
        public static int CompareFirmComponentVersion(string i_strCurrentFCVersion, string i_strUpdateFCVersion)
        {
            // The result is negative when the current version is lower than the update version,
            // zero when they are equal, and positive when it is higher. Any version that cannot be
            // converted becomes 0.0, so two unreadable versions compare as equal.
            Double dCurrentFCVersion = ConvertVersionStringToDouble(i_strCurrentFCVersion);
            Double dUpdateFCVersion = ConvertVersionStringToDouble(i_strUpdateFCVersion);
            return dCurrentFCVersion.CompareTo(dUpdateFCVersion);
        }

        /// <summary>
        /// Convert version string to double.
        /// </summary>
        /// <param name="i_strVersion"></param>
        /// <returns></returns>
        private static double ConvertVersionStringToDouble(string i_strVersion)
        {
            double dVersion;
            try
            {
                // Branches on the number of '.'-separated parts; more than three parts yields 0.0.
                var versionArr = i_strVersion.Split(new string[] { "." }, StringSplitOptions.None);
                if (versionArr.Length == 1)
                {
                    // With no dot the whole string is parsed, so "12" gives 12.0.
                    dVersion = Double.Parse(i_strVersion, NumberFormatInfo.InvariantInfo);
                }
                else if (versionArr.Length == 2)
                {
                    // A trailing dot such as "5." yields 0.0 rather than 5.
                    if (string.IsNullOrEmpty(versionArr[1]))
                    {
                        dVersion = 0.0;
                    }
                    else
                    {
                        // A missing integer part is treated as zero, so ".5" yields 0.5.
                        if (string.IsNullOrEmpty(versionArr[0]))
                        {
                            versionArr[0] = "0";
                        }
                        // The string array is passed as the format's argument array, so {0} and
                        // {1} take its elements, and "1.25" becomes 1.25.
                        dVersion = Double.Parse(string.Format("{0}.{1}", versionArr), NumberFormatInfo.InvariantInfo);
                    }
                }
                else if (versionArr.Length == 3)
                {
                    // With three parts, the middle part must be exactly two characters, and it is
                    // joined with the last part to form the fraction. "1.02.3" gives "1.023",
                    // which is 1.023, while "1.2.3" and "1.02." yield 0.0.
                    if (string.IsNullOrEmpty(versionArr[2]))
                    {
                        dVersion = 0.0;
                    }
                    else if (versionArr[1].Length != 2)
                    {
                        dVersion = 0.0;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(versionArr[0]))
                        {
                            versionArr[0] = "0";
                        }
                        dVersion = Double.Parse(string.Format("{0}.{1}{2}", versionArr), NumberFormatInfo.InvariantInfo);
                    }
                }
                else
                {
                    dVersion = 0.0;
                }
            }
            catch (Exception)
            {
                // Null input or any parse failure falls back to 0.0 instead of throwing.
                dVersion = 0.0;
            }
            return dVersion;
        }
        #endregion
    }
}
