using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    /// <summary>
    /// "command" request dto.
    /// </summary>
    public class RestartContentsDto
    {
        /// <summary>
        /// control action enum.
        /// </summary>
        public enum RestartAction
        {
            /// <summary>
            /// Serialized by name through StringEnumConverter, so renaming a member changes the
            /// JSON text "Restart" or "PowerOff".
            /// </summary>
            Restart = 0,
            PowerOff,
            InitializeData,
        }

        /// <summary>
        /// The value of control action.
        /// </summary>
        [JsonProperty("action")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RestartAction Action { get; set; }
    }
}
