using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>The application with caution.</summary>
    public class ApplicationWithCaution
    {
        /// <summary>Type of the caution.</summary>
        public enum CautionType
        {
            /// <summary>No caution.</summary>
            None,

            /// <summary>Related license not found caution.</summary>
            RelatedLicenseNotFound,

            /// <summary>Active license not found caution.</summary>
            ActiveLicenseNotFound
        }

        /// <summary>Gets or sets the application.</summary>
        /// <value>The application.</value>
        [JsonProperty(PropertyName = "application")]
        public Application Application { get; set; }

        /// <summary>Gets or sets the type of the caution.</summary>
        /// <value>The type of the caution.</value>
        [JsonProperty(PropertyName = "caution")]
        public CautionType Caution { get; set; }

        /// <summary>Gets or sets the logical file path.</summary>
        /// <value>The logical file path.</value>
        [JsonProperty(PropertyName = "filePath")]
        public string LogicalPath { get; set; }
    }
}
