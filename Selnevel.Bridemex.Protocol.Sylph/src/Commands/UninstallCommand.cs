/*
 * Builds the uninstall request with the same body shape as enableApp and disableApp: the name
 * entry followed by {"accessToken": token, "appNo": appNo}.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションのアンインストール要求コマンド
    /// </summary>
    public class UninstallCommand : Command
    {
        /// <summary>
        /// アプリケーションのアンインストール要求コマンド
        /// </summary>
        public const string Command = "uninstall";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public override string Name
        {
            get { return Command; }
        }

        #region Constructors

        /// <summary>
        /// アプリケーションのアンインストール要求コンストラクタ
        /// </summary>
        /// <param name="token">アクセストークン</param>
        /// <param name="appNo">アンインストールするアプリケーションのアプリケーション番号</param>
        public UninstallCommand(string token, int appNo)
        {
            // Both keys share one object because CommandParamForApplication extends
            // CommandParamWithToken; the matching reply is read as UninstallReplyParam, which
            // carries a handle.
            this.CommandList.Add(
                new CommandParamForApplication
                {
                    AccessToken = token,
                    AppNo = appNo,
                }
            );
        }
        #endregion Constructors
    }
}
