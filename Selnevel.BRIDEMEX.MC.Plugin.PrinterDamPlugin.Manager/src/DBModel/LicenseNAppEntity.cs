/*
 * Carries a license's fields together with its application name, file name, file path and upload
 * date in one object. It has no Table attribute and no DbSet in PrinterDamDbContext.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    public class LicenseNAppEntity
    {
        public Guid FileId { get; set; }

        public ICollection<LicenseNSerialNoEntity> SerialNos { get; set; }

        public virtual ICollection<LicenseNDeviceEntity> DeviceIds { get; set; }

        public virtual ICollection<LicenseNGroupEntity> GroupIds { get; set; }

        public int Category { get; set; }

        public int Type { get; set; }

        public Guid ApplicationId { get; set; }

        public string FunctionId { get; set; }

        public string Functions { get; set; }

        /// <summary>
        /// Non-nullable here, unlike the nullable ValidatedPeriod on LicenseEntity and License.
        /// </summary>
        public int ValidatedPeriod { get; set; }

        public DateTime? ContractStartDate { get; set; }

        public DateTime? ContractEndDate { get; set; }

        public string ApplicationName { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Builds "public/" plus the FileId in the default hyphenated Guid format, which is the
        /// same path License.LogicalPath gives for that id.
        /// </summary>
        internal string LogicalPath
        {
            get
            {
                return "public/" + FileId.ToString();
            }
        }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public DateTime UploadedDate { get; set; }
    }
}
