namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Get license and Application dto model.
    /// </summary>
    public class LicenseNApp
    {
        /// <summary>
        /// Gets/Sets FileID.
        /// </summary>
        [JsonProperty(PropertyName = "fileId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or sets Category.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "category")]
        public LicenseCategory Category { get; set; }

        /// <summary>
        /// Gets/Sets ApplicationID.
        /// </summary>
        [JsonProperty(PropertyName = "applicationId")]
        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Gets/Sets SerialNos.
        /// </summary>
        [JsonProperty(PropertyName = "serialNos")]
        public string[] SerialNos { get; set; }

        /// <summary>
        /// Gets/Sets DeviceIDs.
        /// </summary>
        [JsonProperty(PropertyName = "deviceIds")]
        public ICollection<Guid> DeviceIds { get; set; }

        /// <summary>
        /// Gets/Sets GroupIds.
        /// </summary>
        [JsonProperty(PropertyName = "groupIds")]
        public ICollection<Guid> GroupIds { get; set; }

        /// <summary>
        /// Gets/Sets ValidatedPeriod.
        /// </summary>
        [JsonProperty(PropertyName = "validatedPeriod")]
        public int ValidatedPeriod { get; set; }

        /// <summary>
        /// Gets/Sets Contract Start.
        /// </summary>
        [JsonProperty(PropertyName = "contractStartDate")]
        public DateTime? ContractStartDate { get; set; }

        /// <summary>
        /// Gets/Sets ContractEndDate.
        /// </summary>
        [JsonProperty(PropertyName = "contractEndDate")]
        public DateTime? ContractEndDate { get; set; }

        /// <summary>
        /// Gets or sets Type.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "type")]
        public LicenseType Type { get; set; }

        /// <summary>
        /// Gets/Sets Active.
        /// </summary>
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// Gets/Sets ApplicationName.
        /// </summary>
        [JsonProperty(PropertyName = "applicationName")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets/Sets Functions.
        /// </summary>
        [JsonProperty(PropertyName = "functions")]
        public ICollection<string> Functions { get; set; }

        /// <summary>
        /// Gets/Sets FileName, without physical path, use uniqueId.
        /// </summary>
        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets/Sets FilePath.
        /// </summary>
        [JsonProperty(PropertyName = "filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets/Sets UploadedDate.
        /// </summary>
        [JsonProperty(PropertyName = "uploadedDate")]
        public DateTime UploadedDate { get; set; }

        /// <summary>
        /// Gets UniqueId.
        /// </summary>
        [JsonProperty(PropertyName = "uniqueId")]
        public Guid UniqueId
        {
            // UniqueId always equals FileId and is serialized as "uniqueId", so both names carry
            // the same value.
            get
            {
                return this.FileId;
            }
        }
    }
}
