/*
 * Holds a certificate for JSON output together with the number of devices using it, its validity
 * status as an int and whether it may be deleted, under fixed lowercase property names.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.Certificates
{
    public class CertificateWithDeviceCount
    {
        [JsonProperty(PropertyName = "certificate")]
        public Certificate Certificate { get; set; }

        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "valid")]
        public int Valid { get; set; }

        [JsonProperty(PropertyName = "deletable")]
        public bool Deletable { get; set; }
    }
}
