using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA
{
    /// <summary>
    /// Result reported back for one update subtask; the JsonProperty names fix the camelCase wire
    /// fields, so renaming a C# property leaves the serialized form unchanged.
    /// </summary>
    public class FirmwareUpdateResultDto
    {
        /// <summary>
        /// Constant name identifying this result's hook; changing it changes what the hook is
        /// registered under.
        /// </summary>
        public const string HookerName = "FirmwareUpdate";

        /// <summary>
        /// 実施処理が 「正常終了」 した場合「true」
        ///  「異常終了」 した場合は「false」
        /// </summary>
        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        /// <summary>
        /// 実施処理が 「正常終了」 した場合は「0」
        /// 「異常終了」した場合は、デバイスで発生したエラーコード(999999未満) または MP本体で発生したエラーコード(999999以上)
        /// 以下をだしてない言語のエラーコード
        /// </summary>
        [JsonProperty("resultCode")]
        public int ResultCode { get; set; }

        /// <summary>
        /// サブタスクに記録するログメッセージを示します。
        /// ・ 「正常終了」 した場合、空文字
        /// ・ 「異常終了」した場合、以下のサブタスクに記録するログメッセージ
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// サブタスクの詳細を示します。
        /// ・ 「正常終了」 した場合、空文字
        /// ・ 「異常終了」した場合、以下のサブタスクの詳細（言語対応不要）
        ///  {ResultCode}
        /// ファイル名、
        /// IPアドレス：203.0.113.110(以降同様）
        /// 結果CSVファイル名：result_20180713100000_0000011700.csv（以降同様）
        /// </summary>
        [JsonProperty("details")]
        public string Details { get; set; }

        /// <summary>
        /// Leaves every property at its default: Succeeded false, ResultCode 0, Message and Details
        /// null rather than empty.
        /// </summary>
        public FirmwareUpdateResultDto()
        {

        }

    }
}
