using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// シードIDとシードの要求レスポンス－転送データ
    /// </summary>
    public class GetAccessTokenSeedReplyParam : ReplyParam
    {
        #region Constructors
        /// <summary>
        /// シードID
        /// </summary>
        [JsonProperty("seedId")]
        public long SeedId { get; set; }

        /// <summary>
        /// シード
        /// </summary>
        [JsonProperty("seed")]
        public string Seed { get; set; }

        #endregion Constructors
    }
}
