/*
 * Describes who receives a mail and is read from JSON: a language name, To and Cc address lists
 * that start out empty, and a tag that falls back to a fixed default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.TaskControl.SendMailService
{
    public class EmailDestination
    {
        private const string DefaultTag = "Default_Tag";

        [JsonProperty(PropertyName = "languageName")]
        public string LanguageName { get; set; }

        [JsonProperty(PropertyName = "tos")]
        public ICollection<string> Tos { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "ccs")]
        public ICollection<string> Ccs { get; set; } = new List<string>();

        /// <summary>
        /// The JSON key is "tags", but it holds a single string.
        /// </summary>
        [JsonProperty(PropertyName = "tags")]
        public string Tag { get; set; } = DefaultTag;
    }
}
