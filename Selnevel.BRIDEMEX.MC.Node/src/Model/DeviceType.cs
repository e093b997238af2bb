using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    ///     Class DeviceType that represents a device type (EPS-R, SNMP2, ...)
    /// </summary>
    public class DeviceType
    {
        /// <summary>
        ///     Resource path key
        /// </summary>
        private const string ResourcePathKey = "ResourcePath";

        /// <summary>
        ///     The suppported device types
        /// </summary>
        private static readonly ICollection<DeviceType> s_deviceTypes;

        /// <summary>
        ///     Initializes static members of the <see cref="DeviceType" /> class.
        /// </summary>
        /// <remarks>The devices types are populated from the device types configuration files.</remarks>
        static DeviceType()
        {
            // Uses the "resource" folder when the ResourcePath setting is missing, so the list
            // still loads without configuration.
            string resourcePath = ConfigurationManager.AppSettings[ResourcePathKey] ?? "resource";
            // Runs once per AppDomain; a bad or unreadable file here fails the type initializer,
            // and every later use of DeviceType then throws.
            s_deviceTypes = JsonHelper
                .FromFilesSingle<DeviceType>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, resourcePath, "deviceTypes"),
                    "*.json");
        }

        /// <summary>
        ///     Gets the device types.
        /// </summary>
        /// <value>The device types.</value>
        public static ICollection<DeviceType> DeviceTypes => s_deviceTypes;

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the L10N resource.
        /// </summary>
        /// <value>The L10N resource.</value>
        [JsonProperty(PropertyName = "l10nRes")]
        public string L10nRes { get; set; }

        /// <summary>
        ///     Gets or sets the L10N resource key.
        /// </summary>
        /// <value>The L10N resource key.</value>
        [JsonProperty(PropertyName = "l10nKey")]
        public string L10nKey { get; set; }
    }
}
