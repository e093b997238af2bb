using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.IPUtils
{
    /// <summary>
    /// A range of IPv4 addresses held as longs (see NetUtils.IPv4AddressToLong). To is the last
    /// address, or, when negative, minus the CIDR prefix length of the block From lies in
    /// (From = 10.0.0.0, To = -24 is 10.0.0.0/24).
    /// </summary>
    public class AddressRange
    {
        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }

        /// <summary>
        /// First address of the range.
        /// </summary>
        [JsonIgnore]
        public long FromAddr => To < 0 ? From & Mask : From;

        /// <summary>
        /// Last address of the range (inclusive).
        /// </summary>
        [JsonIgnore]
        public long ToAddr => To < 0 ? (From & Mask) | (~Mask & 0xFFFFFFFFL) : To;

        private long Mask => (0xFFFFFFFFL << (int)(32 + To)) & 0xFFFFFFFFL;
    }
}
