/*
 * Maps the SYS_Maps table: a map's id, optional name, pixel-free width and height, region and last
 * change time.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.DBModel
{
    [Table("SYS_Maps")]
    internal class MapEntity
    {
        [Key]
        public Guid MapId { get; set; }

        /// <summary>
        /// Limited to 100 characters, and with no Required attribute it may be null.
        /// </summary>
        [StringLength(100)]
        public string Name { get; set; }

        [Required]
        public int Width { get; set; }

        [Required]
        public int Height { get; set; }

        [Required]
        public Guid RegionId { get; set; }

        [Required]
        public DateTime LastModified { get; set; }
    }
}
