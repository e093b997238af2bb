/*
 * Maps one SYS_LastData row: Name and Source form the composite key in that order, RetrievedAt is
 * required, and Data holds JSON text or null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore.DbModel
{
    [Table("SYS_LastData")]
    public class LastDataEntity
    {
        [Key]
        [Column(Order = 0)]
        public string Name { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Source { get; set; }


        [Required]
        public DateTime RetrievedAt { get; set; }

        public string Data { get; set; }
    }
}
