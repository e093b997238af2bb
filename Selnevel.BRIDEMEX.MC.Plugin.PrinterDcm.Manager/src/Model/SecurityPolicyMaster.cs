/*
 * Saved security-policy form with its own id, name and last-modified time, where Duplicate makes
 * an independent copy.
 */
using System;

using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    /// <summary>
    /// Database table SECURITY_POLICY_MASTER
    /// this table contains the saved security policy form
    /// </summary>
    public class SecurityPolicyMaster : SecurityPolicyBase
    {
        [JsonProperty(PropertyName = "masterId")]
        public Guid MasterId { get; set; } = Guid.NewGuid();

        public SecurityPolicyMaster()
        { }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The time is written in ISO 8601 form; null stays null.
        /// </summary>
        [JsonProperty(PropertyName = "lastModified")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime? LastModified
        {
            set;
            get;
        }

        public SecurityPolicyMaster Duplicate()
        {
            // A JSON round trip gives a deep copy of the serialized members only; the copy then
            // gets a fresh MasterId and a UTC LastModified, so it cannot collide with the source
            // row.
            var newMaster = JsonConvert.DeserializeObject<SecurityPolicyMaster>(JsonConvert.SerializeObject(this));
            newMaster.MasterId = Guid.NewGuid();
            newMaster.LastModified = DateTime.UtcNow;

            return newMaster;
        }
    }
}
