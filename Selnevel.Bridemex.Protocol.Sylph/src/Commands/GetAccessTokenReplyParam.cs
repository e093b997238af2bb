using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アクセストークン取得レスポンスのパラメータ値
    /// </summary>
    public class GetAccessTokenReplyParam : ReplyParam
    {
        /// <summary>
        /// アクセストークン
        /// </summary>
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
        /// <summary>
        /// アクセストークンの有効期限
        /// </summary>
        [JsonProperty("expireTime")]
        public string ExpireTime { get; set; }
    }
}
