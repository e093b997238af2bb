/*
 * Builds the getApplicationList request: after the name entry comes a single {"accessToken":
 * token} object, the only parameter this command sends.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーションのインストールリスト取得コマンド
    /// </summary>
    public class GetApplicationListCommand : Command
    {
        public const string Command = "getApplicationList";

        [JsonIgnore]
        public override string Name
        {
            get { return Command; }
        }

        public GetApplicationListCommand(string token)
        {
            CommandList.Add(new CommandParamWithToken { AccessToken = token });
        }
    }
}
