using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Net;
using System.Web.Security;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.AuthHandler
{
    /// <summary>
    /// The base class for all auth handles
    /// </summary>
    public abstract class AuthHandlerBase
    {
        /// <summary>
        /// Handle request
        /// </summary>
        /// <param name="request">The http request message.</param>
        /// <param name="config">Server configuration.</param>
        /// <param name="ticket">The authentication ticket</param>
        /// <param name="response">The http response message.</param>
        public abstract bool HandleRequest(HttpRequestMessage request, ServerConfiguration config, out FormsAuthenticationTicket ticket, out HttpResponseMessage response);

        /// <summary>
        /// Create a http response message with 401 unauthorized state.
        /// </summary>
        /// <returns>The 401 unauthorized response message.</returns>
        protected HttpResponseMessage Create404Response()
        {
            // Despite its name, this returns 401 with a Basic challenge. The handler loop returns
            // it as it is, so its JSON body is never rewritten.
            return new HttpResponseMessage(HttpStatusCode.Unauthorized)
            {
                Headers = { { "WWW-Authenticate", "Basic realm=\"CCARestAPI\"" } },
                Content = new StringContent(
                    JsonConvert.SerializeObject(new ErrorContent(HttpStatusCode.Unauthorized, "auth failed.")),
                    Encoding.UTF8,
                    "application/json")
            };
        }

        /// <summary>
        /// Create a principal for authentication.
        /// </summary>
        /// <param name="name">The name of the principal.</param>
        /// <param name="type">The type of the principal.</param>
        /// <param name="provider">The membership provider.</param>
        /// <returns>The principal.</returns>
        protected IPrincipal CreatePrincipal(string name, string type, IMembershipProvider provider)
        {
            // Roles come from the provider. For the JSON provider, an unknown name yields null
            // roles.
            return new GenericPrincipal(
                new GenericIdentity(name, type),
                provider.GetRolesOfUser(name));
        }
    }
}
