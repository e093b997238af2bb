namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Class of exporting addressbook
    /// </summary>
    public class ExportAddressBook
    {
        /// <summary>
        /// List of address book names
        /// </summary>
        [JsonProperty(PropertyName = "names")]
        public string[] Names { get; set; }

        /// <summary>
        /// Export folder path
        /// </summary>
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Whether the exported file is encrypted
        /// </summary>
        [JsonProperty(PropertyName = "encrypt")]
        public bool Encrypt { get; set; }

        /// <summary>
        /// Password for exported file
        /// </summary>
        [JsonProperty(PropertyName = "passowrd")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets exporting file format
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "fileFormat")]
        public ExportFileFormat Format { get; set; }

        /// <summary>
        /// Export file format
        /// </summary>
        public enum ExportFileFormat
        {
            /// <summary>
            /// csv file
            /// </summary>
            Csv = 0,

            /// <summary>
            /// abk type 1
            /// </summary>
            Abk1 = 1,

            /// <summary>
            /// abk type 2
            /// </summary>
            Abk2 = 2,

            // The file formats the transforms (Commons.AddressTransform) read and write: the device's ABK file, LDIF, the address list CSV.
            ABK = 3,
            LDIF = 4,
            Address = 5
        }
    }
}
