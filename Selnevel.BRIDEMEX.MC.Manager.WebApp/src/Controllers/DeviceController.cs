/*
 * Sends users to a managed device's own web page, and turns failures into an HTML error page.
 * Given a device id, the controller looks up the device's address, tries a GET over http, then
 * over https, and answers with a 302 redirect to whichever URL first returns success. `Target` and
 * `LogFileInfo` are JSON data shapes for client-server exchange. `MessageHandler` is an HTTP
 * pipeline stage that stamps each outgoing request with the agent's id, the current UTC date, an
 * Authorization value the agent computes, and this site's URL.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Describes information about a Node target.
    /// Used to exchange information between the client and the server.
    /// </summary>
    public class Target
    {
        /// <summary>
        /// Gets or sets the name of the target.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the target's id.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the target's CCA URL.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// Describes information about a log file.
    /// Used to exchange information between the client and the server.
    /// </summary>
    public class LogFileInfo
    {
        /// <summary>
        /// Gets or sets the path of the file.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of when the file was updated.
        /// </summary>
        [JsonProperty("updated")]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
    }

    /// <summary>
    /// Adds identification and signing headers to every request passed through it, then forwards
    /// the request to the inner handler.
    /// </summary>
    internal class MessageHandler : DelegatingHandler
    {
        private const string CCARequestHeader = "X-Selnevel-CCAID";
        private const string CCARequestDateHeader = "X-Selnevel-Date";
        private const string CCARequestHostUrl = "X-Selnevel-ManagerUrl";

        private readonly Node.Model.Agent m_agent;

        /// <summary>
        /// The inner handler is handed to the `DelegatingHandler` base, which forwards each request
        /// to it after `SendAsync` adds headers. The overload below supplies a fresh
        /// `HttpClientHandler`.
        /// </summary>
        public MessageHandler(Node.Model.Agent agent, HttpClientHandler innerHandler)
            : base(innerHandler)
        {
            this.m_agent = agent;
        }

        public MessageHandler(Node.Model.Agent agent)
            : this(agent, new HttpClientHandler())
        {
        }

        protected async override System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // The id and date headers are added before the Authorization value is computed, so
            // `MakeAuthHeaderValue` sees them in the header collection. The date uses the "R"
            // format, which is RFC 1123 in UTC.
            request.Headers.Add(CCARequestHeader, this.m_agent.AgentId.ToString());
            request.Headers.Add(CCARequestDateHeader, DateTime.UtcNow.ToString("R"));
            request.Headers.Add("Authorization", this.m_agent.MakeAuthHeaderValue(request.Method, request.Headers));

            // The manager URL is added after the Authorization value is computed, so it is not in
            // the collection when the agent builds that value.
            request.Headers.Add(CCARequestHostUrl, Node.SiteHelper.GetSiteUrl());
            return await base.SendAsync(request, cancellationToken);
        }
    }

    [McWebApiHandleError]
    [RoutePrefix("device")]
    public class DeviceController : ApiController
    {
        /// <summary>
        /// `MakeHtml` fills the `$lang$` and `$msg$` placeholders.
        /// </summary>
        private const string HtmlTemplate = "\r\n<!DOCTYPE html>\r\n<html lang=\"$lang$\">\r\n<head>\r\n    <base href=\"/\" />\r\n    <meta charset = \"utf-8\" >\r\n    <meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">\r\n    <title>Error</title>\r\n    <link rel = \"shortcut icon\" type=\"image/png\" href=\"style/favicon.ico\" />\r\n    <link rel = \"stylesheet\" href=\"style/bundles/common-$lang$.min.css\" />\r\n</head>\r\n\r\n<body>\r\n    <div class=\"Container\">\r\n        <div class=\"MainContents\" role=\"main\">\r\n            <section class=\"ContentsBody\">\r\n                <div class=\"Msg PageType Error\">\r\n                    <img class=\"Symbol\" src=\"style/images/symbol_critical.svg\" alt=\"Error\" />\r\n                    <p>$msg$</p>\r\n                    <fieldset class=\"Buttons\">\r\n                        <button type = \"button\" class=\"\" onclick=\"window.close()\">Close</button>\r\n                    </fieldset>\r\n                </div>\r\n            </section>\r\n        </div>\r\n    </div>\r\n</body>\r\n</html>";

        [Route("redirecttodeviceweb/{deviceId}")]
        [AcceptVerbs("GET")]
        [Authorize(Roles = "Admin, Manager, User")]
        public HttpResponseMessage RedirectToDeviceWeb(Guid deviceId)
        {
            string urlTemplateHttp = "http://{0}";
            string urlTemplateHttps = "https://{0}";

            var lang = "en";
            // Only the first Accept-Language entry is checked, and case is ignored. "ja-JP"
            // selects Japanese, while "en-US, ja" stays English.
            var acceptLanguage = Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value;
            if (acceptLanguage != null && acceptLanguage.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("ja"))
            {
                lang = "ja";
            }

            string ipAddress;
            try
            {
                // A missing device, a lookup failure, or a device with neither address set raises
                // an exception here. The catch below turns it into the error page.
                using (var sp = new Node.NodeProvider())
                {
                    var device = sp.GetDevice(deviceId);
                    ipAddress = device.IPv4Address != null ? device.IPv4Address.ToString() : "[" + new System.Net.IPAddress(device.IPv6Address.GetAddressBytes()).ToString() + "]";
                }
            }
            catch (Exception e)
            {
                return MakeErrorHtml(e, lang);
            }

            string url = string.Format(urlTemplateHttp, ipAddress);

            HttpResponseMessage errResponse;
            // The http attempt runs first, and its error page is kept. If https also fails, the
            // user sees the http error, and the https error is discarded.
            if (CheckResponse(url, lang, out errResponse))
            {
                return RedirectTo(url);
            }
            else
            {
                // try https
                url = string.Format(urlTemplateHttps, ipAddress);
                if (CheckResponse(url, lang, out _))
                {
                    return RedirectTo(url);
                }
                return errResponse;
            }
        }

        /// <summary>
        /// Probes the URL with a blocking GET and reports whether it returned a 2xx status. On
        /// failure, `errResponse` holds a ready error page built from the status response or the
        /// exception.
        /// </summary>
        private bool CheckResponse(string url, string lang, out HttpResponseMessage errResponse)
        {
            var req = new HttpRequestMessage(HttpMethod.Get, url);

            try
            {
                HttpResponseMessage resp;
                using (HttpClient httpClient = new HttpClient())
                {
                    // `.Result` blocks the request thread and wraps failures such as a refused
                    // connection in an AggregateException. That exception's inner chain is what
                    // `MakeErrorHtml` then unwinds.
                    resp = httpClient.SendAsync(req).Result;
                }
                if (resp.IsSuccessStatusCode)
                {
                    errResponse = null;
                    return true;
                }

                // `resp.ToString()` includes the status code, the reason phrase and the headers,
                // and all of that becomes the page's message.
                errResponse = MakeHtml(lang, resp.ToString());
                return false;
            }
            catch (Exception e)
            {
                errResponse = MakeErrorHtml(e, lang);
                return false;
            }

        }

        /// <summary>
        /// Joins the exception's message with each nested `InnerException` message, with no
        /// separator. For example, "A" wrapping "B" gives "AB".
        /// </summary>
        private HttpResponseMessage MakeErrorHtml(Exception e, string lang)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(e.Message);

            var ie = e.InnerException;
            while (ie != null)
            {
                sb.Append(ie.Message);
                ie = ie.InnerException;
            }

            return MakeHtml(lang, sb.ToString());
        }

        /// <summary>
        /// Error pages are sent with status 200, so the browser shows the page body.
        /// </summary>
        private HttpResponseMessage MakeHtml(string lang, string msg)
        {
            // Return Error page.
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            // The message is HTML-encoded, while `lang` is inserted as is; the callers here pass
            // only "en" or "ja". Because `$lang$` is replaced before the message is inserted, a
            // "$lang$" inside the message stays literal.
            response.Content = new StringContent(HtmlTemplate.Replace("$lang$", lang).Replace("$msg$", WebUtility.HtmlEncode(msg)));
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");
            return response;
        }

        /// <summary>
        /// Builds a 302 response whose Location header carries the device URL, plus a JSON
        /// `ErrorContent` body describing the redirect.
        /// </summary>
        private HttpResponseMessage RedirectTo(string url)
        {
            var response = new HttpResponseMessage(HttpStatusCode.Found)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Libraries.ErrorContent(HttpStatusCode.Found, "redirect to " + url + ".")),
                    Encoding.UTF8, "application/json"),
                Headers = { { "Location", url } }
            };
            return response;
        }
    }
}
