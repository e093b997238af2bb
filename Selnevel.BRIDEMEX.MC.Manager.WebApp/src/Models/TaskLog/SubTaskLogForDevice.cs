/*
 * Per-device subtask log row, filled in by the device table settings. Text fields default to empty
 * strings. IPv4Address stays null when the device has no address and is written through
 * IPAddressConverter. BatchChildren, serialized as batch, holds one status text per batch child
 * task in column order and is null for non-batch tasks.
 */
using System.Collections.Generic;
using System.Net;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog
{
    public class SubTaskLogForDevice : SubTaskLogViewModel
    {
        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; } = string.Empty;
        
        [JsonConverter(typeof(IPAddressConverter))]
        [JsonProperty(PropertyName = "ipv4Address")]
        public IPAddress IPv4Address { get; set; }
        
        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "macAddress")]
        public string MacAddress { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "hostname")]
        public string Hostname { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "serial")]
        public string SerialNumber { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "batch")]
        public IEnumerable<string> BatchChildren { get; set; }

        public SubTaskLogForDevice(TaskControl.Model.SubtaskInstance subtask) : base(subtask)
        {
        }

    }
}
