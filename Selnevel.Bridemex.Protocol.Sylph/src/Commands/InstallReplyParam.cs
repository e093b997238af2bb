using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// インストール要求レスポンスのエラーコード
    /// </summary>
    public class InstallReplyParam : ReplyParamWithErrCode
    {
        /// <summary>
        /// インストール工程を識別するハンドル情報
        /// </summary>
        [JsonProperty("handle")]
        public int Handle { get; set; }
    }
}
