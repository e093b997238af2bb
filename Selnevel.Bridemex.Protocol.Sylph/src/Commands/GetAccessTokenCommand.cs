/*
 * Builds the getAccessToken request: hostId, seedId and a key go into one object after the name
 * entry, and the key is the SHA-256 hex of the seed followed by the credential.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アクセストークン取得コマンド
    /// </summary>
    public class GetAccessTokenCommand : Command
    {
        #region Constant Settings

        public const string Command = "getAccessToken";

        [JsonIgnore]
        public override string Name
        {
            get { return Command; }
        }

        #endregion Constant Settings

        public class GetAccessTokenCommandParam
        {
            // リソースID
            [JsonProperty("hostId")]
            public string HostId { get; set; }
            // シードID
            [JsonProperty("seedId")]
            public long SeedId { get; set; }
            // キー
            [JsonProperty("key")]
            public string Key { get; set; }
        }

        #region Constructor

        public GetAccessTokenCommand(string hostId, long seedId, string seed, string credential)
        {

            // Seed and credential are joined with no separator before hashing, so their order
            // matters: seed "ab" with credential "cd" hashes "abcd". Only the 64-character digest
            // is sent, not either input.
            CommandList.Add(new GetAccessTokenCommandParam
            {
                HostId = hostId,
                SeedId = seedId,
                Key = GetSha256Hash(seed + credential),
            });
        }

        #endregion Constructor
    }
}
