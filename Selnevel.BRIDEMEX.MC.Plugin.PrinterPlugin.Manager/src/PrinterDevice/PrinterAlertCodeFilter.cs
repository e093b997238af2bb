/*
 * Supplies the printer alert-code filter: a localized title, filter options built by Alert, a
 * display name for each code and a display order. GetAlertName looks up a translation keyed by the
 * PrtAlertCodeTC member name. When no translation is found, it builds a spaced, capitalized name
 * from that member name. Sort keeps codes in ascending order but moves codes 1 and 2 to the end.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Device;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
using static Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor.Alert;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice
{
    public class PrinterAlertCodeFilter : IAlertCodeFilter
    {
        public string DeviceType => "Printer";
        private const string PrtAlertCodePrefix = "prtAlertCode.simple.";
        /// <summary>
        /// Code 2 is placed last by Sort, after code 1.
        /// </summary>
        private const int c_unknown = 2;   // 不定
        private const int c_other = 1;   // その他

        public string GetAlertName(int alertCode, string lang)
        {
            // Codes that are not PrtAlertCodeTC members all share the translated "other" name.
            if (!System.Enum.IsDefined(typeof(PrtAlertCodeTC), alertCode))
            {
                return L10N.X("printer", $"{PrtAlertCodePrefix}other", lang);
            }
            var key = $"{PrtAlertCodePrefix}{(PrtAlertCodeTC)alertCode}";
            var name = L10N.X("printer", key, lang);
            // A result that still begins with the prefix is treated as a missing translation, so a
            // readable name is built from the enum member name instead.
            if (!name.StartsWith(PrtAlertCodePrefix))
            {
                return name;
            }

            // Each uppercase letter after the first starts a new word, so a member named
            // "coverOpen" becomes "Cover Open".
            var original = ((PrtAlertCodeTC)alertCode).ToString();
            var builder = new StringBuilder().Append(char.ToUpper(original[0]));
            foreach (var c in original.Substring(1))
            {
                if (char.IsUpper(c))
                {
                    builder.Append(' ');
                    builder.Append(char.ToUpper(c));
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// アラートコードフィルター
        /// </summary>
        public FilterParam[] GetFilterParams(string lang)
        {
            var p = Alert.MakeFilterParams(lang);
            return p;
        }

        public FilterSettings.FilterType GetFilterType() => FilterSettings.FilterType.IntegerArray;

        public string GetKey() => "AlertCode_Printer";

        public string GetTitle(string lang)
        {
            return L10N.X("printer", "printer.filter.alerts", lang);
        }
        /// <summary>
        /// Example: {2, 5, 1, 3} is visited as 1, 2, 3, 5, giving {3, 5, 1, 2}. Duplicates of other
        /// codes are kept, but repeated 1s or 2s collapse into a single entry.
        /// </summary>
        public int[] Sort(int[] codes)
        {
            bool unknownFlag = false;
            bool otherFlag = false;
            List<int> sortedCodes = new List<int>();

            foreach (int e in codes.OrderBy((c) => c))
            {
                if (e == c_unknown)
                {
                    unknownFlag = true;
                    continue;
                }
                if (e == c_other) 
                {
                    otherFlag = true;
                    continue;
                }

                sortedCodes.Add(e);
            }
            if (otherFlag)
            {
                sortedCodes.Add(c_other);
            }
            if (unknownFlag)
            {
                sortedCodes.Add(c_unknown);
            }
            return sortedCodes.ToArray();
        }
    }
}
