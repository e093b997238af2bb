/*
 * Pairs a command id with its result text for a distribution task log entry, and both strings stay
 * null until they are set.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DcmDataDistributeTaskLog
    {
        public DcmDataDistributeTaskLog()
        {
        }

        [JsonProperty("commandId")]
        public string CommandId { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }
    }
}
