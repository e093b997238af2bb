/*
 * Serves table definitions and their data: column settings, each user's customised column
 * preferences, query results and file exports. Every action first builds TableSettings from the
 * table name, the user's language, the user name and the optional trailing path segments. It then
 * checks HasAuthorizedRoles against those settings and answers 401 on failure. A null settings
 * object gives 404. Per-user preferences are read, saved and deleted through AccountProvider,
 * keyed by the settings' PreferenceName or, when that is null, by the table name, so reads and
 * writes use the same key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Footprint;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [RoutePrefix("api/v1/tables")]
    public partial class TablesController : ApiController
    {
        /// <summary>
        /// Default stands for the settings as the factory builds them; Customized applies or saves
        /// the user's stored column preferences.
        /// </summary>
        public enum Preference
        {
            Default,
            Customized,
        }

        #region Table
        [Authorize(Roles = "Admin, Manager, User")]
        [Route("{name}/settings/{pref}/{*extras}")]
        [HttpGet]
        public TableSettings GetTableSettings(string name, Preference pref, string extras)
        {
            TableSettings settings = null;
            var lang = Commons.NetUtils.GetUserLang(Request);
            try
            {
                // The wildcard segment is split on '/', so "a/b" becomes ["a","b"]. A blank
                // segment is passed as null.
                settings = TableSettingsFactory.CreateTableSettings(name, lang, User.Identity.Name,
                    string.IsNullOrWhiteSpace(extras) ? null : extras.Split('/'));
                if (settings == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }
            }
            catch (ArgumentException)
            {
                // Only ArgumentException maps to 400. The McWebApiException thrown for null
                // settings is a different type, so it passes through as 404.
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            if (!HasAuthorizedRoles(settings))
            {
                throw new McWebApiException(HttpStatusCode.Unauthorized, "");
            }

            if (pref == Preference.Default)
            {
                return settings;
            }
            else
            {
                // The factory receives the column settings and a loader that looks up the user id
                // by identity name and fetches the stored preference. The same settings object is
                // returned afterwards.
                TableSettingsFactory.LoadTablePreference(settings.ColumnSettings, () =>
                {
                    using (AccountProvider provider = new AccountProvider())
                    {
                        Guid userId = provider.GetUser(RequestContext.Principal.Identity.Name).UserId;
                        return provider.GetUserPreference(userId, settings.PreferenceName ?? name);
                    }
                });
                return settings;
            }
        }

        [Authorize(Roles = "Admin, Manager, User")]
        [Route("{name}/settings/{pref}/{*extras}")]
        [HttpPost]
        public void SetTableSettings(string name, Preference pref, string extras, [FromBody] List<ColumnSettings> newSettings)
        {
            var lang = Commons.NetUtils.GetUserLang(Request);
            // This call is not wrapped in an ArgumentException handler the way the other actions'
            // calls are.
            TableSettings settings = TableSettingsFactory.CreateTableSettings(name, lang,User.Identity.Name,
                    string.IsNullOrWhiteSpace(extras) ? null : extras.Split('/'));
            if (settings == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, "");
            }

            if (!HasAuthorizedRoles(settings))
            {
                throw new McWebApiException(HttpStatusCode.Unauthorized, "");
            }

            string prefName = settings.PreferenceName ?? name;
            // Default resets the table by deleting the stored preference; the posted column
            // settings are not used in that case.
            if (pref == Preference.Default)
            {
                using (AccountProvider provider = new AccountProvider())
                {
                    Guid userId = provider.GetUser(RequestContext.Principal.Identity.Name).UserId;
                    provider.DeleteUserPreference(userId, prefName);
                }
            }
            else if (!TableSettingsFactory.SaveTablePreference(newSettings, (customized) =>
                {
                    // The save callback opens its own AccountProvider and reports success. If
                    // SaveTablePreference returns false, the request ends with 400.
                    using (AccountProvider provider = new AccountProvider())
                    {
                        Guid userId = provider.GetUser(RequestContext.Principal.Identity.Name).UserId;
                        provider.SetUserPreference(userId, prefName, customized);
                        return true;
                    }
                }))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{name}/query/{*extras}")]
        [HttpPost]
        public TableQueryResult GetTableQueryResult(string name, [FromBody] Query query, [FromUri] string extras)
        {
            TableSettings settings = null;
            var lang = Commons.NetUtils.GetUserLang(Request);
            try
            {
                // Here extras is bound from the URI, and the query itself comes from the request
                // body.
                settings = TableSettingsFactory.CreateTableSettings(name, lang,User.Identity.Name,
                    string.IsNullOrWhiteSpace(extras) ? null : extras.Split('/'));
                if (settings == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }
            }
            catch (ArgumentException)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            // The data-source delegate is read before the role check, but it is only invoked after
            // that check passes.
            Func<Query, TableQueryResult> queryAction = settings.DataSourceSettings?.From;
            if (!HasAuthorizedRoles(settings))
            {
                throw new McWebApiException(HttpStatusCode.Unauthorized, "");
            }
            else
            {
                return queryAction(query);
            }
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{name}/download/{fileType}/{*extras}")]
        [HttpPost]
        public HttpResponseMessage DownloadTableQueryResult(string name, ExportAs fileType, [FromBody] Query query, [FromUri] string extras)
        {
            TableSettings settings = null;
            var lang = Commons.NetUtils.GetUserLang(Request);
            try
            {
                settings = TableSettingsFactory.CreateTableSettings(name, lang, User.Identity.Name,
                    string.IsNullOrWhiteSpace(extras) ? null : extras.Split('/'));
                if (settings == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }
            }
            catch (ArgumentException)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            // ExportFrom takes both the query and the requested file type, and returns a stream, a
            // file name and a content type.
            Func<Query, ExportAs, TableExportResult> queryAction = settings.DataSourceSettings?.ExportFrom;
            if (!HasAuthorizedRoles(settings))
            {
                throw new McWebApiException(HttpStatusCode.Unauthorized, "");
            }

            var queryResult = queryAction(query, fileType);
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(queryResult.Stream)
            };
            // The file name is percent-encoded, so "My Devices.csv" is sent as "My%20Devices.csv".
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Uri.EscapeDataString(queryResult.FileName),
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue(queryResult.ContentType);
            // The length is taken from the export stream itself, which requires a stream that can
            // report its length.
            result.Content.Headers.ContentLength = queryResult.Stream.Length;

            // An audit entry is written only when this table name is exported; all other table
            // downloads are not audited.
            if (name == "DeviceWithAlertDescription")
            {
                // audit
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Device", "ExportDevies", "base", "audit.device.download", -1);
            }

            return result;
        }
        #endregion
    }
}
