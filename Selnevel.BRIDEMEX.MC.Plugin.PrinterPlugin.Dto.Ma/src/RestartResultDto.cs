using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    /// <summary>
    /// "command" response dto.
    /// </summary>
    public class RestartResultDto
    {
        /// <summary>
        /// reason enum.
        /// </summary>
        public enum REASON
        {
            /// <summary>
            /// Values start at 0; inserting a member shifts the numbers of every member after it.
            /// </summary>
            NoPrinter = 0,
            WakeupError,
            NoSNMPAuthInfo,
            ErrorSNMPAuthInfo,
            SNMPNotSupport,
            NoCPCAAuthInfo,
            ErrorCPCAAuthInfo,
            CPCANotSupport,
            Others
        }

        /// <summary>
        /// hooker name constants (Do not change any values !!)
        /// </summary>
        public const string HookerName = "PrinterPower";

        /// <summary>
        /// The value of command execution result.
        /// </summary>
        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }

        /// <summary>
        /// The value of control action.
        /// </summary>
        [JsonProperty(PropertyName = "action")]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RestartContentsDto.RestartAction Action { get; set; }
    }
}
