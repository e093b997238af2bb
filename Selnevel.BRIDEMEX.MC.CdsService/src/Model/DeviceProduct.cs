/*
 * JSON form of a device product code with its data band source and destination, plus the export
 * date and format version of its rule file.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>量産コード情報</para>
    /// </summary>
    public class DeviceProduct
    {
        /// <summary>量産コード</summary>
        [JsonProperty("deviceProductCode")]
        public string DeviceProductCode
        {
            get;
            set;
        }
        /// <summary>データバンドの適用先</summary>
        [JsonProperty("dataBandFrom")]
        public string DataBandFrom
        {
            get;
            set;
        }
        /// <summary>データバンドのダウンロード先</summary>
        [JsonProperty("dataBandTo")]
        public string DataBandTo
        {
            get;
            set;
        }

        /// <summary>
        /// Ruleファイルのフォーマット作成日時
        /// </summary>
        [JsonProperty("ruleFileExportDate")]
        public DateTime? RuleFileExportDate
        {
            // Nullable, so a missing "ruleFileExportDate" leaves null, and null is written back
            // out.
            get;
            set;
        }

        /// <summary>
        /// Ruleファイルのフォーマットバージョン
        /// </summary>
        [JsonProperty("ruleFileFormatVersion")]
        public string RuleFileFormatVersion
        {
            // Kept as a plain string with no default; RuleFile.DefaultFormatVersion is not applied
            // here.
            get;
            set;
        }
    }
}
