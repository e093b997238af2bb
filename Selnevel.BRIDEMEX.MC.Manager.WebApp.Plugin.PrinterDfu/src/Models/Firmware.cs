using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models
{
    /// <summary>
    /// Firmware from table FirmGroup and BaseSet and UpdateRule and AdditionalSet
    /// </summary>
    public class Firmware
    {
        /// <summary>
        /// if firmware is public
        /// </summary>
        [JsonProperty("public")]
        public bool Public { get; set; }
        /// <summary>
        /// 0 is firm Label, 1 is firm group name
        /// </summary>
        [JsonProperty("firmLabelGroupName")]
        public string[] FirmlabelGroupName { get; set; }
        /// <summary>
        /// firm group version
        /// </summary>
        [JsonProperty("firmGroupVersion")]
        public string FirmGroupVersion { get; set; }
        /// <summary>
        /// update rules of the firm group
        /// </summary>
        [JsonProperty("updateRule")]
        public string[] UpdateRule { get; set; }
        /// <summary>
        /// firm file exists or not
        /// </summary>
        [JsonProperty("fileExists")]
        public bool FileExists { get; set; }
        /// <summary>
        /// additional set exists or not
        /// </summary>
        [JsonProperty("addSetExists")]
        public bool AddSetExists { get; set; }
        /// <summary>
        /// Firm group Id 
        /// </summary>
        [JsonProperty("firmGroupId")]
        public Guid FirmGroupId { get; set; }

        /// <summary>
        /// Base set Id
        /// </summary>
        [JsonProperty("baseSetId")]
        public string BaseSetId { get; set; }
    }
}
