namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.LicenseDistribute
{
    using Selnevel.BRIDEMEX.MC.Node;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a license distribute task contents class.
    /// </summary>
    internal class LicenseDistributeTaskContents
    {
        /// <summary>
        /// Gets or sets TargetSelection.
        /// </summary>
        [JsonProperty("targetSelection")]
        public bool TargetSelection { get; set; }

        /// <summary>
        /// Gets or sets LicenseIds.
        /// </summary>
        [JsonProperty("licenseIds")]
        public ICollection<string> LicenseIds { get; set; }
    }
}
