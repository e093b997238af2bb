using System.Collections.Generic;

using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    /// <summary>
    /// Outcome of a distribution: the resulting full lists, plus only those additions and deletions
    /// that actually changed something.
    /// </summary>
    public class CertDistributeResult
    {
        /// <summary>
        /// Certs to be distributed.
        /// </summary>
        [JsonProperty(PropertyName = "certs")]
        public IEnumerable<byte[]> Certs { get; set;}
        /// <summary>
        /// A succeed additions.
        /// </summary>
        [JsonProperty(PropertyName = "adds")]
        public IEnumerable<byte[]> Adds { get; set;}
        /// <summary>
        /// A succeed deleted files.
        /// </summary>
        [JsonProperty(PropertyName = "dels")]
        public IEnumerable<byte[]> Dels { get; set;}

        /// <summary>
        /// Keys to be distributed.
        /// </summary>
        [JsonProperty(PropertyName = "keys")]
        public IEnumerable<byte[]> Keys { get; set; }
        /// <summary>
        /// A succeed additions.
        /// </summary>
        [JsonProperty(PropertyName = "addKeys")]
        public IEnumerable<byte[]> AddKeys { get; set; }
        /// <summary>
        /// A succeed deleted files.
        /// </summary>
        [JsonProperty(PropertyName = "delKeys")]
        public IEnumerable<byte[]> DelKeys { get; set; }
    }
}
