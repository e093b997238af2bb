/*
 * Serves the account Web API under api/v1/accounts. It covers sign-in and sign-out with
 * forms-authentication cookies, creation of the first user, user create/read/update/delete with
 * role and region checks, password change, reset and reissue, per-user preferences, and password
 * and lockout policy settings. Most actions open an AccountProvider or NodeProvider in a using
 * block for the request and write an audit entry through AddAudit. Two static sets, shared by all
 * requests and always accessed under a lock, carry state from Validate to HasStrongPassword, the
 * changepassword action and GetLoginMessages. Sign-in registers a random ticket user-data value
 * with WebApiAuthMessageHandler, and the SignOut fallback path removes it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Security;
using System.IO;
using NLog;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Account;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Each action declares its required roles with Authorize or AllowAnonymous. Actions that take
    /// a user id add a finer check through IsAdminOrApiOrMyself. Failures are raised as
    /// McWebApiException carrying an HTTP status code.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/accounts")]
    public class AccountsController : ApiController
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Content type set on the JSON body that Validate returns.
        /// </summary>
        private static readonly System.Net.Http.Headers.MediaTypeHeaderValue MediaTypeJSON =
            new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

        /// <summary>
        /// Read once, when the class is first used, and falls back to the literal when the config
        /// returns null. It fills the subject and body of the reset mail sent by MailUser.
        /// </summary>
        private static readonly string ProductName = new JsonConfigProvider().GetConfig("productName") ?? "Enterprise Management Console";

        /// <summary>
        /// Fixed name of the account that CreateFirstUser creates. DeleteUser refuses to delete it,
        /// and UpdateUser refuses to rename it.
        /// </summary>
        public const string UsernameAdmin = "Administrator";
        /// <summary>
        /// A preference key starting with this prefix can be set through the self endpoint only by
        /// an Admin or API caller.
        /// </summary>
        private const string AdminPreference = "@";
        /// <summary>
        /// Appended twice to config key names read from LocalConfigProvider, for example
        /// "inactivityLogout" followed by two of these characters.
        /// </summary>
        private const string SecretPreference = "$";
        /// <summary>
        /// Count of random bytes, not characters. Base64 of 30 bytes yields 30 / 3 * 4 = 40
        /// characters with no padding.
        /// </summary>
        private const int API_USER_PASSWORD_LENGTH = 30;
        /// <summary>
        /// Joined after the site URL and followed by "/" and the user id in
        /// CreateUrlToResetPassword.
        /// </summary>
        private const string URL_RESET_PASSWORD_PAGE = "account/resetpassword";

        /// <summary>
        /// Holds the usernames whose password at their last login failed PasswordSettings.Verify.
        /// The set is static and in memory, so it is shared by every controller instance and
        /// empties when the process restarts.
        /// </summary>
        private static readonly HashSet<string> s_usersWithWeakPassword = new HashSet<string>();
        /// <summary>
        /// Holds the usernames that signed in and have not yet fetched their login messages.
        /// Validate adds a name, and GetLoginMessages removes it.
        /// </summary>
        private static readonly HashSet<string> s_usersLoggedIn = new HashSet<string>();


        /// <summary>
        /// Body of SignOut. Its username is only compared with the authenticated name so that a
        /// mismatch is logged.
        /// </summary>
        public class SignOutUser
        {
            [JsonProperty("username")]
            public string Username { get; set; }
        }

        /// <summary>
        /// Open to anonymous callers, but succeeds only while no account exists. It creates
        /// Administrator with the Admin role and the given email, then returns a signed-in
        /// response.
        /// </summary>
        [AllowAnonymous]
        [Route("createfirstuser")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage CreateFirstUser([FromBody] FirstUserDto admin)
        {
            // Both cases return Forbidden with an empty message: an account already exists, or the
            // password fails the current settings.
            if (SomeUserExists() || !ValidatePassword(UsernameAdmin, admin.Password))
            {
                throw new McWebApiException(System.Net.HttpStatusCode.Forbidden, "");
            }

            using (AccountProvider account = new AccountProvider())
            {
                // A null return from AddUser is treated as failure.
                if (account.AddUser(new NewUser() 
                    {
                        UserName = UsernameAdmin,
                        Password = admin.Password,
                        Roles = new string[] { "Admin" },
                        SProfiles = new Dictionary<string, string> { { "email", admin.EMail } }
                    }) == null)
                {
                    throw new McWebApiException(System.Net.HttpStatusCode.Forbidden, "");
                }
            }

            // rememberMe is false here, so the cookie gets no Expires and lasts only for the
            // browser session.
            return CreateAuthorizedResponse(Request, UsernameAdmin, false);
        }

        /// <summary>
        /// Builds a 200 response that carries the encrypted forms-authentication cookie for the
        /// user. Its lifetime in minutes comes from Helper.GetTicketTimeout.
        /// </summary>
        private HttpResponseMessage CreateAuthorizedResponse(HttpRequestMessage request, string user, bool rememberMe)
        {
            int ticketLf = Helper.GetTicketTimeout();

            HttpResponseMessage response = request.CreateResponse(System.Net.HttpStatusCode.OK);

            // The same GUID goes into the ticket's UserData and is registered with
            // WebApiAuthMessageHandler together with the expiration. SignOut can later remove the
            // registration by decrypting the cookie and reading this value.
            string userdata = Guid.NewGuid().ToString();
            DateTime now = DateTime.Now;
            // Ticket version 2 is issued now and expires ticketLf minutes later. For example, a
            // 30-minute timeout at 10:00 expires at 10:30, and the persistent flag follows
            // rememberMe.
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(
                    2, user, now, now.AddMinutes(ticketLf), rememberMe, userdata);
            WebApiAuthMessageHandler.AddFormsTicketUserData(userdata, ticket.Expiration, false);

            String encryptedTicket = FormsAuthentication.Encrypt(ticket);
            // HttpOnly keeps the cookie out of page script, and Secure limits it to HTTPS
            // requests.
            System.Net.Http.Headers.CookieHeaderValue authCookie = new CookieHeaderValue(
                FormsAuthentication.FormsCookieName, encryptedTicket)
            {
                Path = FormsAuthentication.FormsCookiePath,
                HttpOnly = true,
                Secure = true
            };
            // Only a remember-me sign-in gets an Expires value. It is computed from a second
            // DateTime.Now, so it matches the ticket expiration to within moments.
            if (rememberMe)
                authCookie.Expires = new DateTimeOffset(DateTime.Now.AddMinutes(ticketLf));

            response.Headers.AddCookies(new CookieHeaderValue[] { authCookie });

            return response;
        }

        /// <summary>
        /// Signs a user in and returns the accepted redirect URL as JSON. When the returnUrl is
        /// rejected, no authentication is attempted and control goes to the failure path below.
        /// </summary>
        [AllowAnonymous]
        [Route("validate")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage Validate([FromBody] SignInDTO signin)
        {
            // validate about retunrUrl
            Uri redirectTo = GetRedirectUri(signin.returnUrl);
            if (redirectTo != null)
            {
                // authenticate user
                User user;
                using (AccountProvider account = new AccountProvider())
                {
                    // Authenticate returns null for a wrong password and for an unknown user
                    // alike.
                    user = account.Authenticate(signin.Username, signin.Password);
                }
                if (user != null)
                {
                    // The name is marked so that the first GetLoginMessages call after this login
                    // returns messages.
                    lock (s_usersLoggedIn)
                        s_usersLoggedIn.Add(signin.Username);
                    // Passwords of LDAP users are not checked against the local settings, so their
                    // entry in the weak set is left unchanged.
                    if (!AccountProvider.IsLdapUser(signin.Username))
                    {
                        // The set is re-evaluated at every login. A user whose password now passes
                        // the settings is removed, and one whose password fails is added.
                        bool strong = ValidatePassword(signin.Username, signin.Password);
                        lock (s_usersWithWeakPassword)
                        {
                            if (strong)
                                s_usersWithWeakPassword.Remove(signin.Username);
                            else
                                s_usersWithWeakPassword.Add(signin.Username);
                        }
                    }

                    // Create authorize response.
                    HttpResponseMessage response = CreateAuthorizedResponse(Request, signin.Username, signin.RememberMe);

                    // The body is {"returnUrl": "..."} with the relative URI accepted by
                    // GetRedirectUri.
                    var message = new Dictionary<string, string>
                    {
                        { "returnUrl", redirectTo.ToString() }
                    };
                    response.Content = new StringContent(JsonConvert.SerializeObject(message));
                    response.Content.Headers.ContentType = MediaTypeJSON;

                    // add audit log
                    AddAudit(Libraries.Helper.GetClientAddress(Request), user,
                        "Account", "Login", "base", "audit.user.login", new List<string> { user.UserId.ToString() });

                    return response;
                }
            }

            // fail to signin and detect brute-force attack
            using (NodeProvider provider = new NodeProvider())
            {
                // Reached both for a rejected returnUrl and for bad credentials. The username is
                // passed to BruteForce.Defender and audited under Guid.Empty, because no user
                // record is used here.
                Libraries.BruteForce.Defender.Add(signin.Username);
                provider.AddAudit(Libraries.Helper.GetClientAddress(Request), System.Guid.Empty, signin.Username,
                    "Account", "Login", "base", "signin.component.error.signin", new List<string>(), "");
            }
            bool locked;
            using (AccountProvider account = new AccountProvider())
            {
                // Lock state is read after the failure is recorded, so the reply can reflect a
                // lock that this attempt caused.
                locked = account.IsLocked(signin.Username);
            }

            // The reply is always BadRequest. Its message is "account is locked" only when
            // IsLocked reports true, and empty otherwise.
            throw new McWebApiException(System.Net.HttpStatusCode.BadRequest, locked ? "account is locked" : "");
        }

        /// <summary>
        /// Returns a relative Uri for a returnUrl that passes the checks below, and null otherwise.
        /// Null, empty and whitespace input all give null.
        /// </summary>
        private static Uri GetRedirectUri(string src)
        {
            if (string.IsNullOrWhiteSpace(src))
                return null;

            // check about Layer-7 attack.
            string decodedSrc = HttpUtility.UrlDecode(src).Replace("\r", "").Replace("\n", "");
            // The text is decoded a second time so that doubly encoded slashes are seen. For
            // example, "/%252Fx" decodes once to "/%2Fx" and then to "//x", which is rejected
            // below, while "%2Fhome%3Fa%3D1" becomes "/home?a=1" and is accepted.
            string finalSrc = HttpUtility.UrlDecode(decodedSrc);
            // The once-decoded text must start with "/". The fully decoded text must not start
            // with "//" or "/\" and must parse as a relative URI.
            if (decodedSrc.StartsWith("/") && !finalSrc.StartsWith("//") && !finalSrc.StartsWith("/\\")
                && Uri.TryCreate(finalSrc, UriKind.Relative, out Uri uri))
                return uri;
            
            return null;
        }

        /// <summary>
        /// Authenticates a user for a caller holding the CCA role and returns the configured
        /// inactivity timeout on success, or -1 on failure. Only users whose roles include Admin or
        /// Manager succeed.
        /// </summary>
        [Authorize(Roles = "CCA")]
        [Route("remotevalidate")]
        [HttpPost]
        public int RemoteValidate([FromBody]AgentSigninDTO signin)
        {
            // The agent id is the first value of the X-Selnevel-CCAID header, or "[unknown]" when
            // the header is absent or empty. It is recorded as the audit target.
            string agent = "[unknown]";
            if (Request.Headers.TryGetValues("X-Selnevel-CCAID", out IEnumerable<string> agentVals)
                && agentVals.Any())
                agent = agentVals.ElementAt(0);

            // authenticate user
            User user;
            using (AccountProvider account = new AccountProvider())
            {
                user = account.Authenticate(signin.Username, signin.Password);
            }
            // A user with no roles at all falls through to the failure path, just like a failed
            // authentication.
            if (user != null && user.Roles.Any())
            {
                if (user.Roles.Contains("Admin") || user.Roles.Contains("Manager"))
                {
                    // add audit log
                    AddAudit(signin.Client, user,
                         "Account", "Login", "base", "audit.user.login.agent", new List<string> { agent });

                    int timeout;
                    using (LocalConfigProvider provider = new LocalConfigProvider())
                    {
                        // The value is read as a long with default 0 and cast to int. An unset
                        // value therefore returns 0, which stays distinct from the -1 failure
                        // result.
                        timeout = (int)provider.GetConfig("base", "inactivityLogout" + SecretPreference + SecretPreference, 0L);
                    }
                    return timeout;
                }
            }

            // fail to signin
            string message = user == null ? "audit.user.login.agent.error" : "audit.user.login.agent.role";
            // A user that authenticated but lacks Admin or Manager is audited under its own id
            // with the ".role" message. An unauthenticated caller is audited under Guid.Empty with
            // the ".error" message.
            var loginId = user?.UserId ?? System.Guid.Empty;
            using (var provider = new NodeProvider())
            {
                // A correct password paired with the wrong role is still passed to
                // BruteForce.Defender.
                Libraries.BruteForce.Defender.Add(signin.Username);
                provider.AddAudit(signin.Client, loginId, signin.Username,
                    "Account", "Login", "base", message, new List<string> { agent }, "");
            }

            return -1;
        }

        /// <summary>
        /// True when GetUsers yields at least one account. CreateFirstUser uses it as its gate.
        /// </summary>
        private static bool SomeUserExists()
        {
            using (AccountProvider account = new AccountProvider())
            {
                return account.GetUsers().Any();
            }
        }

        /// <summary>
        /// Loads the settings on every call, so changes saved through SetPasswordSettings apply at
        /// the next check. The username is passed along because the settings can forbid a password
        /// that contains it.
        /// </summary>
        private static bool ValidatePassword(string username, string password)
        {
            var passwordSettings = PasswordSettings.Load();
            return passwordSettings.Verify(username, password);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("iwa")]
        public bool _IntegratedWindowsAuthEnabled() { return IntegratedWindowsAuthEnabled();  }

        /// <summary>
        /// Returns false when the machine is not in a domain, or when reading or deserializing the
        /// ldap config throws, since the exception is swallowed. Otherwise it returns the EnableIwa
        /// flag of the stored LdapServerSettings.
        /// </summary>
        public static bool IntegratedWindowsAuthEnabled()
        {
            if (!CommonsController.IsInDomain())
                return false;

            using (var provider = new LocalConfigProvider())
            {
                var json = provider.GetConfig("base", "ldap" + SecretPreference + SecretPreference);
                try
                {
                    var ldap = JsonConvert.DeserializeObject<LdapServerSettings>(json);
                    return ldap.EnableIwa;
                }
                catch { }
            }

            return false;
        }

        [Authorize(Roles = "Admin, Manager, User")]
        [HttpPost]
        [Route("signout")]
        public HttpResponseMessage SignOut([FromBody] SignOutUser user)
        {
            // A mismatch between the body and the authenticated name is only logged. Sign-out
            // always applies to the authenticated user.
            if (user.Username != this.User.Identity.Name)
                s_logger.Warn("signout {0} with {1}", this.User.Identity.Name, user.Username);

            try
            {
                // If FormsAuthentication.SignOut throws, the catch block decrypts the request's
                // own forms cookie and unregisters its user data from WebApiAuthMessageHandler.
                FormsAuthentication.SignOut();
            }
            catch
            {
                // remove ticket from cache if usersession already removed.
                System.Collections.ObjectModel.Collection<CookieHeaderValue> cookies =
                    Request.Headers.GetCookies(FormsAuthentication.FormsCookieName);
                // The fallback acts only when exactly one cookie header carries the forms cookie
                // name. Decryption errors are ignored.
                if (cookies.Count == 1)
                {
                    string encryptedTicket = cookies[0][FormsAuthentication.FormsCookieName].Value;
                    if (!string.IsNullOrWhiteSpace(encryptedTicket))
                    {
                        try
                        {
                            FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(encryptedTicket);
                            if (ticket != null)
                                WebApiAuthMessageHandler.RemoveFormsTicketUserData(ticket.UserData);
                        }
                        catch { }
                    }
                }
            }

            // Replies 302 to "/" with a JSON ErrorContent body describing the redirect.
            HttpResponseMessage response = Request.CreateResponse(System.Net.HttpStatusCode.Found);
            response.Headers.Add("Location", "/");
            // Any existing X-Frame-Options header is removed first, so the response carries the
            // single value SAMEORIGIN.
            response.Headers.Remove("X-Frame-Options");
            response.Headers.Add("X-Frame-Options", "SAMEORIGIN");
            response.Content = new StringContent(
                JsonConvert.SerializeObject(new ErrorContent(System.Net.HttpStatusCode.Found, "redirect to root.")),
                System.Text.Encoding.UTF8, "application/json");
            // clear cookie on web browser
            var authCookie = new CookieHeaderValue(FormsAuthentication.FormsCookieName, string.Empty)
            {
                HttpOnly = true,
                Secure = true,
                Expires = new DateTimeOffset(DateTime.Now.AddDays(-1))
            };
            // The expired, empty cookie with the forms cookie name makes the browser drop its
            // stored ticket.
            response.Headers.AddCookies(new CookieHeaderValue[] { authCookie });

            // add audit log
            using (AccountProvider account = new AccountProvider())
            using (NodeProvider dac = new NodeProvider())
            {
                // The audit subject is looked up by the authenticated name, not by the name in the
                // request body.
                User logout = account.GetUser(User.Identity.Name);
                AddAudit(Libraries.Helper.GetClientAddress(this.Request), logout,
                    "Account", "Logoff", "base", "audit.user.logoff", new List<string> { logout.UserId.ToString() });
            }

            return response;
        }

        /// <summary>
        /// Returns true for every user not in the weak set, including users who have not logged in
        /// since the process started.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User")]
        [Route("hasstrongpassword")]
        [HttpGet]
        public bool HasStrongPassword()
        {
            lock (s_usersWithWeakPassword)
                return !s_usersWithWeakPassword.Contains(this.User.Identity.Name);
        }

        /// <summary>
        /// Sets a new password without asking for the current one, but only for a user flagged weak
        /// at login. Any other caller gets false and nothing changes.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User")]
        [Route("changepassword")]
        [HttpPost]
        public bool ResetPassword([FromBody] string passwd)
        {
            bool weak;
            lock (s_usersWithWeakPassword)
                weak = s_usersWithWeakPassword.Contains(this.User.Identity.Name);
            if (weak)
            {
                using (AccountProvider account = new AccountProvider())
                {
                    User user = account.GetUser(this.User.Identity.Name);
                    if (user != null)
                    {
                        if (!ValidatePassword(user.Username, passwd))
                            throw new McWebApiException(HttpStatusCode.BadRequest, "invalid new password.");

                        // make dummy ticket
                        string dummyTicket = account.CreatePasswordResetTicket(user.Username);
                        // The audit entry is written before the reset, so it is recorded even when
                        // ResetPassword fails.
                        AddAudit(Libraries.Helper.GetClientAddress(this.Request), user, "Account", "ChangePassword",
                                "base", "audit.user.passwd", new List<string> { user.UserId.ToString() });
                        bool done = account.ResetPassword(user.UserId, passwd, dummyTicket);
                        // Only a successful reset clears the weak flag. After a failure,
                        // HasStrongPassword keeps reporting false.
                        if (done)
                            lock (s_usersWithWeakPassword)
                                s_usersWithWeakPassword.Remove(user.Username);
                        return done;
                    }
                    else
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound, "");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the messages of every login-message plugin only on the first call after each
        /// login, because Remove is true only once per name. Later calls return an empty array.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User")]
        [Route("loginmessages")]
        [HttpGet]
        public string[] GetLoginMessages()
        {
            string lang = NetUtils.GetUserLang(Request);
            bool firstCall;
            lock (s_usersLoggedIn)
                firstCall = s_usersLoggedIn.Remove(this.User.Identity.Name);
            if (firstCall)
            {
                List<string> log = new List<string>();
                // A new plugin instance is created for each registered name on each call, and
                // their messages are concatenated in the order the names are enumerated.
                foreach (var name in messangers.Names)
                {
                    var item = messangers.Create(name);
                    log.AddRange(item.GetMessage(lang, this.User.Identity.Name));
                }
                return log.ToArray();
            }
            return new string[] { };
        }

        /// <summary>
        /// The result is materialized with ToList while the provider is still open.
        /// </summary>
        [Authorize(Roles = "Admin, API")]
        [Route("")]
        public ICollection<User> GetUsers()
        {
            using (AccountProvider account = new AccountProvider())
            {
                return account.GetUsers().ToList();
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{id}")]
        public User GetUserById(Guid id)
        {
            // Admin and API callers may read any id. User and Manager callers may read only their
            // own record.
            if (!IsAdminOrApiOrMyself(id))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
            }

            using (AccountProvider account = new AccountProvider())
            {
                using (var dac = new NodeProvider())
                {
                    User user = account.GetUser(id);

                    if (user == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound, "");
                    }

                    // The stored password is replaced with a fixed placeholder string before the
                    // user is returned.
                    user.Password = "龘龘龘龘龘龘龘";
                    
                    // Regions becomes "AnyRegion" or the comma-joined names of the assigned
                    // regions. The region list is queried a second time for RegionIds.
                    user.Regions = user.AnyRegion ? "AnyRegion" : 
                        string.Join(",", dac.GetUserRegions(id).Select(val => val.Name).ToArray()); // make Regions readonly.
                    user.RegionIds = dac.GetUserRegions(id).Select(val => val.RegionId).ToList();
                    return user;
                }
            }
        }

        /// <summary>
        /// Returns null when no account matches the authenticated name. IsMe relies on this.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("me")]
        public User GetMe()
        {
            using (AccountProvider account = new AccountProvider())
            {
                return account.GetUser(this.User.Identity.Name);
            }
        }

        [Authorize(Roles = "Admin, API")]
        [Route("")]
        [HttpPost]
        public User AddUser([FromBody] NewUser user)
        {
            // The password is validated before anything is written, so an invalid one creates no
            // account.
            if (!ValidatePassword(user.UserName, user.Password))
            {   // password validation error.
                throw new McWebApiException(HttpStatusCode.BadRequest, "invalid password.");
            }

            using (AccountProvider account = new AccountProvider())
            {
                using (var dac = new NodeProvider())
                {
                    User result = account.AddUser(user);
                    if (result == null)
                    {
                        throw new McWebApiException(HttpStatusCode.Conflict, "Failed to create user: user or username already exists.");
                    }
                    User logon = account.GetUser(this.User.Identity.Name);
                    AddAudit(Libraries.Helper.GetClientAddress(this.Request), logon, "Account", "CreateUser",
                            "base", "audit.user.create", new List<string> { result.UserId.ToString() });

                    // Regions are assigned only when the request lists at least one. RegionIds
                    // must not be null.
                    if (user.RegionIds.Count > 0)
                        dac.SetUserRegions(result.UserId, user.RegionIds);

                    return result;
                }
            }
        }

        /// <summary>
        /// Applies a series of guards before saving: caller access, matching ids, the Administrator
        /// role and name, unchanged API roles, unchanged roles on a non-admin self-edit, a unique
        /// username, and a valid password. The audit entry and region update come next, then the
        /// save.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{id}")]
        [HttpPost]
        public User UpdateUser(Guid id, [FromBody] User user)
        {
            if (!IsAdminOrApiOrMyself(id))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
            }

            // The route id and the body's UserId must match, so the body cannot redirect the
            // update to another record.
            if (id != user.UserId)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Failed to update user.");
            }

            // Any casing of "administrator" in the new name must keep a role equal to "admin" in
            // any casing.
            if (user.Username.ToLower() == "administrator")
            {
                if (!user.Roles.Any(r => r.ToLowerInvariant() == "admin"))
                {
                    throw new McWebApiException(HttpStatusCode.Forbidden, "Unable to chenge Administrator's role.");
                }
            }

            using (AccountProvider account = new AccountProvider())
            {
                using (var dac = new NodeProvider())
                {
                    User orgUser = account.GetUser(id);
                    if (orgUser == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound, "Specified user not exist.");
                    }

                    // The account stored as Administrator cannot be renamed.
                    if (user.Username != orgUser.Username && orgUser.Username == UsernameAdmin)
                    {
                        throw new McWebApiException(HttpStatusCode.Forbidden, "Failed to update user.");
                    }

                    // For an account that has the API role, the role list must stay identical.
                    // SequenceEqual is order-sensitive, so a reordered list is also refused.
                    if (!orgUser.Roles.SequenceEqual(user.Roles) &&
                        orgUser.Roles.Contains("API"))
                    {
                        throw new McWebApiException(HttpStatusCode.Forbidden, "Failed to update user.");
                    }

                    // A user without the Admin role editing their own record cannot change their
                    // roles.
                    if (IsMe(id) && !orgUser.Roles.Contains("Admin") &&
                        !orgUser.Roles.SequenceEqual(user.Roles))
                    {
                        throw new McWebApiException(HttpStatusCode.Forbidden, "Failed to update user.");
                    }

                    // whether username is duplicated
                    if (!user.Username.Equals(orgUser.Username, StringComparison.InvariantCultureIgnoreCase) &&
                        account.GetUser(user.Username) != null)
                    {
                        // A change of name is refused when another account already uses the new
                        // name. Comparison ignores case, so changing only the casing skips the
                        // lookup.
                        throw new McWebApiException(HttpStatusCode.BadRequest, "username duplicate");
                    }

                    // The incoming password is passed through JsonEncrypt.GetSecureInput. A null
                    // result is rejected, an empty result skips validation, and any other value
                    // must pass the password settings.
                    user.Password = JsonEncrypt.GetSecureInput(user.Password);
                    if (user.Password == null || !string.IsNullOrEmpty(user.Password) && !ValidatePassword(user.Username, user.Password))
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest, "invalid password.");
                    }

                    // The audit entry is written before UpdateUser, so it exists even when the
                    // update returns null.
                    User logon = account.GetUser(this.User.Identity.Name);
                    AddAudit(Libraries.Helper.GetClientAddress(this.Request), logon, "Account", "UpdateUser",
                            "base", "audit.user.update", new List<string> { orgUser.UserId.ToString() });

                    // Regions are replaced only when the caller edits someone else. A self-edit
                    // leaves the region assignment as stored.
                    if (!IsMe(id))
                        dac.SetUserRegions(orgUser.UserId, user.RegionIds);

                    var result = account.UpdateUser(user);
                    if (result == null)
                        throw new McWebApiException(HttpStatusCode.NotFound, "");

                    return result;
                }
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage DeleteUser(Guid id)
        {
            // This check repeats inside GetUserById below, and that method also throws NotFound,
            // so user is never null afterwards.
            if (!IsAdminOrApiOrMyself(id))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Unauthorized.");
            }

            using (AccountProvider account = new AccountProvider())
            {
                User user = GetUserById(id);
                // Compared with the exact stored casing of Administrator.
                if (user.Username == UsernameAdmin)
                {
                    throw new McWebApiException(HttpStatusCode.Forbidden, "Failed to delete user.");
                }
                User logon = account.GetUser(this.User.Identity.Name);
                AddAudit(Libraries.Helper.GetClientAddress(this.Request), logon, "Account", "DeleteUser",
                            "base", "audit.user.delete", new List<string> { user.UserId.ToString() });
                account.DeleteUser(id);
            }

            return new HttpResponseMessage(System.Net.HttpStatusCode.OK);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("locked/{id}")]
        [HttpGet]
        public bool IsLocked(Guid id)
        {
            using (AccountProvider account = new AccountProvider())
            {
                // Delegates straight to AccountProvider.IsLocked.
                return account.IsLocked(id);
            }
        }

        [Authorize(Roles = "Admin, API")]
        [Route("unlock/{id}")]
        [HttpPost]
        public void Unlock(Guid id)
        {
            using (AccountProvider account = new AccountProvider())
            {
                // An unknown id is reported as NotFound before Unlock is called.
                if (account.GetUser(id) == null)
                {
                    throw new McWebApiException(System.Net.HttpStatusCode.NotFound, "User not found.");
                }

                account.Unlock(id);
            }
        }

        /// <summary>
        /// Changes the caller's own password. The new one must pass the settings, and
        /// AccountProvider.ChangePassword receives the current one as well.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User")]
        [Route("passwd")]
        [HttpPost]
        public bool ChangePassword([FromBody] ChangePasswordDTO password)
        {
            using (AccountProvider account = new AccountProvider())
            {
                User user = account.GetUser(this.User.Identity.Name);
                if (user != null)
                {
                    if (!ValidatePassword(user.Username, password.NewPassword))
                        throw new McWebApiException(HttpStatusCode.BadRequest, "invalid new password.");

                    // The audit entry is written before ChangePassword, so an attempt with a wrong
                    // current password is still recorded.
                    AddAudit(Libraries.Helper.GetClientAddress(this.Request), user, "Account", "ChangePassword",
                        "base", "audit.user.passwd", new List<string> { user.UserId.ToString() });
                    return account.ChangePassword(user, password.CurrentPassword, password.NewPassword);
                }
                else
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }
            }
        }

        /// <summary>
        /// Admins only. Sets a random 40-character Base64 password for the user and returns it in
        /// the response body, with no check against the password settings.
        /// </summary>
        [Authorize(Roles = "Admin")]
        [Route("passwd/{id}")]
        [HttpPost]
        public string ReissuePassword(Guid id)
        {
            String password;
            using (AccountProvider account = new AccountProvider())
            {
                User user = account.GetUser(id);
                if (user == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "User not found.");
                }

                password = Convert.ToBase64String(CryptHelper.CreateRandomBytes(API_USER_PASSWORD_LENGTH));
                account.ResetPassword(user, password);

                User logon = account.GetUser(this.User.Identity.Name);
                AddAudit(Libraries.Helper.GetClientAddress(this.Request), logon, "Account", "ReissuePassword",
                    "base", "audit.user.reissue", new List<string> { user.UserId.ToString() });

            }
            return password;
        }

        /// <summary>
        /// Open to anonymous callers. It creates a reset ticket for the named user and mails it
        /// with a link to the reset page.
        /// </summary>
        [AllowAnonymous]
        [Route("ticket")]
        [HttpPost]
        public HttpResponseMessage ReissueTicket([FromBody] dynamic body)
        {
            string username;
            string ticket;
            User user;
            using (AccountProvider account = new AccountProvider())
            {
                username = (string)body.username;
                ticket = account.CreatePasswordResetTicket(username);
                // A null ticket ends the request with NotFound before any user lookup or mail.
                if (ticket == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "ticket");
                }

                user = account.GetUser(username);
            }

            // send reset password e-mail
            var resetPasswordUrl = CreateUrlToResetPassword(user.UserId);
            // The full reset URL, including the user id, is written to the Info log.
            s_logger.Info("ResetPasswordUrl:" + resetPasswordUrl);
            // MailUser throws when the user has no email or sending fails. The audit line after it
            // is therefore reached only after a successful send.
            MailUser(ticket, user, resetPasswordUrl);
            AddAudit(Libraries.Helper.GetClientAddress(this.Request), user, "Account", "Forgotpassword",
                     "base", "audit.user.forgotpassword", new List<string> { user.UserId.ToString() });

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Sends the reset mail to the user's "email" profile entry, using the first
        /// Accept-Language value as the language. The subject takes ProductName, and the body takes
        /// ProductName, the URL and the ticket as arguments {0} to {2}.
        /// </summary>
        private void MailUser(String ticket, User user, string url)
        {
            var lang = this.Request.Headers.AcceptLanguage.FirstOrDefault()?.Value;

            string email = "";
            if (user.SProfiles.TryGetValue("email", out email))
            {
                using (MailSender mail = new MailSender())
                {
                    bool success = mail.Send(
                        new List<string> { email },
                        null,
                        string.Format(L10N.X("base", "audit.user.mail.subject", lang), ProductName),
                        string.Format(L10N.X("base", "audit.user.mail.body", lang), ProductName, url, ticket),
                        null);
                    // A failed send is reported as BadRequest "email", and a missing address as
                    // NotFound "email".
                    if (!success)
                    {
                        s_logger.Debug("fail to send reset password.");
                        throw new McWebApiException(HttpStatusCode.BadRequest, "email");
                    }
                }
            }
            else
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "email");
            }

        }

        private string CreateUrlToResetPassword(System.Guid userid)
        {
            return SiteHelper.GetSiteUrl() + URL_RESET_PASSWORD_PAGE + "/" + userid.ToString(); ;
        }

        [AllowAnonymous]
        [Route("resetpassword/{id}")]
        [HttpPost]
        public HttpResponseMessage ResetPassword(Guid id, [FromBody] ForgotPasswordDTO forgotPassword)
        {
            User user;
            using (AccountProvider account = new AccountProvider())
            {
                user = account.GetUser(id);
                // The password is checked against the settings only when both a body and a
                // matching user exist.
                if (forgotPassword != null && user != null)
                {
                    if (!ValidatePassword(user.Username, forgotPassword.Password))
                        throw new McWebApiException(HttpStatusCode.BadRequest, "invalid password.");
                }

                // A missing body passes null password and ticket to AccountProvider.ResetPassword.
                // Any false result becomes NotFound "error".
                if (!account.ResetPassword(id, forgotPassword?.Password, forgotPassword?.Ticket))
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "error");
                }
            }

            // The audit entry is written only after a successful reset. It passes the user looked
            // up before the reset.
            AddAudit(Libraries.Helper.GetClientAddress(this.Request), user, "Account", "Resetpassword",
                     "base", "audit.user.resetpassword", new List<string> { id.ToString() });

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        #region ===== user preferences api =====

        /// <summary>
        /// Each subdirectory here is a candidate preference language bundle.
        /// </summary>
        private static readonly string s_scriptRoot =
            System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"script/app/account/management/preferences");    // {webapp}/script/app/account/management/preferences
        /// <summary>
        /// Appended to a directory name to form the bundle file name.
        /// </summary>
        private const string BundleFile = ".min.js";    // a part of "{language}.min.js"
        /// <summary>
        /// Lists the subdirectory names that contain a bundle file. For example, "en" is listed
        /// only when "en/bundles/en.min.js" exists under the root, and a missing root gives an
        /// empty list.
        /// </summary>
        [Authorize(Roles = "Admin, Manager, User")]
        [Route("supported/preferences")]
        [HttpGet]
        public ICollection<string> GetSupportedPreferences()
        {
            if (Directory.Exists(s_scriptRoot))
            {
                var dirs = new DirectoryInfo(s_scriptRoot).EnumerateDirectories("*");
                if (dirs.Any())
                {
                    return dirs
                        .Where((dir) => System.IO.File.Exists(dir.FullName + "/bundles/" + dir.Name + BundleFile))
                        .Select((dir) => dir.Name)
                        .ToList();
                }
            }
            return new List<string>();
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("preferences/{key}")]
        [HttpGet]
        public string GetUserPreference(string key)
        {
            using (AccountProvider account = new AccountProvider())
            {
                // The user is found by the authenticated name. A missing user becomes NotFound in
                // the shared helper.
                var user = account.GetUser(this.RequestContext.Principal.Identity.Name);
                return GetUserPreference(account, user, key);
            }
        }

        [Authorize(Roles = "Admin, API")]
        [Route("preferences/{userId}/{key}")]
        [HttpGet]
        public string GetUserPreference(Guid userId, string key)
        {
            using (AccountProvider account = new AccountProvider())
            {
                var user = account.GetUser(userId);
                return GetUserPreference(account, user, key);
            }
        }

        /// <summary>
        /// Shared by both GET overloads. A null user becomes NotFound, otherwise the stored value
        /// for the key is returned.
        /// </summary>
        private string GetUserPreference(AccountProvider provider, User user, string key)
        {
            if (user == null)
                throw new McWebApiException(HttpStatusCode.NotFound, "");
            return provider.GetUserPreference(user.UserId, key);
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("preferences/{key}")]
        [HttpPost]
        public HttpResponseMessage SetUserPreference(string key, [FromBody] string value)
        {
            // A key such as "@layout" needs an Admin or API caller. Other keys can be set by any
            // listed role for itself.
            if (key.StartsWith(AdminPreference) && !IsAdminOrApi())
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "Failed to set user preference.");
            }
            // An empty or null value is rejected, so this endpoint cannot store an empty
            // preference.
            if (string.IsNullOrEmpty(value))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
            using (AccountProvider account = new AccountProvider())
            {
                // The caller's own id comes from the authenticated name, not from the request.
                Guid userId = account.GetUser(this.RequestContext.Principal.Identity.Name).UserId;
                account.SetUserPreference(userId, key, value);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Sets a preference for any user id with no "@" prefix check. The same empty-value rule
        /// applies.
        /// </summary>
        [Authorize(Roles = "Admin, API")]
        [Route("preferences/{userId}/{key}")]
        [HttpPost]
        public HttpResponseMessage SetUserPreference(Guid userId, string key, [FromBody] string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
            using (AccountProvider account = new AccountProvider())
            {
                account.SetUserPreference(userId, key, value);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        #endregion

        #region ===== password-settings api =====

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("passwordsettings")]
        [HttpGet]
        public PasswordSettings GetPasswordSettings()
        {
            // Available to every authenticated role, so clients can validate passwords before
            // submitting.
            return PasswordSettings.Load();
        }

        [Authorize(Roles = "Admin, API")]
        [Route("passwordsettings")]
        [HttpPost]
        public void SetPasswordSettings([FromBody] PasswordSettings settings)
        {
            try
            {
                // Any exception from Save becomes BadRequest carrying the exception's message.
                settings.Save();
            }
            catch (Exception e)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, e.Message);
            }
        }
        #endregion

        #region ===== lockout-policy api =====

        [Authorize(Roles = "Admin, API")]
        [Route("lockoutpolicy")]
        [HttpGet]
        public LockoutPolicy GetLockoutPolicy()
        {
            // Loads the current lockout policy for Admin and API callers.
            return LockoutPolicy.Load();
        }

        [Authorize(Roles = "Admin, API")]
        [Route("lockoutpolicy")]
        [HttpPost]
        public void SetLockoutPolicy([FromBody] LockoutPolicy policy)
        {
            try
            {
                // Any exception from Save becomes BadRequest carrying the exception's message.
                policy.Save();
            }
            catch (Exception e)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, e.Message);
            }
        }
        #endregion

        #region ===== password-expression api =====
        /// <summary>
        /// get regular expression and/or human readable expression of current password settings
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("passwordexpression")]
        public IDictionary<string, string> GetPasswordExpression()
        {
            // "en" is used when the request language cannot be determined.
            string lang = "en";
            try
            {
                lang = Commons.NetUtils.GetUserLang(Request);
            }
            catch { }
            // Every localized text here is looked up under the "passwordsettings.validate." key
            // prefix in the "base" resources.
            Func<string, string> l10nx = (s) =>
            {
                return L10N.X("base", "passwordsettings.validate." + s, lang);
            };

            var passwordSettings = PasswordSettings.Load();

            // A MaxLength of 0 selects the template without a maximum. For MinLength 8 the
            // arguments are (8, restrictions), and with MaxLength 16 they are (8, 16,
            // restrictions).
            string template = l10nx(passwordSettings.MaxLength == 0 ? "template.without_max" : "template.with_max");
            string restrictions = MakeRestrictionsString(passwordSettings.Restrictions, l10nx);
            string message = passwordSettings.MaxLength == 0 ?
                String.Format(template, passwordSettings.MinLength, restrictions) :
                String.Format(template, passwordSettings.MinLength, passwordSettings.MaxLength, restrictions);
            // When the NotContain flag is set, a sentence about not containing the username is
            // appended.
            if ((passwordSettings.Restrictions & PasswordSettings.Characters.NotContain) != 0)
            {
                message += l10nx("not_contain_username");
            }
            message += l10nx("endofmsg");

            // "notcontain" is the bool rendered by ToString, so it reads "True" or "False".
            return new Dictionary<string, string>()
            {
                { "regex", passwordSettings.RegEx() },
                { "message", message },
                { "notcontain", ((passwordSettings.Restrictions & PasswordSettings.Characters.NotContain) != 0).ToString()}
            };
        }

        /// <summary>
        /// Turns the character-class flags into one localized phrase. It returns an empty string
        /// when no listed class is required.
        /// </summary>
        private string MakeRestrictionsString(PasswordSettings.Characters restrictions, Func<string, string> l10nx)
        {
            if (restrictions==0) return "";

            // The MoreThan3 flag returns its own phrase and ignores every other flag.
            if ((restrictions & PasswordSettings.Characters.MoreThan3) != 0)
                return l10nx("restrict.atleast3");

            List<string> restrictionlist = new List<string>();
            if ((restrictions & PasswordSettings.Characters.Numbers) != 0)
                restrictionlist.Add(l10nx("restrict.number"));
            // The generic alphabet phrase is used only when Alpabets is set and neither case flag
            // is. A case flag replaces it with the specific case phrase.
            if ((restrictions & (PasswordSettings.Characters.Alpabets | PasswordSettings.Characters.LowerCase | PasswordSettings.Characters.UpperCase)) == PasswordSettings.Characters.Alpabets)
                restrictionlist.Add(l10nx("restrict.alphabet"));
            if ((restrictions & PasswordSettings.Characters.LowerCase) != 0)
                restrictionlist.Add(l10nx("restrict.lowercase"));
            if ((restrictions & PasswordSettings.Characters.UpperCase) != 0)
                restrictionlist.Add(l10nx("restrict.uppercase"));
            if ((restrictions & PasswordSettings.Characters.Symbols) != 0)
                restrictionlist.Add(l10nx("restrict.symbol"));

            // A combination with none of the listed classes, such as NotContain alone, yields an
            // empty string.
            if (restrictionlist.Count == 0)
            {
                return "";
            }
            if (restrictionlist.Count == 1)
            {
                return String.Format(l10nx("template.restriction"), restrictionlist[0]);
            }
            else
            {
                // For ["number", "lowercase", "symbol"], the first two are joined with the
                // separator and passed as argument 0 of the list template, with "symbol" as
                // argument 1. The result then fills the restriction template.
                String minipart =
                    String.Format(
                        l10nx("template.list"),
                        String.Join(l10nx("restrict.separator"), restrictionlist.GetRange(0, restrictionlist.Count - 1).ToArray()),
                        restrictionlist[restrictionlist.Count - 1]);

                return String.Format(l10nx("template.restriction"), minipart);
            }
        }
        #endregion

        #region ===== utilities =====

        /// <summary>
        /// True for Admin or API callers anywhere. A User or Manager caller passes only when the id
        /// is their own.
        /// </summary>
        private bool IsAdminOrApiOrMyself(Guid id)
        {
            return IsAdminOrApi() || ((User.IsInRole("User") || User.IsInRole("Manager")) && IsMe(id));
        }
        private bool IsAdminOrApi()
        {
            return User.IsInRole("Admin") || User.IsInRole("API");
        }
        /// <summary>
        /// Looks up the caller by name on every call, so one request may query the account store
        /// several times. It returns false when the caller has no account.
        /// </summary>
        private bool IsMe(Guid id)
        {
            User user = GetMe();
            return user != null && user.UserId == id;
        }

        /// <summary>
        /// Writes one audit entry through a fresh NodeProvider, using the id and name of loginUser
        /// as the acting user, with an empty value for the last argument.
        /// </summary>
        private static void AddAudit(string client, User loginUser,
            string category, string action, string descRes, string descKey, List<string> targets)
        {
            using (NodeProvider dac = new NodeProvider())
            {
                dac.AddAudit(client, loginUser.UserId, loginUser.Username,
                     category, action, descRes, descKey, targets, "");
            }
        }
        #endregion

        #region plugin messanger
        /// <summary>
        /// Shared by all requests. GetLoginMessages enumerates its registered names and creates a
        /// plugin instance for each.
        /// </summary>
        private static InstanceFactory<ILoginMessage> messangers = new InstanceFactory<ILoginMessage>();
        #endregion
    }
}
