/*
 * Checks each request against the registered auth handlers before the controllers run. On the way
 * out it renews or ends the forms session cookie and gives failed responses a JSON error body. The
 * first handler that accepts a request decides its fate: with a response, the request ends there;
 * without one, the request goes on with the ticket that handler set.
 */
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.AuthHandler;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Security;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    public class AuthMessageHandler : DelegatingHandler
    {
        private readonly ServerConfiguration m_config;
        private ICollection<AuthHandlerBase> m_handlers = new List<AuthHandlerBase>();
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public AuthMessageHandler(ServerConfiguration i_config)
        {
            m_config = i_config;
        }

        public void AddAuthHandlers(params AuthHandlerBase[] handlers)
        {
            // Appends rather than replaces, so the order of calls sets the order in which handlers
            // are tried.
            m_handlers = m_handlers.Concat(handlers).ToList();
        }

        protected async override
          Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            s_logger.Info("Process request to {0}", request.RequestUri.ToString());

            FormsAuthenticationTicket ticket = null;
            HttpResponseMessage response;
            // The configuration reached through this context is where m_config is stored below,
            // under a fixed key, for controllers to read.
            HttpRequestContext context = request.GetRequestContext();

            foreach (AuthHandlerBase handler in m_handlers)
            {
                bool ret = handler.HandleRequest(request, m_config, out ticket, out response);
                if (!ret) continue;

                if (response == null) break;
                else return response;
            }

            // add objects to context
            context.Configuration.Properties.AddOrUpdate("Agent.SelfHostHTTPServer.ServerConfiguration", m_config, (k, v) => m_config);

            response = await base.SendAsync(request, cancellationToken);

            // if controller access success then changed ticket to avoid timeout
            s_logger.Info("Process response");
            // Drops any header named like the forms cookie before a fresh cookie may be added.
            response.Headers.Remove(FormsAuthentication.FormsCookieName);
            if (ticket != null)
            {
                CookieHeaderValue cookie;
                // A 401 from the controllers ends the session: the cookie is emptied and dated one
                // day back, so the client discards it.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    cookie = new CookieHeaderValue(FormsAuthentication.FormsCookieName, string.Empty)
                    {
                        Expires = DateTime.Now.AddDays(-1),
                        Path = "/"
                    };
                }
                else
                {
                    // Copies the ticket with its expiry moved to now plus SessionTimeout minutes
                    // (20 by default), so each successful call extends the session.
                    FormsAuthenticationTicket aTicket = new FormsAuthenticationTicket(
                      ticket.Version,
                      ticket.Name,
                      ticket.IssueDate,
                      DateTime.Now.AddMinutes(m_config.SessionTimeout),
                      ticket.IsPersistent,
                      ticket.UserData,
                      ticket.CookiePath);

                    cookie = new CookieHeaderValue(
                        FormsAuthentication.FormsCookieName,
                        FormsAuthentication.Encrypt(aTicket))
                    {
                        Path = ticket.CookiePath
                    };
                }

                response.Headers.AddCookies(new[] { cookie });
            }

            // Errors from the exception filter carry one GUID in the agent header and already have
            // a JSON body. Any other failure gets a body built from its status, e.g. 404 gives
            // {"status":404,"message":"NotFound"}.
            if (!response.IsSuccessStatusCode && !CheckResponse(response.Headers))
            {
                response.Content = new StringContent(
                    JsonConvert.SerializeObject(new ErrorContent(response.StatusCode, response.StatusCode.ToString())));
            }

            return response;
        }

        private static bool CheckResponse(HttpResponseHeaders headers)
        {
            try
            {
                // GetValues throws InvalidOperationException when the header is absent; that is
                // caught below and read as a response not built by the filter.
                IEnumerable<string> values = headers.GetValues(ErrorContent.AgentResponseHeader);
                Guid guid;
                return ((values.Count() == 1) && Guid.TryParse(values.ElementAt(0), out guid));
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
