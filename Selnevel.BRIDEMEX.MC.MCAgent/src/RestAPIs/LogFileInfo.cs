/*
 * Describes a log file, serialized to JSON as path, updated and size.
 */
using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
	public class LogFileInfo
	{
        [JsonProperty("path")]
        public string Path { get; set; }
        [JsonProperty("updated")]
        public DateTime Updated { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
