/*
 * Carries the outcome of an agent activation call and builds the activation endpoint address.
 * ActivateUri starts from a manager base URL plus an agent id, and callers chain ReplaceHostByAddr
 * and ReplaceLoopbackAddressToLocalhost before reading the string with ToString. ActivateResult
 * records the target, HTTP status, response text and returned key.
 */
using System.Net;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent.Activate
{
    public class ActivateResult
    {
        public string Message { get; set; }
        public string To { get; set; }
        public bool IsSucceed { get; set; }
        public ActivateResultContent Content { get; set; }

        public HttpStatusCode HttpStatusCode { get; set; }

        public override string ToString()
        {
            // Content may be null after a failed call, so the key is read null-safely and prints
            // empty.
            return $"<HttpStatusCode>{HttpStatusCode}\r\n<To>{To}\r\n<Result>{Message}\r\n<NewKey>{Content?.Key}";
        }
    }

    public class ActivateResultContent
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }

    class ActivateUri
    {
        private const string ACTIVATE_URL_PATH = "api/v1/agents/activate/";
        private string m_uri;
        private const string LOCAL_HOST = "localhost";
        public ActivateUri(string i_baseUri, DTO.MA.AgentUpdateDTO i_agent)
        {
            if (string.IsNullOrWhiteSpace(i_baseUri))
            {
                throw new System.ArgumentException();
            }
            m_uri = i_baseUri + (i_baseUri.EndsWith("/")?"":"/") + ACTIVATE_URL_PATH + (i_agent?.AgentId);
        }

        public ActivateUri ReplaceHostByAddr()
        {
            // Keeps the current URI when the helper returns null.
            m_uri = Commons.NetUtils.ReplaceHostByAddr(m_uri) ?? m_uri;
            return this;
        }

        public ActivateUri ReplaceLoopbackAddressToLocalhost()
        {
            // Throws UriFormatException if m_uri is not an absolute URI.
            var uri = new System.Uri(m_uri);
            if (uri.IsLoopback)
            {
                m_uri = uri.HostNameType == System.UriHostNameType.IPv6
                    ? System.Text.RegularExpressions.Regex.Replace(m_uri, System.Text.RegularExpressions.Regex.Escape("[" + IPAddress.IPv6Loopback.ToString() + "]"), LOCAL_HOST)
                    : System.Text.RegularExpressions.Regex.Replace(m_uri, IPAddress.Loopback.ToString(), LOCAL_HOST);
            }
            return this;
        }

        public override string ToString()
        {
            return m_uri;
        }
    }
}
