using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.Bridemex.Protocol.Sylph.Model;
using Selnevel.Bridemex.Protocol.Sylph.Model.Commands;

namespace Selnevel.Bridemex.Protocol.Sylph
{
    /// <summary>
    /// A failed Sylph exchange: no answer, an HTTP error or a reply whose commandResult is not
    /// "success".
    /// </summary>
    public class SylphRestException : Exception
    {
        public SylphRestException(string i_message, Exception i_inner = null) : base(i_message, i_inner) { }
    }

    /// <summary>
    /// The device's Sylph REST service: each command is POSTed as JSON and its reply read from
    /// the first replyParam. The endpoint is the app setting "SylphUrl" ({0} = device address,
    /// {1} = http or https), by default {1}://{0}/.
    /// </summary>
    public class SylphClient : IDisposable
    {
        private readonly HttpClient m_http = new HttpClient();
        private readonly string m_url;
        private readonly string m_hostId;
        private string m_accessToken;

        public SylphClient(IPAddress i_address, string i_hostId, bool i_useSsl)
        {
            var host = i_address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + i_address + "]" : i_address.ToString();
            m_url = string.Format(ConfigurationManager.AppSettings["SylphUrl"] ?? "{1}://{0}/", host, i_useSsl ? "https" : "http");
            m_hostId = i_hostId;
        }

        private T Send<T>(Command i_command) where T : ReplyParam
        {
            string body;
            try
            {
                var response = m_http.PostAsync(m_url, new StringContent(JsonConvert.SerializeObject(i_command), Encoding.UTF8, "application/json")).Result;
                response.EnsureSuccessStatusCode();
                body = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception e)
            {
                throw new SylphRestException(i_command.Name + " failed.", e);
            }
            var reply = JsonConvert.DeserializeObject<Reply<T>>(body);
            var param = reply?.ReplyList.OfType<JObject>().Select(o => o.ToObject<Reply<T>.CommandParam>()).FirstOrDefault(p => p.Param != null)?.Param.FirstOrDefault();
            if (param == null || !param.IsSuccess)
                throw new SylphRestException(i_command.Name + " answered " + (param?.CommandResult ?? "nothing") + ".");
            return param;
        }

        public void Hello()
        {
            Send<EchoReplyParam>(new EchoCommand());
        }

        /// <summary>Logs in with the department id and its PIN; later commands carry the token.</summary>
        public void GetAccessToken(string i_id, long i_pass)
        {
            var credential = Send<GetAuthCredentialReplyParam>(new GetAuthCredentialCommand(m_hostId, i_id, i_pass)).Credential;
            var seed = Send<GetAccessTokenSeedReplyParam>(new GetAccessTokenSeedCommand(m_hostId));
            m_accessToken = Send<GetAccessTokenReplyParam>(new GetAccessTokenCommand(m_hostId, seed.SeedId, seed.Seed, credential)).AccessToken;
        }

        public GetApplicationListReplyParam.Application[] GetApplications()
        {
            return Send<GetApplicationListReplyParam>(new GetApplicationListCommand(m_accessToken)).AppList ?? new GetApplicationListReplyParam.Application[0];
        }

        public void Dispose()
        {
            m_http.Dispose();
        }
    }
}
