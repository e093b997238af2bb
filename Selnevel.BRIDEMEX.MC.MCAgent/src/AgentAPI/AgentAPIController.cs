using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.MCAgent
{
    /// <summary>
    /// Routable "AgentAPI": this agent's record as the Manager holds it.
    /// </summary>
    public class AgentAPIController : AgentController
    {
        private const string PathGetAgent = "v1/" + RestApiPath.Agents + "/{0}";

        [Routable]
        public AgentDTO GetAgentInformation()
        {
            using (var client = new MaHttpClient())
            {
                return client.GetObjectOf<AgentDTO>(string.Format(PathGetAgent, GetAgentId()));
            }
        }

        /// <summary>
        /// The certificate of the Manager's HTTPS address (HostUrl), which a device downloading from it over
        /// HTTPS is to trust; null when the Manager is not reached over HTTPS.
        /// </summary>
        public byte[] GetCetificateForDevice()
        {
            var host = new System.Uri(Program.ConfigProvider.GetConfig("HostUrl"));
            if (host.Scheme != System.Uri.UriSchemeHttps)
            {
                return null;
            }
            using (var tcp = new System.Net.Sockets.TcpClient(host.Host, host.Port))
            using (var ssl = new System.Net.Security.SslStream(tcp.GetStream(), false, (sender, certificate, chain, errors) => true))
            {
                ssl.AuthenticateAsClient(host.Host);
                return ssl.RemoteCertificate?.GetRawCertData();
            }
        }

        public static string GetAgentId()
        {
            return Program.ConfigProvider.GetConfig("AgentId");
        }
    }
}
