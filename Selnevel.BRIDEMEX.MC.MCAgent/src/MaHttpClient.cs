using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.MCAgent
{
    /// <summary>
    /// HTTP client of the Manager's REST API: paths are relative to HostUrl + "api/", and every
    /// request is signed with the agent's shared key (CCA headers checked by the Manager with
    /// AgentAuth).
    /// </summary>
    public class MaHttpClient : IDisposable
    {
        private const string CCARequestHeader = "X-Selnevel-CCAID";
        private const string CCARequestDateHeader = "X-Selnevel-Date";
        private readonly HttpClient m_client = new HttpClient();

        public T GetObjectOf<T>(string path) where T : class
        {
            using (var response = GetAsync(path).Result)
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public Task<HttpResponseMessage> GetAsync(string path, IDictionary<string, string> headers = null, HttpCompletionOption handlerOption = HttpCompletionOption.ResponseContentRead)
        {
            return SendAsync(HttpMethod.Get, path, headers, null, handlerOption);
        }

        public Task<HttpResponseMessage> DeleteAsync(string path, IDictionary<string, string> headers)
        {
            return SendAsync(HttpMethod.Delete, path, headers, null, HttpCompletionOption.ResponseContentRead);
        }

        public Task<HttpResponseMessage> PostStringAsync(string path, IDictionary<string, string> headers, string body, string mediaType = "application/json")
        {
            return SendAsync(HttpMethod.Post, path, headers, new StringContent(body, System.Text.Encoding.UTF8, mediaType), HttpCompletionOption.ResponseContentRead);
        }

        public Task<HttpResponseMessage> PostStreamAsync(string path, IDictionary<string, string> headers, Stream stream, string mediaType)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            return SendAsync(HttpMethod.Post, path, headers, content, HttpCompletionOption.ResponseContentRead);
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, IDictionary<string, string> headers, HttpContent content, HttpCompletionOption option)
        {
            var host = Program.ConfigProvider.GetConfig("HostUrl");
            var request = new HttpRequestMessage(method, new Uri(new Uri(host.TrimEnd('/') + "/api/"), path)) { Content = content };
            foreach (var h in headers ?? new Dictionary<string, string>())
                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            request.Headers.ExpectContinue = false;
            request.Headers.Add(CCARequestHeader, Program.ConfigProvider.GetConfig("AgentId"));
            request.Headers.Add(CCARequestDateHeader, DateTime.UtcNow.ToString("R"));
            request.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(
                Convert.FromBase64String(Program.ConfigProvider.GetConfig("$SharedKey")), method, request.Headers));
            return m_client.SendAsync(request, option);
        }

        public void Dispose()
        {
            m_client.Dispose();
        }
    }
}
