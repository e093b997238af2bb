/*
 * Sends a DSC monitor subtask the device platform and the monitor requests to run against it, in
 * JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor
{
    public class DscMonitorSubtaskRequestDto
    {
        [JsonProperty(PropertyName = "devicePlatform")]
        public DevicePlatform DevicePlatform { get; set; }

        [JsonProperty(PropertyName = "requests")]
        public IEnumerable<DscMonitorRequest> Requests { get; set; }
    }
}
