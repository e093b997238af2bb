namespace Selnevel.BRIDEMEX.MC.Dashboard.DBModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Model;

    /// <summary>
    /// Class PanelEntity.
    /// </summary>
    [Table("SYS_Dashboards")]
    internal class PanelEntity
    {
        /// <summary>
        /// Gets or sets the panel identifier.
        /// </summary>
        /// <value>The panel identifier.</value>
        [Key]
        public Guid PanelId { get; set; }
        /// <summary>
        /// Gets or sets the name of the panel.
        /// </summary>
        /// <value>The name of the panel.</value>
        [MinLength(1), StringLength(100)]
        public string PanelName { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [MinLength(1), StringLength(200)]
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        [MinLength(1), StringLength(4000)]
        public string Settings { get; set; }
        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        /// <value>The display order.</value>
        [Required]
        public int DisplayOrder { get; set; }
        /// <summary>
        /// Gets or sets the prefix of the data class name.
        /// </summary>
        /// <value>The prefix of the data class name.</value>
        [MinLength(1), StringLength(100)]
        public string DataClassNamePrefix { get; set; }

        /// <summary>
        /// Gets this entity converted to a model.
        /// </summary>
        /// <returns>The model.</returns>
        public Panel ToPanelMode()
        {
            // Maps the stored row to the Panel model field by field; only length limits from the
            // attributes apply on save, so strings may still be null here. DisplayOrder is a
            // non-nullable int, so it always has a value even though it is marked required.
            // Settings may hold up to 4000 characters.
            return new Panel()
            {
                PanelId = PanelId,
                PanelName = PanelName,
                Title = Title,
                DisplayOrder = DisplayOrder,
                Settings = Settings,
                DataClassNamePrefix = DataClassNamePrefix
            };
        }
    }
}
