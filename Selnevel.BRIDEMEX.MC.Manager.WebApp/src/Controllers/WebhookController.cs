/*
 * Serves admin and API-role HTTP endpoints under api/v1/webhook to list, read, create, update and
 * delete webhook configurations, and to list the available triggers. Each action opens its own
 * WebHookProvider in a using block, so the provider is disposed before the response is built.
 * Mutating actions write an audit entry, with the client address and user, only when the provider
 * returns a non-null config. Missing or rejected results are thrown as McWebApiException with a
 * 404 or 400 status and an empty message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebHook;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/webhook")]
    public class WebhookController : ApiController
    {
        /// <summary>
        /// Get all web hook
        /// </summary>
        /// <returns>All web hook</returns>
        [Authorize(Roles = "Admin, API")]
        [Route("webhooks")]
        [HttpGet]
        public ICollection<WebHookConfig> GetWebHooks()
        {
            using (WebHookProvider provider = new WebHookProvider())
            {
                // ToList forces the whole enumeration while the provider is still open, before the
                // using block disposes it.
                return provider.GetWebHookConfigs().ToList();
            }
        }

        /// <summary>
        /// Get an web hook
        /// </summary>
        /// <param name="id">webhook id</param>
        /// <returns></returns>
        [Authorize(Roles = "Admin, API")]
        [Route("{id}")]
        [HttpGet]
        public WebHookConfig GetWebHook(Guid id)
        {
            using (WebHookProvider provider = new WebHookProvider())
            {
                var webHook = provider.GetWebHookConfig(id);
                // A null from the provider means no config has this id, so the caller gets 404
                // instead of an empty body.
                if (webHook == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                return webHook;
            }
        }

        /// <summary>
        /// Create a webhook
        /// </summary>
        /// <param name="config">webhook config</param>
        /// <returns></returns>
        [Authorize(Roles = "Admin, API")]
        [Route("create")]
        [HttpPost]
        public WebHookConfig AddWebHook(WebHookConfig config)
        {
            WebHookConfig webHook;
            using (WebHookProvider provider = new WebHookProvider())
            {
                // Creation goes through the same provider call as updates. A null result counts as
                // a rejected request and becomes 400 below, not 404.
                webHook = provider.AddOrUpdateWebHookConfig(config);
            }

            if (webHook != null)
            {
                // The audit runs after the provider is disposed. It records the Id from the
                // request body, not from the returned config.
                Helper.AddAudit(Helper.GetClientAddress(this.Request), this.User, "WebHook", "AddWebHook", "base",
                "audit.webhook.create", new List<string> { config.Id.ToString() });
                return webHook;
            }
            throw new McWebApiException(HttpStatusCode.BadRequest, "");
        }

        /// <summary>
        /// Update webhook
        /// </summary>
        /// <param name="id">webhook id</param>
        /// <param name="config">webhook config</param>
        /// <returns>webhook config</returns>
        [Authorize(Roles = "Admin, API")]
        [Route("edit/{id}")]
        [HttpPost]
        public WebHookConfig UpdateWebHook(Guid id, WebHookConfig config)
        {
            // The route id must equal the body Id. For example, edit/A with a body Id of B fails
            // with 400 before any provider is opened.
            if (id != config.Id)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest,
                    "Id in url and in request body mismatch.");
            }

            WebHookConfig webHook;
            using (WebHookProvider provider = new WebHookProvider())
            {
                // This existence check makes the route update-only. An unknown id returns 404 and
                // never reaches AddOrUpdateWebHookConfig.
                if (provider.GetWebHookConfig(config.Id) == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }

                webHook = provider.AddOrUpdateWebHookConfig(config);
            }

            if (webHook != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(this.Request), this.User, "WebHook", "UpdateWebHook", "base",
                "audit.webhook.update", new List<string> { id.ToString() });
                return webHook;
            }
            // Unlike AddWebHook, a null from AddOrUpdateWebHookConfig here is reported as 404
            // rather than 400.
            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        /// <summary>
        /// Delete a webhook
        /// </summary>
        /// <param name="id">webhook id</param>
        /// <returns>webhook config</returns>
        [Authorize(Roles = "Admin, API")]
        [Route("delete/{id}")]
        [HttpDelete]
        public WebHookConfig DeleteWebHook(Guid id)
        {
            WebHookConfig webHook;
            using (WebHookProvider provider = new WebHookProvider())
            {
                // The provider returns the removed config. A null result skips the audit and is
                // reported as 404.
                webHook = provider.DeleteWebHookConfig(id);
            }

            if (webHook != null)
            {
                Helper.AddAudit(Helper.GetClientAddress(this.Request), this.User, "WebHook", "DeleteWebHook", "base",
                "audit.webhook.delete", new List<string> { id.ToString() });
                return webHook;
            }
            throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        /// <summary>
        /// Get web hook triggers
        /// </summary>
        /// <returns>all triggers</returns>
        [Authorize(Roles = "Admin, API")]
        [Route("triggers")]
        [HttpGet]
        public ICollection<WebHookTrigger> GetWebHookTriggers()
        {
            // use user language
            return WebHookProvider.GetTriggers(NetUtils.GetUserLang(Request));
        }
    }
}
