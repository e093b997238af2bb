using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Security;
using NLog;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Node;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
    /// <summary>
    /// The Manager API's authentication: an agent's request signed with its shared key
    /// (AgentAuth, headers set by the agent's client) gets the role "CCA"; a Basic authorization
    /// of an account, or the forms ticket that AccountsController issues at sign-in (while its user
    /// data is registered here and the session is not idle-timed-out), gets the account's roles.
    /// Paths added with AddAnonymous skip authentication; [Authorize] on the actions decides the
    /// rest. Responses get the Cache-Control of the first rule whose pattern matches the path.
    /// </summary>
    public class WebApiAuthMessageHandler : DelegatingHandler
    {
        private const string CCARequestHeader = "X-Selnevel-CCAID";
        private const string RoleCca = "CCA";
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private static readonly List<KeyValuePair<string, List<HttpMethod>>> s_anonymous = new List<KeyValuePair<string, List<HttpMethod>>>();
        private static readonly List<KeyValuePair<Regex, CacheControlHeaderValue>> s_cacheControls = new List<KeyValuePair<Regex, CacheControlHeaderValue>>();
        private static readonly ConcurrentDictionary<string, DateTime> s_ticketUserData = new ConcurrentDictionary<string, DateTime>();

        public static void AddAnonymous(string i_path, List<HttpMethod> i_methods)
        {
            s_anonymous.Add(new KeyValuePair<string, List<HttpMethod>>(i_path, i_methods));
        }

        public static void AddCacheControl(string i_pattern, CacheControlHeaderValue i_value)
        {
            s_cacheControls.Add(new KeyValuePair<Regex, CacheControlHeaderValue>(new Regex(i_pattern, RegexOptions.IgnoreCase), i_value));
        }

        public static void AddFormsTicketUserData(string i_userData, DateTime i_expiration, bool i_isIwa)
        {
            s_ticketUserData[i_userData] = i_expiration;
            InactivityLogout.Instance.Login(i_userData, i_isIwa);
        }

        public static void RemoveFormsTicketUserData(string i_userData)
        {
            s_ticketUserData.TryRemove(i_userData, out DateTime expiration);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string path = request.RequestUri.AbsolutePath;
            FormsAuthenticationTicket ticket = null;
            RequestsStatistics.RequestType type = RequestsStatistics.RequestType.Anonymous;
            if (!s_anonymous.Any(a => path.StartsWith(a.Key, StringComparison.OrdinalIgnoreCase) && a.Value.Contains(request.Method)))
            {
                type = Authenticate(request, out ticket);
            }
            RequestsStatistics.AddRequest(type);

            var response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode == HttpStatusCode.Unauthorized && request.Method == HttpMethod.Get && !path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
            {
                // A page asked without a valid session goes to the sign-in page.
                response = new HttpResponseMessage(HttpStatusCode.Found);
                response.Headers.Location = new Uri("/account/signin", UriKind.Relative);
            }
            else if (ticket != null && (ticket.Expiration - DateTime.Now).TotalSeconds < Helper.GetTimeoutThreshold())
            {
                // A ticket near its end is renewed by the timeout extension.
                var renewed = new FormsAuthenticationTicket(ticket.Version, ticket.Name, ticket.IssueDate,
                    ticket.Expiration.AddSeconds(Helper.GetTimeoutExtension()), ticket.IsPersistent, ticket.UserData);
                s_ticketUserData[renewed.UserData] = renewed.Expiration;
                response.Headers.AddCookies(new[] { new CookieHeaderValue(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(renewed))
                    { Path = FormsAuthentication.FormsCookiePath, HttpOnly = true, Secure = true } });
            }
            RequestsStatistics.AddResponse(response.StatusCode);

            var rule = s_cacheControls.FirstOrDefault(c => c.Key.IsMatch(path));
            if (rule.Value != null)
            {
                response.Headers.CacheControl = rule.Value;
            }
            return response;
        }

        private static RequestsStatistics.RequestType Authenticate(HttpRequestMessage request, out FormsAuthenticationTicket ticket)
        {
            ticket = null;
            var auth = request.Headers.Authorization;
            if (auth?.Scheme == AgentAuth.AuthScheme)
            {
                if (request.Headers.TryGetValues(CCARequestHeader, out IEnumerable<string> ids) && Guid.TryParse(ids.First(), out Guid agentId))
                {
                    using (var provider = new NodeProvider())
                    {
                        var agent = provider.GetAgent(agentId);
                        if (agent != null && new[] { agent.K, agent.NewK }.Any(k => k != null && k.Length > 0 && AgentAuth.Validate(k, request.Method, request.Headers)))
                        {
                            SetPrincipal(request, agentId.ToString(), new[] { RoleCca });
                            return RequestsStatistics.RequestType.Agent;
                        }
                    }
                }
                return RequestsStatistics.RequestType.Unauthorized;
            }
            if (auth?.Scheme == "Basic" && auth.Parameter != null)
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter)).Split(new[] { ':' }, 2);
                using (var account = new AccountProvider())
                {
                    var user = pair.Length == 2 ? account.Authenticate(pair[0], pair[1]) : null;
                    if (user == null)
                        return RequestsStatistics.RequestType.Unauthorized;
                    SetPrincipal(request, user.Username, user.Roles.ToArray());
                    return RequestsStatistics.RequestType.BasicAuth;
                }
            }

            var cookie = request.Headers.GetCookies(FormsAuthentication.FormsCookieName).FirstOrDefault();
            var encrypted = cookie?[FormsAuthentication.FormsCookieName].Value;
            if (string.IsNullOrWhiteSpace(encrypted))
                return RequestsStatistics.RequestType.Anonymous;
            FormsAuthenticationTicket decrypted = null;
            try
            {
                decrypted = FormsAuthentication.Decrypt(encrypted);
            }
            catch (Exception e)
            {
                s_logger.Debug(e, "invalid ticket");
            }
            if (decrypted == null || decrypted.Expired || !s_ticketUserData.TryGetValue(decrypted.UserData, out DateTime expiration)
                || expiration < DateTime.Now || InactivityLogout.Instance.IsTimeout(decrypted.UserData, request.Method, request.RequestUri.AbsolutePath))
            {
                if (decrypted != null)
                    RemoveFormsTicketUserData(decrypted.UserData);
                return RequestsStatistics.RequestType.Unauthorized;
            }
            using (var account = new AccountProvider())
            {
                var user = account.GetUser(decrypted.Name);
                if (user == null)
                    return RequestsStatistics.RequestType.Unauthorized;
                ticket = decrypted;
                SetPrincipal(request, user.Username, user.Roles.ToArray());
            }
            return RequestsStatistics.RequestType.WebUI;
        }

        private static void SetPrincipal(HttpRequestMessage request, string name, string[] roles)
        {
            var principal = new GenericPrincipal(new GenericIdentity(name), roles);
            request.GetRequestContext().Principal = principal;
            Thread.CurrentPrincipal = principal;
        }
    }
}
