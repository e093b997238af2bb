using Newtonsoft.Json;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// 装置情報要求を行うコマンド
    /// </summary>
    public class GetDeviceInfoCommand : CommandWithoutParam
    {
        #region Constant Settings

        /// <summary>
        /// 装置情報要求コマンド
        /// </summary>
        public const string Command = "getDeviceInfo";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        override public string Name { get { return Command; } }

        #endregion Constant Settings

    }
}
