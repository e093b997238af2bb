/*
 * Rewrites a license-update subtask's result into per-license task log entries. Hook reads the
 * subtask's result as UpdateLicenseResultDto items and joins them with stored licenses by file id.
 * It then replaces Result with a JSON SubtaskResultDTO whose Detail holds the logs. Null input or
 * an empty result returns the subtask unchanged.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Newtonsoft.Json;
using NLog;
using System.Linq;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    public class PrinterLicenseUpdaterSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("PrinterLicenseUpdaterSubtaskHooker process device {0}", i_in?.DeviceId);

            var result = i_in != null
                ? Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension.SubtaskResultSerializer.Serialize<IEnumerable<UpdateLicenseResultDto>>(i_in)
                : null;


            if (result == null || !result.Any())
            {
                return i_in;
            }
            var item = new SubtaskResultDTO {Detail = JsonConvert.SerializeObject(GetLicenseDistributeTasklogs(result))};
            i_in.Result = JsonConvert.SerializeObject(item);
            return i_in;
        }

        private IEnumerable<LicenseDistributeTasklog> GetLicenseDistributeTasklogs(IEnumerable<UpdateLicenseResultDto> dtos)
        {
            using (var provider = new PrinterDamProvider())
            {
                // This is an inner join, so results with no license of matching FileId are
                // dropped. The license list is materialized with ToList before the provider is
                // disposed, because the join itself runs only when the logs are serialized.
                return dtos.Join(provider.GetLicenses().ToList(), dto => dto.LicenseFileId, lic => lic.FileId, (dto, lic) =>
                {
                    // A license without ValidatedPeriod reports int.MaxValue as Remain.
                    return new LicenseDistributeTasklog
                    {
                        LicenseFileName = lic.StorageFile?.FileName,
                        Category = lic.Category,
                        IsSuccess = dto.IsSuccess,
                        Message = dto.Message,
                        Remain = (lic.ValidatedPeriod != null) ? lic.ValidatedPeriod.Value : int.MaxValue,
                        AppName = GetApplicationName(lic, dto),
                        ErrorCode = dto.ErrorCode,
                        Type = lic.Type
                    };
                });
            }
        }

        /// <summary>
        /// The checks run in order, and each falls through when its data is missing. An
        /// ApplicationProduct with no name from the result and an OptionProduct without FunctionId
        /// both end at the ApplicationId string. An OptionPackage takes the result's name even when
        /// that is null.
        /// </summary>
        private static string GetApplicationName(License lic, UpdateLicenseResultDto dto)
        {
            // In case of TLC
            if (lic.Category.Equals(Model.LicenseCategory.ApplicationProduct) && dto != null && !string.IsNullOrEmpty(dto.ApplicationName))
                return dto.ApplicationName;

            // In case of OE
            if (lic.Category.Equals(Model.LicenseCategory.OptionProduct) && !string.IsNullOrEmpty(lic.FunctionId)) return lic.FunctionId;

            // In case OP
            if (lic.Category.Equals(Model.LicenseCategory.OptionPackage)) return dto?.ApplicationName;
            
            return lic.ApplicationId.ToString();
        }
    }
}
