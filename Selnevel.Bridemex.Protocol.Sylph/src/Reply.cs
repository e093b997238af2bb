/*
 * Models device replies. Reply<T> maps the "reply" array, ReplyParam holds the commandResult that
 * every reply parameter carries, and ReplyParamWithErrCode adds the numeric errcode.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model
{
    /// <summary>
    /// errcode numbers map by value onto ErrorCode, whose members count up from 0, so a reply with
    /// 7 reads as Busy.
    /// </summary>
    public class ReplyParamWithErrCode : ReplyParam
    {
        /// <summary>
        ///  エラー事由区分(errcode)：
        ///   0 ：本装置完了
        ///   1 ：システムエラー
        ///   2 ：コマンドフォーマットエラー
        ///   3 ：認証番号エラー
        ///   4 ：ハンドルエラー
        ///   5 ：アプリケーション番号エラー
        ///   6 ：書き込みエラー
        ///   7 ：本装置ビジー
        ///   8 ：装置記憶装置容量不足エラー
        /// </summary>
        [JsonProperty("errcode")]
        public ErrorCode ErrCode { get; set; }
    }

    public class Reply<T> where T : ReplyParam
    {
        public class CommandName
        {
            [JsonProperty("commandName")]
            public string Name { get; set; }
        }

        public class CommandParam
        {
            [JsonProperty("replyParam")]
            public T[] Param { get; set; }
        }

        /// <summary>
        /// Declared as List&lt;object&gt;, so Newtonsoft fills it with untyped JSON objects; an
        /// entry has to be converted, for example to CommandParam, before replyParam can be read as
        /// T[].
        /// </summary>
        [JsonProperty("reply")]
        public List<object> ReplyList = new List<object>();
    }

    public class ReplyParam
    {
        public const string Success = "success";

        /// <summary>
        /// 返却値
        ///  "success" ：正常　　
        ///  "fail" ：異常
        /// </summary>
        [JsonProperty("commandResult")]
        public string CommandResult { get; set; }

        /// <summary>
        /// commandResult が "success" と一致するか
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                // Ordinal, case-sensitive match: "Success" or a missing result (null) both give
                // false.
                return CommandResult == Success;
            }
        }
    }
}
