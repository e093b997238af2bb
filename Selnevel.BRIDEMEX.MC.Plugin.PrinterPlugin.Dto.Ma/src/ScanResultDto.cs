using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    /// <summary>
    /// Scan report for one printer; each collection starts empty so serialization writes [] instead
    /// of null.
    /// </summary>
    public class ScanResultDto
    {
        /// <summary>
        /// hooker name constants (Do not change any values !!)
        /// </summary>
        public const string HookerName = "PrinterScanner";

        /// <summary>
        /// Printer DTO.
        /// The range of key: eRS1_2012 model spec
        /// </summary>
        [JsonProperty(PropertyName = "printer")]
        public PrinterPostDto Printer { get; set; }

        /// <summary>
        /// Application DTO.
        /// The range of key: eRS1_2012 model spec
        /// </summary>
        [JsonProperty(PropertyName = "applications")]
        public ICollection<InstalledApplication> Applications { get; set; } = new List<InstalledApplication>();

        /// <summary>
        /// Firmware DTO.
        /// The range of key: eRS1_2012 model spec
        /// </summary>
        [JsonProperty(PropertyName = "firmwares")]
        public ICollection<FirmwareDto> Firmwares { get; set; } = new List<FirmwareDto>();

        /// <summary>
        /// Option Unit DTO.
        /// The range of key: eRS1_2012 model spec
        /// </summary>
        [JsonProperty(PropertyName = "options")]
        public ICollection<OptionUnitDto> Options { get; set; } = new List<OptionUnitDto>();

        /// <summary>
        /// Interpreter DTO.
        /// The range of key: eRS1_2012 model spec
        /// </summary>
        [JsonProperty(PropertyName = "interpreters")]
        public ICollection<InterpreterDto> Interpreters { get; set; } = new List<InterpreterDto>();

        /// <summary>
        /// HR Storage DTO.
        /// The range of key: eRS1_2012 model spec
        /// </summary>
        [JsonProperty(PropertyName = "storages")]
        public ICollection<HrStorageDto> Storages { get; set; } = new List<HrStorageDto>();
    }
}
