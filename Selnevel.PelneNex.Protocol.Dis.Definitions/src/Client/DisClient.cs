using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Selnevel.PelneNex.Protocol.Dis.Definitions.Esm;
using ApplicationStatusType = Selnevel.PelneNex.Protocol.Dis.Definitions.Esm.ApplicationStatusType;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;

namespace Selnevel.PelneNex.Protocol.Dis
{
    /// <summary>
    /// Reads a device's DSL-ML device description (its installed applications and licenses)
    /// over HTTP. The address is the app setting "DisDeviceUrl" ({0} = device address,
    /// {1} = protocol version), by default http://{0}/dsl/device?version={1}.
    /// An instance calls the device's ESM web service (SOAP 1.1 at the app setting "DisEsmUrl",
    /// by default http://{0}/dsl/esm): application start/stop/install/uninstall, licences, SMS password.
    /// </summary>
    public class DisClient
    {
        private const string ESM_NS = "http://www.selnevel.com/esmwebservice/";
        private const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(DeviceType));
        private readonly IPAddress m_address;
        private readonly string m_password;
        private readonly float m_timeout;
        private readonly float m_version;

        /// <param name="i_password">The SMS password sent with each ESM call ("" for none).</param>
        /// <param name="i_timeout">Seconds to wait for the device.</param>
        /// <param name="i_version">The DSL-ML protocol version read.</param>
        public DisClient(IPAddress i_address, string i_password, float i_timeout, float i_version)
        {
            m_address = i_address;
            m_password = i_password;
            m_timeout = i_timeout;
            m_version = i_version;
        }

        public DeviceType GetDevice()
        {
            return GetDeviceAsync(m_address, (int)m_timeout, m_version).GetAwaiter().GetResult();
        }

        public ApplicationStatusType StartApp(string i_applicationId)
        {
            return Call<ApplicationStatusType>("StartApp", "applicationId", i_applicationId);
        }

        public ApplicationStatusType StopApp(string i_applicationId)
        {
            return Call<ApplicationStatusType>("StopApp", "applicationId", i_applicationId);
        }

        public bool InstallApplication(string i_applicationUrl, string i_licenseUrl, bool i_start)
        {
            return Call<bool>("InstallApplication", "applicationUrl", i_applicationUrl, "licenseUrl", i_licenseUrl, "start", XmlConvert.ToString(i_start));
        }

        /// <returns>The licence the device gives back, or empty.</returns>
        public string UninstallApplication(string i_applicationId)
        {
            return Call<string>("UninstallApplication", "applicationId", i_applicationId);
        }

        public void UpdateLicense(string i_applicationId, string i_licenseUrl)
        {
            Call<string>("UpdateLicense", "applicationId", i_applicationId, "licenseUrl", i_licenseUrl);
        }

        public InstallResult[] InstallNativeOptionPackage(string i_packageUrl)
        {
            return Call<InstallResult[]>("InstallNativeOptionPackage", "packageUrl", i_packageUrl);
        }

        /// <returns>The application's description, or null when the device has no such application and version.</returns>
        public ApplicationDeviceInfoType GetMEAPApplicationInfo(string i_applicationId, string i_version)
        {
            return Call<ApplicationDeviceInfoType>("GetMEAPApplicationInfo", "applicationId", i_applicationId, "version", i_version);
        }

        public SetRawPasswordResult SetRawPassword(string i_newPassword, string i_currentPassword)
        {
            return Call<SetRawPasswordResult>("SetRawPassword", "newPassword", i_newPassword, "currentPassword", i_currentPassword);
        }

        /// <summary>
        /// Posts one ESM operation (parameters as name/value pairs) and reads its {op}Result element;
        /// a SOAP fault is thrown as SoapException (code, faultstring, detail), a refused connection as WebException.
        /// </summary>
        private T Call<T>(string i_operation, params string[] i_parameters)
        {
            var host = m_address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + m_address + "]" : m_address.ToString();
            var request = (HttpWebRequest)WebRequest.Create(string.Format(ConfigurationManager.AppSettings["DisEsmUrl"] ?? "http://{0}/dsl/esm", host));
            request.Method = "POST";
            request.Timeout = (int)(m_timeout * 1000);
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + ESM_NS + i_operation + "\"";
            var body = new StringWriter();
            using (var writer = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", SOAP_NS);
                writer.WriteStartElement("s", "Body", SOAP_NS);
                writer.WriteStartElement(i_operation, ESM_NS);
                writer.WriteElementString("password", ESM_NS, m_password);
                for (int i = 0; i < i_parameters.Length; i += 2)
                {
                    writer.WriteElementString(i_parameters[i], ESM_NS, i_parameters[i + 1]);
                }
                writer.WriteEndDocument();
            }
            var bytes = System.Text.Encoding.UTF8.GetBytes(body.ToString());
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            var reply = new XmlDocument();
            try
            {
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    reply.Load(stream);
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError && e.Response != null && e.Response.ContentType.Contains("xml"))
            {
                using (var stream = e.Response.GetResponseStream())
                {
                    reply.Load(stream);
                }
            }

            var ns = new XmlNamespaceManager(reply.NameTable);
            ns.AddNamespace("s", SOAP_NS);
            ns.AddNamespace("e", ESM_NS);
            var fault = reply.SelectSingleNode("/s:Envelope/s:Body/s:Fault", ns);
            if (fault != null)
            {
                var code = fault.SelectSingleNode("faultcode")?.InnerText ?? "Server";
                var detail = fault.SelectSingleNode("detail") ?? reply.CreateElement("detail");
                throw new SoapException(fault.SelectSingleNode("faultstring")?.InnerText, new XmlQualifiedName(code.Substring(code.IndexOf(':') + 1), SOAP_NS), null, detail);
            }

            var result = reply.SelectSingleNode("/s:Envelope/s:Body/e:" + i_operation + "Response/e:" + i_operation + "Result", ns);
            if (result == null || result.Attributes["nil", "http://www.w3.org/2001/XMLSchema-instance"]?.Value == "true")
            {
                return default(T);
            }
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(i_operation + "Result") { Namespace = ESM_NS });
            using (var reader = new XmlNodeReader(result))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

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
