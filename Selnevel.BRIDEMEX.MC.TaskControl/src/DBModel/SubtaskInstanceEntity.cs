/*
 * Maps one subtask run to SYS_SubtaskInstances, with one row per instance, agent and device. The
 * status is stored as its enum name and exposed as SubtaskInstanceDTO.TaskStatus.
 * SubtaskNDeviceInstanceEntity carries the same fields plus device name, address and identity
 * columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
    [Table("SYS_SubtaskInstances")]
    public class SubtaskInstanceEntity
    {
        /// <summary>
        /// Composite key: an instance has one row for each agent and device pair.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Guid InstanceId { get; set; }
        [Key]
        [Column(Order = 1)]
        public Guid AgentId { get; set; }
        [Key]
        [Column(Order = 2)]
        public Guid DeviceId { get; set; }

        public string Contents { get; set; }

        [Required]
        [Column("Status")]
        [StringLength(50)]
        public string Status_ { get; set; }
        [NotMapped]
        public SubtaskInstanceDTO.TaskStatus Status
        {
            // Case-insensitive parse of the stored name. It throws if Status_ is null or is not a
            // TaskStatus member, and in that case IsTerminated throws too.
            get { return (SubtaskInstanceDTO.TaskStatus) Enum.Parse(typeof (SubtaskInstanceDTO.TaskStatus), Status_, true); }
            set { this.Status_ = value.ToString(); }
        }

        public string Result { get; set; }

        public DateTime? EndedDate { get; set; }

        #region Entity code patterns

        public bool IsTerminated()
        {
            return SubtaskInstanceDTO.IsTerminated(Status);
        }

        #endregion
    }

    /// <summary>
    /// Unlike SubtaskInstanceEntity, it has no table or key attributes. Its IPv4Address is held as
    /// a long.
    /// </summary>
    public class SubtaskNDeviceInstanceEntity
    {
        public Guid InstanceId { get; set; }
        public Guid AgentId { get; set; }
        public Guid DeviceId { get; set; }

        public string Contents { get; set; }

        public string Status_ { get; set; }

        [NotMapped]
        public SubtaskInstanceDTO.TaskStatus Status
        {
            get { return (SubtaskInstanceDTO.TaskStatus)Enum.Parse(typeof(SubtaskInstanceDTO.TaskStatus), Status_, true); }
            set { this.Status_ = value.ToString(); }
        }

        public string Result { get; set; }

        public DateTime? EndedDate { get; set; }


        // Additional info from SYS_Devices table
        public string DeviceName { get; set; }
        public long IPv4Address { get; set; }
        public string Location { get; set; }
        public string Hostname { get; set; }
        public string MacAddress { get; set; }
        public string SerialNumber { get; set; }
    }

}
