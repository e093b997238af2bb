/*
 * Names the echo request; CommandWithoutParam supplies the body, so it serializes as the name
 * entry followed by an empty commandParam array.
 */
using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーション反響コマンド
    /// </summary>
    public class EchoCommand : CommandWithoutParam
    {
        #region Constant Settings

        public const string Command = "echo";
        [JsonIgnore]
        public override string Name { get { return Command; } }    // コマンド名

        #endregion Constant Settings
    }
}
