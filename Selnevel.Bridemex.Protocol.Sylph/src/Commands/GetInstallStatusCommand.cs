/*
 * Builds the getInstallStatus request: after the name entry, one object carries the access token
 * and an install handle.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションインストール状態確認を行うコマンド
    /// </summary>
    public class GetInstallStatusCommand : Command
    {
        #region Constant Settings

        /// <summary>
        /// アプリケーションインストール状態確認コマンド
        /// </summary>
        public const string Command = "getInstallStatus";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public override string Name { get { return Command; } }

        #endregion Constant Settings

        /// <summary>
        /// Inherits accessToken from CommandParamWithToken, so both keys serialize in a single
        /// object: {"accessToken": token, "handle": handle}.
        /// </summary>
        public class GetInstallStatusCommandParam : CommandParamWithToken
        {
            // ハンドル
            [JsonProperty("handle")]
            public int Handle { get; set; }
        }

        /// <summary>
        /// アプリケーションインストール状態確認コマンドコンストラクタ
        /// </summary>
        public GetInstallStatusCommand(string token, int handle)
        {
            // Appended after the base constructor's name entry, which makes the parameters the
            // second element of the command array.
            this.CommandList.Add(
                new GetInstallStatusCommandParam
                {
                    AccessToken = token,
                    Handle = handle,
                }
            );
        }
    }
}
