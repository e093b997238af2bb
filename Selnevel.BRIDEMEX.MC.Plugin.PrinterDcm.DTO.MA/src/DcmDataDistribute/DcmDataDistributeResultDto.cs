/*
 * Reports the outcome of a data distribution as JSON: the logical path and file name involved,
 * plus a list of DcmDataDistributeTaskLog entries.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute
{
    public class DcmDataDistributeResultDto
    {
        /// <summary>
        /// Holds the same text as DcmDataDistributeDto.OWNERCLASS.
        /// </summary>
        public const string HookerName = "DcmDataDistribute";

        [JsonProperty(PropertyName = "logicalPath")]
        public string LogicalPath { get; set; }

        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "result")]
        public List<DcmDataDistributeTaskLog> Result { get; set; }
    }
}
