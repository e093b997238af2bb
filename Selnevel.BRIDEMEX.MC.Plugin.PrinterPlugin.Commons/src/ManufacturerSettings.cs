/*
 * Loads manufacturer entries from a JSON array file. Each entry holds a name, an optional vendor
 * id and lists of alternative and similar name strings, read from lowercase JSON keys.
 */
using Newtonsoft.Json;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Commons
{
    public class ManufacturerSettings
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "vendorId")]
        public int? VendorId { get; set; }
        [JsonProperty(PropertyName = "alters")]
        public string[] Alters { get; set; }
        [JsonProperty(PropertyName = "similars")]
        public string[] Similars { get; set; }

        public ManufacturerSettings() { }

        public static ManufacturerSettings[] ReadFromFile(string path)
        {
            var json = File.ReadAllText(path);
            // A file holding the JSON literal null gives back null rather than an empty array.
            return JsonConvert.DeserializeObject<ManufacturerSettings[]>(json);
        }
    }
}
