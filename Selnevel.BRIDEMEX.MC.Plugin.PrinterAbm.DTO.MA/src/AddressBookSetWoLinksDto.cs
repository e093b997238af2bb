/*
 * Pairs an address book set id with its check result and the books it holds, each given as an id
 * plus a set type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    /// <summary>
    /// 不包含关联信息的通讯簿集合DTO
    /// </summary>
    public class AddressBookSetWoLinksDto
    {
        [JsonProperty("addressBookSetId")]
        public Guid AddressBookSetId { get; set; }

        [JsonProperty("checkResult")]
        public AddressBookSetCheckResultDto CheckResult { get; set; }

        [JsonProperty("addressBooks")]
        public IEnumerable<AddressBookDto> AddressBooks { get; set; }
    }
}
