using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ルールファイルの情報を扱うクラス</para>
    /// </summary>
    public class RuleFile
    {
        /// <summary> ルールファイルフォーマットバージョン初期値 </summary>
        public const string DefaultFormatVersion = "1.0";

        /// <summary> ルールファイルフォーマットバージョン </summary>
        [JsonProperty("formatVersion")]
        public string FormatVersion { get; set; } = DefaultFormatVersion;

        /// <summary> 適用先セットID </summary>
        [JsonProperty("baseSetId")]
        public long BaseSetId { get; set; }

        /// <summary> ALL皆どり機能フラグ(null = 未定義, 0 = 未使用, 1 = 使用) </summary>
        [JsonProperty("allUpdate")]
        public int? AllUpdate { get; set; }

        /// <summary> ALL皆どり機能フラグ判定用プロパティ </summary>
        [JsonIgnore]
        public bool IsAllUpdate { get { return 1 == AllUpdate; } }

        /// <summary> ルールファイル生成日時(UTC) </summary>
        [JsonProperty("exportTime")]
        public DateTime ExportTime { get; set; }

    }
}
