/*
 * Exposes the printer firmware update web API: a connectivity probe, a staged firmware upload and
 * registration pipeline, and upkeep of registered firmware base sets. The upload, progress,
 * cancel, register and discard endpoints all hand work to ThreadManager.Instance and share one
 * temporary root folder, so their state lives in that singleton rather than in the controller. The
 * upkeep endpoints parse the baseSetId string and open one CdsServiceProvider per request.
 * Deletions change database records inside one transaction, then remove stored files through
 * StorageManager and write an audit entry. Several endpoints gate on the firm group's FileExists
 * flag, which DeleteFirmwareFiles clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.LCds;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/plugin/dfus")]
    public partial class DfusController : ApiController
    {
        static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared temporary root, resolved under the application base directory, passed to every
        /// ThreadManager call and used as the parent of each upload's GUID folder.
        /// </summary>
        private static readonly string s_firmware_register_tmp_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"app_data\dfu\register-firmware\");

        /// <summary>
        /// StringEnumConverter makes the API return enum names such as "Success" instead of their
        /// integer values.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum UpdateFirmwareResult
        {
            Success,
            Processing,
            NoFileExist
        }


        [HttpPost]
        [Route("lcds/testcommunication")]
        [Authorize(Roles = "Admin, Manager, User, API")]
        public bool LCdsTestCommunication([FromBody] string url)
        {
            // Any failure, such as a malformed URL or a failed request, is swallowed and reported
            // as false, so callers only ever see true or false.
            try
            {
                // A fixed serial number is sent only to exercise the round trip; the reply content
                // beyond the result code is not used.
                var serial_no = "AAA00001";
                var client = new LCdsClient(url);
                // "x8" formats the code as eight lowercase hex digits with leading zeros, so
                // 0x01010000 becomes "01010000" and matches; 0x1010000 formats the same way.
                var result = client.TestCommunication(serial_no, false);
                // resultCode 0101-0000 コード成功
                return result.result.resultCode.ToString("x8") == "01010000";
            }
            catch (Exception)
            {
                // ignore
            }
            return false;
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpGet]
        [Route("firmwares/progress")]
        public RegisterProgressInfo GetRegisterProgress()
        {
            // Returns whatever progress snapshot the singleton holds, which lets clients poll an
            // upload or registration started by another request.
            return ThreadManager.Instance.GetProgress();
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/upload")]
        public async Task<RegisterPostingResult> UploadFirmwares()
        {
            // A missing file or stream yields 404. An empty file, or a name not ending in ".zip"
            // in any letter case, yields 400. For example, "FW.ZIP" passes because the name is
            // lowercased first.
            var fileReceiver = await FileReceiver.ReceiveAsync(this.Request, false);
            if (fileReceiver?.FileStream == null) { throw new McWebApiException(HttpStatusCode.NotFound); }
            if (fileReceiver.FileStream.Length == 0 || !fileReceiver.FileName.ToLower().EndsWith(".zip"))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest);
            }
            s_logger.Debug("File {0} ({1} bytes) has been Uploaded", fileReceiver.FileName, fileReceiver.FileStream.Length);
            
            // The upload is copied to disk before the background work starts, so ThreadManager
            // reads from a file rather than from the request stream.
            var uploaded_file_path = CreateFileToUploadPath(fileReceiver.FileName);
            using (var file = File.Create(uploaded_file_path))
            {
                fileReceiver.FileStream.CopyTo(file);
            }
            s_logger.Debug("File {0} ({1} bytes) has been Copied", fileReceiver.FileName, fileReceiver.FileStream.Length);

            // The returned RegisterPostingResult comes from ThreadManager unchanged.
            return ThreadManager.Instance.StartFileUpload(uploaded_file_path, s_firmware_register_tmp_path);
        }

        private static string CreateFileToUploadPath(string fileName)
        {
            // A fresh GUID folder per upload keeps two uploads with the same file name from
            // overwriting each other.
            var uuid = Guid.NewGuid();
            var firm_temp_path = Path.Combine(s_firmware_register_tmp_path, "Firm\\Temp", uuid.ToString());
            if (!Directory.Exists(firm_temp_path))
            {
                Directory.CreateDirectory(firm_temp_path);
            }
            // Path.GetFileName drops any directory part sent by the client, so "x\\fw.zip" is
            // stored as <root>\Firm\Temp\<guid>\fw.zip.
            return Path.Combine(firm_temp_path, Path.GetFileName(fileName));
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/upload/cancel")]
        public RegisterPostingResult CancelUpload()
        {
            return ThreadManager.Instance.CancelUpload();
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/confirmedresult")]
        public RegisterPostingResult ConfirmedResult()
        {
            // Passes the same temporary root so ThreadManager can discard the staged upload once
            // the user has seen the result.
            return ThreadManager.Instance.DiscardUploadFile(s_firmware_register_tmp_path);
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/register/cancel")]
        public RegisterPostingResult CancelRegisteringFirmware()
        {
            return ThreadManager.Instance.CancelRegistering(s_firmware_register_tmp_path);
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/register/{range}")]
        public RegisterPostingResult RegisterFirmware(UpdateRange range)
        {
            // The range chosen in the URL is forwarded to ThreadManager.
            RegisterPostingResult result = ThreadManager.Instance.StartRegistFirmware(range, s_firmware_register_tmp_path);
            // An audit entry is written only when registration starts successfully; any other
            // result is returned without auditing.
            if (result == RegisterPostingResult.Success)
            {
                Helper.AddAudit(Helper.GetClientAddress(Request), User, "Firmware", "Register", "dfu", "audit.log.firmware.registered", new List<string>() { range.ToString() });
            }
            return result;
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpDelete]
        [Route("firmwares/{baseSetId}")]
        public bool DeleteFirmware(string baseSetId)
        {
            // A non-numeric id is rejected with 400 before any database access.
            if(!long.TryParse(baseSetId, out long l_baseSetId))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Invalid baseSetId.");
            }

            // Starts empty so the storage loop does nothing when the base set has no firm group.
            IEnumerable<string> delFileNames = Array.Empty<string>();  

            using (var provider = new CdsServiceProvider())
            {
                var baseSet = provider.GetBaseSet(l_baseSetId);
                if (baseSet == null) { throw new McWebApiException(HttpStatusCode.NotFound); }

                // When CanDeleteFirmware refuses, the method returns false without touching the
                // database or files.
                if (!CanDeleteFirmware(provider, l_baseSetId))
                {
                    s_logger.Debug("Can not delete firmware information because it is being processed. BaseSetId={0}", l_baseSetId);
                    return false;
                }

                // Every database change below shares this transaction; on any exception it is
                // rolled back and the caller gets 500, leaving stored files untouched.
                using (var ctx = provider.BeginTransaction())
                {
                    try
                    {
                        // Cancelling pending deliveries first uses the same provider, so it
                        // commits or rolls back together with the deletions.
                        CancelDelivery(provider, l_baseSetId);

                        // Product codes are captured before the firm group is deleted, so they can
                        // be checked afterwards for orphaning.
                        var delDeviceProductCodes = provider.GetDeviceProductBaseSets(l_baseSetId)?.Select(p => p.DeviceProductCode).ToList() ?? new List<string>();
                        var firmGroup = provider.GetFirmGroup(baseSet.FirmGroupId);
                        if (firmGroup != null)
                        {
                            //ファームファイル名取得
                            delFileNames = provider.GetFirmFiles(firmGroup.FirmGroupId).Select(f => f.FilePath).ToList();

                            // File paths are read from the firm file records before this deletion,
                            // because those records are the only source of the paths.
                            provider.DeleteFirmGroupsNoTransaction(new Guid[] { firmGroup.FirmGroupId });
                        }
                        // The filter is lazy and runs at Any() and again at ToArray(), after the
                        // firm group deletion. It keeps only product codes that no longer have any
                        // base set, so products still used by another base set survive.
                        var deleteTargetDevices = delDeviceProductCodes.Where(p =>
                        {
                            return provider.GetDeviceProductBaseSets(p).Any() == false;
                        });
                        if (deleteTargetDevices.Any())
                        {
                            provider.DeleteDeviceProducts(deleteTargetDevices.ToArray());
                        }

                        // Stored files are deleted only after this commit and outside the
                        // transaction, so a rollback never leaves records pointing at deleted
                        // files.
                        ctx.Commit();
                    }
                    catch (Exception ex)
                    {
                        s_logger.Warn(ex);
                        ctx.Rollback();
                        throw new McWebApiException(HttpStatusCode.InternalServerError);
                    }
                }
            }

            //ファイル削除
            var sto_manager = new StorageManager();
            // Deletes each file path collected from the firm file records.
            foreach (var file in delFileNames)
            {
                sto_manager.Delete(file);
            }

            Helper.AddAudit(Helper.GetClientAddress(Request), User, "Firmware", "Delete", "dfu", "audit.log.firmware.deleted", new List<string>() { baseSetId });

            return true;
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpDelete]
        [Route("firmwares/{baseSetId}/files")]
        public bool DeleteFirmwareFiles(string baseSetId)
        {
            if (!long.TryParse(baseSetId, out long l_baseSetId))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Invalid baseSetId.");
            }

            IEnumerable<string> delFileNames;

            using (var provider = new CdsServiceProvider())
            {
                var baseSet = provider.GetBaseSet(l_baseSetId);
                if (baseSet == null) { throw new McWebApiException(HttpStatusCode.NotFound); }

                if (!CanDeleteFirmware(provider, l_baseSetId))
                {
                    s_logger.Debug("Can not delete firmware files because it is being processed. BaseSetId={0}", l_baseSetId);
                    return false;
                }

                using (var ctx = provider.BeginTransaction())
                {
                    try
                    {
                        // Unlike DeleteFirmware, this keeps the base set and firm group and
                        // removes only update rules, file records and the stored files.
                        CancelDelivery(provider, l_baseSetId);
                        // ルール削除
                        provider.DeleteUpdateRules(new[] { l_baseSetId });
                        // MA更新情報を再発行しないように、firmFileを削除
                        var firmGroup = provider.GetFirmGroup(baseSet.FirmGroupId);
                        // Clearing FileExists makes SetDeliverySettings return NoFileExist, makes
                        // ToggleFirmwareStatus return 404, and empties the rule list in
                        // GetFirmwareDetail for this base set.
                        firmGroup.FileExists = false;
                        firmGroup = provider.SetFirmGroup(firmGroup);
                        //ファームファイル名取得
                        delFileNames = provider.GetFirmFiles(firmGroup.FirmGroupId).Select(f => f.FilePath).ToList();
                        // ステータスを準備中に戻す
                        provider.UpdateBaseSetsStatus(new[] { l_baseSetId }, BaseStatus.Stop);
                        // 機器とファームファイルの関係を削除
                        provider.DeleteFirmFiles(firmGroup.FirmGroupId);

                        // Committed only after every step succeeds; file removal follows outside
                        // the transaction, as in DeleteFirmware.
                        ctx.Commit();
                    }
                    catch (Exception ex)
                    {
                        s_logger.Warn(ex);
                        ctx.Rollback();
                        throw new McWebApiException(HttpStatusCode.InternalServerError);
                    }
                }
            }

            //ファイル削除
            var sto_manager = new StorageManager();
            // The paths were read before DeleteFirmFiles removed their records within the
            // transaction.
            foreach (var file in delFileNames)
            {
                sto_manager.Delete(file);
            }

            Helper.AddAudit(Helper.GetClientAddress(Request), User, "Firmware", "DeleteFiles", "dfu", "audit.log.firmware.file.deleted", new List<string>() { baseSetId });

            return true;
        }


        //配信停止
        private void CancelDelivery(CdsServiceProvider provider, long baseSetId)
        {
            //表示一覧で配信済み以外を取得し中断
            var firmInfoList = provider.GetFirmDeliveryBases(baseSetId,
                new[]
                {
                    DeliveryStatus.WaitCom
                }).ToList();
            // Each delivery still waiting for communication is marked Cancel with a User operator
            // type and saved through the caller's provider, so it joins the caller's transaction.
            firmInfoList.ForEach(d =>
            {
                d.Status = DeliveryStatus.Cancel;
                d.OperatorTypeCan = OperatorType.User;
                provider.SetFirmDeliveryBase(d);
            });
        }


        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/{baseSetId}/deliverysettings/{updateRange}")]
        public UpdateFirmwareResult SetDeliverySettings(string baseSetId, UpdateRange updateRange)
        {
            if (!long.TryParse(baseSetId, out long l_baseSetId))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Invalid baseSetId.");
            }

            using (var provider = new CdsServiceProvider())
            {
                var baseSet = provider.GetBaseSet(l_baseSetId);
                if (baseSet == null) { throw new McWebApiException(HttpStatusCode.NotFound); }
                // Delivery settings can be changed only while the firm group still has its files.
                if (provider.GetFirmGroup(baseSet.FirmGroupId).FileExists == false)
                {
                    s_logger.Debug("Can not update firmware information because firmware file does not exist. BaseSetId={0}", l_baseSetId);
                    return UpdateFirmwareResult.NoFileExist;
                }

                // Deliveries in these two states count as in progress; if any exist, the setting
                // is left unchanged and Processing is returned.
                var processStatus = new[]
                {
                    DeliveryStatus.Receiving,
                    DeliveryStatus.Updating,
                };

                var firmInfo = provider.GetFirmDeliveryBases(l_baseSetId, processStatus);
                // 処理中のデータがある場合は更新できない
                if (firmInfo.Any())
                {
                    s_logger.Debug("Can not update firmware information because it is being distributed. BaseSetId={0}", l_baseSetId);
                    return UpdateFirmwareResult.Processing;
                }

                var updateRangeInfo = provider.GetCompatibilityInfo(l_baseSetId, CompatibilityId.AutoUp);
                // OnlyDifference is stored as On and every other range as Off. GetFirmwareDetail
                // reverses this mapping: Off becomes All and anything else becomes OnlyDifference.
                updateRangeInfo.Value = (updateRange == UpdateRange.OnlyDifference) ? CompatibilityValue.On : CompatibilityValue.Off;
                provider.SetCompatibilityInfo(updateRangeInfo);
            }

            return UpdateFirmwareResult.Success;
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpGet]
        [Route("firmwares/{baseSetId}")]
        public FirmwareDetail GetFirmwareDetail(string baseSetId)
        {  
            if (!long.TryParse(baseSetId, out long l_baseSetId))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Invalid baseSetId.");
            }

            using (var provider = new CdsServiceProvider())
            {
                // Loads all base set infos and picks the match in memory; no match yields 404.
                var baseSetInfo = provider.GetBaseSetInfos().FirstOrDefault(b => b.BaseSetId == l_baseSetId);
                // 存在しない情報の場合はエラー
                if (baseSetInfo == null)
                {
                    s_logger.Debug("Firmware information does not exist. BaseSetId={0}", l_baseSetId);
                    throw new McWebApiException(HttpStatusCode.NotFound);
                }

                var updateRangeInfo = provider.GetCompatibilityInfo(l_baseSetId, CompatibilityId.AutoUp);

                // When files exist, lists the firm group versions of this base set's update rules
                // that differ from the base set's own version under CompareGroupVer. They are
                // sorted descending by default string ordering, not by CompareGroupVer. Without
                // files the list is empty.
                var applicableModels = baseSetInfo.FileExists ?
                    provider.GetUpdateRules().Where(r =>
                    {
                        return r.BaseSetId == l_baseSetId &&
                                FirmUtil.CompareGroupVer(r.FirmGroupVersion, baseSetInfo.FirmGroupVersion) != 0;
                    }).Select(r => r.FirmGroupVersion).OrderByDescending(v => v).ToArray()
                    : Array.Empty<string>();

                var ruleFile = provider.GetRuleFile(l_baseSetId);

                var deviceProducts = provider.GetDeviceProducts(baseSetInfo.DeviceProductCodes);

                var firmFamilyKind = provider.GetFirmFamilyKind(l_baseSetId);

                var additionalSets = provider.GetAdditionalSets(l_baseSetId);

                var result = new FirmwareDetail()
                {
                    RuleFormatVersion = ruleFile?.FormatVersion ?? "",  // サーチで使用。ファイル情報なしの場合はカラ文字
                    FileName = "",
                    UpdateRange = (updateRangeInfo.Value == CompatibilityValue.Off) ? UpdateRange.All : UpdateRange.OnlyDifference,
                    FirmwareFamilyTypeInfo = (firmFamilyKind == null) ? null :
                        new FirmwareFamilyTypeInfo()
                        {
                            SelectedFamilyKind = firmFamilyKind.FamilyKind,
                        },
                    BaseSetInfo = baseSetInfo,
                    RuleFile = ruleFile,
                    DeviceProducts = deviceProducts.ToArray(),
                    UpdateRule = applicableModels,
                    AdditionalSets = additionalSets.ToArray(),
                };
                // The returned detail always has an empty FileName, and RuleFormatVersion is empty
                // when there is no rule file.
                return result;
            }
        }

        /// <summary>
        /// 配信対象ごとの最新アップデート結果リスト
        /// </summary>
        /// <returns>ICollection<FirmUpdateLogDetail></returns>

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/logdetail/{deliveryId}")]
        public ICollection<FirmUpdateLogDetail> GetFirmUpdateLogDetails(string deliveryId, [FromBody] Query query)
        {
            using (var provider = new CdsServiceProvider())
            using (var nodeProvider = new NodeProvider())
            {
                // Materialises the query with ToList inside the using block so both providers are
                // still open while the results are read.
                return provider.GetFirmUpdateLogDetail(nodeProvider, long.Parse(deliveryId), query).ToList();
            }
        }
        /// <summary>
        /// 配信開始時刻を取得
        /// </summary>
        /// <returns>配信開始時刻 </returns>

        [Authorize(Roles = "Admin, Manager")]
        [HttpGet]
        [Route("firmwares/getdeliverytime/{deliveryId}")]
        public DateTime GetFirmUpdateDeliveryTime(string deliveryId)
        {
            using (var provider = new CdsServiceProvider())
            {
                // Returns the delivery time of the single delivery record with the parsed id.
                return provider.GetFirmDeliveryBase(long.Parse(deliveryId)).DeliveryTime;
            }
        }

        [Authorize(Roles = "Admin, Manager")]
        [HttpPost]
        [Route("firmwares/{baseSetId}/status")]
        public BaseSet ToggleFirmwareStatus(string baseSetId)
        {
            if (!long.TryParse(baseSetId, out long l_baseSetId))
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Invalid baseSetId.");
            }

            using (var provider = new CdsServiceProvider())
            {
                var baseSet = provider.GetBaseSet(l_baseSetId);
                // A missing base set, a missing firm group, or a FileExists that is not true all
                // give 404, because ?. turns a missing group into null, which is not equal to
                // true.
                if (baseSet == null || provider.GetFirmGroup(baseSet.FirmGroupId)?.FileExists != true) { throw new McWebApiException(HttpStatusCode.NotFound); }

                // Public switches to Stop and every other status switches to Public; the saved
                // base set returned by SetBaseSet is sent back.
                baseSet.Status = (baseSet.Status == BaseStatus.Public) ? BaseStatus.Stop : BaseStatus.Public;
                return provider.SetBaseSet(baseSet);
            }
        }

    }
}
