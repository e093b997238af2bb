/*
 * JSON shape of a license file as the manager exposes it, the model counterpart of LicenseEntity.
 * Enums are written as names, the targets are listed as serial numbers, device ids and group ids,
 * and the stored file is attached as StorageFile.
 */
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    public class License
    {
        [JsonProperty(PropertyName = "fileId")]
        public Guid FileId { get; set; }

        [JsonProperty(PropertyName = "fileVersion")]
        public int FileVersion { get; set; }

        /// <summary>
        /// StringEnumConverter makes Category and Type serialize as enum names rather than
        /// integers.
        /// </summary>
        [JsonProperty(PropertyName = "category")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseCategory Category { get; set; }

        [JsonProperty(PropertyName = "type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseType Type { get; set; }

        [JsonProperty(PropertyName = "applicationId")]
        public Guid ApplicationId { get; set; }

        [JsonProperty(PropertyName = "functionId")]
        public string FunctionId { get; set; }

        [JsonProperty(PropertyName = "functions")]
        public ICollection<string> Functions { get; set; }

        /// <summary>
        /// SerialNos is an array while DeviceIds and GroupIds are collections; together they mirror
        /// the serial-number, device and group child tables of LicenseEntity.
        /// </summary>
        [JsonProperty(PropertyName = "serialNos")]
        public string[] SerialNos { get; set; }

        [JsonProperty(PropertyName = "deviceIds")]
        public ICollection<Guid> DeviceIds { get; set; }

        [JsonProperty(PropertyName = "groupIds")]
        public ICollection<Guid> GroupIds { get; set; }

        /// <summary>
        /// Nullable, so a license with no period serializes this key as null.
        /// </summary>
        [JsonProperty(PropertyName = "validatedPeriod")]
        public int? ValidatedPeriod { get; set; }

        [JsonProperty(PropertyName = "contractStartDate")]
        public DateTime? ContractStartDate { get; set; }

        [JsonProperty(PropertyName = "contractEndDate")]
        public DateTime? ContractEndDate { get; set; }

        [JsonProperty(PropertyName = "contractUpdateDate")]
        public DateTime? ContractUpdateDate { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "lastModified")]
        public DateTime LastModified { get; set; }
        
        /// <summary>
        /// Kept out of JSON by JsonIgnore and visible only inside the assembly. It gives "public/"
        /// plus FileId, for example "public/11111111-1111-1111-1111-111111111111", without the
        /// version suffix that Application.GetLogicalPath adds.
        /// </summary>
        [JsonIgnore]
        internal string LogicalPath
        {
            get
            {
                return "public/" + FileId.ToString();
            }
        }

        [JsonProperty(PropertyName = "storageFile")]
        public StorageFile StorageFile { get; set; }
    }
}
