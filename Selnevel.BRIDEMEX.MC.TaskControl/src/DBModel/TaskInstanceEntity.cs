using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
    /// <summary>
    /// One row per run of a scheduled task, with ParentInstanceId linking a run to its parent run.
    /// </summary>
    [Table("SYS_TaskInstances")]
    public class TaskInstanceEntity
    {
        [Key]
        public Guid InstanceId { get; set; }

        public Guid TaskId { get; set; }

        public Guid? ParentInstanceId { get; set; }

        // redundant field. for Establishing a surrogate key.
        [Required]
        [StringLength(200)]
        public string OwnerClass { get; set; }

        [Required]
        [Column("Target")]
        [StringLength(10)]
        public string Target_ { get; set; }

        [NotMapped]
        public ScheduledTask.TaskTarget Target
        {
            get { return (ScheduledTask.TaskTarget)Enum.Parse(typeof(ScheduledTask.TaskTarget), Target_, true); }
            set { this.Target_ = value.ToString(); }
        }

        // redundant field. for Establishing a surrogate key.
        [StringLength(200)]
        public string Name { get; set; }

        public DateTime LocalDate { get; set; }

        #region GRW

        [Column("contents")] public string Contents { get; set; }

        #endregion

        /// <summary>
        /// Status_ has no backing field of its own, so it is always the text form of Status.
        /// </summary>
        [Required]
        [Column("Status")]
        [StringLength(20)]
        [ConcurrencyCheck]
        public string Status_
        {
            get
            {
                return Status.ToString();
            }
            set
            {
                // Parsing is case-insensitive, and an unknown value throws when the row is loaded.
                this.Status = (SubtaskInstanceDTO.TaskStatus)Enum.Parse(typeof(SubtaskInstanceDTO.TaskStatus), value, true);
            }
        }

        [NotMapped]
        public SubtaskInstanceDTO.TaskStatus Status { get; set; }

        [StringLength(4000)]
        public string Result { get; set; }

        [Required]
        public DateTime CreatedDate { get; set; }

        public DateTime? EndedDate { get; set; }

        #region GRW

        /// <summary>
        /// Task - Not Supported (backward compatible)
        /// </summary>
        public int Type { get; set; }

        [Required]
        public bool TargetSelection { get; set; }

        public int NotifyConditions { get; set; }

        public string NotifyAddresses { get; set; }

        public bool NotifyAttachSubtaskLog { get; set; }

        public string NotifyAttachOptions { get; set; }

        public string NotifyAttachFormat { get; set; } = string.Empty;
        #endregion

        #region [18538] [DSFR1] New Feature: Time Zone-Aware Scheduling

        /// <summary>
        /// This is bool variable to interpret the CronExpression to receive the TimeZone
        /// For example, consider a Cron Expression to execute "At 15:00 Everyday"
        /// If 'UseTargetTZ' is True, the scheduler evaluates the expression based on the Time Zone of "Each Target Device"
        /// If 'UseTargetTZ' is False, the scheduler evaluates the expression based on the Time Zone of "Manager/Management" Network
        /// </summary>
        [Required]
        public bool UseTargetTZ { get; set; } = true;
        #endregion

        #region 21899
        /// <summary>
        /// Limited to 4000 characters, which bounds how many regions one run can list.
        /// </summary>
        [StringLength(4000)]
        public string Regions { get; set; }
        #endregion
    }
}
