using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Account.Model
{
    /// <summary>
    /// User account
    /// </summary>
    public class User
    {
        [JsonProperty(PropertyName = "userId")]
        public Guid UserId { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// New password on update (empty keeps the current one); never the stored one.
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "roles")]
        public ICollection<string> Roles { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "anyRegion")]
        public bool AnyRegion { get; set; }

        /// <summary>Region names (read only)</summary>
        [JsonProperty(PropertyName = "regions")]
        public string Regions { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public List<Guid> RegionIds { get; set; } = new List<Guid>();

        /// <summary>String profiles (e.g. "email")</summary>
        [JsonProperty(PropertyName = "sProfiles")]
        public IDictionary<string, string> SProfiles { get; set; } = new Dictionary<string, string>();

        /// <summary>Number profiles</summary>
        [JsonProperty(PropertyName = "nProfiles")]
        public IDictionary<string, long> NProfiles { get; set; } = new Dictionary<string, long>();

        public override string ToString() => Username + "(" + UserId + ")";
    }

    /// <summary>
    /// Account to create
    /// </summary>
    public class NewUser
    {
        [JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "roles")]
        public IEnumerable<string> Roles { get; set; } = new string[0];

        [JsonProperty(PropertyName = "anyRegion")]
        public bool AnyRegion { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public List<Guid> RegionIds { get; set; } = new List<Guid>();

        [JsonProperty(PropertyName = "sProfiles")]
        public IDictionary<string, string> SProfiles { get; set; } = new Dictionary<string, string>();

        [JsonProperty(PropertyName = "nProfiles")]
        public IDictionary<string, long> NProfiles { get; set; } = new Dictionary<string, long>();
    }

    /// <summary>
    /// Role
    /// </summary>
    public class Role
    {
        [JsonProperty(PropertyName = "roleName")]
        public string RoleName { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>IDs of the role's users (when loaded)</summary>
        [JsonProperty(PropertyName = "users")]
        public ICollection<Guid> Users { get; set; }
    }
}
