using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    /// <summary>
    /// Optional SheetName. A null or blank name makes XlsxExporter fall back to the type name.
    /// </summary>
    public class XlsxExporterSettings<T> : ExporterSettings<T>
    {
        public XlsxExporterSettings()
        {
        }

        public XlsxExporterSettings(string SheetName)
        {
            this.SheetName = SheetName;
        }

        public string SheetName { get; }
    }

    public class XlsxExporterSettings : XlsxExporterSettings<object>
    {
        public XlsxExporterSettings() : base()
        {
        }

        public XlsxExporterSettings(string SheetName) : base(SheetName)
        {
        }

        /// <summary>
        /// A leading '=', '+', '-' or '@' makes spreadsheet applications treat text as a formula.
        /// </summary>
        private static char[] FormulaChars = { '=', '-', '+', '@' };

        private static string[] IgnoreChars = { "\r", "\n" };

        /// <summary>
        /// Example: "=SUM(A1)" becomes "'=SUM(A1)", "-12.5" stays unchanged, and "a\r\nb" becomes
        /// "ab". Null passes through.
        /// </summary>
        public static string Sanitize(string data)
        {
            if (data == null)
                return data;

            // Line breaks are stripped before the prefix check, so a value starting with a newline
            // and then '=' is quoted too.
            foreach (string ign in IgnoreChars)
                data = data.Replace(ign, "");

            //Ignore negative and positive numbers
            if (data.Any() && FormulaChars.Contains(data[0]))
            {
                // Only signed text that parses as a double is kept as is. "-abc" still gets the
                // quote.
                if (data[0] == '+' || data[0] == '-')
                {
                    double n = 0;
                    if (double.TryParse(data, out n))
                        return data;
                }
                //foramat error：add ' in front of te string
                data = "'" + data;
            }

            return data;
        }
    }
}
