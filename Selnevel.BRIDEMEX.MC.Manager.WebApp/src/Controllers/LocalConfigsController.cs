/*
 * Reads, writes and deletes configuration values addressed by owner and key. Owner "-" is routed
 * to the JSON config file and every other owner to the local config store. Each endpoint first
 * checks the key's suffix-based access rule. Values that JsonEncrypt reports as needing encryption
 * are encrypted on the way out and merged with the stored value on the way in. Local writes are
 * audited and can trigger a registered reload action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.CoreBase.Log;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.CoreBase.Log;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Encrypt;
using Selnevel.BRIDEMEX.MC.ManagerCore.MaService;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/localconfigs")]
    public class LocalConfigsController : ApiController
    {
        private const string ReadWrite = "$$";
        private const string WriteOnly = "$";

        /// <summary>
        /// Actions keyed by owner:key that run after a local-store write so running services pick
        /// up the new value. Deletes and writes through the JSON provider do not trigger them.
        /// </summary>
        private static IDictionary<string, Action> Hooks =
            new Dictionary<string, Action>
            {
                { "base:commSettings", Helper.SendOnUpdateCommSettingsNotifications },
                { "base:$mail$$", TaskControl.SendMailService.SendEmailService.Instance.Restart },
                { "base:inactivityLogout$$", InactivityLogout.Instance.LoadTimeout },
            };

        private static bool IsUseJsonConfigProvider(string owner) => owner == "-";

        /// <summary>
        /// Keys without a trailing $ are open to any authorized caller. Keys ending in a single $
        /// may be read by anyone but written only by Admin or API users. Keys ending in $$ need
        /// Admin or API for every method. Example: GET foo$ passes at the second check, while GET
        /// foo$$ and POST foo$ reach the role lookup.
        /// </summary>
        private bool CheckRole(string key)
        {
            if (!key.EndsWith(WriteOnly))
            {
                return true;
            }

            if (Request.Method == HttpMethod.Get && !key.EndsWith(ReadWrite))
            {
                return true;
            }

            // Roles are taken from the stored account rather than the request principal, so an
            // unknown user or a request without a name is refused.
            string name = Request.GetRequestContext()?.Principal?.Identity?.Name;
            if (name is not null)
            {
                using AccountProvider accountProvider = new();
                var user = accountProvider.GetUser(name);
                return user is not null && (user.Roles.Contains("Admin") || user.Roles.Contains("API"));
            }
            else
            {
                return false;
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{owner}/{key}")]
        public string GetConfig(string owner, string key)
        {
            if (!CheckRole(key))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "access denied");
            }

            if (IsUseJsonConfigProvider(owner))
            {
                var jsonContent = new JsonConfigProvider().GetConfig(key) ??
                       throw new McWebApiException(HttpStatusCode.NotFound, "");

                JsonEncrypt jsonEncrypt = new(jsonContent);
                if (jsonEncrypt.CanParse() && jsonEncrypt.NeedEncrypt())
                {
                    return jsonEncrypt.Encrypt();
                }

                return jsonContent;
            }

            using LocalConfigProvider configProvider = new();
            var content = configProvider.GetConfig(owner, key);

            JsonEncrypt je = new(content);
            if (je.CanParse() && je.NeedEncrypt())
            {
                return je.Encrypt();
            }

            return content ?? throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{owner}/{key}/json")]
        public HttpResponseMessage GetConfigJ(string owner, string key)
        {
            if (!CheckRole(key))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "access denied");
            }

            string content;
            if (IsUseJsonConfigProvider(owner))
            {
                content = new JsonConfigProvider().GetConfig(key);
            }
            else
            {
                using LocalConfigProvider configProvider = new();
                content = configProvider.GetConfig(owner, key);
            }

            // A missing value is sent as the JSON literal null with status 200, unlike GetConfig,
            // which answers 404.
            content ??= "null";

            JsonEncrypt je = new(content);
            if (je.CanParse() && je.NeedEncrypt())
            {
                content = je.Encrypt();
            }

            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(content, Encoding.UTF8, "application/json");
            return response;
        }

        [HttpPost]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("{owner}/{key}")]
        public HttpResponseMessage SetConfig(String owner, String key, [FromBody] String value)
        {
            if (!CheckRole(key))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "access denied");
            }

            if (IsUseJsonConfigProvider(owner))
            {
                // Writes through the JSON provider skip the encryption merge, the audit entry and
                // the hooks.
                new JsonConfigProvider().SetConfig(key, value);
            }
            else
            {
                using LocalConfigProvider configProvider = new();
                // The previous value is read before writing so MergeContent can combine it with
                // the incoming one when the new value needs encryption.
                var oldContent = configProvider.GetConfig(owner, key);

                JsonEncrypt je = new(value);
                if (je.CanParse() && je.NeedEncrypt())
                {
                    value = je.MergeContent(oldContent);
                }

                configProvider.SetConfig(owner, key, value);
                // The audit entry records the client address, user and owner:key once the write
                // call has returned.
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Config", "UpdateConfig", "base", "audit.device.config.update", new List<String> { owner + ":" + key });

                Hook(owner, key);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpDelete]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("{owner}/{key}")]
        public HttpResponseMessage DeleteConfig(String owner, String key)
        {
            if (!CheckRole(key))
            {
                throw new McWebApiException(HttpStatusCode.Forbidden, "access denied");
            }

            if (IsUseJsonConfigProvider(owner))
            {
                // Deleting from the JSON config is done by storing null under the key.
                new JsonConfigProvider().SetConfig(key, null);
            }
            else
            {
                using LocalConfigProvider configProvider = new();
                configProvider.DeleteConfig(owner, key);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        private void Hook(string owner, string key)
        {
            var fullkey = owner + ":" + key;
            // Keys must match exactly: base:commSettings fires only for that owner and key, with
            // no suffix handling.
            if (Hooks.ContainsKey(fullkey))
            {
                Hooks[fullkey]?.Invoke();
            }
        }
    }
}
