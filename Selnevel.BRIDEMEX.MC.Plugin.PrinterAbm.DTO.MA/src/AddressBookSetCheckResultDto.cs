/*
 * Collects the checks run on one address book set. It records whether several address lists exist,
 * whether values are present, and whether value lengths and ASCII content fit the NCA and NEXUS
 * limits. Per-book count checks are held as NumberCheckResutsDto items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    /// <summary>
    /// Embedded as AddressBookSetWoLinksDto.CheckResult, so a delivery request carries one per set.
    /// </summary>
    public class AddressBookSetCheckResultDto
    {
        /// <summary>
        /// Every flag here is a bool that reads false when the JSON omits it.
        /// </summary>
        [JsonProperty("multiAddressListsExists")]
        public bool MultiAddressListsExists { get; set; }

        /// <summary>
        /// 是否有空值
        /// </summary>
        [JsonProperty("valueNotNull")]
        public bool ValueNotNull { get; set; }

        /// <summary>
        /// 值长度是否符合nca限制
        /// </summary>
        [JsonProperty("valueLengthMatchNCALimit")]
        public bool ValueLengthMatchNCALimit { get; set; }

        /// <summary>
        /// 值是否符合nca非中文限制
        /// </summary>
        [JsonProperty("valueMatchNCAAllAsciiCodeLimit")]
        public bool ValueMatchNCAAllAsciiCodeLimit { get; set; }

        /// <summary>
        /// 值长度是否符合NEXUS限制
        /// </summary>
        [JsonProperty("valueLengthMatchNEXUSLimit")]
        public bool ValueLengthMatchNEXUSLimit { get; set; }

        /// <summary>
        /// 值是否符合nexus非中文限制
        /// </summary>
        [JsonProperty("valueMatchNEXUSAllAsciiCodeLimit")]
        public bool ValueMatchNEXUSAllAsciiCodeLimit { get; set; }

        /// <summary>
        /// 各通讯簿中地址及群组数量限制检查情报
        /// </summary>
        [JsonProperty("numberCheckResuts")]
        public IEnumerable<NumberCheckResutsDto> NumberCheckResuts { get; set; }
    }
}
