using Newtonsoft.Json;
using System;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションの一覧取得返却対象のデータ型
    /// </summary>
    public class GetApplicationListReplyParam : ReplyParamWithErrCode
    {
        /// <summary>
        /// アプリケーションの配列
        /// </summary>
        public class Application
        {
            /// <summary>
            /// アプリケーション番号
            /// </summary>
            [JsonProperty("appNo")]
            public int AppNo { get; set; }
            /// <summary>
            /// アプリケーション名称
            /// </summary>
            [JsonProperty("name")]
            public string Name { get; set; }
            /// <summary>
            /// アプリケーションバージョン
            /// </summary>
            [JsonProperty("version")]
            public int Version { get; set; }
            /// <summary>
            /// 有効フラグ
            /// </summary>
            [JsonProperty("enable")]
            public bool Enable { get; set; }
        }

        #region constructor
        /// <summary>
        /// アプリケーション数
        /// </summary>
        [JsonProperty("num")]
        public int Num { get; set; }

        /// <summary>
        /// アプリケーション数分の配列
        /// </summary>
        [JsonProperty("appList")]
        public Application[] AppList { get; set; }

        #endregion constructor
    }
}
