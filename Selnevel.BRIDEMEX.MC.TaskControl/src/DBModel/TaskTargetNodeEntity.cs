/*
 * Links a task to one target. The three-part key of task id, target id and target kind string
 * makes each triple unique, and the row holds nothing else.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
    [Table("SYS_TaskTargetNodes")]
    class TaskTargetNodeEntity
    {
        [Key]
        [Column(Order = 0)]
        [Required]
        public Guid TaskId { get; set; }
        [Key]
        [Column(Order = 1)]
        [Required]
        public Guid TargetId { get; set; }
        [Key]
        [Column(Order = 2)]
        [Required]
        public string Target { get; set; }
    }

}
