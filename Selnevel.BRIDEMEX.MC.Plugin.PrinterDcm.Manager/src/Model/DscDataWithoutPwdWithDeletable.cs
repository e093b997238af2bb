/*
 * Adds a serialized "deletable" flag to DSC data.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DscDataWithoutPwdWithDeletable : DscDataWithoutPwd
    {
        public DscDataWithoutPwdWithDeletable()
        {
        }

        /// <summary>
        /// Copies the fields one by one instead of using the DscDataWithoutPwd copy constructor, so
        /// Dsc is carried over here; Deletable comes from the caller.
        /// </summary>
        public DscDataWithoutPwdWithDeletable(DscDataWithoutPwd data, bool deletable)
        {
            this.Deletable = deletable;
            DcmId = data.DcmId;
            Name = data.Name;
            CommandCategory = data.CommandCategory;
            DeviceSpecId = data.DeviceSpecId;
            StorageFile = data.StorageFile;
            Dsc = data.Dsc;
            Platform = data.Platform;
            LinkLevel = data.LinkLevel;
        }

        [JsonProperty(PropertyName = "deletable")]
        public bool Deletable { get; set; }
    }
}
