using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// An agent as the Manager keeps it (SYS_Agents), with its shared keys.
    /// </summary>
    public class Agent : AgentDTO
    {
        [JsonProperty("ipAddress")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPAddress { get; set; }

        [JsonProperty("httpsPort")]
        public int HttpsPort { get; set; } = 443;

        [JsonProperty("httpPort")]
        public int HttpPort { get; set; } = 10080;

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Shared key the requests to and from the agent are signed with.
        /// </summary>
        [JsonIgnore]
        public byte[] K { get; set; } = CreateNewKey();

        /// <summary>
        /// Key being handed over; null when none is pending.
        /// </summary>
        [JsonIgnore]
        public byte[] NewK { get; set; }

        [JsonProperty("timezone")]
        [JsonConverter(typeof(TimeZoneConverter))]
        public TimeZoneInfo Timezone { get; set; }

        [JsonProperty("ipv4Addresses")]
        public ICollection<long> IPv4Addresses { get; set; } = new List<long>();

        [JsonProperty("ipv4AddressRanges")]
        public ICollection<AddressRange> IPv4AddressRanges { get; set; } = new List<AddressRange>();

        [JsonProperty("fqdns")]
        public ICollection<string> FQDNs { get; set; } = new List<string>();

        [JsonProperty("versions")]
        public IDictionary<string, string> Versions { get; set; } = new Dictionary<string, string>();

        [JsonProperty("diagnosis")]
        public IDictionary<string, bool> Diagnosis { get; set; } = new Dictionary<string, bool>();

        [JsonProperty("lastModified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// The agent installed with the Manager is activated on the loopback address.
        /// </summary>
        [JsonProperty("isLocal")]
        public bool IsLocal => IPAddress != null && IPAddress.IsLoopback(IPAddress);

        /// <summary>
        /// Base URL of the agent's Web API, e.g. "https://192.0.2.1:443/".
        /// </summary>
        public string GetUrl()
        {
            var host = IPAddress?.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + IPAddress + "]" : IPAddress?.ToString();
            return $"https://{host}:{HttpsPort}/";
        }

        /// <summary>
        /// The key an agent still in the CREATED state is activated with.
        /// </summary>
        public byte[] GetActivationKey()
        {
            return K;
        }

        /// <summary>
        /// A new random shared key.
        /// </summary>
        public static byte[] CreateNewKey()
        {
            return CryptHelper.CreateRandomBytes(32);
        }

        /// <summary>
        /// Authorization header value of a request to the agent, signed with the agent's key.
        /// </summary>
        public string MakeAuthHeaderValue(HttpMethod i_method, HttpRequestHeaders i_headers)
        {
            return AgentAuth.MakeAuthHeaderValue(K, i_method, i_headers);
        }

        /// <summary>
        /// HMAC-SHA256 of the data with the agent's key, the hash the agent checks a downloaded package against.
        /// </summary>
        public byte[] ComputeHash(byte[] i_data)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(K))
                return hmac.ComputeHash(i_data);
        }
    }
}
