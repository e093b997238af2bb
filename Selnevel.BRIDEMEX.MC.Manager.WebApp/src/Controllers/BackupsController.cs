/*
 * Web API controller for backup storage files under api/v1/backups. It reads a file record by
 * device and path, exports a file, deletes lists of files, lists file ids matching a query, and
 * purges files by age or by generation count. Each action opens its own BackupStorageProvider in a
 * using block, so the provider is disposed before the action returns. Errors are raised as
 * McWebApiException with an HTTP status and an empty message. Export and delete write an audit
 * entry only after they succeed.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/backups")]
    public class BackupsController : ApiController
    {
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{deviceId}/{*logicPath}"), HttpGet]
        public BackupStorageFile GetBackupStorageFile(Guid deviceId, string logicPath)
        {
            // A blank or whitespace path is rejected with 400 before any storage is opened.
            if (string.IsNullOrWhiteSpace(logicPath))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            BackupStorageFile result;
            using (var provider = new BackupStorageProvider())
            {
                result = provider.GetBackupStorageFile(deviceId, logicPath);
                // A null result from the provider becomes a 404.
                if (result == null)
                {
                    throw new McWebApiException(HttpStatusCode.NotFound, "");
                }
            }
            return result;
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("export/{type}/{*logicPath}"), HttpGet]
        public HttpResponseMessage ExportBackupStorageFile(string type, string logicPath)
        {
            if (string.IsNullOrWhiteSpace(logicPath))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }

            // The download itself is delegated to a new StoragesController. The type route segment
            // is not used to find the file and is only recorded in the audit entry.
            var response = new StoragesController().Download(logicPath);

            if (response != null)
            {
                // The audit is written only when a response came back, so a 404 leaves no audit
                // record.
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Backup", "ExportBackupStorageFile", type,
                    "audit.backup.export", new[] { logicPath }.ToList());
                return response;
            }
            else
                throw new McWebApiException(HttpStatusCode.NotFound, "");
        }

        [Obsolete("User 'DeleteBackupStorageFiles( string, string[] )' instaed")]
        [Authorize(Roles = "Admin, Manager, API")]
        [Route("delete"), HttpPost]
        public HttpResponseMessage DeleteBackupStorageFiles([FromBody] string[] logicalPaths)
        {
            // Every path is checked before any deletion, so one blank entry rejects the whole
            // batch and nothing is deleted.
            if (logicalPaths.Any(path => string.IsNullOrWhiteSpace(path)))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
            var response = new HttpResponseMessage(HttpStatusCode.OK);

            foreach (var logicalPath in logicalPaths)
            {
                // Each path gets its own provider. If a path is not found, the loop stops with
                // 404, and the paths before it stay deleted with no audit entry written.
                using (var provider = new BackupStorageProvider())
                {
                    if (provider.Delete(logicalPath) == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound, "");
                    }
                }
            }

            // This overload always logs the type as "base". The overload that takes a type logs
            // the route value instead.
            Helper.AddAudit(Helper.GetClientAddress(Request), User, "Backup", "DeleteBackupStorageFiles", "base", "audit.backup.delete", logicalPaths.ToList());
            return response;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [Route("delete/{type}"), HttpPost]
        public HttpResponseMessage DeleteBackupStorageFiles(string type, [FromBody] string[] logicalPaths)
        {
            if (logicalPaths.Any(path => string.IsNullOrWhiteSpace(path)))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "");
            }
            var response = new HttpResponseMessage(HttpStatusCode.OK);

            foreach (var logicalPath in logicalPaths)
            {
                using (var provider = new BackupStorageProvider())
                {
                    if (provider.Delete(logicalPath) == null)
                    {
                        throw new McWebApiException(HttpStatusCode.NotFound, "");
                    }
                }
            }

            Helper.AddAudit(Helper.GetClientAddress(Request), User, "Backup", "DeleteBackupStorageFiles", type, "audit.backup.delete", logicalPaths.ToList());
            return response;
        }

        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{type}/{id}"), HttpPost]
        public List<string> GetBackupStorageFileIds(Guid id, string type, [FromBody] Query query)
        {
            List<string> uniqueIds;
            using (var provider = new BackupStorageProvider())
            {
                // Only the UniqueId of each matching file is returned, as a string, in the order
                // the provider gives.
                uniqueIds = provider.GetBackupStorageFiles(id, type, query).Select(f => f.UniqueId.ToString()).ToList();
            }
            return uniqueIds;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [Route("days/{type}/{days}"), HttpDelete]
        public int DeleteBackupStorageFilesByDays(string type, int days)
        {
            int count;
            using (var provider = new BackupStorageProvider())
            {
                // The cutoff is this many days before the current UTC time. For example, days=30
                // gives a cutoff 30 days ago, and days=0 gives a cutoff of now. The returned
                // number is the count reported by Purge.
                count = provider.Purge(type, DateTime.UtcNow.AddDays(-days));
            }
            return count;
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [Route("generations/{type}/{generations}"), HttpDelete]
        public int DeleteBackupStorageFilesByGenerations(string type, int generations)
        {
            int count;
            using (var provider = new BackupStorageProvider())
            {
                // The generation count goes unchanged to the int overload of Purge, and that
                // call's count is returned.
                count = provider.Purge(type, generations);
            }
            return count;
        }
    }
}
