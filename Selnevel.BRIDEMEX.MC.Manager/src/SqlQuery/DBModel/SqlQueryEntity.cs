/*
 * Maps the SYS_SqlQueries table, where each query text is keyed by category plus name, with
 * lengths capped by the attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Manager.SqlQuery.DBModel
{
    [Table("SYS_SqlQueries")]
    class SqlQueryEntity
    {
        [Key, Column(Order=0), StringLength(50)]
        public string Category { get; set; }

        [Key, Column(Order = 1)]

        [StringLength(200), MinLength(1)]
        public string Name { get; set; }

        [Required, StringLength(4000)]
        public string Query { get; set; }
    }
}
