using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Security;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.AuthHandler;

namespace Selnevel.BRIDEMEX.MC.MCAgent.AuthHandler
{
    /// <summary>
    /// Authenticates the agent's REST requests: the Manager's HMAC-signed requests (scheme
    /// SharedKeyHmac, checked by the configuration's CcaRequestValidator) get the role "CCA"; a
    /// forms ticket issued by AccountsController at sign-in, whose user data is still registered
    /// here, gets the role "WebUI". Other requests pass on unauthenticated.
    /// </summary>
    public class HttpsAuthMessageHandler : AuthHandlerBase
    {
        public const string RoleCca = "CCA";
        public const string RoleWebUI = "WebUI";
        private static readonly ConcurrentDictionary<string, DateTime> s_userData = new ConcurrentDictionary<string, DateTime>();

        public static void AddFormsTicketUserData(string i_userData)
        {
            s_userData[i_userData] = DateTime.UtcNow;
        }

        public static void RemoveFormsTicketUserData(string i_userData)
        {
            s_userData.TryRemove(i_userData, out DateTime added);
        }

        public override bool HandleRequest(HttpRequestMessage request, ServerConfiguration config, out FormsAuthenticationTicket ticket, out HttpResponseMessage response)
        {
            ticket = null;
            response = null;
            if (request.Headers.Authorization?.Scheme == AgentAuth.AuthScheme)
            {
                if (config.CcaRequestValidator(request.Method, request.Headers) != ServerConfiguration.CcaRequestValidateResult.OK)
                {
                    response = Create404Response();
                    return true;
                }
                SetPrincipal(request, "CCA", RoleCca);
                return true;
            }

            var cookie = request.Headers.GetCookies(FormsAuthentication.FormsCookieName).FirstOrDefault();
            var encrypted = cookie?[FormsAuthentication.FormsCookieName].Value;
            if (string.IsNullOrWhiteSpace(encrypted))
                return false;
            FormsAuthenticationTicket decrypted;
            try
            {
                decrypted = FormsAuthentication.Decrypt(encrypted);
            }
            catch (Exception)
            {
                return false;
            }
            if (decrypted == null || decrypted.Expired || !s_userData.ContainsKey(decrypted.UserData))
                return false;
            ticket = decrypted;
            SetPrincipal(request, decrypted.Name, RoleWebUI);
            return true;
        }

        private static void SetPrincipal(HttpRequestMessage request, string name, string role)
        {
            var principal = new GenericPrincipal(new GenericIdentity(name, AgentAuth.AuthScheme), new[] { role });
            request.GetRequestContext().Principal = principal;
            System.Threading.Thread.CurrentPrincipal = principal;
        }
    }
}
