using NLog;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.Web;
using System.Web.Http;
using System.Web.Security;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.MCAgent.AuthHandler;

namespace Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs
{
    /// <summary>
    /// RestAPI for account validation. Please do not remove the Route prefix.
    /// --- Notice ---
    /// API "remotevalidate" have similar function like this method. Any change to this method should also apply to API Endpoint.
    /// Any change regarding headers should also apply to API Endpoint.
    /// </summary>
    [RoutePrefix("api/v1/accounts")]
    public class AccountsController : ApiController
    {
        /// <summary>
        /// Must stay in step with the server's remotevalidate endpoint, per the class notice.
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private const string APIPath = @"v1/accounts/" + "remotevalidate";

        /// <summary>
        /// One pooled client, so concurrent sign-ins wait on each other.
        /// </summary>
        private static readonly Pool<MaHttpClient> s_clientPool = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());
        private const int ClientPoolSize = 1;

        /// <summary>
        /// Inactivity timeout in minutes for the authentication ticket
        /// </summary>
        public static int InactivityLogout { get; private set; }

        /// <summary>
        /// MC webUI verification method.
        /// Verify the validity of a web UI user request by calling MC Endpoint API. 
        /// If success, send authentication token as a cookie in http header, 
        /// which will be sent in the subsequent requests.
        /// </summary>
        /// <param name="signin"></param>
        /// <returns>HttpResponseMessage</returns>
        [AllowAnonymous]
        [Route("validate")]
        [HttpPost]
        public HttpResponseMessage Validate([FromBody] SigninDTO signin)
        {
            var value = new AgentSigninDTO
            {
                Username = signin.Username,
                Password = signin.Password,
                Client = GetClientAddress(Request)
            };
            var src = GetRedirectUri(signin.returnUrl);

            var client = s_clientPool.Acquire();
            try
            {
                // The server's reply body is read as the inactivity timeout in minutes.
                var response = client.PostStringAsync(APIPath, null, JsonConvert.SerializeObject(value)).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var timeout = 0;
                    // An unparsable body counts as 0, so it gets the 24-hour default below.
                    if (int.TryParse(response.Content.ReadAsStringAsync().Result, out int inactivity))
                        timeout = inactivity;
                    // A negative timeout from the server rejects the sign-in with BadRequest.
                    if (timeout >= 0)
                    {
                        // Zero means the default of 24 * 60 = 1440 minutes. The value is static
                        // and shared by all later sign-ins.
                        timeout = timeout == 0 ? 24 * 60 : timeout;
                        InactivityLogout = timeout;
                        var response2 = CreateAuthorizedResponse(Request, signin.Username);
                        var ret = new Dictionary<string, string>
                        {
                            { "returnUrl", src.ToString() }
                        };
                        response2.Content = new StringContent(JsonConvert.SerializeObject(ret));
                        response2.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        return response2;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including an unreachable server, ends as BadRequest with no detail
                // for the client.
                s_logger.Warn(e, "Exception while POST.");
            }
            finally
            {
                s_clientPool.Release(client);
            }
            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Get client requesting ip address
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static string GetClientAddress(HttpRequestMessage request)
        {
            if (request == null)
                return string.Empty;

            // Tries the IIS context first, then the self-host endpoint property, then the ambient
            // HttpContext. Returns empty when none is present.
            if (request.Properties.ContainsKey(@"MS_HttpContext"))
                return ((HttpContextWrapper)request.Properties[@"MS_HttpContext"]).Request.UserHostAddress;

            if (request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
                return ((RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessageProperty.Name]).Address;

            if (HttpContext.Current != null)
                return HttpContext.Current.Request.UserHostAddress;

            return string.Empty;
        }

        /// <summary>
        /// Get client username from received authentication cookie 
        /// </summary>
        /// <returns>Name of authenticated user</returns>
        [AllowAnonymous]
        [Route("getusername")]
        [HttpGet]
        public string GetUserName()
        {
            return User?.Identity?.Name ?? string.Empty;
        }

        /// <summary>
        /// Check and trigger auth token validity with 401 error if invalid.
        /// </summary>
        /// <returns>true</returns>
        [Authorize(Roles = "WebUI")]
        [Route("is401")]
        [HttpGet]
        public bool Is401()
        {
            return true;
        }

        /// <summary>
        /// Check the validity of URL provided for redirection request
        /// </summary>
        /// <param name="src">Request URL</param>
        /// <returns>The requested URL if relative to root, otherwise "/web/"</returns>
        private static Uri GetRedirectUri(string src)
        {
            if (!string.IsNullOrWhiteSpace(src))
            {
                // CR and LF are stripped so the value cannot split response headers.
                var sanitizedUri = HttpUtility.UrlDecode(src).Replace("\r", "").Replace("\n", "");
                // Only paths that start with a single "/" (not "//" or "/\") and parse as relative
                // URIs are kept, so redirects cannot leave the site. Everything else falls back to "/web/".
                var decodedUri = HttpUtility.UrlDecode(sanitizedUri);
                if (sanitizedUri.StartsWith("/") && !decodedUri.StartsWith("//") && !decodedUri.StartsWith("/\\")
                    && Uri.TryCreate(decodedUri, UriKind.Relative, out Uri ret))
                    return ret;
            }
            string defaultUri = "/web/";
            return new Uri(HttpUtility.UrlDecode(defaultUri), UriKind.Relative);
        }

        /// <summary>
        /// Create HttpResponseMesssage with authentication token as cookie
        /// </summary>
        /// <param name="request">Request message</param>
        /// <param name="user">Authenticated username</param>
        /// <returns>Response message with cookie</returns>
        private HttpResponseMessage CreateAuthorizedResponse(HttpRequestMessage request, string user)
        {
            var response = request.CreateResponse(HttpStatusCode.OK);
            // A random GUID is stored as the ticket's user data and registered with the auth
            // handler. The handler can then revoke it independently of the cookie.
            var userData = Guid.NewGuid().ToString();
            DateTime now = DateTime.Now;
            var userTicket = new FormsAuthenticationTicket(
                2, // version of the ticket
                user, // authorized user
                now, // issued time
                now.AddMinutes(AccountsController.InactivityLogout), // expires after the inactivity timeout
                false, // "true" for a persistent user cookie (could be set as a checkbox on the web page)
                userData); // can be used to store additional user data such as client IP address, if remember Me used and so on

            // add the client userData to store (The value used as authentication cookie user data set as Guid)
            HttpsAuthMessageHandler.AddFormsTicketUserData(userData);

            // Encrypt the ticket.
            string encTicket = FormsAuthentication.Encrypt(userTicket);

            // Create the cookie.
            var cookie = new CookieHeaderValue(FormsAuthentication.FormsCookieName, encTicket)
            {
                Path = FormsAuthentication.FormsCookiePath,
                HttpOnly = true,
                Secure = true,
            };
            response.Headers.AddCookies(new CookieHeaderValue[] { cookie });
            return response;
        }

        /// <summary>
        /// Sign the user out by terminating authentication cookie using HTTP POST method
        /// </summary>
        /// <param name="user">Username to sign out</param>
        /// <returns>Response message with cleared cookie header</returns>
        [Authorize(Roles = "WebUI")]
        [HttpPost]
        [Route("signout")]
        public HttpResponseMessage SignOut([FromBody] SignoutUser user)
        {
            // A name that does not match the signed-in user is only logged; the sign-out still
            // goes ahead.
            if (user.Username != User.Identity.Name)
            {
                s_logger.Warn(@"signout {0} with {1}", User.Identity.Name, user.Username);
            }

            try
            {
                FormsAuthentication.SignOut();
            }
            catch
            {
                // must remove here
                var coll = Request.Headers.GetCookies(FormsAuthentication.FormsCookieName);
                // Only a single matching cookie is handled. Otherwise the GUID stays registered in
                // the handler store.
                if (coll.Count == 1)
                {
                    // get the forms authentication ticket
                    string encryptedTicket = coll[0][FormsAuthentication.FormsCookieName].Value;

                    if (!string.IsNullOrWhiteSpace(encryptedTicket))
                    {
                        try
                        {
                            var decrypted = FormsAuthentication.Decrypt(encryptedTicket);
                            if (decrypted != null)
                            {
                                // remove the userdata (Guid) from internal store
                                HttpsAuthMessageHandler.RemoveFormsTicketUserData(decrypted.UserData);
                            }
                        }
                        catch
                        { /** ignore all exceptions */ }
                    }
                }
            }

            var response = Request.CreateResponse(HttpStatusCode.OK);
            // Redirects back to the web root after sign-out.
            response.Headers.Add("Location", "/web/");
            response.Headers.Remove("X-Frame-Options");
            response.Headers.Add("X-Frame-Options", "SAMEORIGIN");

            // Sends an empty cookie dated yesterday, so the browser drops its copy.
            CookieHeaderValue cookie = new CookieHeaderValue(FormsAuthentication.FormsCookieName, string.Empty)
            {
                HttpOnly = true,
                Secure = true,
                Expires = DateTime.Now.AddDays(-1d)
            };

            response.Headers.AddCookies(new CookieHeaderValue[] { cookie });
            return response;
        }
    }

    /// <summary>
    /// Object containing username and password for sign-in
    /// </summary>
    public class SigninDTO
    {
        /// <summary>
        /// Username for sign-in
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Password for sign-in
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// URL which user request to access
        /// </summary>
        [JsonProperty(PropertyName = "returnUrl")]
        public string returnUrl { get; set; }
    }

    /// <summary>
    /// Object containing username to sign out
    /// </summary>
    public class SignoutUser
    {
        /// <summary>
        /// Username to sign out
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
