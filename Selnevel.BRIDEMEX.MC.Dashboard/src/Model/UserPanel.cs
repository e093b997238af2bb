using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Dashboard.Model
{
    /// <summary>
    /// Data model of the dashboard panel.
    /// </summary>
    public class UserPanel
    {
        /// <summary>
        /// Gets or sets the panel id (a new GUID by default).
        /// </summary>
        [JsonProperty("panelId")]
        public Guid PanelId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the identifier of the user.
        /// </summary>
        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the type of the panel.
        /// </summary>
        [JsonProperty("panelName")]
        public string PanelName { get; set; }

        /// <summary>
        /// Gets or sets the title of the panel.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the setting for this panel.
        /// </summary>
        [JsonProperty("settings")]
        public string Settings { get; set; }
        /// <summary>
        /// Gets or sets the display order of this panel.
        /// </summary>
        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }
        /// <summary>
        /// Gets or sets the prefix of the HTML class name for the panel.
        /// </summary>
        [JsonProperty("dataClassNamePrefix")]
        public string DataClassNamePrefix { get; set; }

        /// <summary>
        /// Convert the model for entity.
        /// </summary>
        /// <returns>The entity under the model.</returns>
        internal DBModel.UserPanelEntity ToEntity()
        {
            // Copies every field one to one, so PanelId keeps the value the model already holds; a
            // model built without setting it carries the GUID generated at construction. Null
            // strings are passed through unchanged to the entity.
            return new DBModel.UserPanelEntity()
            {
                PanelId = PanelId,
                UserId = UserId,
                PanelName = PanelName,
                Title = Title,
                DisplayOrder = DisplayOrder,
                Settings = Settings,
                DataClassNamePrefix = DataClassNamePrefix
            };
        }
    }
}
