using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;

namespace Selnevel.PelneNex.Protocol.Dis
{
    /// <summary>
    /// Reads a device's DSL-ML device description (its installed applications and licenses)
    /// over HTTP. The address is the app setting "DisDeviceUrl" ({0} = device address,
    /// {1} = protocol version), by default http://{0}/dsl/device?version={1}.
    /// </summary>
    public class DisClient
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(DeviceType));

        /// <summary>
        /// The device description in the given protocol version; the task fails when the device
        /// does not answer within i_timeout seconds or answers no description.
        /// </summary>
        public static async Task<DeviceType> GetDeviceAsync(IPAddress i_address, int i_timeout, float i_version)
        {
            var host = i_address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + i_address + "]" : i_address.ToString();
            var url = string.Format(ConfigurationManager.AppSettings["DisDeviceUrl"] ?? "http://{0}/dsl/device?version={1}", host, i_version.ToString(CultureInfo.InvariantCulture));
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(i_timeout) })
            {
                var response = await http.GetAsync(url).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    return (DeviceType)s_serializer.Deserialize(stream);
                }
            }
        }
    }
}
