/*
 * Describes a DSC entry on top of DcmDataWithoutPwd by adding device spec, platform and link
 * level, and it computes link figures from PrinterDcmProvider each time they are read. Link and
 * CountLinks are serialized properties, so each JSON serialization of an instance runs two
 * provider lookups.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    /// <summary>
    /// DSC data without password better for logging output.
    /// </summary>
    public class DscDataWithoutPwd : DcmDataWithoutPwd
    {
        [JsonProperty(PropertyName = "deviceSpecId")]
        public string DeviceSpecId { get; set; } = "00000000-0000-0000-0000-000000000000-0000";

        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; }

        [JsonProperty(PropertyName = "dsc")]
        public bool Dsc { get; set; } = true;

        [JsonProperty(PropertyName = "linkLevel")]
        public int LinkLevel { get; set; } = 0;

        [JsonProperty(PropertyName = "link")]
        public string Link
        {
            get
            {
                using (var pr = new PrinterDcmProvider())
                {
                    var links = pr.GetDscLinks(DcmId);
                    // Groups come before devices: 2 groups and 5 devices give "2/5", and no links
                    // record gives "0/0".
                    return $"{links?.GroupIds.Length ?? 0}/{links?.DeviceIds.Length ?? 0}";
                }
            }
        }

        [JsonProperty(PropertyName = "countLinks")]
        public int CountLinks
        {
            get
            {
                using (var pr = new PrinterDcmProvider())
                {
                    var links = pr.GetDscLinks(DcmId);
                    // Uses the same lookup as Link but adds the two counts, so 2 groups and 5
                    // devices give 7.
                    return links == null ? 0 : links.GroupIds.Length + links.DeviceIds.Length;
                }
            }
        }

        public static bool CanDelete(PrinterDcmProvider provider, System.Guid dcmId, System.Collections.Generic.IEnumerable<System.Guid> regions)
        {
            // With no regions, nothing can be deleted, and links are not queried.
            if (!regions.Any())
            {
                return false;
            }

            var links = provider.GetDscLinks(dcmId);
            return links.IsAllLinksInRegions(regions);
        }

        public DscDataWithoutPwd() : base()
        {
        }

        /// <summary>
        /// Copies every settable field except Dsc, which keeps its initial value of true.
        /// </summary>
        public DscDataWithoutPwd(DscDataWithoutPwd cp)
        {
            DcmId = cp.DcmId;
            Name = cp.Name;
            CommandCategory = cp.CommandCategory;
            DeviceSpecId = cp.DeviceSpecId;
            StorageFile = cp.StorageFile;
            Platform = cp.Platform;
            LinkLevel = cp.LinkLevel;
        }
    }
}
