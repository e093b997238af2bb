namespace Selnevel.BRIDEMEX.MC.Dashboard.ManageRequestPanel
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Class ManageRequestPanelSettings.
    /// </summary>
    public class ManageRequestPanelSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManageRequestPanelSettings"/> class.
        /// </summary>
        /// <param name="requestType">Type of the request.</param>
        public ManageRequestPanelSettings(RequestType requestType)
        {
            // The constructor takes the request type directly; when deserializing, Json.NET binds
            // the "requestType" JSON value to this parameter by name because no parameterless
            // constructor exists. IsHalf is then set from "isHalf" afterwards.
            this.ReqType = requestType;
        }

        /// <summary>
        /// Gets or sets the type of the req.
        /// </summary>
        /// <value>The type of the req.</value>
        [JsonProperty(PropertyName = "requestType"), JsonConverter(typeof(StringEnumConverter))]
        public RequestType ReqType { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is half.
        /// </summary>
        /// <value><c>true</c> if this instance is half; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isHalf")]
        public bool IsHalf { get; set; }
    }
}
