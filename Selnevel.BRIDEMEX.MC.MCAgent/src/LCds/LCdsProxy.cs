/*
 * Reverse proxy that accepts HTTP and HTTPS requests under /ws/ on the local ports and forwards
 * each one to the manager's L-CDS address. It copies the method, headers and body out, and the
 * status, headers and body back. The target base URL comes from LCdsUrlGetter on first use and is
 * cached; the request's path and query are appended to it. Start begins an accept loop in which
 * each callback asks for the next request before handling its own, so several requests can be
 * forwarded at once; Stop ends the loop.
 */
using NLog;
using System;
using System.IO;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.MCAgent.LCds
{
    public class LCdsProxy
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private readonly HttpListener m_listener;

        private string m_lcdsUrl;

        private readonly object m_locker = new object();

        public LCdsProxy(int httpsPort, int httpPort)
        {
            m_listener = new HttpListener();
            if (httpsPort != 0)
            {
                s_logger.Info("https://+:{0}/ws/", httpsPort);
                m_listener.Prefixes.Add(
                    string.Format("https://+:{0}/ws/",
                        httpsPort));
            }
            if (httpPort != 0)
            {
                s_logger.Info("http://+:{0}/ws/", httpPort);
                m_listener.Prefixes.Add(
                    string.Format("http://+:{0}/ws/",
                        httpPort));
            }
        }

        /// <summary>
        /// The getter is called only while no URL is cached, and a null result is not kept, so the
        /// next read tries again. Trailing slashes are trimmed because PathAndQuery begins with
        /// one: base X/ and request /ws/f?a=1 give X/ws/f?a=1.
        /// </summary>
        internal string LCdsUrl
        {
            get
            {
                lock (m_locker)
                {
                    if (m_lcdsUrl == null)
                    {
                        var url = LCdsUrlGetter?.Invoke();
                        m_lcdsUrl = url?.TrimEnd('/');
                    }
                    s_logger.Info(m_lcdsUrl);
                    return m_lcdsUrl;
                }
            }
            set
            {
                // Replaces the cached value; setting null makes the next read call LCdsUrlGetter
                // again.
                lock (m_locker)
                {
                    m_lcdsUrl = value?.TrimEnd('/');
                }
            }
        }

        /// <summary>
        /// If this is left null, LCdsUrl stays null and every request is answered with 404.
        /// </summary>
        public Func<string> LCdsUrlGetter { get; set; }

        public void Start()
        {
            m_listener.Start();
            m_listener.BeginGetContext(OnRequested, m_listener);
        }

        private void OnRequested(IAsyncResult ar)
        {
            var listener = ar.AsyncState as HttpListener;
            // After Stop the listener no longer listens, so the pending callback ends here instead
            // of starting another accept.
            if (!listener.IsListening) return;
            HttpListenerContext context = null;
            try
            {
                context = listener.EndGetContext(ar);
            }
            catch (HttpListenerException)
            {
                // Thrown when the listener is closed while the accept is pending; the loop ends
                // here.
                return;
            }
            // The next request is asked for before this one is handled, so a slow forward does not
            // hold up the next client.
            m_listener.BeginGetContext(OnRequested, m_listener);

            s_logger.Info("recevie request for: {0} {1}", context.Request.HttpMethod, context.Request.RawUrl);

            if (LCdsUrl == null)
            {
                s_logger.Error("Failed to get manager's L-CDS URL.");
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.Close();
                return;
            }

            var redirectUrl = LCdsUrl + context.Request.Url.PathAndQuery;
            s_logger.Info("redirect request to: {0}", redirectUrl);

            try
            {
                var request = CreateRequest(context, redirectUrl);
                // The client's body is streamed to the manager, and the request stream is closed
                // before GetResponse sends it.
                if (context.Request.HasEntityBody)
                {
                    var requestStream = request.GetRequestStream();
                    context.Request.InputStream.CopyTo(requestStream);
                    requestStream.Close();
                }

                HttpWebResponse response;
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                }
                catch (WebException wex) when (wex.Response is HttpWebResponse)
                {
                    // The manager's error status and reply are passed through to the caller.
                    response = (HttpWebResponse)wex.Response;
                }
                using (response)
                {
                    // Status and headers must be set before the first body byte is copied, because
                    // they go out with it.
                    SetResponseHeaders(context, response);
                    response.GetResponseStream().CopyTo(context.Response.OutputStream);
                }
                context.Response.OutputStream.Close();
                // An open response holds its connection to the Manager; past the connection limit the next request times out.
                response.Close();
            }
            catch (Exception ex)
            {
                // Any failure while forwarding is logged and answered with 500 where the status
                // can still be set.
                s_logger.Warn(ex, "exception while processing request: ");
                try
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (InvalidOperationException)
                {
                    // Headers were already sent; the status can no longer be changed.
                }
            }
            // Reached on both the success and the failure path, so every listener context is
            // closed.
            context.Response.Close();
        }

        /// <summary>
        /// Content-Length, Content-Type and keep-alive go through the response's own properties
        /// rather than the header collection. A Content-Length of -1, meaning unknown, is not
        /// copied. A Connection: keep-alive header becomes KeepAlive = true. Any other header the
        /// listener refuses is logged and skipped without stopping the rest.
        /// </summary>
        private static void SetResponseHeaders(HttpListenerContext context, HttpWebResponse response)
        {
            context.Response.ProtocolVersion = response.ProtocolVersion;
            context.Response.StatusCode = (int)response.StatusCode;
            context.Response.StatusDescription = response.StatusDescription;
            if (response.ContentLength > 0)
            {
                context.Response.ContentLength64 = response.ContentLength;
            }
            context.Response.ContentType = response.ContentType;
            foreach (string key in response.Headers.AllKeys)
            {
                var value = response.Headers[key];
                var lowerKey = key.ToLower();
                if (lowerKey == "content-length" ||
                    lowerKey == "content-type" ||
                    lowerKey == "keep-alive")
                {
                    continue;
                }
                else if (lowerKey == "connection")
                {
                    if (value.ToLower() == "keep-alive")
                    {
                        context.Response.KeepAlive = true;
                    }
                    continue;
                }

                try
                {
                    context.Response.Headers.Add(key, value);
                }
                catch (Exception ex)
                {
                    s_logger.Warn(ex, "exception set header for rx {0}: {1}={2}",
                        context.Request.RawUrl, key, value);
                }
            }
        }

        private static HttpWebRequest CreateRequest(HttpListenerContext context, string redirectUrl)
        {
            var request = WebRequest.Create(redirectUrl) as HttpWebRequest;
            // Timeout is in milliseconds: the manager gets 30 seconds to answer.
            request.Timeout = 30000;
            request.Method = context.Request.HttpMethod;
            request.ProtocolVersion = context.Request.ProtocolVersion;
            if (context.Request.ContentLength64 > 0)
            {
                request.ContentLength = context.Request.ContentLength64;
            }
            request.ContentType = context.Request.ContentType;
            // Redirects from the manager are returned to the client rather than followed here.
            request.AllowAutoRedirect = false;
            request.KeepAlive = context.Request.KeepAlive;
            // Uses the process's default credentials for any proxy between the agent and the
            // manager.
            request.Proxy.Credentials = CredentialCache.DefaultCredentials;

            foreach (string key in context.Request.Headers.AllKeys)
            {
                var value = context.Request.Headers[key];
                var lkey = key.ToLower();
                // These headers are dropped or set through properties: Host comes from
                // redirectUrl, and Referer and User-Agent are not passed on.
                if (lkey == "content-length" ||
                    lkey == "content-type" ||
                    lkey == "referer" ||
                    lkey == "user-agent" ||
                    lkey == "host")
                {
                    continue;
                }
                else if (lkey == "accept")
                {
                    request.Accept = value;
                    continue;
                }

                try
                {
                    // Headers that HttpWebRequest refuses to take this way are logged and skipped.
                    request.Headers.Add(key, value);
                }
                catch (Exception ex)
                {
                    s_logger.Warn(ex, "exception set header for tx {0}: {1}={2}",
                        context.Request.RawUrl, key, value);
                }
            }

            return request;
        }

        /// <summary>
        /// Closes the listener; the pending accept callback then ends the loop.
        /// </summary>
        public void Stop()
        {
            m_listener.Stop();
            m_listener.Close();
        }
    }
}
