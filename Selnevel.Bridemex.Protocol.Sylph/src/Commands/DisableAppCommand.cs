/*
 * Builds the disableApp request: after the base constructor's name entry comes one object, giving
 * {"command": [{"commandName": "disableApp"}, {"accessToken": token, "appNo": appNo}]}.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーション無効化コマンド
    /// </summary>
    public class DisableAppCommand : Command
    {
        #region Constant Settings

        /// <summary>
        /// アプリケーション無効化コマンド
        /// </summary>
        public const string Command = "disableApp";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public override string Name { get { return Command; } }

        #endregion Constant Settings

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="token">アクセストークン</param>
        /// <param name="appNo">インストール済みアプリケーションを識別する値。GetAppicationListで取得した値を指定</param>
        public DisableAppCommand(string token, int appNo)
        {
            // Token and appNo land in one JSON object because CommandParamForApplication inherits
            // accessToken from CommandParamWithToken.
            CommandList.Add(new CommandParamForApplication
            {
                AccessToken = token,
                AppNo = appNo,
            });
        }
        #endregion Constructors
    }
}
