using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    ///     Class L10NDescription which represents a L10N description (resource name, key, arguments).
    /// </summary>
    public class L10NDescription
    {
        /// <summary>
        ///     Gets or sets the name of the resource.
        /// </summary>
        /// <value>The name of the resource.</value>
        [JsonProperty("resname")]
        public string ResourceName { get; set; }

        /// <summary>
        ///     Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        ///     Gets or sets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        [JsonProperty("args")]
        public ICollection<string> Arguments { get; set; }
    }
}
