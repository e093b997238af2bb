using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
    /// <summary>
    ///     Class that represents an audit entity
    /// </summary>
    [Table("SYS_Audits")]
    public class AuditEntity
    {
        /// <summary>
        ///     Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [Key]
        [Required]
        public Guid Id { get; set; }

        /// <summary>
        ///     Gets or sets the user id.
        /// </summary>
        /// <value>The user id.</value>
        [Required]
        public Guid UserId { get; set; }

        /// <summary>
        ///     Gets or sets the user name.
        /// </summary>
        /// <value>The user name.</value>
        [MinLength(1)]
        [StringLength(200)]
        public string UserName { get; set; }

        /// <summary>
        ///     Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        [StringLength(20)]
        public string Category { get; set; }

        /// <summary>
        ///     Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        [StringLength(50)]
        public string Action { get; set; }
        /// <summary>
        ///     Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        public string Targets { get; set; }

        /// <summary>
        ///     Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        public long Count { get; set; }

        /// <summary>
        ///     Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [StringLength(1000)]
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets at.
        /// </summary>
        /// <value>
        ///     At
        /// </value>
        [Required]
        public DateTime At { get; set; }

        /// <summary>
        ///     Gets or sets the client.
        /// </summary>
        /// <value>The client.</value>
        [StringLength(200)]
        public string Client { get; set; }
    }
}
