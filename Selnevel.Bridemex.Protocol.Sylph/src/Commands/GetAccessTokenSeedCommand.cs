/*
 * Builds the getAccessTokenSeed request, whose only parameter is the host ID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.Bridemex.Protocol.Sylph.Model.Commands
{
    /// <summary>
    /// シードIDとシードの要求を行うコマンド
    /// </summary>
    public class GetAccessTokenSeedCommand : Command
    {
        #region Constant Settings

        /// <summary>
        /// シードID、シード要求コマンド
        /// </summary>
        public const string Command = "getAccessTokenSeed";

        /// <summary>
        /// コマンド名
        /// </summary>
        [JsonIgnore]
        public override string Name { get { return Command; } }

        #endregion Constant Settings

        #region Constructors

        public GetAccessTokenSeedCommand(string hostId)
        {
            // A dictionary serializes as a JSON object, so the body becomes [{"commandName":
            // "getAccessTokenSeed"}, {"hostId": hostId}]; a null hostId is written as JSON null.
            CommandList.Add(new Dictionary<string, string> { { "hostId", hostId } } );
        }
        #endregion Constructors
    }
}
