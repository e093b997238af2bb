/*
 * Reports the outcome of an import step as a row number, a total, a success flag and an error
 * message. It also maps each supported import file type to its file extension.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceImportResult
    {
        /// <summary>
        /// Success and an empty message are the defaults, so callers pass them only for a failed
        /// row.
        /// </summary>
        public DeviceImportResult(int row, int total, bool succeeded = true, string errorMessage = "")
        {
            Row = row;
            Total = total;
            Succeeded = succeeded;
            ErrorMessage = errorMessage;
        }

        [JsonProperty("row")]
        public int Row { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
                
        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        public enum FileType { csv, tsv, xlsx, txt };
        public static string GetExtension(FileType type)
        {
            switch (type)
            {
                case FileType.csv:
                    return ".csv";
                // Tab-separated files get .txt, the same as plain text, so the extension alone
                // does not tell the two apart.
                case FileType.tsv:
                    return ".txt";
                case FileType.xlsx:
                    return ".xlsx";
                case FileType.txt:
                    return ".txt";
                // Reached only for a value outside the four named members, such as a cast integer,
                // and gives an empty extension.
                default:
                    return "";
            }
        }
    }
}
