using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Iana
{
    /// <summary>
    /// Converts Printer-MIB octet strings between the device's character set, given as its IANA
    /// MIBenum (prtLocalizationCharacterSet), and .NET strings.
    /// </summary>
    public static class CharSetExtension
    {
        /// <summary>
        /// The encoding of an IANA MIBenum; unknown values fall back to UTF-8.
        /// </summary>
        public static Encoding GetEncoding(int i_mibEnum)
        {
            switch (i_mibEnum)
            {
                case 3: return Encoding.ASCII;
                case 4: return Encoding.GetEncoding("iso-8859-1");
                case 17: return Encoding.GetEncoding("shift_jis");
                case 18: return Encoding.GetEncoding("euc-jp");
                case 39: return Encoding.GetEncoding("iso-2022-jp");
                case 36: return Encoding.GetEncoding("ks_c_5601-1987");
                case 2025: return Encoding.GetEncoding("gb2312");
                case 2026: return Encoding.GetEncoding("big5");
                case 1013: return Encoding.BigEndianUnicode;
                case 1014: return Encoding.Unicode;
                case 1015: return Encoding.BigEndianUnicode;
                default: return Encoding.UTF8;
            }
        }

        public static string IanaToUtf8(this int i_mibEnum, byte[] i_data)
        {
            return i_data == null ? null : GetEncoding(i_mibEnum).GetString(i_data);
        }

        public static byte[] Utf8ToIana(this int i_mibEnum, string i_text)
        {
            return i_text == null ? null : GetEncoding(i_mibEnum).GetBytes(i_text);
        }
    }

    /// <summary>Printer-MIB PrtMarkerSuppliesClassTC.</summary>
    public enum PrtMarkerSuppliesClassId
    {
        PrtMarkerSuppliesClassId_SupplyThatIsConsumed = 3,
        PrtMarkerSuppliesClassId_ReceptaclesThatAreFilled = 4
    }

    /// <summary>Printer-MIB PrtMarkerSuppliesTypeTC (the values the agent sets).</summary>
    public enum PrtMarkerSuppliesTypeId
    {
        PrtMarkerSuppliesTypeId_Ink = 5,
        PrtMarkerSuppliesTypeId_WasteInk = 8
    }
}
