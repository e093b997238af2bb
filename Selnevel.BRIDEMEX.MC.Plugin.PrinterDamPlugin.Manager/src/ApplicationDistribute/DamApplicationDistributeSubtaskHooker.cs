/*
 * Turns a device's install result into the stored subtask result. Hook reads the typed install
 * result from the subtask instance. GetAppInfoWithLic then joins each reported application with
 * the application records loaded from PrinterDamProvider. The joined rows are written back as JSON
 * inside a SubtaskResultDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using NLog;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationDistribute
{
    public class DamApplicationDistributeSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("DamApplicationDistributeSubtaskHooker process device {0}", i_in?.DeviceId);
            // A null instance or no typed result returns i_in as is, with no Result written.
            var result = i_in?.Serialize<InstallApplicationResultDto>();
            if (result == null)
            {
                return i_in;
            }

            // Result is JSON nested in JSON: Detail holds the joined list as a JSON string, and
            // the whole SubtaskResultDTO is then serialized into i_in.Result.
            var subtaskResult = new SubtaskResultDTO {Detail = 
                JsonConvert.SerializeObject(GetAppInfoWithLic(result.InstalledApplications))};
            i_in.Result = JsonConvert.SerializeObject(subtaskResult);
            return i_in;
        }

        public IEnumerable<object> GetAppInfoWithLic(IList<AppWithLicenseInfo> infos)
        {
            using (var dbProvider = new PrinterDamProvider())
            {
                var applications = dbProvider.GetApplications().ToList();
                // Inner join on id and version. A reported app with id A and version 2.0 appears
                // only if the database holds A at 2.0, so unmatched entries are dropped. Several
                // matching records give several rows.
                var query = from application in applications
                    join info in infos
                        on new {AppId = application.Id, application.Version}
                        equals new {AppId = info.ApplicationId, info.Version}
                    select new InstallAppWithResultMsg
                    {
                        // An empty or null name falls back to the id text.
                        Name = string.IsNullOrEmpty(application.Name) ? application.Id.ToString() : application.Name,
                        Type = application.Type.ToString(), 
                        Vendor = application.Vendor, Version = application.Version, 
                        FileName = application.FileName, Message = info.Message, 
                        Result = info.IsSucceed,
                        ErrorCode = info.ErrorCode
                    };
                return query.ToList();
            }
        }
    }
}
