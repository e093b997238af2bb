/*
 * Parses text into a bool, giving defaultValue (true unless passed) for null, empty, or any text
 * Convert.ToBoolean rejects, such as "1" or "yes".
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.Import
{
    public static class DataChecker
    {
        public static bool CheckBool(string value, bool defaultValue = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            try
            {
                return System.Convert.ToBoolean(value);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
