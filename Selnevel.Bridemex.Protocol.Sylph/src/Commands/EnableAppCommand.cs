/*
 * Builds the enableApp request with the same body shape as disableApp: the name entry followed by
 * one {accessToken, appNo} object.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// アプリケーション有効化コマンドの命令文
    /// </summary>
    public class EnableAppCommand : Command
    {
        #region Constructor
        /// <summary>
        /// Being static, it is set during type initialization, before any instance constructor
        /// reads it through Name.
        /// </summary>
        public static String Command = "enableApp";

        [JsonIgnore]
        public override string Name
        {
            get { return Command; }
        }

        public EnableAppCommand(string token, int appNo)
        {
            CommandList.Add(new CommandParamForApplication { AccessToken = token, AppNo = appNo });
        }

        #endregion Constructor
    }
}
