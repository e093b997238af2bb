/*
 * JSON shape for mail recipients, priority and language name. Priority is read and written by its
 * name, such as "High", through StringEnumConverter instead of as a number.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice.Destination
{
    public class MailDestination
    {
        [JsonProperty("tos")]
        public ICollection<string> Tos { get; set; }
        [JsonProperty("ccs")]
        public ICollection<string> Ccs { get; set; }

        [JsonProperty(PropertyName = "priority")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public System.Net.Mail.MailPriority Priority { get; set; }

        [JsonProperty(PropertyName = "languageName")]
        public string LanguageName { get; set; }
    }
}
