/*
 * Wraps one DCM identifier as a Guid for JSON exchange.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute
{
    public class DcmDataDistributeSetting
    {
        [JsonProperty(PropertyName = "dcmId")]
        public Guid Id { get; set; }
    }
}
