/*
 * Pairs an array of device ids with an array of compatible spec ids, serialized under camelCase
 * JSON names.
 */
using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    public class DeviceChecker
    {
        [JsonProperty(PropertyName = "compatibleSpecIds")]
        public string[] CompatibleSpecIds { get; set; }

        [JsonProperty(PropertyName = "deviceIds")]
        public Guid[] DeviceIds { get; set; }
    }
}
