/*
 * Web API endpoints that list, fetch and delete stored DCM records, and read backup command ids
 * from a JSON config file. Each request opens its own PrinterDcmProvider in a using block and
 * copies each record into DcmDataWithoutPwd, so the password never reaches the response. A delete
 * writes an audit entry only when a record was removed, and a missing id gives 404.
 */
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    [RoutePrefix("api/v1/plugin/dcm/data/manage")]
    [McWebApiHandleError]
    public class DcmDataController : ApiController
    {
        [Route("dcmdata")]
        [HttpGet]
        [Authorize(Roles = "Admin,API")]
        public ICollection<DcmDataWithoutPwd> GetDcmData()
        {
            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                // ToList runs the projection inside the using block, so the returned list is built
                // before the provider is disposed.
                return provider.GetDcmData().Select(t => new DcmDataWithoutPwd()
                {
                    CommandCategory = t.CommandCategory,
                    DcmId = t.DcmId,
                    Name = t.Name,
                    StorageFile = t.StorageFile,
                }).ToList();
            }
        }

        [Route("dcmdata/{id}")]
        [HttpGet]
        [Authorize(Roles = "Admin,Manager,User,API")]
        public DcmDataWithoutPwd GetDcmDataById(Guid id)
        {
            DcmData t = null;

            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                // The provider is released before the null check, so a missing id gives 404 only
                // after the handle is closed.
                t = provider.GetDcmData(id);
            }
            if (t == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, string.Empty);
            }
            // The record is copied field by field so the password is not returned.
            return new DcmDataWithoutPwd()
            {
                CommandCategory = t.CommandCategory,
                DcmId = t.DcmId,
                Name = t.Name,
                StorageFile = t.StorageFile,
            };
        }

        [Route("dcmdata/{id}")]
        [HttpDelete]
        [Authorize(Roles = "Admin,Manager,API")]
        public DcmDataWithoutPwd DeleteDcmData(Guid id)
        {
            DcmData t = null;
            string fileName = null;
            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                // The file name is captured before deletion, because it is needed for the audit
                // entry.
                fileName = provider.GetDcmData(id)?.StorageFile?.FileName;

                // A null result means nothing was deleted. It skips the audit below and gives 404.
                t = provider.DeleteDcmData(id);
            }

            // Audit - delete dcm file
            if (t != null)
            {
                var ip = Helper.GetClientAddress(Request);
                // The audit names the stored file when the earlier lookup found one, otherwise the
                // record name.
                Helper.AddAudit(ip, this.User, "DeviceConfiguration", "DeleteDcmFile",
                    "dcm", "dcm-dcm.audit.delete", new List<string>() { fileName ?? t.Name });
            }

            if (t == null)
            {
                throw new McWebApiException(HttpStatusCode.NotFound, string.Empty);
            }
            return new DcmDataWithoutPwd()
            {
                CommandCategory = t.CommandCategory,
                DcmId = t.DcmId,
                Name = t.Name,
                StorageFile = t.StorageFile,
            };
        }

        [Route("dcmbackupids")]
        [HttpGet]
        [Authorize(Roles = "Admin,Manager,API")]
        public ICollection<string> GetBackupIds()
        {
            // The config is read from the resource folder under the application base directory.
            const string DCM_CMD_CONFIG_FILENAME = "dcm_commands.json";

            var configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", DCM_CMD_CONFIG_FILENAME);
            // The file is read and parsed again on every request, because nothing is cached
            // between calls.
            string dcm_commands_json = File.ReadAllText(configPath);
            DcmCommandConfig dcm_commands_config = JsonConvert.DeserializeObject<DcmCommandConfig>(dcm_commands_json);
            // Only the backup command list from the parsed config is returned.
            return dcm_commands_config.BackupCommands;
        }
    }
}
