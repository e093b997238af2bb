/*
 * Holds one row of the key table filled by CertKeysWithCountTableSettings. Links holds the two
 * link counts as "first/second" and CountLinks holds their sum. Valid is the key's verify status
 * as an int. Deletable is false when a device holds a certificate for the key.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.Certificates
{
    public class KeysWithDeviceCount
    {
        [JsonProperty(PropertyName = "certificate")]
        public Pkcs12Key Certificate { get; set; }

        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "valid")]
        public int Valid { get; set; }

        [JsonProperty(PropertyName = "links")]
        public string Links { get; set; }

        [JsonProperty(PropertyName = "countLinks")]
        public int CountLinks { get; set; }

        [JsonProperty(PropertyName = "deletable")]
        public bool Deletable { get; set; }
    }
}
