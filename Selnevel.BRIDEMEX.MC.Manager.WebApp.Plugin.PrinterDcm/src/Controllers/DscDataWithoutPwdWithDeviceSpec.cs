/*
 * Extends a DscDataWithoutPwd record with values derived from its spec id and platform, for JSON
 * output. The constructor copies the source through the base constructor, then uses SsdbProvider
 * to look up the product name and the compatible spec ids. It also converts the platform into
 * device platform names.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    public class DscDataWithoutPwdWithDeviceSpec : DscDataWithoutPwd
    {
        [JsonProperty(PropertyName = "deviceSpec")]
        public string DeviceSpec { get; private set; }

        [JsonProperty(PropertyName = "compatibleSpecIds")]
        public string[] CompatibleSpecIds { get; set; }

        [JsonProperty(PropertyName = "compatiblePlatforms")]
        public string[] CompatiblePlatforms { get; set; }

        /// <summary>
        /// DeviceSpec can be set only here, while CompatibleSpecIds and CompatiblePlatforms can be
        /// replaced later through their public setters.
        /// </summary>
        public DscDataWithoutPwdWithDeviceSpec(DscDataWithoutPwd dsc) : base(dsc)
        {
            DeviceSpec = SsdbProvider.GetProductName(dsc.DeviceSpecId);
            CompatibleSpecIds = SsdbProvider.GetCompatibleDeviceIds(dsc.DeviceSpecId);
            CompatiblePlatforms = DcmXmlDataAnalyzerBase.PlatformToDevicePlatforms(dsc.Platform);
        }
    }
}
