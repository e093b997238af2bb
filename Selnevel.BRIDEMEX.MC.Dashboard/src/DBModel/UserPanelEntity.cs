namespace Selnevel.BRIDEMEX.MC.Dashboard.DBModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// One row per dashboard panel. A user owns several rows through UserId, which holds no
    /// uniqueness rule here, so the screens order a user's panels by DisplayOrder.
    /// </summary>
    [Table("SYS_UserDashboards")]
    internal class UserPanelEntity
    {
        /// <summary>
        /// PanelId is the sole primary key, so PanelName and Title may repeat across a user's
        /// panels.
        /// </summary>
        [Key]
        public Guid PanelId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating which user the panel belongs to.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the name of the panel.
        /// </summary>
        [MinLength(1)]
        [StringLength(100)]
        public string PanelName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the title of the panel being shown.
        /// </summary>
        [MinLength(1)]
        [StringLength(200)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the settings of the panel, the format is in JSON, please refer to the panel
        /// plugin for the format.
        /// </summary>
        [MinLength(1)]
        [StringLength(4000)]
        public string Settings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the order of when the panel should be displayed.
        /// </summary>
        [Required]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the class type name prefix, used to invoke plugins.
        /// </summary>
        [MinLength(1)]
        [StringLength(100)]
        public string DataClassNamePrefix { get; set; }

        /// <summary>
        /// The mapping function that maps the entity object to the model object.
        /// </summary>
        /// <returns>A user panel model.</returns>
        public Model.UserPanel ToPanelModel()
        {
            // Copies every column one to one, with no defaults or checks. Null strings stay null,
            // and Settings remains raw JSON for the plugin to parse. A new column must be added
            // here too or the screens never see it.
            return new Model.UserPanel
            {
                PanelId = this.PanelId,
                UserId = this.UserId,
                PanelName = this.PanelName,
                Title = this.Title,
                DisplayOrder = this.DisplayOrder,
                Settings = this.Settings,
                DataClassNamePrefix = this.DataClassNamePrefix,
            };
        }
    }
}
