using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// The user an audit entry is written for.
    /// </summary>
    public class UserInfo
    {
        public UserInfo(Guid i_userId, string i_userName)
        {
            UserId = i_userId;
            UserName = i_userName;
        }

        public Guid UserId { get; }

        public string UserName { get; }
    }

    /// <summary>
    /// One audit log entry (SYS_Audits): who did what to which targets, when and from where.
    /// </summary>
    public class Audit
    {
        public Audit()
        {
        }

        public Audit(UserInfo i_user, string i_category, string i_action, string i_description, List<string> i_targets)
            : this(null, i_user, i_category, i_action, i_description, i_targets)
        {
        }

        public Audit(string i_client, UserInfo i_user, string i_category, string i_action, string i_description, List<string> i_targets)
        {
            Id = Guid.NewGuid();
            Client = i_client;
            UserId = i_user.UserId;
            UserName = i_user.UserName;
            Category = i_category;
            Action = i_action;
            Description = i_description;
            Targets = i_targets == null ? null : JsonConvert.SerializeObject(i_targets);
            Count = i_targets?.Count ?? 0;
            At = DateTime.UtcNow;
        }

        /// <summary>
        /// The description is the text of key i_descKey in resource i_descRes, in language i_lang.
        /// </summary>
        public Audit(UserInfo i_user, string i_category, string i_action, string i_descRes, string i_descKey, List<string> i_targets, string i_lang = "")
            : this(null, i_user, i_category, i_action, i_descRes, i_descKey, i_targets, i_lang)
        {
        }

        public Audit(string i_client, UserInfo i_user, string i_category, string i_action, string i_descRes, string i_descKey, List<string> i_targets, string i_lang = "")
            : this(i_client, i_user, i_category, i_action, L10N.X(i_descRes, i_descKey, i_lang), i_targets)
        {
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// JSON array of the target names.
        /// </summary>
        [JsonProperty("targets")]
        public string Targets { get; set; }

        [JsonProperty("count")]
        public long Count { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("at")]
        public DateTime At { get; set; }

        [JsonProperty("client")]
        public string Client { get; set; }
    }
}
