/*
 * Activates this agent against a manager using a Base64 activation key. The constructor decodes
 * the key into an AgentActivationMessage and builds the AgentUpdateDTO with id, key, local
 * address, time zone and ports. Activate or ActivateAsync then pings the manager and posts the DTO
 * as JSON to the activation endpoint. On an OK reply they store the returned shared key, agent id,
 * manager URL and ports through a static JSON config provider shared by all instances.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Activate
{
    public class Activator
    {

        private const string CONFIG_KEY_SHARED_KEY = "$SharedKey";
        private const string CONFIG_KEY_AGENT_ID = "AgentId";
        private const string CONFIG_KEY_HOST_URL = "HostUrl";
        private const string CONFIG_KEY_AGENT_HTTPS_PORT = "HttpsPort";
        private const string CONFIG_KEY_AGENT_HTTP_PORT = "HttpPort";
        private const string CONFIG_KEY_AGENT_LCDS_HTTPS_PORT = "LCdsHttpsPort";
        private const string CONFIG_KEY_AGENT_LCDS_HTTP_PORT = "LCdsHttpPort";

        /// <summary>
        /// Static, so every Activator writes to the same config store.
        /// </summary>
        private static readonly IConfigProvider s_configProvider = new JsonConfigProvider();

        private readonly AgentActivationMessage m_msg;
        private readonly AgentUpdateDTO m_agent;

        private static IConfigProvider ConfigProvider
        {
            get
            {
                return s_configProvider;
            }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="key">AgentActivationMessage</param>
        /// <param name="httpsPort"></param>
        /// <param name="httpPort"></param>
        /// <param name="isLocalHost"></param>
        public Activator(string key, int httpsPort, int httpPort, bool isLocalHost = false)
        {
            // Decoding comes first because the DTO's id, key and address all come from the decoded
            // message.
            m_msg = Decrypt(key);
            // With isLocalHost the agent reports the IPv4 loopback address; otherwise
            // NetUtils.GetMyAddress gets the manager URL's host, and new Uri throws if ManagerUrl
            // is not absolute.
            m_agent = new AgentUpdateDTO
            {
                AgentId = m_msg.AgentID,
                Key = m_msg.Key,
                IPAddress = isLocalHost ? System.Net.IPAddress.Loopback : Commons.NetUtils.GetMyAddress(new Uri(m_msg.ManagerUrl).Host),
                Timezone = TimeZoneInfo.Local,

                HttpsPort = httpsPort,
                HttpPort = httpPort
            };
        }

        public static AgentActivationMessage Decrypt(string key)
        {
            // Convert.FromBase64String throws FormatException for invalid Base64; the bytes then
            // go to UnPack typed as AgentActivationMessage.
            var bytes = Convert.FromBase64String(key);
            return Commons.CryptUtils.So.UnPack<AgentActivationMessage>(bytes);
        }

        /// <summary>
        /// Activate
        /// </summary>
        /// <returns></returns>
        public ActivateResult Activate()
        {
            // The ping targets the manager URL with its host replaced by an address, or the URL as
            // given when that returns null; blocking on Result makes this method synchronous.
            if(!Ping(Commons.NetUtils.ReplaceHostByAddr(m_msg.ManagerUrl) ?? m_msg.ManagerUrl ).Result) return new ActivateResult { IsSucceed = false, Content = null, Message = "no response from manager." };

            // Built from the unmodified ManagerUrl because CreateActivateUri does its own host
            // replacement.
            var uri = CreateActivateUri(m_msg.ManagerUrl, m_agent);
            var result = PostActivate(uri, m_agent).Result;
            if (result.IsSucceed)
            {
                // Written only on an OK reply; a failed result leaves the stored config untouched.
                ConfigProvider.SetConfig(CONFIG_KEY_SHARED_KEY, result.Content.Key);
                ConfigProvider.SetConfig(CONFIG_KEY_AGENT_ID, m_msg.AgentID.ToString());
                ConfigProvider.SetConfig(CONFIG_KEY_HOST_URL, m_msg.ManagerUrl);
                ConfigProvider.SetConfig(CONFIG_KEY_AGENT_HTTPS_PORT, m_agent.HttpsPort.ToString());

                // The HTTP and LCds ports are stored only here, when the agent's address is not
                // the loopback object set by isLocalHost.
                if (m_agent.IPAddress != System.Net.IPAddress.Loopback)
                {
                    // Starts one above HttpsPort and steps past HttpPort: HttpsPort 443 with
                    // HttpPort 444 gives 445.
                    int lhttpsPort = m_agent.HttpsPort + 1;
                    while (lhttpsPort == m_agent.HttpPort)
                        lhttpsPort++;

                    // Picks the next port above HttpPort, skipping HttpsPort and lhttpsPort. With
                    // HttpsPort 8080 and HttpPort 8079 this gives 8082.
                    int lhttpPort = m_agent.HttpPort + 1;
                    while (lhttpPort == m_agent.HttpsPort || lhttpPort == lhttpsPort)
                        lhttpPort++;

                    ConfigProvider.SetConfig(CONFIG_KEY_AGENT_HTTP_PORT, m_agent.HttpPort.ToString());
                    ConfigProvider.SetConfig(CONFIG_KEY_AGENT_LCDS_HTTPS_PORT, lhttpsPort.ToString());
                    ConfigProvider.SetConfig(CONFIG_KEY_AGENT_LCDS_HTTP_PORT, lhttpPort.ToString());
                }
                
            }
            return result;
        }

        /// <summary>
        /// Activate Async
        /// </summary>
        /// <returns></returns>
        public async Task<ActivateResult> ActivateAsync()
        {
            if (!await Ping(Commons.NetUtils.ReplaceHostByAddr(m_msg.ManagerUrl) ?? m_msg.ManagerUrl)) return new ActivateResult { IsSucceed = false, Content = null, Message = "no response from manager." };

            var uri = CreateActivateUri(m_msg.ManagerUrl, m_agent);
            var result = await PostActivate(uri, m_agent);
            if (result.IsSucceed)
            {
                ConfigProvider.SetConfig(CONFIG_KEY_SHARED_KEY, result.Content.Key);
                ConfigProvider.SetConfig(CONFIG_KEY_AGENT_ID, m_msg.AgentID.ToString());
                ConfigProvider.SetConfig(CONFIG_KEY_HOST_URL, m_msg.ManagerUrl);
                ConfigProvider.SetConfig(CONFIG_KEY_AGENT_HTTPS_PORT, m_agent.HttpsPort.ToString());
                // Unlike Activate, the HTTP port is written whatever the agent address, and no
                // LCds ports are stored.
                ConfigProvider.SetConfig(CONFIG_KEY_AGENT_HTTP_PORT, m_agent.HttpPort.ToString());
            }
            return result;
        }

        private static string CreateActivateUri(string url, AgentUpdateDTO agent)
        {
            // Order matters: the host is first replaced by an address, and only then is a
            // resulting loopback address turned back into "localhost".
            return new ActivateUri(url, agent).ReplaceHostByAddr().ReplaceLoopbackAddressToLocalhost().ToString();
        }

        #region testPingLoop
        private async Task<bool> Ping(string uri)
        {
            using (var client = new HttpClient())
            {
                // Up to three GETs; only a 200 reply counts, and exceptions are swallowed so an
                // unreachable manager just costs another attempt.
                for (int count = 3; count > 0; --count)
                {
                    try
                    {
                        var result = await client.GetAsync(uri);
                        if (result.StatusCode == System.Net.HttpStatusCode.OK) return true;
                    }
                    catch { }
                    // The 3 s pause also runs after the last failed attempt, so three failures
                    // take at least nine seconds.
                    System.Threading.Thread.Sleep(3000);
                }
            }
            return false;
        }
        #endregion

        private async Task<ActivateResult> PostActivate(string uri, AgentUpdateDTO agentDTO)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.ExpectContinue = false;// eliminate "Expect: 100-continue"
                using (var content = new StringContent(JsonConvert.SerializeObject(agentDTO), System.Text.Encoding.UTF8, "application/json"))
                {
                    // Pre-filled with the target so the exception path still reports where the
                    // post went.
                    ActivateResult result = new ActivateResult { To = uri };                    
                    try
                    {
                        var httpResult = await client.PostAsync(uri, content);
                        // The body is deserialized whatever the status; a body that is not valid
                        // JSON throws here and lands in the catch, leaving only To set.
                        result = new ActivateResult
                        {
                            To = uri,                            
                            IsSucceed = httpResult.StatusCode == System.Net.HttpStatusCode.OK,
                            HttpStatusCode = httpResult.StatusCode,
                            Content = JsonConvert.DeserializeObject<ActivateResultContent>(httpResult.Content.ReadAsStringAsync().Result),
                            Message = httpResult.ToString()
                        };
                    }
                    catch (Exception e)
                    {
                        // HttpStatusCode keeps its default of 0 on this path, and Message holds
                        // the full exception text.
                        result.IsSucceed = false;
                        result.Message = e?.ToString();
                    }
                    return result;
                }
            }
        }
    }
}
