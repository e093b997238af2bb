/*
 * Persists one notification queued for an agent: the observer class and operation it concerns, an
 * optional argument string of up to 1023 characters, and when it was created.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
    [Table("SYS_AgentNotifications")]
    public class AgentNotificationEntity
    {
        [Key]
        public Guid Id { get; set; }
        public Guid AgentId { get; set; }

        [Required]
        [StringLength(255)]
        public string ObserverClass { get; set; }

        [Required]
        [StringLength(255)]
        public string Operation { get; set; }

        [StringLength(1023)]
        public string Values { get; set; }

        [Required]
        public DateTime Created { get; set; }
    }
}
