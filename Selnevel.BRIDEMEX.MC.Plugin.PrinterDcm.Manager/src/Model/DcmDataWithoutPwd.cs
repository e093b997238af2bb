using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    /// <summary>
    /// DCM data without password for output and logging as it should not contain sensitive information. DO NOT CHANGE ATTRIBUTES.
    /// </summary>
    public class DcmDataWithoutPwd
    {
        [JsonProperty(PropertyName = "dcmId")]
        public Guid DcmId { get; set; } = Guid.NewGuid();

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "commandcategory")]
        public long CommandCategory { get; set; }

        /// <summary>
        /// Storage path, e.g. "public/" followed by the DcmId in hyphenated form.
        /// </summary>
        [JsonIgnore]
        public string LogicalPath => "public/" + DcmId.ToString();

        [JsonProperty(PropertyName = "storageFile")]
        public StorageFile StorageFile { get; set; }

        /// <summary>The stored file's name (tables sort on it).</summary>
        [JsonIgnore]
        public string StorageFileName => StorageFile?.FileName;

        /// <summary>The stored file's time (tables sort on it).</summary>
        [JsonIgnore]
        public DateTime? StorageFileTime => StorageFile?.TimeStamp;

        /// <summary>
        /// Identity is DcmId alone. Equals also requires the same runtime type, so a DcmData and a
        /// DcmDataWithoutPwd with one id hash alike but are not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return DcmId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as DcmDataWithoutPwd;
            return DcmId.Equals(other.DcmId);
        }
    }
}
