/*
 * Carries one additional set as JSON under camelCase names: its own set id, the base set it
 * applies to, firm identification and label text, and an update count. Only AdditionalSetId passes
 * through SetIdConverter.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>追加セット情報</para>
    /// </summary>
    public class AdditionalSet
    {
        /// <summary>セットID</summary>
        [JsonProperty("additionalSetId"), JsonConverter(typeof(SetIdConverter))]
        public long AdditionalSetId
        {
            get;
            set;
        }

        /// <summary>適用先セットID</summary>
        [JsonProperty("baseSetId")]
        public long BaseSetId
        {
            // Unlike AdditionalSetId, this id has no converter and takes the default numeric JSON
            // form.
            get;
            set;
        }

        /// <summary>基本ソフト識別表示</summary>
        [JsonProperty("firmInfo")]
        public string FirmInfo
        {
            get;
            set;
        }

        /// <summary>本体画面ファームラベル表示情報</summary>
        [JsonProperty("firmLabel")]
        public string FirmLabel
        {
            get;
            set;
        }

        /// <summary>更新件数</summary>
        [JsonProperty("updateCount")]
        public int UpdateCount
        {
            get;
            set;
        }
    }
}
