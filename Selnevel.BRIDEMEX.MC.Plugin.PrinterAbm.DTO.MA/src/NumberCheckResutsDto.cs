/*
 * Records, for one address book and one address type, whether the entry count fits the NCA and
 * NEXUS limits, along with an error resource id for each target. The public constructor requires
 * the address book id, and the booleans stay false until they are set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class NumberCheckResutsDto
    {
        /// <summary>
        /// These are fixed limits by target and category, normal versus one-touch: NCA 281 and 19,
        /// NEXUS 300 and 200. The class compares nothing itself; it only holds the result flags.
        /// </summary>
        public const int NCA_NORMAL_MAX_NUMBER = 281;

        public const int NCA_ONETOUCH_MAX_NUMBER = 19;

        public const int NEXUS_NORMAL_MAX_NUMBER = 300;

        public const int NEXUS_ONETOUCH_MAX_NUMBER = 200;


        /// <summary>
        /// Private, so outside code can only build an instance through the Guid constructor.
        /// </summary>
        private NumberCheckResutsDto() 
        {
        }

        public NumberCheckResutsDto(Guid addressBookId)
        {
            this.AddressBookId = addressBookId;
        }

        /// <summary>
        /// 通訊簿ID
        /// </summary>
        [JsonProperty("addressBookId")]
        public Guid AddressBookId { get; set; }

        /// <summary>
        /// 地址类型，个人地址或组地址
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AddrBookType Type { get; set; }

        [JsonProperty("useDstNumber")]
        public bool UseDstNumber { get; set; }

        /// <summary>
        /// 对应类型单触限制
        /// </summary>
        [JsonProperty("countsMatchNCALimit")]
        public bool CountsMatchNCALimit { get; set; }

        /// <summary>
        ///  对应类型地址个数是否超过NQX限制
        /// </summary>
        [JsonProperty("countsMatchNexusLimit")]
        public bool CountsMatchNexusLimit { get; set; }

        /// <summary>
        /// 个人地址、群组. 超过NCA限制个数的错误Resource Id
        /// </summary>
        [JsonProperty("errorResoureIdNCA")]
        public string ErrorResoureIdNCA { get; set; } = string.Empty;

        /// <summary>
        /// 个人地址、群组. 超过NEXUS限制个数的错误Resource Id
        /// </summary>
        [JsonProperty("errorResoureIdNexus")]
        public string ErrorResoureIdNexus { get; set; } = string.Empty;
    }
}
